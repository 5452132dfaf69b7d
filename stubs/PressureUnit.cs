// Stand-in for the respiratory pressure meter, a device: it serves the unit's line protocol on a
// serial port name, one ASCII line a command and one a reply. It holds up to ten tests of its
// current type, makes each new test's samples from a simple pressure curve, and works out the
// test's figures from those samples.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace RPCheck.Stubs
{
    /// <summary>
    /// Commands and replies:
    /// ID gives OK,firmware,battery,type,count. TYPE,type,delete sets the test type, deleting the
    /// stored tests when delete is 1. START runs a test and LOAD,id reads a stored one; both give
    /// OK,id,type,sampleCount,testLength,peakPosition,peak,average,averageStart,averageFinish,
    /// mrpd,mrpdStart,mrpdFinish,mrr,mrrStart,mrrFinish,passed,bestId, ten in-range flags for ids
    /// 1 to 10, then the samples. DELALL deletes every test and DEL,id one. An error is ERR, then
    /// BUSY, FULL, FAIL, NOINDEX, NOTEST or RANGE.
    /// </summary>
    public sealed class PressureUnit : IDisposable
    {
        public const int SamplesPerSecond = 25;
        private const int Slots = 10;
        private const int SlopeWindow = 3;
        private const string FirmwareVersion = "1.0.0";
        private const string BatteryVoltage = "3.7";

        private readonly SerialPort _port;
        private readonly Thread _thread;
        private readonly Random _random = new Random(1);
        private readonly double[][] _tests = new double[Slots][];
        private readonly string[] _testTypes = new string[Slots];
        private string _testType = "MIP";
        private volatile bool _running = true;

        public PressureUnit(string portName)
        {
            _port = new SerialPort(portName, 115200) { ReadTimeout = 200, NewLine = "\n" };
            _port.Open();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _running = false;
            _thread.Join();
            _port.Close();
        }

        private void Serve()
        {
            while (_running)
            {
                string line;
                try
                {
                    line = _port.ReadLine();
                }
                catch (TimeoutException)
                {
                    continue;
                }
                _port.WriteLine(Answer(line.Trim().Split(',')));
            }
        }

        private string Answer(string[] command)
        {
            switch (command[0])
            {
                case "ID":
                    return string.Join(",", "OK", FirmwareVersion, BatteryVoltage, _testType, _tests.Count(t => t != null));
                case "TYPE":
                    if (command.Length < 3 || !new[] { "MIP", "MEP", "SNIP" }.Contains(command[1])) return "ERR,FAIL";
                    _testType = command[1];
                    if (command[2] == "1") Clear();
                    return "OK";
                case "START":
                    int free = Array.IndexOf(_tests, null);
                    if (free < 0) return "ERR,FULL";
                    _tests[free] = Curve(_testType);
                    _testTypes[free] = _testType;
                    return Result(free);
                case "LOAD":
                case "DEL":
                    if (command.Length < 2 || !int.TryParse(command[1], out int id)) return "ERR,NOINDEX";
                    if (id < 1 || id > Slots) return "ERR,RANGE";
                    if (_tests[id - 1] == null) return "ERR,NOTEST";
                    if (command[0] == "LOAD") return Result(id - 1);
                    _tests[id - 1] = null;
                    return "OK";
                case "DELALL":
                    Clear();
                    return "OK";
                default:
                    return "ERR,FAIL";
            }
        }

        private void Clear()
        {
            Array.Clear(_tests, 0, Slots);
        }

        /// <summary>
        /// Rise, plateau and release, with a still lead and tail; below zero for MIP. Peak and
        /// plateau length vary from test to test.
        /// </summary>
        private double[] Curve(string type)
        {
            double peak = (type == "MEP" ? 140 : type == "SNIP" ? 90 : 100) * (0.8 + 0.3 * _random.NextDouble());
            double rise = type == "SNIP" ? 0.12 : 0.4;
            double plateau = type == "SNIP" ? 0.04 : 1.4 + _random.NextDouble();
            double release = 0.4;
            double lead = 0.2;
            double length = lead + rise + plateau + release + 0.3;
            double sign = type == "MIP" ? -1 : 1;

            double[] samples = new double[(int)(length * SamplesPerSecond)];
            for (int i = 0; i < samples.Length; i++)
            {
                double t = (double)i / SamplesPerSecond - lead;
                double level;
                if (t < 0) level = 0;
                else if (t < rise) level = (1 - Math.Cos(Math.PI * t / rise)) / 2;
                else if (t < rise + plateau) level = 0.97 + 0.03 * Math.Sin(7 * t);
                else if (t < rise + plateau + release) level = (0.97 + 0.03 * Math.Sin(7 * (rise + plateau))) * (1 + Math.Cos(Math.PI * (t - rise - plateau) / release)) / 2;
                else level = 0;
                samples[i] = Math.Round(sign * peak * level, 1);
            }
            return samples;
        }

        private string Result(int slot)
        {
            double[] samples = _tests[slot];
            double[] size = samples.Select(Math.Abs).ToArray();
            int window = Math.Min(SamplesPerSecond, size.Length);

            double[] averages = _tests.Select(t => t == null ? 0 : Average(t)).ToArray();
            int best = Array.IndexOf(averages, averages.Max());
            int[] inRange = averages.Select(a => a > 0 && a >= 0.9 * averages[best] ? 1 : 0).ToArray();

            int peakAt = Array.IndexOf(size, size.Max());
            int averageAt = BestStart(size.Length - window + 1, i => size.Skip(i).Take(window).Average());
            int riseAt = BestStart(size.Length - SlopeWindow, i => size[i + SlopeWindow] - size[i]);
            int fallAt = BestStart(size.Length - SlopeWindow, i => size[i] - size[i + SlopeWindow]);
            double slopeTime = (double)SlopeWindow / SamplesPerSecond;

            List<object> fields = new List<object>
            {
                "OK", slot + 1, _testTypes[slot], samples.Length, (double)samples.Length / SamplesPerSecond,
                peakAt, size[peakAt],
                averages[slot], averageAt, averageAt + window - 1,
                (size[riseAt + SlopeWindow] - size[riseAt]) / slopeTime, riseAt, riseAt + SlopeWindow,
                (size[fallAt] - size[fallAt + SlopeWindow]) / slopeTime, fallAt, fallAt + SlopeWindow,
                inRange.Sum(), best + 1
            };
            fields.AddRange(inRange.Cast<object>());
            fields.AddRange(samples.Cast<object>());
            return string.Join(",", fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The best one-second average of the pressure's size.
        /// </summary>
        private static double Average(double[] samples)
        {
            double[] size = samples.Select(Math.Abs).ToArray();
            int window = Math.Min(SamplesPerSecond, size.Length);
            return Enumerable.Range(0, size.Length - window + 1).Max(i => size.Skip(i).Take(window).Average());
        }

        private static int BestStart(int count, Func<int, double> score)
        {
            return Enumerable.Range(0, count).OrderByDescending(score).First();
        }
    }
}
