/*
 * Holds a patient's details and test results, and implements the error-notification interface
 * without reporting property errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace CoCheckApp.Model
{
    public class PatientData : INotifyDataErrorInfo
    {
        #region Konstructori
        /// <summary>
        /// A new instance starts with DoB set to the current time and an empty, non-null
        /// TestResults list.
        /// </summary>
        public PatientData()
        {
            DoB = DateTime.Now;
            TestResults = new List<TestResults>();
        }
        #endregion

        #region Lauki
        public string ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public DateTime DoB { get; set; }
        /// <summary>
        /// Age is stored on its own and is not derived from DoB here.
        /// </summary>
        public int Age { get; set; }
        public int Height { get; set; }
        public int Weight { get; set; }
        public string SmokingInfo { get; set; }
        public string DoctorName { get; set; }
        public string Organisation { get; set; }
        public List<TestResults> TestResults { get; set; }
        #endregion

        #region INotifyDataErrorInfo metodes

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Returns null for every property name. HasErrors is a separate settable flag.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return null;
        }

        public bool HasErrors { get; set; }
        #endregion
    }
}
