using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.IO.Pipes;
using Windows.Foundation;
using Windows.Foundation.Collections;
using System.Text.Json;
using Windows.Networking.NetworkOperators;

namespace scarecrow_gui
{   
    /// <summary>
    /// Shape of every line exchanged with the agent; property names are serialized as written, so
    /// the mixed casing of error against the others must match what the agent expects.
    /// </summary>
    internal class Ipc_message {
        public int Version { get; set; }            // protocol version
        public bool error { get; set; }             // does this message indicate an error
        public string Type { get; set; }            // requests, response, event
        public string Action { get; set; }          // a fixed list of options for the IPC server to perform
        public string Body { get; set; }            // a payload (in string format: such as log_level or config files)

    }
}
