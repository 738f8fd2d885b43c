/*
 * Plain data holder for a message: format version, error flag, and optional type, action and body
 * strings.
 */
using System;

namespace scarecrow_agent
{
    internal class Ipc_message
    {
        /// message format version
        public int Version { get; set; }

        public bool error { get; set; }

        public string? Type { get; set; }
        public string? Action { get; set; }

        public string? Body { get; set; }

    }
}
