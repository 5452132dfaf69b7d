using System;

namespace CoCheckApp.Model
{
    public interface ISerialPortService
    {

        System.IO.Ports.SerialPort Port { get; }

        /// <summary>
        /// A null port in the callback signals failure, with the exception set.
        /// </summary>
        void Connect(Action<System.IO.Ports.SerialPort, Exception> callback);

        void Disconnect(Action<System.IO.Ports.SerialPort, Exception> callback);
       
    }
}
