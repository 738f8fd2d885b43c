/*
 * Talks to a local background service over the named pipe "scarecrow_ipc_server" and opens a new
 * short connection for each request. setup_connection_async opens the pipe with a two-second limit
 * and returns null on failure. Every send_ method awaits it, wraps the stream in a reader and a
 * writer, writes one JSON-serialized Ipc_message as a single line, flushes, and reads one line
 * back. The reply is parsed as an Ipc_message, and its Body is either compared to a fixed word,
 * turned into a string list, or returned as is. Errors caught inside these calls become false, an
 * empty list or "unknown", and are written to Trace under the "GUI (error)" category.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using System.Text.Json;
using System.Diagnostics;
using Windows.Networking.NetworkOperators;

namespace scarecrow_gui
{
    /// <summary>
    /// Has no fields. Apart from the process-wide Trace listener list, the calls share nothing, so
    /// they can be made in any order, each on its own connection.
    /// </summary>
    public static class Ipc_handler
    {
        /// <summary>
        /// Returns a connected client stream that the caller then owns and must dispose. It returns
        /// null when the server could not be reached in time or the connection failed in another
        /// way, so every caller tests for null before using it.
        /// </summary>
        public static async Task<NamedPipeClientStream?> setup_connection_async()
        {
            // Adds a console listener only when there is none yet, so each line is printed once
            // however many calls are made.
            if (!Trace.Listeners.OfType<ConsoleTraceListener>().Any())
                Trace.Listeners.Add(new ConsoleTraceListener());

            // Create a client connection using NamedPipeClientStream
            var pipeClient = new NamedPipeClientStream(
                ".",                       // Server name (local machine)
                "scarecrow_ipc_server",    // Pipe name (must match server)
                PipeDirection.InOut,       // Reads and writes data on the named pipe
                PipeOptions.None           // Synchronous operation
            );

            // ConnectAsync(int) waits at most 2000 ms for the server end of the pipe to become
            // available before giving up with a TimeoutException.
            try
            {
                // Attempt to connect to the server with a timeout (2 seconds)
                await pipeClient.ConnectAsync(2000);
                // The stream is returned without being disposed here, because the caller's using
                // block disposes it once the exchange is done.
                return pipeClient;
            }
            catch (TimeoutException ex)
            {
                // A missing or slow server is mapped to null so that callers can report false or
                // "unknown" instead of letting the exception escape.
                Trace.WriteLine("unable to connect to IPC Server:: " + ex.Message, "GUI (error)");
                return null;
            }
            catch (Exception ex)
            {
                // Any other exception from ConnectAsync is also logged and mapped to null, so
                // callers only have one failure signal to handle.
                Trace.WriteLine("Error connecting to server: " + ex.Message, "GUI (error)");
                return null;
            }
        }


        /// <summary>
        /// Asks the server to shut down. Returns true only when the reply's Body is exactly
        /// "goodbye". A failed connection, a different Body, an unreadable reply or an I/O
        /// exception all give false.
        /// </summary>
        public static async Task<bool> send_exit()
        {
            // Like setup_connection_async, adds a console listener only when there is none yet.
            if (!Trace.Listeners.OfType<ConsoleTraceListener>().Any())
                Trace.Listeners.Add(new ConsoleTraceListener());

            // A using statement accepts a null resource and just skips Dispose, which is why the
            // null check can sit inside the block.
            using (NamedPipeClientStream? pipeClient = await setup_connection_async()) {
                // Handle failed connection to the IPC server
                if ( pipeClient == null) {
                    return false;
                }

                // The reader and writer share the one duplex pipe stream. Disposing them also
                // closes the pipe, and the outer using then disposes an already closed stream,
                // which Dispose tolerates.
                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        // With default options this serializes to
                        // {"Version":1,"error":false,"Type":"request","Action":"exit","Body":null}.
                        // Property names keep their declared casing, and the null Body is still
                        // written out.
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "exit" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        // WriteLineAsync appends the newline that ends the message. FlushAsync
                        // pushes the buffered text into the pipe; without it the request would
                        // stay in the writer's buffer while this side waits in ReadLineAsync.
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        // Reads one newline-terminated reply. It returns null if the server closes
                        // the pipe first, and passing that null to Deserialize throws, which the
                        // catch below turns into false.
                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");
                        // The ?. handles a reply that is the JSON literal null. Default
                        // deserialization matches property names case-sensitively, so the reply
                        // must use the key "Body" for the comparison to see a value.
                        if (JsonSerializer.Deserialize<Ipc_message>(response)?.Body == "goodbye")
                        {
                            Trace.WriteLine("server returned goodbye", "GUI (info)");
                            return true;
                        }
                        Trace.WriteLine("server DID NOT return goodbye", "GUI (info)");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        // Handles malformed JSON and pipe errors alike. Only the exception message
                        // is logged, not its stack trace.
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return false;

                    }
                }
            }
            

        }
        /// <summary>
        /// Sends the "start" action. Returns true only for the exact Body "scarecrow started";
        /// every other outcome follows the same false paths as send_exit.
        /// </summary>
        public static async Task<bool> send_scarecrow_turn_on()
        {
            using (NamedPipeClientStream? pipeClient = await setup_connection_async())

            {
                // A failed connection has already been traced by setup_connection_async, so this
                // method adds nothing more before returning false.
                if (pipeClient == null)
                {
                    return false;
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        // The Action text must match a command the server recognises. Only
                        // Version, Type and Action are set, so error stays false and Body stays
                        // null.
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "start" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");
                        // The comparison is ordinal and case-sensitive, so a reply of "Scarecrow
                        // started" or one with trailing spaces counts as failure.
                        if (JsonSerializer.Deserialize<Ipc_message>(response)?.Body == "scarecrow started")
                        {
                            Trace.WriteLine("server returned goodbye", "GUI (info)");
                            return true;
                        }
                        Trace.WriteLine("server DID NOT return goodbye", "GUI (info)");
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return false;

                    }
                }
            }
        }
        /// <summary>
        /// Sends "stop" and returns true only for the Body "scarecrow stopped". Neither outcome is
        /// traced apart from the request and the raw reply.
        /// </summary>
        public static async Task<bool> send_scarecrow_turn_off()
        {
            using (NamedPipeClientStream? pipeClient = await setup_connection_async())
            {
                if (pipeClient == null)
                {
                    return false;
                }


                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        // This request has the same shape as the start request and differs only in
                        // its Action value.
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "stop" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");
                        // Any other Body, or a JSON null reply, falls through to false without a
                        // separate log line.
                        if (JsonSerializer.Deserialize<Ipc_message>(response)?.Body == "scarecrow stopped")
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return false;

                    }
                }
            }
        }
        /// <summary>
        /// Asks whether the service reports itself as running. The answer arrives as the text
        /// "true" in Body, not as a JSON boolean, so any other text, including "True", reads as
        /// false. Failures also return false, so a false result does not tell "not running" apart
        /// from "unreachable".
        /// </summary>
        public static async Task<bool> send_scarecrow_is_running()
        {
            using (NamedPipeClientStream? pipeClient = await setup_connection_async())
            {
                if ( pipeClient == null)
                {
                    Trace.WriteLine("GUI is scarecrow running, problem connecting to IPC Server", "GUI (error)");
                    return false;
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        // The request carries no Body; the action name alone selects the query.
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "is_running" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");

                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");
                        // For example, a reply of {"Body":"true"} returns true, while
                        // {"Body":"false"} or {"Body":null} returns false.
                        if (JsonSerializer.Deserialize<Ipc_message>(response)?.Body == "true")
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return false;

                    }
                }
            }
        }
        

        /// <summary>
        /// Sends "list_processes" and returns the strings the server lists. The Body holds a second
        /// JSON document, a string array such as ["x","y"], so the reply is parsed twice: first as
        /// an Ipc_message, then its Body as a string array.
        /// </summary>
        public static async Task<List<string>> send_get_scary_processes()
        {
            // The list is created before connecting, so every path, including failures, returns a
            // non-null list. An empty result can therefore mean either an empty answer or a failed
            // call.
            List<string> processes_to_return = new List<string> { };

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())
            {
                if (pipeClient == null)
                {
                    return processes_to_return;
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        // The leading space in the trace text below is only formatting and is not
                        // part of the request.
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "list_processes" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine(" Sending request to the server: " + request, "GUI (info)");
                        
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();

                        Trace.WriteLine("Received: " + response, "GUI (info)");

                        // If Body is missing, the inner Deserialize receives null and throws. If
                        // Body is the text "null", processes becomes null and the foreach throws.
                        // In both cases the catch returns the still-empty list.
                        string[]? processes = JsonSerializer.Deserialize<string[]>(JsonSerializer.Deserialize<Ipc_message>(response).Body);

                        // Elements are copied in the server's order, and duplicates are kept.
                        foreach (string process in processes)
                        {
                            processes_to_return.Add(process);
                        }

                        return processes_to_return;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return processes_to_return;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same two-stage parsing as send_get_scary_processes with the action
        /// "list_registry", and returns an empty list on any failure.
        /// </summary>
        public static async Task<List<string>> send_get_scary_registry()
        {
            List<string> registries_to_return = new List<string> { };

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())
            {
                if (pipeClient == null)
                {
                    return registries_to_return;
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "list_registry" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine(" Sending request to the server: " + request, "GUI (info)");

                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();

                        Trace.WriteLine("Received: " + response, "GUI (info)");

                        // For example, the reply {"Body":"[\"k1\",\"k2\"]"} yields the Body string
                        // ["k1","k2"], which becomes a two-element array.
                        string[]? registries = JsonSerializer.Deserialize<string[]>(JsonSerializer.Deserialize<Ipc_message>(response).Body);

                        foreach (string registry in registries)
                        {
                            registries_to_return.Add(registry);
                        }

                        return registries_to_return;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return registries_to_return;
                    }
                }
            }
        }
        /// <summary>
        /// Sends "get_version" and returns the server's Body as is, or "unknown" when the
        /// connection or parsing fails. A reply whose Body is absent or null returns null rather
        /// than "unknown".
        /// </summary>
        public static async Task<string> send_get_scarecrow_version() {

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())

            {

                if (pipeClient == null)
                {
                    Trace.WriteLine("problem connecting to IPC Server", "GUI (error)");
                    return "unknown";
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        // The version, license level, type, issued-to and token queries are
                        // identical apart from the Action value.
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "get_version" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");

                        // There is no ?. here. A reply of JSON null makes Deserialize return null,
                        // the .Body access then throws, and the catch returns "unknown".
                        return JsonSerializer.Deserialize<Ipc_message>(response).Body;
                    }
                    catch (Exception ex)
                    {
                        // Logs the whole exception, including its stack trace, rather than only
                        // its message.
                        Trace.WriteLine($"problem parsing IPC server response: {ex}", "GUI (error)");
                        return "unknown";
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as send_get_scarecrow_version with the action "get_license_level". Returns
        /// the Body text unchanged, "unknown" on failure, or null if the reply has no Body.
        /// </summary>
        public static async Task<string> send_get_license_level()
        {

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())

            {

                if (pipeClient == null)
                {
                    Trace.WriteLine("problem connecting to IPC Server", "GUI (error)");
                    return "unknown";
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "get_license_level" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");

                        return JsonSerializer.Deserialize<Ipc_message>(response).Body;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"problem parsing IPC server response: {ex}", "GUI (error)");
                        return "unknown";
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern with the action "get_license_type". The caller gets whatever text the
        /// server put in Body.
        /// </summary>
        public static async Task<string> send_get_license_type()
        {

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())

            {

                if (pipeClient == null)
                {
                    Trace.WriteLine("problem connecting to IPC Server", "GUI (error)");
                    return "unknown";
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "get_license_type" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");

                        return JsonSerializer.Deserialize<Ipc_message>(response).Body;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"problem parsing IPC server response: {ex}", "GUI (error)");
                        return "unknown";
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern with the action "get_license_issued_to". Returns "unknown" on connection or
        /// parse failure.
        /// </summary>
        public static async Task<string> send_get_license_issued_to()
        {

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())

            {

                if (pipeClient == null)
                {
                    Trace.WriteLine("problem connecting to IPC Server", "GUI (error)");
                    return "unknown";
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "get_license_issued_to" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");

                        return JsonSerializer.Deserialize<Ipc_message>(response).Body;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"problem parsing IPC server response: {ex}", "GUI (error)");
                        return "unknown";
                    }
                }
            }
        }

        /// <summary>
        /// Sends the action "get_license_token" and returns the Body as is, falling back to
        /// "unknown" on failure.
        /// </summary>
        public static async Task<string> send_get_license_key()
        {

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())

            {

                if (pipeClient == null)
                {
                    Trace.WriteLine("problem connecting to IPC Server", "GUI (error)");
                    return "unknown";
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "get_license_token" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        // Unlike the other calls, this one logs only that a reply arrived, so the
                        // token text does not appear in the trace output.
                        Trace.WriteLine("Received license token response", "GUI (info)");

                        return JsonSerializer.Deserialize<Ipc_message>(response).Body;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"problem parsing IPC server response: {ex}", "GUI (error)");
                        return "unknown";
                    }
                }
            }
        }

        /// <summary>
        /// Sends the "ping" action and returns true only for the Body "pong". Nothing is written to
        /// the trace unless the connection or the exchange fails.
        /// </summary>
        public static async Task<bool> send_scarecrow_agent_ping()
        {

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())

            {

                if (pipeClient == null)
                {
                    Trace.WriteLine("send_scarecrow_agent_ping(): problem connecting to IPC Server", "GUI (error)");
                    return false;
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {

                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "ping" };
                        string? request = JsonSerializer.Serialize(msg);
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();

                        // Without ?., a JSON null reply throws a NullReferenceException inside the
                        // try and is reported as false like any other mismatch.
                        if (JsonSerializer.Deserialize<Ipc_message>(response).Body == "pong")
                            return true;
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same text "true" convention as send_scarecrow_is_running, with the action
        /// "is_autostart_enabled". Any other Body or any failure returns false.
        /// </summary>
        public static async Task<bool> send_scarecrow_is_autostart_enabled()
        {
            using (NamedPipeClientStream? pipeClient = await setup_connection_async())
            {
                if (pipeClient == null)
                {
                    Trace.WriteLine("GUI is scarecrow running, problem connecting to IPC Server", "GUI (error)");
                    return false;
                }

                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "is_autostart_enabled" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");

                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");
                        // A reply of {"Body":"true"} gives true; "false", null or a missing Body
                        // gives false.
                        if (JsonSerializer.Deserialize<Ipc_message>(response)?.Body == "true")
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return false;

                    }
                }
            }
        }
        /// <summary>
        /// Sends "set_autostart_on" and returns true only when the reply's Body is exactly
        /// "autostart_on".
        /// </summary>
        public static async Task<bool> send_scarecrow_autostart_turn_on()
        {
            using (NamedPipeClientStream? pipeClient = await setup_connection_async())

            {
                if (pipeClient == null)
                {
                    return false;
                }


                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "set_autostart_on" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");
                        // The server's confirmation word must match exactly, so any other Body
                        // counts as failure even if the server acted on the request.
                        if (JsonSerializer.Deserialize<Ipc_message>(response)?.Body == "autostart_on")
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return false;

                    }
                }

            }
        }
        /// <summary>
        /// Sends "set_autostart_off" and returns true only for the Body "autostart_off". Connection
        /// and parse failures return false.
        /// </summary>
        public static async Task<bool> send_scarecrow_autostart_turn_off()
        {

            using (NamedPipeClientStream? pipeClient = await setup_connection_async())
            {
                if (pipeClient == null)
                {
                    return false;
                }


                using (StreamReader sr = new StreamReader(pipeClient))
                using (StreamWriter sw = new StreamWriter(pipeClient))
                {
                    try
                    {
                        var msg = new Ipc_message { Version = 1, Type = "request", Action = "set_autostart_off" };
                        string? request = JsonSerializer.Serialize(msg);
                        Trace.WriteLine("Sending request to the server: " + request, "GUI (info)");
                        await sw.WriteLineAsync(request);
                        await sw.FlushAsync();

                        string? response = await sr.ReadLineAsync();
                        Trace.WriteLine("Received: " + response, "GUI (info)");
                        // The match is ordinal and case-sensitive, in the same way as the turn-on
                        // check.
                        if (JsonSerializer.Deserialize<Ipc_message>(response)?.Body == "autostart_off")
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message, "GUI (error)");
                        return false;

                    }
                }
            }
        }
        
   }
}
