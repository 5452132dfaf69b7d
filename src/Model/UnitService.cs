/*
 * Holds a single UnitData object whose battery voltage, firmware version, test type and test count
 * raise PropertyChanged when changed, and a service that stores and hands back that one object by
 * reference.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace CoCheckApp.Model
{
    public class UnitData : ObservableObject
    {
        private double _batteryVoltage;
        private string _firmwareVersion;
        private TestType _testType;
        private int _testCount;

        public double BatteryVoltage
        {
            get
            {
                return _batteryVoltage;
            }
            set
            {
                Set(ref _batteryVoltage, value);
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
        public int TestCount
        {
            get
            {
                return _testCount;
            }
            set
            {
                Set(ref _testCount, value);
            }
        }
    }

    public class UnitService : IUnitService
    {
        private UnitData _unitData;

        /// <summary>
        /// Returns null until SetUnitData has been called; afterwards returns the same instance
        /// last set, so edits made through it reach every holder.
        /// </summary>
        public UnitData GetUnitData()
        {
            return _unitData;
        }

        /// <summary>
        /// Replaces the stored reference; passing null clears it, and the previous object is left
        /// unchanged.
        /// </summary>
        public void SetUnitData(UnitData data)
        {
            _unitData = data;
        }
    }
}
