/*
 * Checks view models built on the shared services from Program's container: the start command with
 * no unit connected, the download choice's navigation, and the full results screen built from a
 * data service filled through the PatientDataServiceTests helpers. Each test cleans up any view
 * model it makes that registers on Messenger.Default, so later tests do not get its messages.
 */
using System.Collections.Generic;
using CoCheckApp.Model;
using CoCheckApp.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace RPCheck.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void StartTestWithNoUnitConnectedTellsTheUser()
        {
            // A fresh main view model receives the snackbar; Cleanup in finally unregisters it
            // even when an assertion fails.
            MainViewModel main = Program.NewMain();
            try
            {
                USBControlViewModel usbControl = new USBControlViewModel(Program.Get<ISerialPortService>(), Program.Get<IPatientDataService>(), Program.Get<IUnitService>(), false);

                // No connection is open on the shared service, so the command reports that instead
                // of starting.
                usbControl.StartTestCommand.Execute(null);

                Assert.Equal(new object[] { "No unit connected." }, Program.Snackbars(main));
            }
            finally
            {
                main.Cleanup();
            }
        }

        [Fact]
        public void DownloadExistingLogsChoiceOpensTheUnitControlsForEachChoice()
        {
            DownloadExistingLogsChoiceViewModel choice = new DownloadExistingLogsChoiceViewModel();
            List<NavigateToView> sent = new List<NavigateToView>();
            Messenger.Default.Register<NavigateToView>(this, sent.Add);
            try
            {
                choice.DownloadExisitingLogsCommand.Execute(null);
                choice.StartNewTestsCommand.Execute(null);
            }
            finally
            {
                Messenger.Default.Unregister(this);
            }

            Assert.Equal(2, sent.Count);
            Assert.All(sent, message => Assert.Equal((0, "USBControl"), (message.Id, message.ToView)));
            // Both choices open the same controls; only the payload differs, true for downloading
            // and false for new tests, as LoadAll passes true.
            Assert.Equal(new object[] { true, false }, new[] { sent[0].Payload, sent[1].Payload });
        }

        [Theory]
        [InlineData(3, "Quality Check ATS/ERS 2004:PASS")]
        [InlineData(2, "-------------------------------")]
        public void FullResultsShowsTheBestTestWithItsQualityCheck(int passed, string qualityLine)
        {
            PatientDataService service = PatientDataServiceTests.Patient("Female", 50);
            for (int id = 1; id <= 3; id++)
            {
                // Averages 51, 52 and 53, bestId 2 and tests 1-3 in range; the passed count
                // decides the quality line, PASS at 3 and dashes at 2.
                TestResults result = PatientDataServiceTests.Result(id, TestType.MIP, "Black And Hyatt (20-74 yrs)", 50.0 + id, 2, 1, 1, 1);
                result.NumberOfTestPassed = passed;
                service.SaveTestResults(result);
            }

            FullResultsViewModel fullResults = new FullResultsViewModel(service);
            try
            {
                // The screen shows the test the unit names as best, not the one with the highest
                // average.
                Assert.Equal(2, fullResults.TestResult.Id);
                ResultsTableViewModel table = Assert.IsType<ResultsTableViewModel>(fullResults.SubVm);
                Assert.Same(fullResults.TestResult, table.TestResult);
                Assert.True(table.ShowBottomTableRow);
                Assert.Equal(qualityLine, table.Message);
            }
            finally
            {
                fullResults.Cleanup();
            }
        }

        [Fact]
        public void FullResultsWithTheBestTestNotLoadedShowsNoTable()
        {
            PatientDataService service = PatientDataServiceTests.Patient("Male", 40);
            // The unit names test 2 as the best, but only test 1 was loaded.
            service.SaveTestResults(PatientDataServiceTests.Result(1, TestType.MEP, "Black And Hyatt (20-74 yrs)", 90.0, 2, 1));

            FullResultsViewModel fullResults = new FullResultsViewModel(service);
            fullResults.Cleanup();

            // TestResult stays null because no saved result has the best Id 2, and so no table is
            // made.
            Assert.Null(fullResults.TestResult);
            Assert.Null(fullResults.SubVm);
        }
    }
}
