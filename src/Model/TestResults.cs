/*
 * Holds one pressure test's results as a change-notifying object for data binding: identity and
 * firmware, test type and sub-type, peak and average pressure with their sample ranges, MRPD and
 * MRR with their ranges, predicted values, best-test and in-range marks, the sample points and a
 * deleted flag. Every setter goes through MvvmLight's Set, which stores the value and raises
 * PropertyChanged only when it differs from the old one. The class computes nothing itself;
 * callers fill every value in.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;

namespace CoCheckApp.Model
{
    public class TestResults : ObservableObject
    {
        /// <summary>
        /// Backing fields; write them only through their properties, since assigning a field
        /// directly skips PropertyChanged and bound views stay stale.
        /// </summary>
        private int _id;
        private string _firmwareVersion;
        private TestType _testType;
        private string _subTestType;
        private int _sampleCount;
        private double _testLength;
        private double _peakSamplePosition;
        private double _peakPressure;
        private double _averagePressure;
        private int _averagePressureStartSamplePos;
        private int _averagePressureFinishSamplePos;
        private double _precentageOfBestValue;
        private double _MRPD;
        private int _MRPDStartSamplePos;
        private int _MRPDFinishSamplePos;
        private double _MRR;
        private int _MRRStartSamplePos;
        private int _MRRFinishSamplePos;
        private bool _isBestTest;
        private double _minPredicted;
        private double _predicted;
        private double _maxPredicted;
        private double _predictedPercentage;
        private List<TestResultPoint> _data;
        private bool _inRange;
        private List<int> _testsInRange;
        private int _numberOftestPassed;
        private int _bestTestId;

        /// <summary>
        /// Set compares with the default equality comparer, so assigning 5 to an Id already 5
        /// raises no event, while going from 5 to 6 raises one event named Id.
        /// </summary>
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                Set(ref _id, value);
            }
        }
        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                Set(ref _firmwareVersion, value);
            }
        }
        /// <summary>
        /// Not assigned in the constructor, so a new result reports MIP, the enum's first member,
        /// rather than UNKNOWN until a caller sets it.
        /// </summary>
        public TestType TestType
        {
            get
            {
                return _testType;
            }
            set
            {
                Set(ref _testType, value);
            }
        }
        /// <summary>
        /// Null on a new instance; nothing here checks it against the sub-type enums.
        /// </summary>
        public string SubTestType
        {
            get
            {
                return _subTestType;
            }
            set
            {
                Set(ref _subTestType, value);
            }
        }
        public int SampleCount
        {
            get
            {
                return _sampleCount;
            }
            set
            {
                Set(ref _sampleCount, value);
            }
        }
        public double TestLength
        {
            get
            {
                return _testLength;
            }
            set
            {
                Set(ref _testLength, value);
            }
        }
        public double PeakSamplePosition
        {
            get
            {
                return _peakSamplePosition;
            }
            set
            {
                Set(ref _peakSamplePosition, value);
            }
        }
        public double PeakPressure
        {
            get
            {
                return _peakPressure;
            }
            set
            {
                Set(ref _peakPressure, value);
            }
        }
        public double AveragePressure
        {
            get
            {
                return _averagePressure;
            }
            set
            {
                Set(ref _averagePressure, value);
            }
        }
        /// <summary>
        /// Start and finish are separate values; nothing keeps start at or below finish, and both
        /// are 0 until set.
        /// </summary>
        public int AveragePressureStartSamplePos
        {
            get
            {
                return _averagePressureStartSamplePos;
            }
            set
            {
                Set(ref _averagePressureStartSamplePos, value);
            }
        }
        public int AveragePressureFinishSamplePos
        {
            get
            {
                return _averagePressureFinishSamplePos;
            }
            set
            {
                Set(ref _averagePressureFinishSamplePos, value);
            }
        }
        /// <summary>
        /// Backed by _precentageOfBestValue, whose spelling differs from the property name; search
        /// by that field name when tracing writes.
        /// </summary>
        public double PercentageOfBestValue
        {
            get
            {
                return _precentageOfBestValue;
            }
            set
            {
                Set(ref _precentageOfBestValue, value);
            }
        }
        /// <summary>
        /// MRPD and MRR each pair a value with start and finish sample positions, set independently
        /// like the average-pressure range.
        /// </summary>
        public double MRPD
        {
            get
            {
                return _MRPD;
            }
            set
            {
                Set(ref _MRPD, value);
            }
        }
        public int MRPDStartSamplePos
        {
            get
            {
                return _MRPDStartSamplePos;
            }
            set
            {
                Set(ref _MRPDStartSamplePos, value);
            }
        }
        public int MRPDFinishSamplePos
        {
            get
            {
                return _MRPDFinishSamplePos;
            }
            set
            {
                Set(ref _MRPDFinishSamplePos, value);
            }
        }
        public double MRR
        {
            get
            {
                return _MRR;
            }
            set
            {
                Set(ref _MRR, value);
            }
        }
        public int MRRStartSamplePos
        {
            get
            {
                return _MRRStartSamplePos;
            }
            set
            {
                Set(ref _MRRStartSamplePos, value);
            }
        }
        public int MRRFinishSamplePos
        {
            get
            {
                return _MRRFinishSamplePos;
            }
            set
            {
                Set(ref _MRRFinishSamplePos, value);
            }
        }

        /// <summary>
        /// IsBestTest and BestTestId are separate fields; setting one does not update the other, so
        /// callers keep them consistent.
        /// </summary>
        public bool IsBestTest
        {
            get
            {
                return _isBestTest;
            }
            set
            {
                Set(ref _isBestTest, value);
            }
        }

        /// <summary>
        /// MinPredicted, Predicted and MaxPredicted are stored as given, with no check that min is
        /// at most max or that PredictedPercentage matches them.
        /// </summary>
        public double MinPredicted
        {
            get
            {
                return _minPredicted;
            }
            set
            {
                Set(ref _minPredicted, value);
            }
        }
        public double Predicted
        {
            get
            {
                return _predicted;
            }
            set
            {
                Set(ref _predicted, value);
            }
        }
        public double MaxPredicted
        {
            get
            {
                return _maxPredicted;
            }
            set
            {
                Set(ref _maxPredicted, value);
            }
        }
        public double PredictedPercentage
        {
            get
            {
                return _predictedPercentage;
            }
            set
            {
                Set(ref _predictedPercentage, value);
            }
        }
        /// <summary>
        /// Bindings must use the lowercase name data. Set compares list references only, so adding
        /// points to the existing list raises no PropertyChanged; assign a new list to notify. Null
        /// until assigned.
        /// </summary>
        public List<TestResultPoint> data
        {
            get
            {
                return _data;
            }
            set
            {
                Set(ref _data, value);
            }
        }
        /// <summary>
        /// Stored apart from TestsInRange; neither updates the other.
        /// </summary>
        public bool InRange
        {
            get
            {
                return _inRange;
            }
            set
            {
                Set(ref _inRange, value);
            }
        }
        /// <summary>
        /// Same reference rule as data: changing the list's contents raises nothing; null on a new
        /// instance.
        /// </summary>
        public List<int> TestsInRange
        {
            get
            {
                return _testsInRange;
            }
            set
            {
                Set(ref _testsInRange, value);
            }
        }
        /// <summary>
        /// Backed by _numberOftestPassed; no link to the size of TestsInRange is kept here.
        /// </summary>
        public int NumberOfTestPassed
        {
            get
            {
                return _numberOftestPassed;
            }
            set
            {
                Set(ref _numberOftestPassed, value);
            }
        }

        public int BestTestId
        {
            get
            {
                return _bestTestId;
            }
            set
            {
                Set(ref _bestTestId, value);
            }
        }

        /// <summary>
        /// Declared after the other properties but notifies the same way through IsDeleted.
        /// </summary>
        private bool _isDeleted;

        /// <summary>
        /// Empty, so every field keeps its default: numbers 0, flags false, strings and lists null,
        /// TestType MIP.
        /// </summary>
        public TestResults()
        {

        }

        /// <summary>
        /// Expression-bodied form of the same Set pattern; marking true twice in a row raises
        /// PropertyChanged once.
        /// </summary>
        public bool IsDeleted { get => _isDeleted; set => Set(ref _isDeleted, value); }
    }
}
