/*
 * Runs the serial port service against a simulated pressure unit over a linked pseudo-terminal
 * pair. UnitFixture builds the pair once for the test class, connects the shared service and sets
 * a male, 40-year-old patient; each test then drives the service through Program.Answer, which
 * blocks on its callback for up to 20 seconds. Tests share the unit's stored tests and the
 * service's memory, so several clear one or both first, and LoadAll runs the view model's load-all
 * with Program.OnUiThread playing the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoCheckApp.Model;
using CoCheckApp.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using RPCheck.Stubs;
using Xunit;

namespace RPCheck.Tests
{
    /// <summary>
    /// A socat pty pair: the program's serial port service at the end that App.config names, the
    /// stand-in unit at the other. The service is connected as the main view model connects it.
    /// </summary>
    public sealed class UnitFixture : IDisposable
    {
        /// <summary>
        /// The unit opens this end; the service's end comes from the PortName setting, so the
        /// service opens it as it would any port.
        /// </summary>
        private const string UnitEnd = "/tmp/rpcheck-unit";
        private readonly Process _socat;
        private readonly PressureUnit _unit;

        public UnitFixture()
        {
            string appEnd = ConfigurationManager.AppSettings["PortName"];
            // Old links from an earlier run are removed first, so the wait below sees only links
            // made by this pair.
            File.Delete(appEnd);
            File.Delete(UnitEnd);
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={appEnd} pty,raw,echo=0,link={UnitEnd}") { UseShellExecute = false });
            // Waits up to 50 × 100 ms = 5 seconds for both links to appear; the unit is opened
            // afterwards whether or not they did.
            for (int wait = 0; wait < 50 && !(File.Exists(appEnd) && File.Exists(UnitEnd)); wait++) Thread.Sleep(100);
            _unit = new PressureUnit(UnitEnd);

            Service = Program.Get<ISerialPortService>();
            Patients = Program.Get<IPatientDataService>();
            // Main gets the service's snackbar messages, which the tests read through
            // Program.Snackbars.
            Main = Program.NewMain();
            Patients.GetData((patient, error) =>
            {
                patient.Gender = "Male";
                patient.Age = 40;
            });
            // The patient is set before connecting, so results the tests start can get predicted
            // values; Connect's port and error are kept for the connect test.
            Connected = Program.Answer<(SerialPort, Exception)>(answer => Service.Connect((port, error) => answer((port, error))));
        }

        public ISerialPortService Service { get; }
        public IPatientDataService Patients { get; }
        public MainViewModel Main { get; }
        public (SerialPort Port, Exception Error) Connected { get; }

        public void Dispose()
        {
            // Disconnects while the unit is still open, then releases the main view model, the
            // unit and the pair, in that order.
            Program.Answer<SerialPort>(answer => Service.Disconnect((port, error) => answer(port)));
            Main.Cleanup();
            _unit.Dispose();
            _socat.Kill();
        }
    }

    /// <summary>
    /// One fixture serves every test here, so the connection, the unit's stored tests and the
    /// service's memory carry over between tests.
    /// </summary>
    public class SerialPortServiceTests : IClassFixture<UnitFixture>
    {
        private const string Set = "Black And Hyatt (20-74 yrs)";
        private readonly UnitFixture _unit;

        public SerialPortServiceTests(UnitFixture unit)
        {
            _unit = unit;
            // Drains messages queued by earlier tests, so each test reads only its own snackbars.
            Program.Snackbars(_unit.Main);
        }

        /// <summary>
        /// Starts a test with the Black And Hyatt set and both flags true, and waits for the single
        /// callback.
        /// </summary>
        private (bool Done, TestResults Result, Exception Error) StartTest(TestType type)
        {
            return Program.Answer<(bool, TestResults, Exception)>(answer =>
                _unit.Service.StartTest(type, Set, true, true, (done, result, error) => answer((done, result, error))));
        }

        private (bool Done, TestResults Result, Exception Error) LoadTest(int id)
        {
            return Program.Answer<(bool, TestResults, Exception)>(answer =>
                _unit.Service.LoadTest(id, Set, (done, result, error) => answer((done, result, error))));
        }

        private void DeleteAll()
        {
            Program.Answer<bool>(answer => _unit.Service.DeleteAllTests((done, error) => answer(done)));
        }

        /// <summary>
        /// Opens the unit's controls as the user's choice to download the stored tests does, and
        /// runs the load-all to its end.
        /// </summary>
        private USBControlViewModel LoadAll()
        {
            // Created inside OnUiThread so its background work posts back to the test's context;
            // the loop ends once StartLoadBtnEnabled turns true, and Cleanup runs even on failure.
            USBControlViewModel usbControl = null;
            try
            {
                Program.OnUiThread(
                    () => usbControl = new USBControlViewModel(_unit.Service, _unit.Patients, Program.Get<IUnitService>(), true),
                    () => usbControl.StartLoadBtnEnabled);
            }
            finally
            {
                usbControl?.Cleanup();
            }
            return usbControl;
        }

        [Fact]
        public void ConnectFindsTheUnitAndFillsItsData()
        {
            Assert.Null(_unit.Connected.Error);
            Assert.Equal(ConfigurationManager.AppSettings["PortName"], _unit.Connected.Port.PortName);
            Assert.True(_unit.Service.IsOpen());

            UnitData unit = Program.Get<IUnitService>().GetUnitData();
            Assert.False(string.IsNullOrEmpty(unit.FirmwareVersion));
            Assert.True(unit.BatteryVoltage > 0);
            Assert.NotEqual(TestType.UNKNOWN, unit.TestType);
        }

        [Fact]
        public void StartTestReturnsTheUnitsFiguresSavesAndOpensTheResult()
        {
            // Empties the service's memory so the result saved by this start is the only one held.
            _unit.Patients.DeleteTestResults(error => { });
            TestScreenViewModel testScreen = new TestScreenViewModel();
            List<object> sent = new List<object>();
            // Listens for both message kinds during the start only; Unregister in finally keeps
            // this object from getting later tests' messages.
            Messenger.Default.Register<MessageObject>(this, sent.Add);
            Messenger.Default.Register<NavigateToView>(this, sent.Add);
            (bool Done, TestResults Result, Exception Error) answer;
            try
            {
                answer = StartTest(TestType.MEP);
            }
            finally
            {
                Messenger.Default.Unregister(this);
                testScreen.Cleanup();
            }

            Assert.True(answer.Done, answer.Error?.Message);
            TestResults result = answer.Result;
            Assert.Equal(TestType.MEP, result.TestType);
            Assert.Equal(TestType.MEP, Program.Get<IUnitService>().GetUnitData().TestType);
            Assert.Equal(Set, result.SubTestType);
            Assert.Equal(Program.Get<IUnitService>().GetUnitData().FirmwareVersion, result.FirmwareVersion);

            // The figures agree with the samples that came back.
            double[] size = result.data.Select(p => Math.Abs(p.Data)).ToArray();
            Assert.Equal(result.SampleCount, size.Length);
            Assert.Equal(Enumerable.Range(0, size.Length), result.data.Select(p => p.Position));
            // Sample 1's Interval serves as the spacing; e.g. 0.01 s with 500 samples gives a 5 s
            // test.
            Assert.Equal(result.TestLength, result.data[1].Interval * size.Length, 6);
            Assert.Equal(size.Max(), result.PeakPressure, 6);
            Assert.Equal(size.Max(), size[(int)result.PeakSamplePosition]);
            // The averaging window runs from start to finish position inclusive, so it holds
            // finish - start + 1 samples.
            double[] second = size.Skip(result.AveragePressureStartSamplePos).Take(result.AveragePressureFinishSamplePos - result.AveragePressureStartSamplePos + 1).ToArray();
            // The sample at the index equal to the window's length sits at 1.0 s, so the window
            // spans one second; at 100 samples per second it holds 100 samples.
            Assert.Equal(1.0, result.data[second.Length].Interval, 6);
            Assert.Equal(second.Average(), result.AveragePressure, 6);
            // MRPD is the rise in size over elapsed time between its positions; MRR puts start
            // before finish in the numerator, so a falling pressure gives a positive rate.
            Assert.Equal((size[result.MRPDFinishSamplePos] - size[result.MRPDStartSamplePos]) / (result.data[result.MRPDFinishSamplePos].Interval - result.data[result.MRPDStartSamplePos].Interval), result.MRPD, 6);
            Assert.Equal((size[result.MRRStartSamplePos] - size[result.MRRFinishSamplePos]) / (result.data[result.MRRFinishSamplePos].Interval - result.data[result.MRRStartSamplePos].Interval), result.MRR, 6);
            // Only slot 1 is flagged in range, and this result is test 1, the best and the only
            // pass.
            Assert.Equal(new[] { 1 }.Concat(new int[9]), result.TestsInRange);
            Assert.Equal((1, 1, 1), (result.Id, result.BestTestId, result.NumberOfTestPassed));

            // The test screen showed the start; the result went out as Id 0, was saved with its
            // predicted value, and was opened.
            Assert.Equal("Starting test.", testScreen.Message);
            // The result object itself travels as the payload of message Id 0, and the last
            // navigation carries its Id.
            Assert.Same(result, sent.OfType<MessageObject>().Single(m => m.Id == 0).Payload);
            Assert.Equal(new[] { "TestScreen", "ResultsScreen" }, sent.OfType<NavigateToView>().Select(n => n.ToView));
            Assert.Equal(result.Id, sent.OfType<NavigateToView>().Last().Payload);
            Assert.True(_unit.Patients.TestInMemory(result.Id));
            // 226.8 is the same Black And Hyatt MEP figure the data service tests expect for a
            // 40-year-old man.
            Assert.Equal(226.8, result.Predicted, 6);
            Assert.True(result.IsBestTest);
        }

        [Fact]
        public void LoadTestReadsAStoredTestAndReportsAMissingOne()
        {
            TestResults started = StartTest(TestType.MIP).Result;

            var stored = LoadTest(started.Id);
            // Id + 1 names an empty slot, which the load reports both to the callback and as a
            // snackbar.
            var missing = LoadTest(started.Id + 1);

            Assert.True(stored.Done);
            Assert.Equal(started.data.Select(p => p.Data), stored.Result.data.Select(p => p.Data));
            // MIP samples come back at or below zero.
            Assert.True(stored.Result.data.Max(p => p.Data) <= 0);
            Assert.False(missing.Done);
            Assert.Null(missing.Result);
            Assert.Equal("Unable to load test, no test at that index.", missing.Error.Message);
            Assert.Contains("Unable to load test, no test at that index.", Program.Snackbars(_unit.Main));
        }

        [Fact]
        public void LoadAllReadsEveryStoredTestAndEnablesStartAgain()
        {
            StartTest(TestType.MIP);
            // Fills slots 2 to 10 so all ten hold a test; memory is then emptied so only the
            // load-all can mark buttons loaded.
            for (int slot = 2; slot <= 10; slot++)
                Program.Answer<bool>(answer => _unit.Service.StartTest(TestType.MIP, Set, false, false, (done, result, error) => answer(done)));
            _unit.Patients.DeleteTestResults(error => { });
            USBControlViewModel usbControl;
            try
            {
                usbControl = LoadAll();
            }
            finally
            {
                // Empties the unit even on failure, so later tests start with no stored tests.
                DeleteAll();
            }

            Assert.Equal(Enumerable.Range(1, 10), usbControl.TestButtonList.Where(b => b.IsLoaded).Select(b => b.TestId));
        }

        [Fact]
        public void LoadAllWithNoStoredTestReportsItAndEnablesStartAgain()
        {
            DeleteAll();
            Program.Snackbars(_unit.Main);

            // With nothing stored, exactly one snackbar is expected and no button ends loaded.
            USBControlViewModel usbControl = LoadAll();

            Assert.Equal(new object[] { "Unable to load test, no test at that index." }, Program.Snackbars(_unit.Main));
            Assert.DoesNotContain(usbControl.TestButtonList, b => b.IsLoaded);
        }

        [Fact]
        public void DeleteAllTestsClearsTheResultsHeldInMemoryAndEnablesStartAgain()
        {
            StartTest(TestType.MEP);
            Assert.True(_unit.Patients.TestsInMemoryCount() > 0);
            // Built with false, the non-download choice; the delete is observed through
            // PropertyChanged, so the test waits on that event.
            USBControlViewModel usbControl = new USBControlViewModel(_unit.Service, _unit.Patients, Program.Get<IUnitService>(), false);
            TaskCompletionSource<bool> startEnabled = new TaskCompletionSource<bool>();
            usbControl.PropertyChanged += (sender, e) =>
            {
                // TrySetResult tolerates the property turning true more than once.
                if (e.PropertyName == nameof(usbControl.StartLoadBtnEnabled) && usbControl.StartLoadBtnEnabled) startEnabled.TrySetResult(true);
            };

            usbControl.DeleteAllTestsCommand.Execute(null);

            Assert.True(startEnabled.Task.Wait(TimeSpan.FromSeconds(20)), "start stays disabled");
            Assert.Equal(0, _unit.Patients.TestsInMemoryCount());
            Assert.Contains("Test records deleted.", Program.Snackbars(_unit.Main));
            // The unit holds no test 1 afterwards.
            Assert.False(LoadTest(1).Done);
        }
    }
}
