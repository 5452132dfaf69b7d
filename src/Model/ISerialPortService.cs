/*
 * Declares a read-only Port property that exposes the service's underlying SerialPort.
 */
using System;

namespace CoCheckApp.Model
{
    public partial interface ISerialPortService
    {

        System.IO.Ports.SerialPort Port { get; }

    }
}
