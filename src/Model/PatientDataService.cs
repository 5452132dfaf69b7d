/*
 * Keeps one patient's data and that patient's test results in memory, and works out values from
 * them. GetData creates the PatientData on its first call. The other members read or change that
 * same object, so GetData has to run before them. SaveTestResults and UpdatePredictedValues set
 * the predicted pressure from the patient's age, sex, height or weight, chosen by test type and by
 * a subtype name that GetValueFromDescription maps to an enum value. Saving a result also resets
 * the in-range and best-test flags across the list, and the lookups by Id fill in each result's
 * percentage of the best test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;

namespace CoCheckApp.Model {
    public class PatientDataService : IPatientDataService {

        /// <summary>
        /// Created by GetNextTest on its first call; after that, every call returns this same
        /// instance.
        /// </summary>
        private TestResults NewTestResults;
        /// <summary>
        /// Created on the first GetData call. The other methods read its TestResults list directly,
        /// so GetData has to be called before them.
        /// </summary>
        private PatientData _patientData = null;
        public PatientDataService()
        {
            // Registers for every MessageObject sent through Messenger.Default, so ProcessMessage
            // runs for messages from anywhere in the app that use the default messenger.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessageObject>(this, ProcessMessage);
        }

        private void ProcessMessage(MessageObject msg)
        {
            Console.WriteLine("PATIENT DATA SERVICE PROCESSING MSG: " + msg.Id);
            // A message with Id 5 empties the result list in place; any other Id is only logged.
            if (msg.Id == 5) _patientData.TestResults.Clear();
        }

        /// <summary>
        /// Passes the caller the single PatientData instance, creating it on the first call. The
        /// exception argument is always null, and later calls get the same object.
        /// </summary>
        public void GetData(Action<PatientData, Exception> callback)
        {
            if (_patientData == null)
            {
                _patientData = new PatientData();
            }

            callback(_patientData, null);
        }

        /// <summary>
        /// Adds a new result with its predicted value and predicted percentage filled in, then
        /// resets the in-range and best-test flags for all stored results. A result whose Id is
        /// already stored is not added, but the flag passes below still run using that incoming
        /// result's data.
        /// </summary>
        public void SaveTestResults(TestResults testResult)
        {

            //Make sure this testResult is not already in our list
            if (_patientData.TestResults.FirstOrDefault(t => t.Id == testResult.Id) == null)
            {
                // Without a subtype no predicted value is computed, and the result is stored with
                // whatever Predicted value it already carries.
                if (testResult.SubTestType != null)
                {
                    switch (testResult.TestType)
                    {
                        case TestType.MEP:
                            // The subtype string is matched against the enum's Description
                            // attributes or field names; a string that matches nothing throws
                            // ArgumentException from GetValueFromDescription.
                            switch (PatientDataService.GetValueFromDescription<MepSubTestTypes>(testResult.SubTestType))
                            {
                                case MepSubTestTypes.Black_And_Hyatt:
                                    // Outside ages 20 to 73 this branch sets nothing, so Predicted
                                    // keeps its incoming value. Example: a male of 40 gets 268.0 -
                                    // 41.2 = 226.8.
                                    if (_patientData.Age >= 20 && _patientData.Age < 74)
                                    {
                                        if (_patientData.Gender == "Male")
                                        {
                                            testResult.Predicted = 268.0 - (1.03 * _patientData.Age);
                                        }
                                        else
                                        {
                                            testResult.Predicted = 170.0 - (0.53 * _patientData.Age);
                                        }
                                    }
                                    break;
                                case MepSubTestTypes.Wilson:
                                    // Ages 7 to 17 use one pair of equations and ages 18 and over
                                    // use another; under 7 sets nothing. Example: a girl of 10
                                    // gets 24.0 + 48.0 = 72.0.
                                    if (_patientData.Age >= 7 && _patientData.Age < 18)
                                    {
                                        if (_patientData.Gender == "Male")
                                        {
                                            testResult.Predicted = 35.0 + (5.5 * _patientData.Age);
                                        }
                                        else
                                        {
                                            testResult.Predicted = 24.0 + (4.8 * _patientData.Age);
                                        }
                                    }
                                    else if (_patientData.Age >= 18)
                                    {
                                        if (_patientData.Gender == "Male")
                                        {
                                            testResult.Predicted = 180.0 - (0.91 * _patientData.Age);
                                        }
                                        else
                                        {
                                            // For females aged 18 and over this equation uses
                                            // Height rather than Age.
                                            testResult.Predicted = 3.5 + (0.55 * _patientData.Height);
                                        }
                                    }
                                    break;
                            }
                            break;
                        case TestType.MIP:
                            switch(PatientDataService.GetValueFromDescription<MipSubTestTypes>(testResult.SubTestType)) {
                                case MipSubTestTypes.Black_And_Hyatt:
                                    // This set has no age bounds, so every age gets a value.
                                    // Example: a female of 60 gets 104.0 - 30.6 = 73.4.
                                    if (_patientData.Gender == "Male")
                                    {
                                        testResult.Predicted = 143.0 - (0.55 * _patientData.Age);
                                    }
                                    else
                                    {
                                        testResult.Predicted = 104.0 - (0.51 * _patientData.Age);
                                    }
                                    break;
                                case MipSubTestTypes.Wilson:
                                    if (_patientData.Age >= 7 && _patientData.Age < 18)
                                    {
                                        if (_patientData.Gender == "Male")
                                        {
                                            // The under-18 equations use Weight. Example: a boy
                                            // weighing 40 gets 44.5 + 30.0 = 74.5.
                                            testResult.Predicted = 44.5 + (0.75 * _patientData.Weight);
                                        }
                                        else
                                        {
                                            testResult.Predicted = 40.0 + (0.57 * _patientData.Weight);
                                        }
                                    }
                                    else if (_patientData.Age >= 18)
                                    {
                                        if (_patientData.Gender == "Male")
                                        {
                                            testResult.Predicted = 142.0 - (1.03 * _patientData.Age);
                                        }
                                        else
                                        {
                                            // Adult females use Height here, so a height of 160
                                            // gives -43.0 + 113.6 = 70.6.
                                            testResult.Predicted = -43.0 + (0.71 * _patientData.Height);
                                        }
                                    }
                                    break;
                            }
                            break;
                        case TestType.SNIP:
                            SnipSubTestTypes s = PatientDataService.GetValueFromDescription<SnipSubTestTypes>(testResult.SubTestType);
                            switch(s) {
                                case SnipSubTestTypes.Uldry_And_Fitiing:
                                    // Only ages 20 to 79 get a value. SNIP also sets a lower
                                    // bound, MinPredicted, which sits a fixed amount below
                                    // Predicted.
                                    if (_patientData.Age >= 20 && _patientData.Age < 80)
                                    {
                                        if (_patientData.Gender == "Male")
                                        {
                                            // Example: a male of 50 gets 126.8 - 21.0 = 105.8, and
                                            // MinPredicted is 105.8 - 39.032 = 66.768.
                                            testResult.Predicted = (-0.42 * _patientData.Age + 126.8);
                                            testResult.MinPredicted = (testResult.Predicted - 39.032);
                                        }
                                        else
                                        {
                                            testResult.Predicted = (-0.22 * _patientData.Age + 94.9);
                                            testResult.MinPredicted = (testResult.Predicted - 28.044);
                                        }
                                    }
                                    break;
                            }

                            break;
                    }

                    // A Predicted of zero means no equation applied, and it is skipped so there is
                    // no division by zero. Example: an AveragePressure of 113.4 against a
                    // Predicted of 226.8 gives 50.
                    if (testResult.Predicted != 0)
                        testResult.PredictedPercentage = (testResult.AveragePressure / testResult.Predicted) * 100;
                }

                // The caller's own object goes into the list, so the flag updates below also show
                // on the caller's reference.
                _patientData.TestResults.Add(testResult);
            } else {
                // A duplicate Id is only logged; the caller gets no error.
                Console.WriteLine("UNABLE TO ADD TO TEST LIST, ID ALREADY ADDED");
            }

            //For MEP and MIP tests, set the 'in range' flag which takes place in the device
            //We need that info applied to the test results here within the service
            if (testResult.TestType != TestType.SNIP)
            {
                // The in-range flag comes from the device as an array that runs by test Id: entry
                // Id-1 belongs to the test with that Id.
                for (int i = 0; i < _patientData.TestResults.Count(); ++i)
                {
                    // Every stored result, not only the new one, takes its flag from the incoming
                    // result's TestsInRange. That array needs an entry for each stored Id, or the
                    // index is out of range and an exception is thrown.
                    _patientData.TestResults[i].InRange = Convert.ToBoolean(testResult.TestsInRange[_patientData.TestResults[i].Id - 1]);
                    // All best flags are cleared so that only the result named by BestTestId is
                    // set afterwards.
                    _patientData.TestResults[i].IsBestTest = false;
                }
            } else
            {
                // SNIP results carry no in-range data here, so only the best flags are cleared.
                for (int i = 0; i < _patientData.TestResults.Count(); ++i)
                {
                    _patientData.TestResults[i].IsBestTest = false;
                }
            }

            //Make sure this test result has a match for the ID of the best test result
            TestResults bestTestResult = _patientData.TestResults.FirstOrDefault(r => r.Id == testResult.BestTestId);
            // If BestTestId matches no stored result, no result is left flagged as best.
            if (bestTestResult != null)
            {
                bestTestResult.IsBestTest = true;
            }


            
        }

        /// <summary>
        /// Returns one TestResults, created on the first call and the same instance on every later
        /// call. It is not added to the patient's list here.
        /// </summary>
        public TestResults GetNextTest() {

            if (NewTestResults == null) {
                NewTestResults = new TestResults();
            }

            return NewTestResults;
        }

        /// <summary>
        /// Passes the result that is last in list order, which is the most recently added one.
        /// </summary>
        public void GetLastTestResults(Action<TestResults, Exception> callback) {
            //If the count is 0, simulate an error so we don't crash
            if(_patientData.TestResults != null && _patientData.TestResults.Count > 0)
            {
                callback(_patientData.TestResults.Last(), null);
            } else {
                callback(null, new Exception("No test results"));
            }
        }

        /// <summary>
        /// Passes the list object itself, so any changes the caller makes show up in the service.
        /// </summary>
        public void GetTestResults(Action<List<TestResults>, Exception> callback) {
            if(_patientData.TestResults != null)
            {
                callback(_patientData.TestResults, null);
            } else {
                callback(null, new Exception("No test results"));
            }
        }

        /// <summary>
        /// Looks up a result by Id and sets its PercentageOfBestValue before returning it; returns
        /// null when no result has that Id.
        /// </summary>
        public TestResults GetTestResultFromId(int id) {

            TestResults tr = _patientData.TestResults.FirstOrDefault(t => t.Id == id);
            if( tr != null )
            {
                //Make sure this test result has the pecentage of the best value set
                if (tr.IsBestTest)
                {
                    tr.PercentageOfBestValue = 100.0;
                }
                else
                {
                    TestResults bestTestResult = _patientData.TestResults.FirstOrDefault(t => t.IsBestTest);
                    if (bestTestResult != null)
                    {
                        // Scales against the first result flagged as best. Example: an average of
                        // 80 against a best of 100 gives 80. With no flagged result, the previous
                        // value stays.
                        tr.PercentageOfBestValue = (tr.AveragePressure) * (100.0 / bestTestResult.AveragePressure);
                    }
                }
            }

            return tr;
        }

        /// <summary>
        /// Callback form of the lookup above. An unknown Id passes a null result with no exception;
        /// an exception is reported only when the list itself is null.
        /// </summary>
        public void GetTestResultFromId(int id, Action<TestResults, Exception> callback) {

            if(_patientData.TestResults != null )
            {
                TestResults tr = _patientData.TestResults.FirstOrDefault(t => t.Id == id);
                if( tr != null )
                {
                    //Make sure this test result has the pecentage of the best value set
                    if (tr.IsBestTest)
                    {
                        tr.PercentageOfBestValue = 100.0;
                    }
                    else
                    {
                        TestResults bestTestResult = _patientData.TestResults.FirstOrDefault(t => t.IsBestTest);
                        if (bestTestResult != null)
                        {
                            tr.PercentageOfBestValue = (tr.AveragePressure) * (100.0 / bestTestResult.AveragePressure);
                        }
                    }
                }

                callback(tr, null);
            } else {
                callback(null, new Exception("No test results"));
            }
        }

        /// <summary>
        /// True when any stored result has this Id, including one flagged as deleted.
        /// </summary>
        public bool TestInMemory(int id) {
            if (_patientData.TestResults.FirstOrDefault(t => t.Id == id) != null) return true;
            else return false;
        }

        public int TestsInMemoryCount() {
            // Counts every stored result, including those flagged as deleted.
            return _patientData.TestResults.Count;
        }

        //This function updates the predicted values for all test results in the service
        //This is useful when the user changes the test subtype
        public void UpdatePredictedValues(string subType, Action<bool, Exception> callback) {
            foreach (TestResults testResult in _patientData.TestResults)
            {
                // Every result gets the same subtype string whatever its TestType. The string must
                // name a subtype in the enum of each test type present, or GetValueFromDescription
                // throws partway through and leaves the earlier results already changed.
                testResult.SubTestType = subType;
                // A set with no equation for the patient's age leaves no predicted value, not the
                // previous set's.
                testResult.Predicted = 0;
                testResult.PredictedPercentage = 0;
                // These equations and age ranges are the same as those in SaveTestResults.
                switch (testResult.TestType)
                {
                    case TestType.MEP:
                        switch (PatientDataService.GetValueFromDescription<MepSubTestTypes>(testResult.SubTestType))
                        {
                            case MepSubTestTypes.Black_And_Hyatt:
                                if (_patientData.Age >= 20 && _patientData.Age < 74)
                                {
                                    if (_patientData.Gender == "Male")
                                    {
                                        testResult.Predicted = 268.0 - (1.03 * _patientData.Age);
                                    }
                                    else
                                    {
                                        testResult.Predicted = 170.0 - (0.53 * _patientData.Age);
                                    }
                                }
                                break;
                            case MepSubTestTypes.Wilson:
                                if (_patientData.Age >= 7 && _patientData.Age < 18)
                                {
                                    if (_patientData.Gender == "Male")
                                    {
                                        testResult.Predicted = 35.0 + (5.5 * _patientData.Age);
                                    }
                                    else
                                    {
                                        testResult.Predicted = 24.0 + (4.8 * _patientData.Age);
                                    }
                                }
                                else if (_patientData.Age >= 18)
                                {
                                    if (_patientData.Gender == "Male")
                                    {
                                        testResult.Predicted = 180.0 - (0.91 * _patientData.Age);
                                    }
                                    else
                                    {
                                        testResult.Predicted = 3.5 + (0.55 * _patientData.Height);
                                    }
                                }
                                break;
                        }
                        break;
                    case TestType.MIP:
                        switch (PatientDataService.GetValueFromDescription<MipSubTestTypes>(testResult.SubTestType))
                        {
                            case MipSubTestTypes.Black_And_Hyatt:
                                if (_patientData.Gender == "Male")
                                {
                                    testResult.Predicted = 143.0 - (0.55 * _patientData.Age);
                                }
                                else
                                {
                                    testResult.Predicted = 104.0 - (0.51 * _patientData.Age);
                                }
                                break;
                            case MipSubTestTypes.Wilson:
                                if (_patientData.Age >= 7 && _patientData.Age < 18)
                                {
                                    if (_patientData.Gender == "Male")
                                    {
                                        testResult.Predicted = 44.5 + (0.75 * _patientData.Weight);
                                    }
                                    else
                                    {
                                        testResult.Predicted = 40.0 + (0.57 * _patientData.Weight);
                                    }
                                }
                                else if (_patientData.Age >= 18)
                                {
                                    if (_patientData.Gender == "Male")
                                    {
                                        testResult.Predicted = 142.0 - (1.03 * _patientData.Age);
                                    }
                                    else
                                    {
                                        testResult.Predicted = -43.0 + (0.71 * _patientData.Height);
                                    }
                                }
                                break;
                        }
                        break;
                    case TestType.SNIP:
                        SnipSubTestTypes s = PatientDataService.GetValueFromDescription<SnipSubTestTypes>(testResult.SubTestType);
                        switch (s)
                        {
                            case SnipSubTestTypes.Uldry_And_Fitiing:
                                if (_patientData.Age >= 20 && _patientData.Age < 80)
                                {
                                    if (_patientData.Gender == "Male")
                                    {
                                        testResult.Predicted = (-0.42 * _patientData.Age + 126.8);
                                        testResult.MinPredicted = (testResult.Predicted - 39.032);
                                    }
                                    else
                                    {
                                        testResult.Predicted = (-0.22 * _patientData.Age + 94.9);
                                        testResult.MinPredicted = (testResult.Predicted - 28.044);
                                    }
                                }
                                break;
                        }

                        break;
                }

                // Same guard as in SaveTestResults: a result with no applicable equation keeps a
                // percentage of 0.
                if (testResult.Predicted != 0) {
                    testResult.PredictedPercentage = (testResult.AveragePressure / testResult.Predicted) * 100;
                }
            }

            // Reports success once every result is updated; it is not reached if a subtype lookup
            // throws.
            callback(true, null);
        }

        /// <summary>
        /// Finds the enum value whose Description attribute equals the text or, for a field without
        /// that attribute, whose name equals it. A field that has a Description is never matched by
        /// its name. Matching is exact and case-sensitive. If T is not an enum,
        /// InvalidOperationException is thrown; if no field matches, ArgumentException is thrown.
        /// </summary>
        public static T GetValueFromDescription<T>(string description) {
            var type = typeof(T);
            if (!type.IsEnum) throw new InvalidOperationException();
            foreach (var field in type.GetFields()) {
                if (Attribute.GetCustomAttribute(field,
                    typeof(System.ComponentModel.DescriptionAttribute)) is System.ComponentModel.DescriptionAttribute attribute) {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                } else {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            throw new ArgumentException("Not found.", nameof(description));
        }

        /// <summary>
        /// Empties the list in place, so a list already handed out by GetTestResults becomes empty
        /// too; the callback always gets null.
        /// </summary>
        public void DeleteTestResults(Action<Exception> callback) {
            _patientData.TestResults.Clear();
            callback(null);
        }

        /// <summary>
        /// Flags the result whose Id is id. The result stays in the list and is only flagged.
        /// </summary>
        public void MarkTestAsDeleted(int id, Action<Exception> callback) {

            var result = _patientData.TestResults.FirstOrDefault(t => t.Id == id);
            // An unknown Id is ignored, and the callback still gets null.
            if( result != null )
            {
                result.IsDeleted = true;
            }

            callback(null);
        }



    }
}
