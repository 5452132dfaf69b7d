/*
 * Pairs a command string with a callback that turns a response string into a PacketResponse.
 */
using System;

namespace CoCheckApp.Model {
    public class USBCommand {

        public string Command { get; set; }
        public Func<string, PacketResponse> Callback { get; set; }

        public USBCommand(string _command, Func<string, PacketResponse> _callback)
        {
            Command = _command;
            Callback = _callback;
        }

        
    }
}
