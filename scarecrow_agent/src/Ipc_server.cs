using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;

namespace scarecrow_agent
{
    /// <summary>
    /// Serves the GUI's Ipc_handler on the named pipe: per connection, one JSON Ipc_message line
    /// in and one out.
    /// </summary>
    internal class Ipc_server
    {
        private const string PIPE_NAME = "scarecrow_ipc_server";

        /// <summary>
        /// Answers one connection after another until a request to exit has been answered.
        /// </summary>
        public void serve()
        {
            Scarecrow_agent.my_scarecrow.LogOutput(this, "Serving on pipe " + PIPE_NAME, Scarecrow.LogLevelType.Information);
            NamedPipeServerStream pipe = create_pipe();
            bool exit_requested = false;
            while (!exit_requested)
            {
                pipe.WaitForConnection();
                // The next instance is open before this one closes, so that a connection made
                // meanwhile is not lost with this one.
                NamedPipeServerStream next_pipe = create_pipe();
                using (pipe)
                {
                    try
                    {
                        StreamReader sr = new StreamReader(pipe);
                        StreamWriter sw = new StreamWriter(pipe);
                        Ipc_message response = answer(sr.ReadLine());
                        sw.WriteLine(JsonSerializer.Serialize(response));
                        sw.Flush();
                        // The GUI hangs up once it has read the answer. Closing first would make
                        // its writer's flush on dispose throw.
                        sr.ReadToEnd();
                        exit_requested = response.Action == "exit" && !response.error;
                    }
                    catch (IOException ex)
                    {
                        Scarecrow_agent.my_scarecrow.LogOutput(this, "Connection failed: " + ex.Message, Scarecrow.LogLevelType.Error);
                    }
                }
                pipe = next_pipe;
            }
            pipe.Dispose();
        }

        private static NamedPipeServerStream create_pipe()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Mono has no pipe ACLs.
                return new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 2);
            }
            // The agent runs elevated and the GUI does not, so authenticated users may read and write.
            PipeSecurity security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            return new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 2, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, security);
        }

        /// <summary>
        /// A line that is no Ipc_message, an unknown action or a failed one gets error = true and
        /// a Body that says what went wrong.
        /// </summary>
        private Ipc_message answer(string? request_line)
        {
            Ipc_message response = new Ipc_message { Version = 1, Type = "response" };
            try
            {
                Ipc_message request = JsonSerializer.Deserialize<Ipc_message>(request_line ?? "") ?? throw new JsonException("The request is no Ipc_message");
                response.Action = request.Action;
                response.Body = perform(request.Action);
                Scarecrow_agent.my_scarecrow.LogOutput(this, "Answered " + request.Action, Scarecrow.LogLevelType.Information);
            }
            catch (Exception ex)
            {
                response.error = true;
                response.Body = ex.Message;
                Scarecrow_agent.my_scarecrow.LogOutput(this, "Request failed: " + ex.Message, Scarecrow.LogLevelType.Warning);
            }
            return response;
        }

        private static string perform(string? action)
        {
            Scarecrow scarecrow = Scarecrow_agent.my_scarecrow;
            switch (action)
            {
                case "ping":
                    return "pong";
                case "start":
                    scarecrow.start();
                    return "scarecrow started";
                case "stop":
                    scarecrow.stop();
                    return "scarecrow stopped";
                case "is_running":
                    return scarecrow.is_running ? "true" : "false";
                case "list_processes":
                    return JsonSerializer.Serialize(scarecrow.list_processes());
                case "list_registry":
                    return JsonSerializer.Serialize(scarecrow.list_registry());
                case "get_version":
                    return Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // No licence key exists, so the agent reports the unlicensed state.
                case "get_license_level":
                    return "FREE";
                case "get_license_type":
                case "get_license_issued_to":
                case "get_license_token":
                    return "unknown";
                case "is_autostart_enabled":
                    return Autostart.does_startup_task_exists() ? "true" : "false";
                case "set_autostart_on":
                    if (!Autostart.enable_auto_start())
                    {
                        throw new InvalidOperationException("Autostart could not be turned on");
                    }
                    return "autostart_on";
                case "set_autostart_off":
                    if (!Autostart.disable_auto_start())
                    {
                        throw new InvalidOperationException("Autostart could not be turned off");
                    }
                    return "autostart_off";
                case "exit":
                    return "goodbye";
                default:
                    throw new InvalidOperationException("Unknown action " + action);
            }
        }
    }
}
