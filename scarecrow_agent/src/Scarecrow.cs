using Microsoft.Win32;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace scarecrow_agent
{
    /// <summary>
    /// Owns the config and the decoys: processes running under the configured names, and registry
    /// keys under the configured paths.
    /// </summary>
    public class Scarecrow
    {
        public enum LogLevelType { Information, Warning, Error }

        public Config_manager config_manager = new Config_manager();

        public bool is_running { get; private set; }

        private readonly List<Process> decoy_processes = new List<Process>();
        // (root, name) pairs: every configured key, and the topmost keys that start created.
        private readonly List<KeyValuePair<string, string>> decoy_keys = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> created_keys = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Each line is prefixed with the sender's class, such as "Config_manager: ...".
        /// </summary>
        public void LogOutput(object sender, string message, LogLevelType level)
        {
            LogEventLevel serilog_level = level == LogLevelType.Error ? LogEventLevel.Error
                : level == LogLevelType.Warning ? LogEventLevel.Warning
                : LogEventLevel.Information;
            Log.Write(serilog_level, "{Sender}: {Message:l}", sender.GetType().Name, message);
        }

        /// <summary>
        /// Starts a copy of the agent's executable under each configured process name, and creates
        /// each configured registry key that is absent. Does nothing while already running.
        /// </summary>
        public void start()
        {
            if (is_running)
            {
                return;
            }

            // The entry assembly, not the process's main module: under Mono that is mono itself.
            string agent_exe = Assembly.GetEntryAssembly().Location;
            string decoy_folder = Path.Combine(Path.GetTempPath(), "scarecrow_decoys");
            Directory.CreateDirectory(decoy_folder);
            foreach (string process_name in config_manager.get_process_names())
            {
                try
                {
                    string decoy_exe = Path.Combine(decoy_folder, process_name);
                    File.Copy(agent_exe, decoy_exe, true);
                    decoy_processes.Add(Process.Start(new ProcessStartInfo(decoy_exe, "decoy") { UseShellExecute = false }));
                    LogOutput(this, "Started decoy process " + process_name, LogLevelType.Information);
                }
                catch (Exception ex)
                {
                    LogOutput(this, "Unable to start decoy process " + process_name + ": " + ex.Message, LogLevelType.Error);
                }
            }

            foreach (KeyValuePair<string, string> key in config_manager.get_registry_keys())
            {
                try
                {
                    // The first absent key on the path is the topmost one that creating the key
                    // makes, so deleting it in stop removes all that start made.
                    string[] parts = key.Value.Split('\\');
                    string? first_absent = Enumerable.Range(1, parts.Length).Select(n => string.Join("\\", parts, 0, n))
                        .FirstOrDefault(name => !registry_key_exists(key.Key, name));
                    if (first_absent != null)
                    {
                        registry_root(key.Key).CreateSubKey(key.Value).Dispose();
                        created_keys.Add(new KeyValuePair<string, string>(key.Key, first_absent));
                        LogOutput(this, "Created decoy registry key " + key.Key + "\\" + key.Value, LogLevelType.Information);
                    }
                    decoy_keys.Add(key);
                }
                catch (Exception ex)
                {
                    LogOutput(this, "Unable to create decoy registry key " + key.Key + "\\" + key.Value + ": " + ex.Message, LogLevelType.Error);
                }
            }

            is_running = true;
        }

        /// <summary>
        /// Kills the decoy processes and deletes only the registry keys that start created.
        /// </summary>
        public void stop()
        {
            foreach (Process process in decoy_processes)
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    LogOutput(this, "Unable to stop a decoy process: " + ex.Message, LogLevelType.Error);
                }
            }

            foreach (KeyValuePair<string, string> key in created_keys)
            {
                try
                {
                    registry_root(key.Key).DeleteSubKeyTree(key.Value, false);
                    LogOutput(this, "Deleted decoy registry key " + key.Key + "\\" + key.Value, LogLevelType.Information);
                }
                catch (Exception ex)
                {
                    LogOutput(this, "Unable to delete decoy registry key " + key.Key + "\\" + key.Value + ": " + ex.Message, LogLevelType.Error);
                }
            }

            decoy_processes.Clear();
            decoy_keys.Clear();
            created_keys.Clear();
            is_running = false;
        }

        /// <summary>
        /// The names of the decoy processes that are still running.
        /// </summary>
        public List<string> list_processes()
        {
            return decoy_processes.Where(p => !p.HasExited).Select(p => Path.GetFileName(p.StartInfo.FileName)).ToList();
        }

        /// <summary>
        /// The decoy registry keys that are in the registry now, as root\name.
        /// </summary>
        public List<string> list_registry()
        {
            return decoy_keys.Where(k => registry_key_exists(k.Key, k.Value)).Select(k => k.Key + "\\" + k.Value).ToList();
        }

        private static bool registry_key_exists(string root, string name)
        {
            using (RegistryKey? found = registry_root(root).OpenSubKey(name))
            {
                return found != null;
            }
        }

        private static RegistryKey registry_root(string root)
        {
            switch (root)
            {
                case "HKLM": return Registry.LocalMachine;
                case "HKCU": return Registry.CurrentUser;
                default: throw new ArgumentException("Unknown registry root " + root);
            }
        }
    }
}
