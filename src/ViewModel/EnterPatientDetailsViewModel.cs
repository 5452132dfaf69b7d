/*
 * Backs the patient details form. The constructor loads the current PatientData from the patient
 * data service and fills in the doctor name and organisation from a JSON config file in the user's
 * documents folder. SaveDetails checks the required fields, computes the age and sends the
 * new-patient status and navigation messages. It then writes the doctor and organisation back to
 * the same file, so the next form starts with them.
 */
using CoCheckApp.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace CoCheckApp.ViewModel
{
    /// <summary>
    /// Holds the two fields that are kept between sessions as JSON in config.info.
    /// </summary>
    public class SaveDetailsModel
    {
        public string DoctorName { get; set; }
        public string Organisation { get; set; }
    }

    public class EnterPatientDetailsViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        private IPatientDataService _patientDataService;
        private IUnitService _unitService;
        private PatientData _patientData;
        private Visibility _errorMessageVisibility = Visibility.Collapsed;
        private bool _isNewPatient = false;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public Visibility ErrorMessageVisibility
        {
            get
            {
                return _errorMessageVisibility;
            }
            set
            {
                Set(ref _errorMessageVisibility, value);
            }
        }

        public PatientData PatientData
        {
            get
            {
                return _patientData;
            }
            set
            {
                Set(ref _patientData, value);
            }
        }

        public ICommand SaveDetailsCommand { get; set; }


        public EnterPatientDetailsViewModel(bool isNewPatient, IPatientDataService patientDataService, IUnitService unitService)
        {
            System.Console.WriteLine("ENTER PATIENT DETAILS VIEW MODEL CREATED");
            _isNewPatient = isNewPatient;
            _patientDataService = patientDataService;
            _unitService = unitService;
            // When the service reports an error, PatientData is left as it was and the form has no
            // patient record from the service to bind.
            _patientDataService.GetData((item, error) =>
            {
                if (error != null)
                {
                    return;
                }
                PatientData = item;
            });
            SaveDetailsCommand = new RelayCommand(SaveDetails);

            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\/RPCheck\config.info"))
            {
                FileStream fs = File.OpenRead(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\RPCheck\config.info");
                byte[] b = new byte[fs.Length];
                fs.Read(b, 0, (int)fs.Length);
                fs.Close();
                // The file is read as UTF-8, which matches how SaveDetails writes it.
                string result = System.Text.Encoding.UTF8.GetString(b);
                SaveDetailsModel saveDetails = JsonConvert.DeserializeObject<SaveDetailsModel>(result);
                // Only the doctor name and organisation are restored; the other patient fields
                // keep the values from the service.
                PatientData.DoctorName = saveDetails.DoctorName;
                PatientData.Organisation = saveDetails.Organisation;
            }
        }

        public bool HasErrors { get; set; }

        public void SaveDetails()
        {
            // Every check runs. Any empty text field, a weight or height of zero, or a birth date
            // of today or later marks the form invalid.
            bool error = false;

            if (string.IsNullOrEmpty(_patientData.ID))
                error = true;
            if (string.IsNullOrEmpty(_patientData.FirstName))
                error = true;
            if (string.IsNullOrEmpty(_patientData.LastName))
                error = true;
            if (_patientData.Weight == 0)
                error = true;
            if (_patientData.Height == 0)
                error = true;
            if (string.IsNullOrEmpty(_patientData.SmokingInfo))
                error = true;
            if (string.IsNullOrEmpty(_patientData.Gender))
                error = true;
            if (_patientData.DoB >= DateTime.Now.Date)
                error = true;
            if (string.IsNullOrEmpty(_patientData.DoctorName))
                error = true;
            if (string.IsNullOrEmpty(_patientData.Organisation))
                error = true;

            // An invalid form shows the error message and stops before anything is sent or written
            // to disk.
            if (error)
            {
                ErrorMessageVisibility = Visibility.Visible;
                return;
            }

            ErrorMessageVisibility = Visibility.Collapsed;
            // Age is found by adding the time elapsed since birth to the first day of year 1 and
            // subtracting one from the resulting year; 30 years and 2 months of elapsed time lands
            // in year 31, which gives an age of 30.
            TimeSpan timeSpan = System.DateTime.Now - _patientData.DoB;
            DateTime dateTime = new DateTime(1, 1, 1);
            _patientData.Age = ((dateTime + timeSpan).Year - 1);

                // A new patient is reported only when the unit service returns unit data. It then
                // goes to ExistingTestCheck if the unit holds tests, and otherwise straight to
                // USBControl for new tests. An existing patient gets only the status message.
                if (_isNewPatient)
                {
                    if(_unitService.GetUnitData() != null)
                    {
                        Messenger.Default.Send(new MessageObject { Id = (int)EnumUtilities.MsgObjectMsg.NewPatientStatus, Payload = true });
                        if (_unitService.GetUnitData().TestCount > 0)
                            Messenger.Default.Send(new NavigateToView { Id = (int)EnumUtilities.NavigateMessage.ViewChange, ToView = "ExistingTestCheck" });
                        else
                            Messenger.Default.Send(new NavigateToView { Id = (int)EnumUtilities.NavigateMessage.ViewChange, ToView = "USBControl", Payload = false });
                    }
                } else
                    Messenger.Default.Send(new MessageObject { Id = (int)EnumUtilities.MsgObjectMsg.NewPatientStatus, Payload = true });
            SaveDetailsModel saveDetails = new SaveDetailsModel() { DoctorName = PatientData.DoctorName, Organisation = PatientData.Organisation };
            string json = JsonConvert.SerializeObject(saveDetails);
            Byte[] bytes = Encoding.UTF8.GetBytes(json);
            // The folder is created first because File.Create fails when the directory is missing;
            // File.Create then replaces any earlier config.info.
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\RPCheck"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\RPCheck");
            }
            FileStream fs = System.IO.File.Create(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\RPCheck\config.info");
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
        }

        public override void Cleanup()
        {
            System.Console.WriteLine("ENTER PATIENT DETAILS VIEW MODEL CLEARED");
            base.Cleanup();
        }

        /// <summary>
        /// Reports no per-property errors; a failed validation is shown only through the
        /// ErrorMessageVisibility that SaveDetails sets.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return null;
        }
    }
}
