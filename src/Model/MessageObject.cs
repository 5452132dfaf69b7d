/*
 * Pairs an integer identifier with an untyped payload object.
 */
namespace CoCheckApp.Model
{
    public class MessageObject
    {
        public int Id { get; set; }
        public object Payload { get; set; }
    }
}
