/*
 * Each command method goes through Run, so every command shares one port and one stored unit
 * description, and no two commands overlap. Connect has to come first. Send refuses to write until
 * _port is open, and StartTest and ToTestResults read the UnitData that Connect stores through
 * IUnitService. A test reply passes from Send to ToTestResults, and Deliver then broadcasts it on
 * the Messenger. Any failure along the way goes through Report, which turns a unit error code into
 * localized snackbar text before the callback receives it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using CoCheckApp.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace CoCheckApp.Model
{
    /// <summary>
    /// Talks to the unit over its serial port, one ASCII line a command and one a reply. Calls run
    /// one at a time off the caller's thread, in the order they were made, and their messages and
    /// callbacks go out from there.
    /// </summary>
    public class SerialPortService : ISerialPortService
    {
        private const int BaudRate = 115200;
        private const int ProbeTimeout = 1000;
        /// <summary>
        /// This becomes the read timeout only after a unit has answered ID. WriteTimeout stays at
        /// ProbeTimeout.
        /// </summary>
        private const int ReplyTimeout = 30000;

        // The reply to START or LOAD: OK, then these fields, ten in-range flags and the samples.
        private const int IdField = 1, TypeField = 2, SampleCountField = 3, TestLengthField = 4, PeakPositionField = 5, PeakField = 6,
            AverageField = 7, AverageStartField = 8, AverageFinishField = 9, MRPDField = 10, MRPDStartField = 11, MRPDFinishField = 12,
            MRRField = 13, MRRStartField = 14, MRRFinishField = 15, PassedField = 16, BestTestField = 17, InRangeField = 18, SampleField = 28;

        /// <summary>
        /// Maps the code after ERR to a localization key. StartTest also uses this table for its
        /// TYPE step. Any code not listed falls back to the otherError key the caller passes to
        /// Report.
        /// </summary>
        private static readonly Dictionary<string, string> StartErrors = new Dictionary<string, string>
        {
            { "FULL", "msgUnableToStartTestMemoryIsFull" },
            { "FAIL", "msgTestFailedPleaseRetry" }
        };
        private static readonly Dictionary<string, string> LoadErrors = new Dictionary<string, string>
        {
            { "NOINDEX", "msgUnableToLoadTestNoIndexWasSent" },
            { "NOTEST", "msgUnableToLoadTestNoTestAtThatIndex" },
            { "RANGE", "msgUnableToLoadTestTestIsOutOfRange" }
        };

        private readonly IUnitService _unitService;
        private readonly object _queueLock = new object();
        /// <summary>
        /// This is the tail of the command chain. Each Run appends a continuation, so a command
        /// starts only after the previous one has ended, whether that one finished or threw. It
        /// starts as a completed task, so the first command runs at once.
        /// </summary>
        private Task _queue = Task.FromResult(true);
        private SerialPort _port;

        public SerialPortService(IUnitService unitService)
        {
            _unitService = unitService;
        }

        public SerialPort Port => _port;

        public bool IsOpen()
        {
            return _port != null && _port.IsOpen;
        }

        /// <summary>
        /// Finds the unit by its answer to ID on the port that the setting PortName names, or else
        /// on each port of this machine.
        /// </summary>
        public void Connect(Action<SerialPort, Exception> callback)
        {
            Run(() =>
            {
                // Closing an earlier port first frees its name, so the probe below can open the
                // same port again.
                _port?.Close();
                _port = null;
                string portName = ConfigurationManager.AppSettings["PortName"];
                // An empty or missing PortName setting means every port name the system lists is
                // tried in turn. The first port that answers ID properly is kept.
                foreach (string name in string.IsNullOrEmpty(portName) ? SerialPort.GetPortNames() : new[] { portName })
                {
                    SerialPort port = new SerialPort(name, BaudRate) { ReadTimeout = ProbeTimeout, WriteTimeout = ProbeTimeout, NewLine = "\n" };
                    try
                    {
                        port.Open();
                        // _port is set before Send because Send only writes to an open _port. On
                        // any failure the catch closes it and resets _port, so the next name
                        // starts clean.
                        _port = port;
                        string[] unit = Send("ID");
                        // A short reply, or a field that does not parse, throws here and counts as
                        // no unit on this port. For example, in OK,1.0.0,3.7,XYZ,2 the field XYZ
                        // is no TestType.
                        _unitService.SetUnitData(new UnitData
                        {
                            FirmwareVersion = unit[1],
                            BatteryVoltage = Number(unit[2]),
                            TestType = (TestType)Enum.Parse(typeof(TestType), unit[3]),
                            TestCount = int.Parse(unit[4])
                        });
                        port.ReadTimeout = ReplyTimeout;
                        break;
                    }
                    catch (Exception)
                    {
                        port.Close();
                        _port = null;
                    }
                }

                // The callback runs once whether or not a unit was found, and it runs on the
                // queue's thread, not the caller's.
                if (_port == null) callback(null, new IOException(Localized("msgNoUnitConnected")));
                else callback(_port, null);
            });
        }

        public void Disconnect(Action<SerialPort, Exception> callback)
        {
            Run(() =>
            {
                if (!IsOpen())
                {
                    callback(null, new IOException(Localized("msgNoUnitConnected")));
                    return;
                }
                // _port is kept, closed, so Port still returns it and IsOpen reports false. A
                // later Connect replaces it.
                _port.Close();
                callback(_port, null);
            });
        }

        public void StartTest(TestType testType, string testSubType, bool newTestType, bool deleteOldTests, Action<bool, TestResults, Exception> callback)
        {
            Run(() => Deliver(() =>
            {
                if (newTestType)
                {
                    // Deliver wraps this whole sequence, so a failing TYPE stops before START and
                    // is reported like a START failure. For example, ERR,FAIL to TYPE shows the
                    // msgTestFailedPleaseRetry text. The cached test type changes only after TYPE
                    // has answered OK.
                    Send(string.Format("TYPE,{0},{1}", testType, deleteOldTests ? 1 : 0));
                    _unitService.GetUnitData().TestType = testType;
                }
                // The test screen and the starting text go out before START is written. A failed
                // START still leaves them sent. Receivers get these messages on the queue's
                // thread.
                Messenger.Default.Send(new NavigateToView { Id = (int)EnumUtilities.NavigateMessage.ViewChange, ToView = "TestScreen" });
                Messenger.Default.Send(Localized("msgStartingTest"));
                return Send("START");
            }, testSubType, callback, StartErrors, "msgUnableToStartTest"));
        }

        public void LoadTest(int testId, string testSubType, Action<bool, TestResults, Exception> callback)
        {
            // Only the LOAD reply is parsed here. Codes outside LoadErrors fall back to
            // msgUnableToLoadTestUnitIsBusy.
            Run(() => Deliver(() => Send("LOAD," + testId), testSubType, callback, LoadErrors, "msgUnableToLoadTestUnitIsBusy"));
        }

        public void DeleteAllTests(Action<bool, Exception> callback)
        {
            Run(() =>
            {
                try
                {
                    Send("DELALL");
                    // Id 5 clears the results held in memory and Id 6 closes the results pane.
                    Messenger.Default.Send(new MessageObject { Id = 5 });
                    Messenger.Default.Send(new MessageObject { Id = 6 });
                    // This confirmation is reached only after DELALL has answered OK, because Send
                    // throws on anything else.
                    Messenger.Default.Send(new SnackbarQueueObject { Content = Localized("msgTestRecordsDeleted"), Promote = true });
                }
                catch (Exception ex)
                {
                    // An empty table sends every failure, unit error or not, to the one fallback
                    // text.
                    callback(false, Report(ex, new Dictionary<string, string>(), "msgUnableToDeleteTestUnitIsBusy"));
                    return;
                }
                callback(true, null);
            });
        }

        public void DeleteTest(int testId, Action<bool, Exception> callback)
        {
            Run(() =>
            {
                try
                {
                    Send("DEL," + testId);
                }
                catch (Exception ex)
                {
                    // Here the exception goes back as thrown, with no snackbar and no localized
                    // text. An ERR reply arrives as the private UnitErrorException carrying the
                    // unit's code.
                    callback(false, ex);
                    return;
                }
                callback(true, null);
            });
        }

        private void Run(Action work)
        {
            lock (_queueLock)
            {
                // TaskScheduler.Default keeps the work off the caller's context, even when Run is
                // called from the UI thread. The lock stops two callers from both continuing the
                // same tail, which would let their commands run at once.
                _queue = _queue.ContinueWith(done => work(), TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Sends the command and returns the fields of an OK reply. An ERR reply throws a
        /// UnitErrorException with the unit's code.
        /// </summary>
        private string[] Send(string command)
        {
            // Checked on every command, so a command queued before Connect or after Disconnect
            // fails with the no-unit text.
            if (!IsOpen()) throw new IOException(Localized("msgNoUnitConnected"));

            string[] fields = null;
            // The lambda splits the reply line into fields, which the switch below returns, and
            // classifies the reply by its first field. OK,5 counts as OK, ERR,FULL as ERROR, and
            // anything else as UNKNOWN. Trim drops a trailing carriage return that ReadLine leaves
            // when a line ends in CR LF.
            USBCommand usbCommand = new USBCommand(command, reply =>
            {
                fields = reply.Trim().Split(',');
                return fields[0] == "OK" ? PacketResponse.OK : fields[0] == "ERR" ? PacketResponse.ERROR : PacketResponse.UNKNOWN;
            });

            _port.WriteLine(usbCommand.Command);
            switch (usbCommand.Callback(_port.ReadLine()))
            {
                case PacketResponse.OK:
                    return fields;
                case PacketResponse.ERROR:
                    // An ERR with no code gives an empty Code, which no error table holds, so
                    // Report uses the fallback text.
                    throw new UnitErrorException(fields.Length > 1 ? fields[1] : string.Empty);
                default:
                    throw new IOException("Unexpected reply to " + command);
            }
        }

        /// <summary>
        /// Turns the unit's reply into a result, saves it (MessageObject Id 0), opens it and calls
        /// back. Every failure calls back too.
        /// </summary>
        private void Deliver(Func<string[]> command, string testSubType, Action<bool, TestResults, Exception> callback, Dictionary<string, string> errors, string otherError)
        {
            TestResults result;
            try
            {
                result = ToTestResults(command(), testSubType);
                // The whole result goes out in this message. The navigation after it carries only
                // result.Id. A receiver that throws here also lands in the catch and is reported
                // with the command's error text.
                Messenger.Default.Send(new MessageObject { Id = 0, Payload = result });
                Messenger.Default.Send(new NavigateToView { Id = (int)EnumUtilities.NavigateMessage.ViewChange, ToView = "ResultsScreen", Payload = result.Id });
            }
            catch (Exception ex)
            {
                callback(false, null, Report(ex, errors, otherError));
                return;
            }
            // Kept outside the try, so an exception thrown by the callback is not reported as a
            // failed command, and the callback is not called a second time.
            callback(true, result, null);
        }

        private TestResults ToTestResults(string[] fields, string testSubType)
        {
            // A missing fixed field throws IndexOutOfRangeException. If fewer samples follow than
            // sampleCount says, the list is just shorter, because Skip and Take stop at the end.
            int sampleCount = int.Parse(fields[SampleCountField]);
            // For example, with 50 samples over 2.0 seconds, sample 10 gets Interval 10 × 2.0 / 50
            // = 0.4. With a sampleCount of 0 there are no samples, so the division never runs.
            double testLength = Number(fields[TestLengthField]);
            return new TestResults
            {
                Id = int.Parse(fields[IdField]),
                FirmwareVersion = _unitService.GetUnitData()?.FirmwareVersion,
                TestType = (TestType)Enum.Parse(typeof(TestType), fields[TypeField]),
                SubTestType = testSubType,
                SampleCount = sampleCount,
                TestLength = testLength,
                PeakSamplePosition = Number(fields[PeakPositionField]),
                PeakPressure = Number(fields[PeakField]),
                AveragePressure = Number(fields[AverageField]),
                AveragePressureStartSamplePos = int.Parse(fields[AverageStartField]),
                AveragePressureFinishSamplePos = int.Parse(fields[AverageFinishField]),
                MRPD = Number(fields[MRPDField]),
                MRPDStartSamplePos = int.Parse(fields[MRPDStartField]),
                MRPDFinishSamplePos = int.Parse(fields[MRPDFinishField]),
                MRR = Number(fields[MRRField]),
                MRRStartSamplePos = int.Parse(fields[MRRStartField]),
                MRRFinishSamplePos = int.Parse(fields[MRRFinishField]),
                NumberOfTestPassed = int.Parse(fields[PassedField]),
                BestTestId = int.Parse(fields[BestTestField]),
                TestsInRange = fields.Skip(InRangeField).Take(10).Select(int.Parse).ToList(),
                // The samples are evenly spaced over the test, so each one's Interval is its
                // time in seconds from the start.
                data = fields.Skip(SampleField).Take(sampleCount)
                    .Select((value, i) => new TestResultPoint { Position = i, Interval = i * testLength / sampleCount, Data = Number(value) }).ToList()
            };
        }

        /// <summary>
        /// Shows the user the text for the unit's error code, or otherError's text for any other
        /// failure, and returns it as the exception for the callback.
        /// </summary>
        private static Exception Report(Exception error, Dictionary<string, string> errors, string otherError)
        {
            // A specific key is picked only for a UnitErrorException whose code is in the table.
            // For example, ERR,NOTEST to LOAD gives msgUnableToLoadTestNoTestAtThatIndex, while a
            // timeout or a parse error gives otherError.
            string key = error is UnitErrorException unitError && errors.TryGetValue(unitError.Code, out string known) ? known : otherError;
            string text = Localized(key);
            Messenger.Default.Send(new SnackbarQueueObject { Content = text, Promote = true });
            // The message is the localized text the user saw. The failure itself is kept as
            // InnerException.
            return new Exception(text, error);
        }

        private static string Localized(string key)
        {
            return LocalizationProvider.GetLocalizedValue<string>(key);
        }

        private static double Number(string value)
        {
            // The invariant culture keeps the dot as the decimal sign. Under a culture that uses a
            // decimal comma, "3.7" would otherwise not be read as 3.7.
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Private, so code outside this class meets it only as the InnerException of Report's
        /// result, or directly through DeleteTest's callback.
        /// </summary>
        private class UnitErrorException : Exception
        {
            public UnitErrorException(string code) : base("The unit answered ERR," + code)
            {
                Code = code;
            }

            public string Code { get; }
        }
    }
}
