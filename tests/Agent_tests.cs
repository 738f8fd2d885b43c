/*
 * Each test starts its own agent process through Agent_process and talks to it over the named
 * pipe, mostly with the GUI's Ipc_handler and in one test with raw lines. The Agent_process
 * constructor waits until a ping is answered, so every request here reaches an agent that is
 * already serving. Disposal sends exit and kills the agent if it does not end in time. The tests
 * run one at a time because they all share one pipe name.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using scarecrow_gui;
using Xunit;

namespace scarecrow_tests
{
    /// <summary>
    /// The GUI's jobs, through its own Ipc_handler, against the agent's process.
    /// </summary>
    public class Agent_tests
    {
        [Fact]
        public void Start_loads_the_config_beside_the_exe_and_answers_ping()
        {
            // Its constructor waits for the ping; the whole log is read once the agent has ended.
            Agent_process agent = new Agent_process();
            agent.Dispose();

            // The expected path is the folder copy that Agent_process wrote the config into. Here
            // it is also the working folder, because no other working folder is passed.
            Assert.Contains("Loading Config file from " + Path.Combine(agent.folder, "scarecrow_conf.xml"), agent.log);
            // The pings and the exit added the GUI's console listener once in all.
            Assert.Single(Trace.Listeners.OfType<ConsoleTraceListener>());
        }

        [Fact]
        public async Task Version_is_the_agents_assembly_version()
        {
            using Agent_process agent = new Agent_process();

            // This reads the copied executable's metadata, the same assembly whose version perform
            // returns for get_version.
            string expected = AssemblyName.GetAssemblyName(Path.Combine(agent.folder, "scarecrow_agent.exe")).Version!.ToString();
            Assert.Equal(expected, await Ipc_handler.send_get_scarecrow_version());
        }

        [Fact]
        public async Task Licence_is_free_with_no_key()
        {
            using Agent_process agent = new Agent_process();

            // perform answers all four licence actions with fixed strings, so nothing set up for
            // the test can change them.
            Assert.Equal("FREE", await Ipc_handler.send_get_license_level());
            Assert.Equal("unknown", await Ipc_handler.send_get_license_type());
            Assert.Equal("unknown", await Ipc_handler.send_get_license_issued_to());
            Assert.Equal("unknown", await Ipc_handler.send_get_license_key());
        }

        [Fact]
        public async Task Autostart_turned_on_outlives_a_restart_and_turns_off()
        {
            string home;
            using (Agent_process agent = new Agent_process())
            {
                home = agent.home;
                // A fresh HOME starts with no registered task.
                Assert.False(await Ipc_handler.send_scarecrow_is_autostart_enabled());
                Assert.True(await Ipc_handler.send_scarecrow_autostart_turn_on());
                Assert.True(await Ipc_handler.send_scarecrow_is_autostart_enabled());
            }

            using (Agent_process agent = new Agent_process(home: home))
            {
                Assert.True(await Ipc_handler.send_scarecrow_is_autostart_enabled());
                Assert.True(await Ipc_handler.send_scarecrow_autostart_turn_off());
                Assert.False(await Ipc_handler.send_scarecrow_is_autostart_enabled());
            }
        }

        [Fact]
        public async Task Exit_says_goodbye_and_ends_the_agent_and_its_decoys()
        {
            using Agent_process agent = new Agent_process();
            // Scarecrow.start runs before serve, so the decoys already run by the time the
            // constructor's ping succeeds.
            Assert.True(Agent_process.decoy_running("decoy_a.exe"));

            // serve leaves its loop only after an exit answered without error. run_agent then
            // calls stop, which kills the decoys before the process ends.
            Assert.True(await Ipc_handler.send_exit());

            // When Dispose runs later, it finds the process has exited and sends nothing.
            Assert.True(agent.process.WaitForExit(10000));
            Assert.False(Agent_process.decoy_running("decoy_a.exe"));
            Assert.False(Agent_process.decoy_running("decoy_b.exe"));
        }

        [Fact]
        public async Task Unknown_action_or_a_line_that_is_no_message_gets_an_error_and_serving_goes_on()
        {
            using Agent_process agent = new Agent_process();

            // answer copies Action into the response before perform throws, so Action keeps the
            // request's value and Body names it.
            Ipc_message unknown = await send_line("{\"Version\":1,\"Type\":\"request\",\"Action\":\"dance\"}");
            Assert.True(unknown.error);
            Assert.Equal("dance", unknown.Action);
            Assert.Contains("dance", unknown.Body);

            // Deserialize throws before Action is copied, so the response keeps only the fields it
            // was built with, such as Type.
            Ipc_message garbage = await send_line("not json");
            Assert.True(garbage.error);
            Assert.Equal("response", garbage.Type);

            // This ping is answered only if answer caught both failures and serve moved on to its
            // next pipe instance.
            Assert.True(await Ipc_handler.send_scarecrow_agent_ping());
        }

        /// <summary>
        /// Disposing the pipe after the reply is read hangs up, and that lets the agent's ReadToEnd
        /// return.
        /// </summary>
        private static async Task<Ipc_message> send_line(string line)
        {
            using NamedPipeClientStream pipe = new NamedPipeClientStream(".", "scarecrow_ipc_server", PipeDirection.InOut);
            await pipe.ConnectAsync(2000);
            using StreamReader sr = new StreamReader(pipe);
            using StreamWriter sw = new StreamWriter(pipe);
            await sw.WriteLineAsync(line);
            await sw.FlushAsync();
            return JsonSerializer.Deserialize<Ipc_message>((await sr.ReadLineAsync())!)!;
        }
    }
}
