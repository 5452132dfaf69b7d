/*
 * Offers a choice between downloading logs already stored on the unit and starting new tests. Both
 * commands navigate to the USBControl view and differ only in the Payload they send: true to
 * download existing logs, false to start new tests.
 */
using CoCheckApp.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;

namespace CoCheckApp.ViewModel
{
    public class DownloadExistingLogsChoiceViewModel : ViewModelBase
    {
        private ISerialPortService _serialPortService;

        public ICommand DownloadExisitingLogsCommand { get; set; }

        public ICommand StartNewTestsCommand { get; set; }

        public DownloadExistingLogsChoiceViewModel()
        {
            DownloadExisitingLogsCommand = new RelayCommand(DownloadExisitingLogs);
            StartNewTestsCommand = new RelayCommand(StartNewTests);
            // The serial port service is taken from the SimpleIoc container rather than passed in.
            _serialPortService = (ISerialPortService)SimpleIoc.Default.GetInstance(typeof(ISerialPortService));
        }

        private void StartNewTests()
        {
            Messenger.Default.Send(new NavigateToView { Id = (int)EnumUtilities.NavigateMessage.ViewChange, ToView = "USBControl", Payload = false });
        }

        private void DownloadExisitingLogs()
        {
            Messenger.Default.Send(new NavigateToView { Id = (int)EnumUtilities.NavigateMessage.ViewChange, ToView = "USBControl", Payload = true });
        }
    }
}
