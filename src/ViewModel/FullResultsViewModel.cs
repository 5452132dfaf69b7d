/*
 * Builds the full results screen from two child view models: a results table for the best test in
 * SubVm and a chart in SubVm2. The constructor creates the chart, then asks the patient data
 * service for all test results. The callback picks the best test for the table and broadcasts the
 * whole list for the chart. Cleanup passes on to both children.
 */
using CoCheckApp.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace CoCheckApp.ViewModel
{
    public class FullResultsViewModel : ViewModelBase
    {
        private readonly IPatientDataService _patientDataService;

        private ViewModelBase _subVm = null;
        private ViewModelBase _subVm2 = null;

        private List<TestResults> _testResults;
        private TestResults _testResult;

        private string _average;

        public ViewModelBase SubVm
        {
            get
            {
                return _subVm;
            }
            set
            {
                Set(ref _subVm, value);
            }
        }
        public ViewModelBase SubVm2
        {
            get
            {
                return _subVm2;
            }
            set
            {
                Set(ref _subVm2, value);
            }
        }

        public TestResults TestResult
        {
            get
            {
                return _testResult;
            }
            set
            {
                Set(ref _testResult, value);
            }
        }

        public FullResultsViewModel(IPatientDataService patientDataService)
        {
            System.Console.WriteLine("FULL RESULTS VIEW MODEL CREATED");
            _patientDataService = patientDataService;
            SubVm = null;
            // The chart is created before the results are requested, so its messenger registration
            // already exists when the callback broadcasts the list.
            SubVm2 = new ChartViewModel();
            _patientDataService.GetTestResults(GetTestResultsCallback);
        }

        private void GetTestResultsCallback(List<TestResults> results, Exception ex)
        {
            // A failed load leaves the screen empty. The table shows the first result flagged as
            // best; with none flagged, only the chart is filled.
            if (ex != null) return;
            TestResult = results.FirstOrDefault(t => t.IsBestTest == true);
            if (TestResult != null) SubVm = new ResultsTableViewModel(TestResult.Id, _patientDataService, true);
            // The whole list is broadcast, not just the best test, so the chart can draw every
            // result.
            Messenger.Default.Send(new MessageObject { Id = (int)EnumUtilities.MsgObjectMsg.FillGraphWithValues, Payload = results });
        }

        public override void Cleanup()
        {
            System.Console.WriteLine("FULL RESULTS VIEW MODEL CLEARED");
            // Each child's Cleanup ends its own messenger registration, so both children are
            // cleaned up before this view model.
            if (SubVm != null)
                SubVm.Cleanup();
            if (SubVm2 != null)
                SubVm2.Cleanup();
            base.Cleanup();
        }
    }
}
