/*
 * Loads one test result by id through the patient data service and exposes it to the view,
 * together with a pass message and a flag for showing the table's bottom row. The constructor
 * starts the load, and the callback fills TestResult and Message. Until the callback runs,
 * TestResult is null and Message is empty.
 */
using CoCheckApp.Model;
using GalaSoft.MvvmLight;
using System;

namespace CoCheckApp.ViewModel
{

    public class ResultsTableViewModel : ViewModelBase
    {
        private TestResults _testResult;
        public TestResults TestResult { get { return _testResult; } set { Set(ref _testResult, value); } }

        private bool _showBottomTableRow = false;
        public bool ShowBottomTableRow { get { return _showBottomTableRow; } set { Set(ref _showBottomTableRow, value); } }

        private string _message = string.Empty;
        public string Message { get { return _message; } set { Set(ref _message, value); } }


        public ResultsTableViewModel(int testResultId, IPatientDataService patientDataService, bool showFullTable)
        {
                System.Console.WriteLine("RESULTS TABLE  VIEW MODEL CLEARED");

            // The result comes back through the callback, so the table stays empty until the
            // service invokes it.
            patientDataService.GetTestResultFromId(testResultId, GetTestResultCallback);

            // This flag comes from the caller, not from the loaded data, so it holds even if the
            // load fails.
            this.ShowBottomTableRow = showFullTable;


        }
        private void GetTestResultCallback(TestResults testResult, Exception ex)
        {
            // A failed or empty load leaves the table empty.
            if (ex != null || testResult == null) return;
            TestResult = testResult;

            // Three or more passed tests give the pass text; for example, 2 passed tests show the
            // dashed placeholder instead.
            if (TestResult.NumberOfTestPassed>=3)
            { this.Message = "Quality Check ATS/ERS 2004:PASS"; }
            else
            { this.Message = "-------------------------------"; }

        }

        public  override void Cleanup()
        {
            System.Console.WriteLine("RESULTS TABLE VIEW MODEL CLEARED");
            base.Cleanup();
        }
    }
}
