using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The <see cref="IPatientDataService" /> is responsible for serving the data required by the
/// various pages of the application.
/// </summary>
namespace CoCheckApp.Model
{
    /// <summary>
    /// Most calls report through callbacks that receive both the result and an Exception, so
    /// callers must check both. TestInMemory, TestsInMemoryCount and GetNextTest return directly
    /// instead. GetNextTest can return null, so callers must check before using the result.
    /// </summary>
    public interface IPatientDataService
    {
        /// <summary>
        /// Retrieve the patient name and information from the device
        /// </summary>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void GetData(Action<PatientData, Exception> callback);

        /// <summary>
        /// Save the test results to a file
        /// </summary>
        /// <param name="testResults">The testresults</param>
        void SaveTestResults(TestResults testResults);

        /// <summary>
        /// Get the latest test results
        /// </summary>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void GetTestResults(System.Action<List<TestResults>, Exception> callback);
        /// <summary>
        /// Get the latest test results
        /// </summary>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void GetLastTestResults(System.Action<TestResults, Exception> callback);
        /// <summary>
        /// Get a test results from id
        /// </summary>
        /// <param name="id">The Id of the test to retrive</param>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void GetTestResultFromId(int id, System.Action<TestResults, Exception> callback);

        /// <summary>
        /// Check if there if there is a test with id in the stored test results
        /// </summary>
        /// <param name="id">The id of the test</param>
        /// <returns>true if the test is in memory, false if it's not</returns>
        bool TestInMemory(int id);

        /// <summary>
        /// Returns the number of tests in memory
        /// </summary>
        /// <returns>Numebr of tests in memory</returns>
        int TestsInMemoryCount();

        /// <summary>
        /// Get the next test that is in memory
        /// </summary>
        /// <returns>The Test that is next, null if there are no more tests</returns>
        TestResults GetNextTest();

        /// <summary>
        /// Update the predicted values of the curent test
        /// </summary>
        /// <param name="subType">The sub test that will be used to retrive the predicted values</param>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void UpdatePredictedValues(string subType, Action<bool, Exception> callback);

        /// <summary>
        /// Delete the test results on the machine
        /// </summary>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void DeleteTestResults(Action<Exception> callback);

        /// <summary>
        /// Takes a single test id, unlike DeleteTestResults. Its callback receives only an
        /// Exception, with no result value.
        /// </summary>
        void MarkTestAsDeleted(int id, Action<Exception> callback);
    }
}
