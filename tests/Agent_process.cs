using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using scarecrow_gui;
using Xunit;

// There is one pipe name, so only one agent runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace scarecrow_tests
{
    /// <summary>
    /// The built agent, started as its own process from a copy of its output folder that holds the
    /// test's own scarecrow_conf.xml, with its own HOME (under Mono that holds HKCU and the task
    /// stand-in's folder). Disposing it asks it to exit, and kills it if it does not.
    /// </summary>
    internal sealed class Agent_process : IDisposable
    {
        public const string DEFAULT_CONFIG = @"<scarecrow>
  <process><name>decoy_a.exe</name></process>
  <process><name>decoy_b.exe</name></process>
  <registry_key><root>HKCU</root><name>Software\Decoy Vendor\Decoy Tool</name></registry_key>
</scarecrow>";

        public static readonly string build_folder = typeof(Agent_process).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "agent_folder").Value!;

        public readonly string folder;
        public readonly string home;
        public readonly Process process;
        private readonly StringBuilder output = new StringBuilder();

        public Agent_process(string config = DEFAULT_CONFIG, string? home = null, string? working_folder = null)
        {
            folder = Directory.CreateTempSubdirectory("agent_").FullName;
            foreach (string file in Directory.GetFiles(build_folder))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(folder, "scarecrow_conf.xml"), config);
            this.home = home ?? Directory.CreateTempSubdirectory("home_").FullName;

            string exe = Path.Combine(folder, "scarecrow_agent.exe");
            ProcessStartInfo psi = OperatingSystem.IsWindows() ? new ProcessStartInfo(exe) : new ProcessStartInfo("mono", "\"" + exe + "\"");
            psi.WorkingDirectory = working_folder ?? folder;
            psi.Environment["HOME"] = this.home;
            psi.RedirectStandardOutput = true;
            process = Process.Start(psi)!;
            process.OutputDataReceived += (_, e) => { lock (output) { output.AppendLine(e.Data); } };
            process.BeginOutputReadLine();

            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (!Ipc_handler.send_scarecrow_agent_ping().Result)
            {
                Assert.False(process.HasExited || DateTime.Now > deadline, "the agent did not answer a ping:\n" + log);
                Thread.Sleep(200);
            }
        }

        public string log
        {
            get { lock (output) { return output.ToString(); } }
        }

        /// <summary>
        /// Under Mono a decoy is a mono process running the named copy; on Windows it runs under
        /// its own name.
        /// </summary>
        public static bool decoy_running(string name)
        {
            if (OperatingSystem.IsWindows())
            {
                return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)).Length > 0;
            }
            string copy = Path.Combine(Path.GetTempPath(), "scarecrow_decoys", name);
            return Directory.GetDirectories("/proc").Any(d =>
            {
                try { return File.ReadAllText(Path.Combine(d, "cmdline")).Contains(copy); }
                catch (IOException) { return false; }
            });
        }

        /// <summary>
        /// Mono keeps HKCU as folders under HOME, with lower-case names.
        /// </summary>
        public bool user_key_exists(string name)
        {
            if (OperatingSystem.IsWindows())
            {
                return Microsoft.Win32.Registry.CurrentUser.OpenSubKey(name) != null;
            }
            return Directory.Exists(Path.Combine(home, ".mono", "registry", "CurrentUser", name.ToLowerInvariant().Replace('\\', '/')));
        }

        public void Dispose()
        {
            if (!process.HasExited && !(Ipc_handler.send_exit().Result && process.WaitForExit(10000)))
            {
                process.Kill(true);
            }
            process.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
