/*
 * Runs the test-control screen. It lets the user pick a test type and subtype, start a new test on
 * the connected unit through the serial service, load one stored test or all of tests 1 to 10,
 * delete tests, and export one test as CSV. The eleven TestButton objects in TestButtonList are
 * the shared state: callbacks from starting, loading and progress set their best, loaded, in-range
 * and deleted flags on the UI thread. StartLoadBtnEnabled and ExportTestBtnEnabled gate the
 * buttons while serial work runs. Loading all tests runs on a BackgroundWorker that requests tests
 * one at a time and reports each loaded id to ProgressChanged, which fetches that result again
 * from the patient data service.
 */
#pragma warning disable CA1822
using CoCheckApp.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows.Input;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;

namespace CoCheckApp.ViewModel
{
    public class USBControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps the fields of each TestResultPoint to export columns. When writing, CsvHelper uses
        /// the first name given to Name as the header, and the second is an extra name accepted
        /// when reading.
        /// </summary>
        public sealed class CSVMap : ClassMap<TestResultPoint>
        {
            public CSVMap()
            {
                Map(m => m.Position).Name("Position", "Position");
                Map(m => m.Interval).Name("Interval(ms)", "Interval");
                Map(m => m.Data).Name("Pressure(cmH20)", "Data");
            }
        }

        #region Private Fields

        private readonly ISerialPortService _serialPortService;
        private readonly IPatientDataService _patientDataService;
        private readonly IUnitService _unitService;
        /// <summary>
        /// Holds the test type that the last test was started with, or the unit's type set in the
        /// constructor. StartTest compares it with _selectedTestType to detect a change of type.
        /// </summary>
        private TestType _currentSelectedTestType = TestType.UNKNOWN;
        private TestType _selectedTestType = TestType.UNKNOWN;
        private bool _startLoadBtnEnabled = true;
        private bool _exportTestBtnEnabled = false;
        private List<string> _selectedTestSubTypes = new List<string>();
        private string _selectedTestSubType;
        /// <summary>
        /// A new worker is created on each LoadAllTests call, and the field is replaced each time.
        /// </summary>
        private BackgroundWorker loadAllTestsWorker;
        /// <summary>
        /// This is set by LoadAllTestCallback and waited on by the worker thread. Each LoadTest
        /// call must fire its callback, or the worker waits forever.
        /// </summary>
        private static readonly System.Threading.ManualResetEventSlim _loadAllTestsWait = new System.Threading.ManualResetEventSlim();
        /// <summary>
        /// Holds the id from the latest load-all callback that had a result, and is passed to
        /// ProgressChanged as the user state. It starts at 0, which matches no stored result.
        /// </summary>
        private int _loadAllTestsLasLoadedTestId;
        private int _testIDToLoad = 0;
        private int _bestTestId;
        private int _testCount;
        /// <summary>
        /// Holds the result flag from the latest load-all callback; when it is false, the DoWork
        /// loop stops after the current test.
        /// </summary>
        private bool _loadAllTestsResult = true;
        /// <summary>
        /// Target folder for CSV export. It starts as the user's desktop and is replaced by the
        /// folder chosen in ExportCurrentTest.
        /// </summary>
        private string SelectedSaveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        private ObservableCollection<TestButton> _testButtonList = new ObservableCollection<TestButton>();
        #endregion Private Fields

        #region Public Properties


        public ObservableCollection<TestButton> TestButtonList { get => _testButtonList; set => Set(ref _testButtonList, value); }
        public TestType SelectedTestType { get => _selectedTestType; set => Set(ref _selectedTestType, value); }
        public int TestIDToLoad { get => _testIDToLoad; set => Set(ref _testIDToLoad, value); }
        public List<string> SelectedTestSubTypes { get => _selectedTestSubTypes; set => Set(ref _selectedTestSubTypes, value); }
        public string SelectedTestSubType { get => _selectedTestSubType; set => Set(ref _selectedTestSubType, value); }
        public bool StartLoadBtnEnabled { get => _startLoadBtnEnabled; set => Set(ref _startLoadBtnEnabled, value); }
        public bool ExportTestBtnEnabled { get => _exportTestBtnEnabled; set => Set(ref _exportTestBtnEnabled, value); }
        public int BestTestId { get => _bestTestId; set => Set(ref _bestTestId, value); }
        public int TestCount { get => _testCount; set => Set(ref _testCount, value); }
        #endregion Public Properties



        #region Commands
        public ICommand StartTestCommand { get; set; }
        public ICommand LoadTestCommand { get; set; }
        public ICommand LoadAllTestsCommand { get; set; }
        public ICommand ShowAllTestsCommand { get; set; }
        public ICommand CbSelectedTestTypeSelectedItemChangedCommand { get; set; }
        public ICommand CbSelectedTestSubTypeSelectedItemChangedCommand { get; set; }
        public ICommand FloatingActionDemoCommand { get; set; }

        public ICommand DeleteAllTestsCommand { get; set; }
        public ICommand DeleteCurrentTestCommand { get; set; }
        public ICommand ExportCurrentTestCommand { get; set; }
        #endregion Commands
        
        #region Constructor
        /// <summary>
        /// When LoadExistingTests is true, the unit's test type becomes both the selected and the
        /// current type, so the next StartTest does not treat it as a change, and loading of all
        /// stored tests starts at once.
        /// </summary>
        public USBControlViewModel(ISerialPortService serialPortService, IPatientDataService patientDataService, IUnitService unitService, bool LoadExistingTests)
        {
            _serialPortService = serialPortService;
            _patientDataService = patientDataService;
            _unitService = unitService;

            StartTestCommand = new RelayCommand(StartTest);
            // Convert.ToInt16 accepts a string CommandParameter such as "3". A value outside the
            // Int16 range throws OverflowException.
            LoadTestCommand = new RelayCommand<object>((parm) => LoadTest(Convert.ToInt16(parm)));
            LoadAllTestsCommand = new RelayCommand(LoadAllTests);
            ShowAllTestsCommand = new RelayCommand(ShowAllTests);
            CbSelectedTestTypeSelectedItemChangedCommand = new RelayCommand<object>((parm) => SelectedTestTypeChanged((string)parm));
            CbSelectedTestSubTypeSelectedItemChangedCommand = new RelayCommand<object>((parm) => SelectedTestSubTypeChanged((string)parm));
            DeleteAllTestsCommand = new RelayCommand(DeleteAllTests);
            DeleteCurrentTestCommand = new RelayCommand(DeleteCurrentTest);
            ExportCurrentTestCommand = new RelayCommand(ExportCurrentTest);

            // Ids 1 to 10 stand for stored tests and id 0 for the load-all button, which LoadTest
            // handles. The lookups with First throw InvalidOperationException when no button has
            // the requested id.
            TestButtonList.Add(new TestButton(1));
            TestButtonList.Add(new TestButton(2));
            TestButtonList.Add(new TestButton(3));
            TestButtonList.Add(new TestButton(4));
            TestButtonList.Add(new TestButton(5));
            TestButtonList.Add(new TestButton(6));
            TestButtonList.Add(new TestButton(7));
            TestButtonList.Add(new TestButton(8));
            TestButtonList.Add(new TestButton(9));
            TestButtonList.Add(new TestButton(10));
            TestButtonList.Add(new TestButton(0));

            if (LoadExistingTests)
            {
                SelectedTestType = _unitService.GetUnitData().TestType;
                _currentSelectedTestType = SelectedTestType;
                LoadAllTests();
            }
        }
        #endregion Constructor

        #region Public Methods
        public bool IsBestTest(int value)
        {
            return true;
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Refuses to start and shows a snackbar when no unit is connected or no test type is
        /// chosen. Otherwise it starts a test and marks the returned result on the buttons.
        /// </summary>
        void StartTest() //Callback for Start New Test Command
        {
            if (_serialPortService.IsOpen())
            {
                if (SelectedTestType == TestType.UNKNOWN)
                {
                    Messenger.Default.Send(new SnackbarQueueObject() { Content = LocalizationProvider.GetLocalizedValue<string>("msgPleaseSelectATestType"), Promote = true });
                }
                else
                {
                    //If the test type has been changed
                    bool TestTypeChanged = false;
                    bool ForceNewTestType = false;
                    // On a change of type, all button flags are cleared, and both TestTypeChanged
                    // and ForceNewTestType go to the service as true; with no change, both stay
                    // false.
                    if (_currentSelectedTestType != _selectedTestType)
                    {
                        TestTypeChanged = true;
                        _currentSelectedTestType = _selectedTestType;
                        ForceNewTestType = true;
                        foreach (TestButton testButton in TestButtonList)
                        {
                            testButton.IsBestTest = false;
                            testButton.IsInRange = false;
                            testButton.IsLoaded = false;
                        }
                    }

                    // Both buttons stay disabled until the service callback runs, which re-enables
                    // them whether or not a result arrived.
                    StartLoadBtnEnabled = false;
                    ExportTestBtnEnabled = false;
                    _serialPortService.StartTest(SelectedTestType, SelectedTestSubType, TestTypeChanged, ForceNewTestType, (bool result, TestResults testResult, Exception excpetion) => {
                        if (testResult != null)
                        {
                            TestIDToLoad = testResult.Id;
                            // The callback may run off the UI thread, so changes to the button
                            // objects are dispatched to the UI. The two enable flags are set
                            // outside that dispatch.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Keeps at most one best button. For example, if button 3 is best
                                // and result 5 arrives marked best, button 3 is cleared and then
                                // button 5 is set.
                                if (testResult.IsBestTest && TestButtonList.FirstOrDefault(t => t.IsBestTest) != null)
                                {
                                    TestButtonList.First(t => t.IsBestTest).IsBestTest = false;
                                }
                                TestButtonList.First(t => t.TestId == testResult.Id).IsBestTest = testResult.IsBestTest;
                                TestButtonList.First(t => t.TestId == testResult.Id).IsLoaded = true;
                                TestButtonList.First(t => t.TestId == testResult.Id).IsDeleted = false;
                                // For every type except SNIP, TestsInRange[i - 1] sets the
                                // in-range flag of button i; for example, entry 0 goes to button
                                // 1. This needs at least ten entries.
                                if (testResult.TestType != TestType.SNIP)
                                    for (int i = 1; i < 11; i++) TestButtonList.First(t => t.TestId == i).IsInRange = Convert.ToBoolean(testResult.TestsInRange[i - 1]);
                            });
                        }
                        StartLoadBtnEnabled = true;
                        ExportTestBtnEnabled = true;
                    });
                }
            }
            else
            {
                Messenger.Default.Send(new SnackbarQueueObject() { Content = LocalizationProvider.GetLocalizedValue<string>("msgNoUnitConnected"), Promote = true });
            }
        }

        /// <summary>
        /// Id 0 starts a full load. A deleted test is ignored. A test already held by the patient
        /// data service opens the results screen straight away; any other test is read over serial.
        /// </summary>
        void LoadTest(int testId) //Callback for Load Command
        {
            if (testId == 0)
            {
                ExportTestBtnEnabled = false;
                LoadAllTests();
                return;
            }
            // Uses First, so an id that no button has throws before any other check runs.
            if (TestButtonList.First(t => t.TestId == testId).IsDeleted) return;
            ExportTestBtnEnabled = true;
            TestIDToLoad = testId;

            if (_serialPortService.IsOpen())
            {
                if (SelectedTestType == TestType.UNKNOWN)
                {
                    Messenger.Default.Send(new SnackbarQueueObject() { Content = LocalizationProvider.GetLocalizedValue<string>("msgPleaseSelectATestType"), Promote = true });
                }
                else
                {
                    // Only tests not yet in memory are read from the unit, and the callback of
                    // that read only updates the buttons. Navigating to the results happens on the
                    // in-memory branch.
                    if (!_patientDataService.TestInMemory(TestIDToLoad))
                    {
                        Console.WriteLine("Loading test: " + TestIDToLoad.ToString());
                        StartLoadBtnEnabled = false;
                        _serialPortService.LoadTest(TestIDToLoad, SelectedTestSubType, (bool result, TestResults testResult, Exception exception) => {
                            if (testResult != null)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (testResult.IsBestTest && TestButtonList.FirstOrDefault(t => t.IsBestTest) != null) TestButtonList.First(t => t.IsBestTest).IsBestTest = false;
                                    TestButtonList.First(t => t.TestId == testResult.Id).IsBestTest = testResult.IsBestTest;
                                    TestButtonList.First(t => t.TestId == testResult.Id).IsLoaded = true;

                                    // Unlike StartTest, the in-range flags are applied here for
                                    // every test type, SNIP included.
                                    for (int i = 1; i < 11; i++) TestButtonList.First(t => t.TestId == i).IsInRange = Convert.ToBoolean(testResult.TestsInRange[i - 1]);
                                });
                            }
                            StartLoadBtnEnabled = true; 
                        });
                    }
                    else
                    {
                        Console.WriteLine("TEST IS ALREADY LOADED: " + TestIDToLoad.ToString());
                        Messenger.Default.Send(new NavigateToView() { Id = 0, ToView = "ResultsScreen", Payload= TestIDToLoad });
                    }
                }
            }
            else
            {
                Messenger.Default.Send(new SnackbarQueueObject() { Content = LocalizationProvider.GetLocalizedValue<string>("msgNoUnitConnected"), Promote = true });
            }
        }

        /// <summary>
        /// Needs an open port and a chosen test type. It disables Start/Load and hands the
        /// sequential reads to a new BackgroundWorker so the UI thread is not blocked.
        /// </summary>
        void LoadAllTests()
        {
            Console.WriteLine("Loading all tests");
            if (_serialPortService.IsOpen())
            {
                if (SelectedTestType == TestType.UNKNOWN)
                {
                    Messenger.Default.Send(new SnackbarQueueObject() { Content = LocalizationProvider.GetLocalizedValue<string>("msgPleaseSelectATestType"), Promote = true });
                    return;
                }
                StartLoadBtnEnabled = false;
                // Handlers are attached and WorkerReportsProgress is set before RunWorkerAsync,
                // because ReportProgress throws on a worker that does not report progress.
                loadAllTestsWorker = new BackgroundWorker();
                loadAllTestsWorker.ProgressChanged += LoadAllTestsWorker_ProgressChanged;
                loadAllTestsWorker.DoWork += LoadAllTestsWorker_DoWork;
                loadAllTestsWorker.WorkerReportsProgress = true;
                loadAllTestsWorker.RunWorkerAsync();
            }
            else
            {
                Messenger.Default.Send(new SnackbarQueueObject() { Content = LocalizationProvider.GetLocalizedValue<string>("msgNoUnitConnected"), Promote = true });
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. An exception from a serial request or from the wait is
        /// caught here, re-enables Start/Load and is shown as a snackbar.
        /// </summary>
        private void LoadAllTestsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {

           
            // This reads tests 1 to 10 in order, one at a time. The loop ends after test 10, or as
            // soon as a callback reports failure.
            int NoTestLoaded = 1;
            do
            {
                Console.WriteLine("Loading test: " + NoTestLoaded.ToString());
                _loadAllTestsWait.Reset();
                // The loop counter is used as the test id on the unit, and LoadAllTestCallback
                // receives the result.
                _serialPortService.LoadTest(NoTestLoaded, SelectedTestSubType, LoadAllTestCallback);

                // The wait keeps the serial requests one after another. Each request's callback
                // must set the event before the next LoadTest call.
                _loadAllTestsWait.Wait();

                Console.WriteLine("Test Loaded");
                NoTestLoaded++;

                // Progress is the next test number times 10. For example, after test 1 it reports
                // 20, and after test 10 it reports 110, which the bar (maximum 100) shows full.
                loadAllTestsWorker.ReportProgress(NoTestLoaded * 10, (object)_loadAllTestsLasLoadedTestId);
            }
            while (NoTestLoaded <= 10 && _loadAllTestsResult);
            // Progress 0 with a null state resets the bar and leaves the buttons unchanged.
            loadAllTestsWorker.ReportProgress(0, null);
            StartLoadBtnEnabled = true;

            }
            catch (Exception exception)
            {
                StartLoadBtnEnabled = true;
                Messenger.Default.Send(new SnackbarQueueObject() { Content = exception.Message, Promote = true });
            }
        }

        /// <summary>
        /// Records the result flag and the id for the waiting worker and releases it. It then
        /// refreshes the subtype list to match the test type the unit reports.
        /// </summary>
        private void LoadAllTestCallback(bool result, TestResults testResult, Exception exception)
        {
            try
            {
                Console.WriteLine("Load all test callback fired");
                _loadAllTestsResult = result;

                if (testResult != null)
                    _loadAllTestsLasLoadedTestId = testResult.Id;

                // The wait event is set once the worker's values are in, and before the code
                // below, so the worker is released even if that code throws.
                _loadAllTestsWait.Set();

                // Only MEP, MIP and SNIP have subtype enums. Any other type leaves
                // SelectedTestSubTypes unchanged.
                switch (_unitService.GetUnitData().TestType)
                {
                    case TestType.MEP:
                        SelectedTestSubTypes = GetDescriptions(typeof(MepSubTestTypes)).ToList();
                        break;
                    case TestType.MIP:
                        SelectedTestSubTypes = GetDescriptions(typeof(MipSubTestTypes)).ToList();
                        break;
                    case TestType.SNIP:
                        SelectedTestSubTypes = GetDescriptions(typeof(SnipSubTestTypes)).ToList();
                        break;
                    default:
                        break;
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Collects the DescriptionAttribute text of each member of an enum in the order
        /// Enum.GetNames returns them, which is by underlying value. A member without the attribute
        /// adds nothing, so the list can be shorter than the enum.
        /// </summary>
        private static IEnumerable<string> GetDescriptions(Type type)
        {
            List<string> descs = new List<string>();
            string[] names = Enum.GetNames(type);
            foreach (string name in names)
            {
                FieldInfo field = type.GetField(name);
                object[] fds = field.GetCustomAttributes(typeof(DescriptionAttribute), true);
                foreach (DescriptionAttribute fd in fds)
                {
                    descs.Add(fd.Description);
                }
            }
            return descs;
        }

        /// <summary>
        /// A non-null user state carries a test id. That result is fetched from the patient data
        /// service and marked on the buttons in the same way as StartTest does. The progress
        /// percentage is always forwarded as an UpdateProgress message, including the final reset
        /// to 0.
        /// </summary>
        private void LoadAllTestsWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState != null)
            {
                TestIDToLoad = (int)e.UserState;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _patientDataService.GetTestResultFromId((int)e.UserState, (TestResults testResult, Exception exception) =>
                    {
                        // Before any test has loaded, UserState is 0 and no result is found.
                        if (testResult == null) return;

                        if (testResult.IsBestTest && TestButtonList.FirstOrDefault(t => t.IsBestTest) != null) TestButtonList.First(t => t.IsBestTest).IsBestTest = false;
                        TestButtonList.First(t => t.TestId == testResult.Id).IsBestTest = testResult.IsBestTest;
                        TestButtonList.First(t => t.TestId == testResult.Id).IsLoaded = true;

                        // Skips the in-range update when TestsInRange is null or empty. A list
                        // that is not empty still needs ten entries.
                        if (testResult.TestsInRange != null && testResult.TestsInRange.Count > 0)
                        {
                            for (int i = 1; i < 11; i++) TestButtonList.First(t => t.TestId == i).IsInRange = Convert.ToBoolean(testResult.TestsInRange[i - 1]);
                        }
                    });
                });
            }
            Messenger.Default.Send(new MessageObject { Id = (int)MessageType.UpdateProgress, Payload = e.ProgressPercentage });
        }

        /// <summary>
        /// Opens the full results screen only when at least one test is in memory; otherwise it
        /// shows a snackbar.
        /// </summary>
        private void ShowAllTests()
        {
            if (_patientDataService.TestsInMemoryCount() > 0)
            {
                Messenger.Default.Send(new NavigateToView() { Id = 0, ToView = "FullResultsScreen" });
            }
            else
            {
                Messenger.Default.Send(new SnackbarQueueObject() { Content = LocalizationProvider.GetLocalizedValue<string>("msgNoTestsToLoad"), Promote = true });
            }
        }

        /// <summary>
        /// Enum.Parse throws ArgumentException for a name that is not a TestType member. A valid
        /// name refills the subtype list, then clears the stored test results and tells the view to
        /// disable export.
        /// </summary>
        private void SelectedTestTypeChanged(string type)
        {
            if (type == null)
                return;

            var test = (TestType)Enum.Parse(typeof(TestType), type);

            switch (test)
            {
                case TestType.MEP:
                    SelectedTestSubTypes = GetDescriptions(typeof(MepSubTestTypes)).ToList();
                    break;
                case TestType.MIP:
                    SelectedTestSubTypes = GetDescriptions(typeof(MipSubTestTypes)).ToList();
                    break;
                case TestType.SNIP:
                    SelectedTestSubTypes = GetDescriptions(typeof(SnipSubTestTypes)).ToList();
                    break;
                default:
                    break;
            }
            // The results are cleared for every parsed type, including types without subtypes.
            _patientDataService.DeleteTestResults((Exception error) =>
            {
            Messenger.Default.Send(new MessageObject() { Id = (int)MessageType.DisableExportButton, Payload = true });
            });

        }

        /// <summary>
        /// Stores the chosen subtype, then recalculates predicted values and reopens the results
        /// screen for the current test, unless that test's button is marked deleted.
        /// </summary>
        private void SelectedTestSubTypeChanged(string subType)
        {
 

            if (subType == null)
                return;

            SelectedTestSubType = subType;
            // TestIDToLoad starts at 0, so before any test is chosen this checks the load-all
            // button.
            if (TestButtonList.First(t => t.TestId == TestIDToLoad).IsDeleted)   return;

            _patientDataService.UpdatePredictedValues(subType, (bool item, Exception error) =>
            {
                Messenger.Default.Send(new NavigateToView() { Id = 0, ToView = "ResultsScreen", Payload = TestIDToLoad });
            });
        }


        /// <summary>
        /// Start/Load stays disabled while the unit deletes its tests, and is re-enabled in the
        /// callback whatever the error argument holds.
        /// </summary>
        private void DeleteAllTests()
        {

            StartLoadBtnEnabled = false;
            _serialPortService.DeleteAllTests((bool item, Exception error) =>
            {
                StartLoadBtnEnabled = true;
            });
        }

        /// <summary>
        /// Marks the current test deleted in the patient data service. The callback then flags its
        /// button, which makes LoadTest and subtype changes skip it, and asks the view to disable
        /// export.
        /// </summary>
        private void DeleteCurrentTest()
        {
            _patientDataService.MarkTestAsDeleted(TestIDToLoad, (Exception error) => {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    TestButtonList.First(t => t.TestId == TestIDToLoad).IsDeleted = true;
                    Messenger.Default.Send(new MessageObject() { Id = (int)MessageType.DisableExportButton, Payload = true });
                });
            });
        }

        /// <summary>
        /// Cancelling the folder dialog leaves SelectedSaveDirectory unchanged and exports nothing.
        /// Choosing a folder fetches the current test and hands it to GetTestResultCallback.
        /// </summary>
        private void ExportCurrentTest()
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                DialogResult result = folderBrowserDialog.ShowDialog();
                if (result != DialogResult.OK) return;

                SelectedSaveDirectory = folderBrowserDialog.SelectedPath;
                _patientDataService.GetTestResultFromId(TestIDToLoad, GetTestResultCallback);
            }
        }

        /// <summary>
        /// On success, writes the fetched test to a CSV file in SelectedSaveDirectory. A null
        /// result writes nothing, and an error is shown as a snackbar.
        /// </summary>
        private void GetTestResultCallback(TestResults testResults, Exception ex)
        {
            if ( ex == null)
            {


                if (testResults == null) return;
                // The file name is built from the folder, the test id and the current time. For
                // example, folder C:\Out and test 4 give C:\Out\Test4_<time>_Export.csv.
                using (var writer = new StreamWriter(String.Format("{0}\\Test{1}_{2}_Export.csv", SelectedSaveDirectory, TestIDToLoad, DateTime.Now.ToString("yyyy-dd-MM-HH-mm-ss"))))
                {
                    // The third argument is leaveOpen set to false, so disposing the CsvWriter
                    // also closes the StreamWriter.
                    using (var csv = new CsvWriter(writer, CultureInfo.InvariantCulture,false))
                    {
                        csv.Context.RegisterClassMap<CSVMap>();

                        // The first row is a single field holding the test type. WriteRecords then
                        // writes the header from CSVMap and one row for each data point.
                        csv.WriteField($"Test Type: {testResults.TestType}");
                        csv.NextRecord();
                        csv.WriteRecords(testResults.data);
                    }
                }
            }
            else
            {
                Messenger.Default.Send(new SnackbarQueueObject() { Content = LocalizationProvider.GetLocalizedValue<string>("msgErrorExportingFile") + " " + ex.Message, Promote = true });
            }
        }

        #endregion Private Methods
    }
}
