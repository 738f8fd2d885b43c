using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace scarecrow_agent
{
    public static class Scarecrow_agent
    {
        public static Scarecrow my_scarecrow;

        public static void Main(string[] args)
        {
            // A decoy is a copy of this executable with no DLLs beside it, so this branch touches
            // no package type: it only waits until the agent kills it.
            if (args.Length == 1 && args[0] == "decoy")
            {
                Thread.Sleep(Timeout.Infinite);
            }
            run_agent();
        }

        /// <summary>
        /// Sets up logging, starts the decoys and serves the GUI until it asks the agent to exit.
        /// </summary>
        private static void run_agent()
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Console()
                .WriteTo.File(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scarecrow_agent.log"))
                .CreateLogger();
            // Autostart reports through Trace.
            Trace.Listeners.Add(new ConsoleTraceListener());

            my_scarecrow = new Scarecrow();
            my_scarecrow.LogOutput(my_scarecrow, "Agent starting", Scarecrow.LogLevelType.Information);
            Autostart.cleanup_old_scarecrow_autostart_task();

            my_scarecrow.config_manager.load_config();
            my_scarecrow.start();

            new Ipc_server().serve();

            my_scarecrow.stop();
            my_scarecrow.LogOutput(my_scarecrow, "Agent exiting", Scarecrow.LogLevelType.Information);
            Log.CloseAndFlush();
        }
    }
}
