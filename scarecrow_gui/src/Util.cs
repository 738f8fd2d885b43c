using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

using WinRT.Interop;

namespace scarecrow_gui
{
    public static class Util
    {
        /// <summary>
        /// Any failure, such as an unwritable roaming folder, is ignored and the GUI runs without
        /// file logging.
        /// </summary>
        public static void SetupLogging()
        {
            try
            {
                string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cyber scarecrow");
                Directory.CreateDirectory(logDir);
                
                string logFilePath = Path.Combine(logDir, "cyberscarecrow_gui.log");
                
                // Clearing first drops the default listener, so each call leaves exactly the
                // console and file listeners.
                Trace.Listeners.Clear();
                Trace.Listeners.Add(new ConsoleTraceListener());
                
                var fileListener = new TextWriterTraceListener(logFilePath);
                fileListener.TraceOutputOptions = TraceOptions.DateTime;
                Trace.Listeners.Add(fileListener);
                // AutoFlush writes every line at once, so the log holds everything written before
                // an abrupt exit.
                Trace.AutoFlush = true;
                Trace.WriteLine("------------------------------------------");
                Trace.WriteLine($"Logging initialized at {DateTime.Now}");
            }
            catch (Exception) { }
        }
        public static bool is_scarecrow_agent_process_running()
        {
            if (Process.GetProcessesByName("scarecrow_agent").Length == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True only when the agent answers the ping, which can differ from the process merely
        /// existing.
        /// </summary>
        public static async Task<bool> is_scarecrow_agent_responding_to_ping()
        {
            if (await Ipc_handler.send_scarecrow_agent_ping())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true only when a process was started; the agent may still fail afterwards.
        /// </summary>
        public static bool launch_scarecrow_agent()
        {
            string? agentExePath = null;

            // 1. DEV OVERRIDE: Check exactly where VS puts the agent build
#if DEBUG
            try
            {
                // Five levels up from the GUI's base directory reaches the folder holding both
                // projects; any exception from path resolution is swallowed so the release lookups
                // still run. Only Debug builds look here: from an installed Release build the climb
                // stops at the drive root, where any user can create this path.
                string devPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\..\..\scarecrow-agent\bin\Debug\net8.0-windows8.0\win-x64\scarecrow_agent.exe"));
                
                if (File.Exists(devPath))
                {
                    agentExePath = devPath;
                    Trace.WriteLine("Detected dev environment, using local agent path: " + devPath, "GUI (info)");
                }
            }
            catch (Exception) { /* Ignore bad paths */ }
#endif
            // 2. RELEASE PATH (Immutable Payload): next to GUI exe
            if (string.IsNullOrEmpty(agentExePath))
            {
                // Checked before the same-folder copy, so an agent in a sibling Agent folder wins
                // when both exist.
                string payloadPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Agent\scarecrow_agent.exe"));
                if (File.Exists(payloadPath))
                {
                    agentExePath = payloadPath;
                }
                else
                {
                    string sameDirPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scarecrow_agent.exe");
                    if (File.Exists(sameDirPath))
                    {
                        agentExePath = sameDirPath;
                    }
                }
            }
            // 3. LAST RESORT: Default hardcoded installation
            if (string.IsNullOrEmpty(agentExePath))
            {
                string programFilesPath = @"C:\Program Files\Cyber Scarecrow\Agent\scarecrow_agent.exe";
                if (File.Exists(programFilesPath))
                {
                    agentExePath = programFilesPath;
                }
            }
            bool didLaunch;
            // File.Exists is rechecked because every branch may leave the path null; the fallback
            // message then prints "null".
            if (!string.IsNullOrEmpty(agentExePath) && File.Exists(agentExePath))
            {
                Trace.WriteLine("Attempting to launch agent from: " + agentExePath, "GUI (info)");
                
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = agentExePath,
                        // IMPORTANT: Sets working dir to the agent's folder, not the GUI's folder
                        WorkingDirectory = Path.GetDirectoryName(agentExePath),
                        UseShellExecute = true, 
                        Verb = "runas" // Forces UAC
                    };
                    // With UseShellExecute the "runas" verb raises a UAC prompt; if the user
                    // declines, Process.Start throws instead of returning null, so the catch below
                    // reports that as a failed launch.
                    didLaunch = Process.Start(psi) != null;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Exception launching agent: " + ex.Message, "GUI (error)");
                    didLaunch = false;
                }
            }
            else
            {
                Trace.WriteLine("Agent executable not found. Last checked path was: " + (agentExePath ?? "null"), "GUI (error)");
                return false;
            }
            return didLaunch;
        }
    }
}
