/*
 * Drives the results screen. It loads a test result by id through the patient data service,
 * broadcasts that result on the default messenger, and owns two child view models: a metrics table
 * rebuilt on every successful load and a chart created once in the constructor. While registered,
 * it also listens on the messenger for progress updates, which drive a progress bar, and for
 * requests to load a different test result. Cleanup cleans up both children before the base
 * cleanup, which in MVVM Light unregisters this instance from the messenger.
 */
using CoCheckApp.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;

namespace CoCheckApp.ViewModel
{



    public class ResultsViewModel : ViewModelBase
    {
        private readonly IPatientDataService _patientDataService;
        /// <summary>
        /// Holds the metrics table child; it stays null until the first successful load and is then
        /// replaced by a new ResultsTableViewModel on every load.
        /// </summary>
        private ViewModelBase _subVm = null;
        public ViewModelBase SubVm { get { return _subVm; } set { Set(ref _subVm, value); } }

        private ViewModelBase _subVm2 = null;
        public ViewModelBase SubVm2 { get { return _subVm2; } set { Set(ref _subVm2, value); } }

        private  TestResults _testResult = null;
        public  TestResults TestResult { get { return _testResult; } set { Set(ref _testResult, value); } }

        /// <summary>
        /// Starts collapsed; only a message with id 4 and a positive payload makes the bar visible.
        /// </summary>
        private Visibility _showProgressBar = Visibility.Collapsed;
        public Visibility ShowProgressBar { get { return _showProgressBar; } set { Set(ref _showProgressBar, value); } }

        private int _progressBarValue = 0;
        public int ProgressBarValue { get { return _progressBarValue; } set { Set(ref _progressBarValue, value); } }


        public ResultsViewModel(int ID, IPatientDataService patientDataService)
        {

            _patientDataService = patientDataService;

        
                SubVm = null;
                SubVm2 = new ChartViewModel();

                // TestResult and SubVm remain null until this callback delivers a non-null result
                // without an error.
                _patientDataService.GetTestResultFromId(ID, GetTestResultCallback);

            //Register this screen to receive messages
            Messenger.Default.Register<MessageObject>(this, ProcessMessage);

        }

        private void ProcessMessage(MessageObject msg)
        {
            System.Console.WriteLine("RESULTS VIEW MODEL PROCESSING MSG: "+msg.Id);
            if (msg.Id == 4)
            {
                // The payload is unboxed as an int, so any other payload type throws here. For
                // example, payload 40 shows the bar at 40, while 0 or a negative value hides it
                // and leaves ProgressBarValue unchanged.
                if ((int)msg.Payload > 0)
                {
                    System.Console.WriteLine("UPDATE PROGRESS BAR" + msg.Payload);
                    ShowProgressBar = Visibility.Visible;
                    ProgressBarValue = (int)msg.Payload;
                }
                else
                {
                    System.Console.WriteLine("CLEAR PROGRESS BAR");
                    ShowProgressBar = Visibility.Collapsed;
                }
            }else if(msg.Id == 7)
            {
                // The payload is a test result id, and it is reloaded through the same callback,
                // so the table child is rebuilt and message 1 is sent again.
                _patientDataService.GetTestResultFromId((int)msg.Payload, GetTestResultCallback);
            }


        }
        /// <summary>
        /// An error or a null result leaves the previous TestResult, table child and listeners
        /// untouched.
        /// </summary>
        private void GetTestResultCallback(TestResults testResults, Exception ex)
        {
            if (ex == null)
            {
                
                if (testResults == null) return;
                TestResult = testResults;
                System.Console.WriteLine($"RESULTS VIEW MODEL CREATED: BEST TEST:{TestResult.IsBestTest} ID: {TestResult.Id}");

                // refresh subviewmodel for testmetric screen
                SubVm = new ResultsTableViewModel(TestResult.Id, _patientDataService, false);
                // Sends the loaded result as message 1 so other messenger recipients can update
                // from it.
                Messenger.Default.Send(new MessageObject() { Id = 1, Payload = testResults });

            }
        }

        public  override void Cleanup()
        {
            System.Console.WriteLine("RESULTS VIEW MODEL CLEARED");
            // SubVm is still null if no load has succeeded, which is why each child is checked
            // before its cleanup.
            if (SubVm != null) { SubVm.Cleanup(); }
            if (SubVm2 != null) { SubVm2.Cleanup(); }

            base.Cleanup();
        }

    }
}
