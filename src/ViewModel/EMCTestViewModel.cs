/*
 * Shows the text of EMC messages received on the default messenger by storing it in the bound Data
 * property.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using CoCheckApp.Model;
using System.Windows.Threading;

namespace CoCheckApp.ViewModel
{
    public class EMCTestViewModel : ViewModelBase
    {
        public string Data { 
            get
            {
                return _data;
            }
            set
            {
                Set(ref _data,value);
            }
        }

        private string _data = "Hello";

        public EMCTestViewModel()
        {
            Messenger.Default.Register<MessageObject>(this, ProcessMessageObject);
        }

        private void ProcessMessageObject(MessageObject obj)
        {
            if(obj.Id == (int)EnumUtilities.MsgObjectMsg.ProcessEmcMessage)
            {
                // The payload must be a string of at least six characters; its first six are
                // dropped, and a shorter string makes Substring throw.
                Data =  (obj.Payload as string).Substring(6);
            }
        }
    }
}
