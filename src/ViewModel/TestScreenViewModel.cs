/*
 * Shows one status line for the test screen. It starts as a loading text and is replaced by every
 * string sent on the default messenger to string recipients, with no filtering by content or
 * sender.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace CoCheckApp.ViewModel
{
    public class TestScreenViewModel : ViewModelBase
    {
        private  string _Message = "Loading Test Results";
        public  string Message { get { return _Message; } set { Set(ref _Message, value); } }
  
            public TestScreenViewModel()
            {
                //Register this screen to receive messages
                Messenger.Default.Register<string>(this, ProcessMessage);
            }


        private void ProcessMessage(string msg)
        {
            System.Console.WriteLine("TEST SCREEN VIEW MODEL PROCESSING MSG: "+msg);
            Message = msg;

        }
    }
}
