/*
 * The tests check the decoy switch and the process and registry lists through Ipc_handler against
 * what really runs and which keys really exist under the agent's HOME. Each test passes its own
 * config, either DEFAULT_CONFIG or a variation of it, to pin down one rule of starting, stopping
 * or config loading.
 */
using System.IO;
using System.Threading.Tasks;
using scarecrow_gui;
using Xunit;

namespace scarecrow_tests
{
    /// <summary>
    /// The home page's switch and lists, through the GUI's Ipc_handler, and the config rules
    /// that they rest on.
    /// </summary>
    public class Decoy_tests
    {
        /// <summary>
        /// This uses the root\name form that list_registry returns.
        /// </summary>
        private const string KEY = @"HKCU\Software\Decoy Vendor\Decoy Tool";

        [Fact]
        public async Task Launch_runs_the_configured_decoys_and_lists_them()
        {
            using Agent_process agent = new Agent_process();

            Assert.True(await Ipc_handler.send_scarecrow_is_running());
            // The order is that of decoy_processes, which start fills as it walks the configured
            // names.
            Assert.Equal(new[] { "decoy_a.exe", "decoy_b.exe" }, await Ipc_handler.send_get_scary_processes());
            Assert.True(Agent_process.decoy_running("decoy_a.exe"));
            Assert.True(Agent_process.decoy_running("decoy_b.exe"));
            // list_registry checks each configured key against the registry at the moment of the
            // call.
            Assert.Equal(new[] { KEY }, await Ipc_handler.send_get_scary_registry());
            Assert.True(agent.user_key_exists(@"Software\Decoy Vendor\Decoy Tool"));
        }

        [Fact]
        public async Task Stop_removes_what_start_made_and_start_brings_it_back()
        {
            // Making software/kept in Mono's registry folder beforehand means start finds no
            // absent part on that path, so it records no created key for it.
            string home = Directory.CreateTempSubdirectory("home_").FullName;
            // A key that is there before the agent starts.
            Directory.CreateDirectory(Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "kept"));
            string config = Agent_process.DEFAULT_CONFIG.Replace("</scarecrow>",
                @"<registry_key><root>HKCU</root><name>Software\Kept</name></registry_key></scarecrow>");
            using Agent_process agent = new Agent_process(config, home);
            // Both keys are listed because decoy_keys holds every configured key, whether start
            // created it or not.
            Assert.Equal(new[] { KEY, @"HKCU\Software\Kept" }, await Ipc_handler.send_get_scary_registry());

            Assert.True(await Ipc_handler.send_scarecrow_turn_off());

            Assert.False(await Ipc_handler.send_scarecrow_is_running());
            Assert.Empty(await Ipc_handler.send_get_scary_processes());
            // stop clears decoy_keys, so the list is empty even though Software\Kept remains in
            // the registry.
            Assert.Empty(await Ipc_handler.send_get_scary_registry());
            Assert.False(Agent_process.decoy_running("decoy_a.exe"));
            // The agent made the vendor's key as well as the tool's, so both go.
            Assert.False(agent.user_key_exists(@"Software\Decoy Vendor"));
            // stop deletes only the entries in created_keys, and Software\Kept was never added
            // there.
            Assert.True(agent.user_key_exists(@"Software\Kept"));
            // A second stop has nothing recorded, so its loops do nothing and it still succeeds.
            Assert.True(await Ipc_handler.send_scarecrow_turn_off());

            Assert.True(await Ipc_handler.send_scarecrow_turn_on());
            // The second start returns at once because is_running is true. That is why the list
            // below shows two names and not four.
            Assert.True(await Ipc_handler.send_scarecrow_turn_on());

            Assert.True(await Ipc_handler.send_scarecrow_is_running());
            Assert.Equal(new[] { "decoy_a.exe", "decoy_b.exe" }, await Ipc_handler.send_get_scary_processes());
            Assert.True(Agent_process.decoy_running("decoy_b.exe"));
            // The vendor key is absent again, so start recreates it with Software\Decoy Vendor as
            // first_absent.
            Assert.True(agent.user_key_exists(@"Software\Decoy Vendor\Decoy Tool"));
        }

        [Fact]
        public async Task Config_beside_the_exe_is_taken_before_one_in_the_working_folder()
        {
            string working_folder = Directory.CreateTempSubdirectory("work_").FullName;
            File.WriteAllText(Path.Combine(working_folder, "scarecrow_conf.xml"),
                "<scarecrow><process><name>decoy_working.exe</name></process></scarecrow>");

            using Agent_process agent = new Agent_process(working_folder: working_folder);

            // Only the config beside the executable is read, so decoy_working.exe never starts.
            Assert.Equal(new[] { "decoy_a.exe", "decoy_b.exe" }, await Ipc_handler.send_get_scary_processes());
        }

        [Fact]
        public async Task Entries_without_exactly_the_children_they_need_are_skipped()
        {
            using Agent_process agent = new Agent_process(@"<scarecrow>
  <process></process>
  <process><name>decoy_two.exe</name><name>decoy_other.exe</name></process>
  <process><name>decoy_a.exe</name></process>
  <registry_key><name>Software\No Root</name></registry_key>
  <registry_key><root>HKCU</root></registry_key>
  <registry_key><root>HKCU</root><name>Software\Complete</name></registry_key>
</scarecrow>");

            // Of the process entries, only the one with a single name is kept. Of the registry
            // entries, only the one with both a root and a name is kept.
            Assert.Equal(new[] { "decoy_a.exe" }, await Ipc_handler.send_get_scary_processes());
            Assert.Equal(new[] { @"HKCU\Software\Complete" }, await Ipc_handler.send_get_scary_registry());
        }
    }
}
