using System;
using System.IO.Ports;

/// <summary>
/// Service responsible for returning an instance of <see cref="SerialPort" />.
/// </summary>
namespace CoCheckApp.Model
{
    /// <summary>
    /// Connect and Disconnect hand the SerialPort to their callbacks. StartTest and LoadTest report
    /// a bool, the TestResults and an Exception together. IsOpen is the only member that answers
    /// directly without a callback, so it can be checked before issuing other calls.
    /// </summary>
    public partial interface ISerialPortService
    {
        /// <summary>
        /// Attempt to connect to the device that conncts on the usb port
        /// A null port in the callback signals failure, with the exception set.
        /// </summary>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void Connect(Action<SerialPort, Exception> callback);
        /// <summary>
        /// Attempt to desconnect from the device
        /// </summary>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void Disconnect(Action<SerialPort, Exception> callback);
        /// <summary>
        /// Start the test in the machine
        /// </summary>
        /// <param name="testType">The Test type MIP, MEP, Snip, ie</param>
        /// <param name="newTestType">Does this test require a change in test type</param>
        /// <param name="deleteOldTests">Do the old tests require deleleting</param>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void StartTest(TestType testType, string testSubType, bool newTestType, bool deleteOldTests, Action<bool, TestResults, Exception> callback);

        /// <summary>
        /// Load a test from the device with id
        /// </summary>
        /// <param name="testId">The id of the test, useally a value bewteen 0 and 500</param>
        /// <param name="testSubType">The sub test type for the test, used for predicted values </param>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void LoadTest(int testId, string testSubType, Action<bool, TestResults, Exception> callback);

        /// <summary>
        /// Delete all the tests presend on the device
        /// </summary>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void DeleteAllTests(Action<bool, Exception> callback);

        /// <summary>
        /// Delete one test with id
        /// </summary>
        /// <param name="testId">The id of the test you are trying to delete</param>
        /// <param name="callback">The function that will be calles once the data is retrived or failed</param>
        void DeleteTest(int testId, Action<bool, Exception> callback);

        /// <summary>
        /// Is the serial port connected
        /// </summary>
        /// <returns>true if the device is connected, false if it's not</returns>
        bool IsOpen();
    }
}
