/*
 * Plain data holder pairing a numeric id and a target view name with an arbitrary payload object.
 */
using GalaSoft.MvvmLight;

namespace CoCheckApp.ViewModel
{
    public class NavigateToView
    {
        public int Id { get; set; }
        public string ToView { get; set; }
        public object Payload { get; set; }
    }

}
