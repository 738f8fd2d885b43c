/*
 * Shows whether a background agent process is running and answering, lets the user launch it,
 * switches the agent's protection on or off, and lists the processes and registry entries the
 * agent reports. On load, a polling loop runs for the life of the page, one pass about every two
 * seconds: it checks for the process, pings it over IPC, and updates the status text, the launch
 * button and IS_AGENT_CONNECTED. When the connection comes back online, the loop refreshes the
 * version and license labels, and while connected it syncs the toggle switch with the agent's
 * reported state. The toggle handler sends the turn-on or turn-off request, then fills or clears
 * the two collections. Nearly every method reads the shared connection flag and the switch's IsOn,
 * so a change to either affects the others.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace scarecrow_gui
{
    public sealed partial class home_page : Page
    {
        /// <summary>
        /// Only the polling loop sets this. While it is false, the version and license methods do
        /// nothing and set_enabled_disabled_switch only turns the switch off.
        /// </summary>
        public bool IS_AGENT_CONNECTED;

        /// <summary>
        /// These are cleared and refilled in place, never replaced, so an observer of each
        /// collection sees every change.
        /// </summary>
        public ObservableCollection<Scary_process> scary_running_processes;
        public ObservableCollection<Scary_registry> scary_running_registry;

        public home_page()
        {
            this.scary_running_processes = [];
            this.scary_running_registry = [];
            // The page starts empty and disconnected; the first successful ping in the polling
            // loop sets the real state.
            this.IS_AGENT_CONNECTED = false;

            this.InitializeComponent();

            // this deals with elements initialization
            this.Loaded += home_page_loaded;
        }

        /// <summary>
        /// None of these calls is awaited, so each runs up to its first await and the handler
        /// returns. On this first pass IS_AGENT_CONNECTED is still false, so the switch, version
        /// and license calls do nothing useful yet; the polling loop repeats them once the agent
        /// answers. If no agent process exists, check_that_background_agent_is_running runs after
        /// the loop's first pass and overwrites its "Not Running" text with "Launching...".
        /// </summary>
        private void home_page_loaded(object sender, RoutedEventArgs e)
        {
            poll_agent_check_if_connected();
            set_enabled_disabled_switch();
            set_version_number();
            set_license_level();
            check_that_background_agent_is_running();
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. Any status text set here lasts
        /// only until the polling loop's next pass rewrites it.
        /// </summary>
        private Task check_that_background_agent_is_running()
        {
            if (!Util.is_scarecrow_agent_process_running())
            {
                Trace.WriteLine("Background agent not running, attempting to start...", "GUI (info)");
                this.textblock_is_agent_connected.Text = "Launching...";
                if (!Util.launch_scarecrow_agent())
                {
                    Trace.WriteLine("Failed to launch background agent.", "GUI (error)");
                    this.textblock_is_agent_connected.Text = "Failed to launch agent";
                }
            }
            else
            {
                Trace.WriteLine("Background agent check - its already running. Good", "GUI (info)");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// This is async void, so callers cannot await it and it returns at its first await. It
        /// makes two IPC round trips, processes first and then registry entries.
        /// </summary>
        private async void update_list_boxes()
        {
            Trace.WriteLine("Updating list boxes...", "GUI (info)");

            List<string> processes = await Ipc_handler.send_get_scary_processes();

            // While the fetch waited, the switch may have gone off, or off and on with a second
            // fetch: the lists then stay empty, or take only this fetch's items.
            if (!this.enable_toggle_button.IsOn)
            {
                return;
            }
            this.scary_running_processes.Clear();
            foreach (string process in processes)
            {
                this.scary_running_processes.Add(new Scary_process(process));
            }


            // This fetch awaits again, so the switch is checked a second time before the registry
            // list is touched.
            List<string> registries = await Ipc_handler.send_get_scary_registry();

            if (!this.enable_toggle_button.IsOn)
            {
                return;
            }
            this.scary_running_registry.Clear();
            foreach (string r in registries)
            {
                this.scary_running_registry.Add(new Scary_registry(r));
            }
        }


        /// <summary>
        /// IsOn is written only when it differs from the agent's state. Writing IsOn raises
        /// Toggled, which reruns ToggleSwitch_Toggled. For example, if the agent reports on while
        /// the switch is off, the switch is set on, the turn-on request is sent again and the lists
        /// are filled.
        /// </summary>
        private async Task set_enabled_disabled_switch()
        {
            if (this.IS_AGENT_CONNECTED)
            {
                bool is_on = await Ipc_handler.send_scarecrow_is_running();

                if (is_on && !this.enable_toggle_button.IsOn)
                {
                    Trace.WriteLine(" Scarecrow is on (sync), so enabling toggle switch", "GUI (info)");
                    this.enable_toggle_button.IsOn = true;
                }
                else
                {
                    if (!is_on && this.enable_toggle_button.IsOn)
                    {
                        Trace.WriteLine(" Scarecrow is off (sync), so disabling toggle switch", "GUI (info)");
                        this.enable_toggle_button.IsOn = false;
                    }
                }
            }
            else
            {
                // With no connection, the switch is forced off. That also raises Toggled and runs
                // the handler's off branch.
                if (this.enable_toggle_button.IsOn)
                {
                    // if its on, but the agent is not connected (its crashed) so turn it off
                    this.enable_toggle_button.IsOn = false;
                }
            }
        }

        /// <summary>
        /// The version string is shown exactly as the agent sends it. Only a value other than the
        /// literal "unknown" turns the text green; otherwise the existing colour stays.
        /// </summary>
        private async Task set_version_number()
        {
            if (this.IS_AGENT_CONNECTED)
            {
                string version = await Ipc_handler.send_get_scarecrow_version();
                Trace.WriteLine(" Setting scarecrow version to " + version, "GUI (info)");
                this.textblock_scarecrow_version.Text = version;

                if (version != "unknown")
                {
                    SolidColorBrush brush = new(Microsoft.UI.Colors.Green);
                    this.textblock_scarecrow_version.Foreground = brush;
                }
            }
        }

        /// <summary>
        /// Only "PRO" and "FREE" get custom text, and only PRO changes the colour. Any other value
        /// is shown raw, and the colour is never reset.
        /// </summary>
        private async Task set_license_level()
        {
            if (this.IS_AGENT_CONNECTED)
            {
                string level = await Ipc_handler.send_get_license_level();
                Trace.WriteLine(" Setting scarecrow license level to " + level, "GUI (info)");

                if (level == "PRO")
                {
                    this.textblock_license_level.Text = "PRO (Fully unlocked)";
                    SolidColorBrush brush = new (Microsoft.UI.Colors.Green);
                    this.textblock_license_level.Foreground = brush;
                } else
                if (level == "FREE")
                {
                    this.textblock_license_level.Text = "FREE (Limited functionality. Visit shop.example to unlock the full version)";
                }
                else
                {
                    this.textblock_license_level.Text = level;
                }
            }
        }


        #region background_agent_communication

        /// <summary>
        /// In both branches the progress ring shows only while the IPC request is pending. The
        /// lists are changed only after the agent call returns.
        /// </summary>
        private async void ToggleSwitch_Toggled(object sender, RoutedEventArgs e)
        {
            if (sender is ToggleSwitch toggleSwitch)
            {
                if (toggleSwitch.IsOn)
                {
                    Trace.WriteLine(" Scarecrow Toggle: ON", "GUI (info)");
                    this.enabled_toggle_progressring.IsActive = true;
                    this.enabled_toggle_progressring.Visibility = Visibility.Visible;
                    await Ipc_handler.send_scarecrow_turn_on();

                    this.enabled_toggle_progressring.IsActive = false;
                    this.enabled_toggle_progressring.Visibility = Visibility.Collapsed;

                    // This is not awaited, so the expanders open before the lists are filled.
                    // update_list_boxes replaces the lists' items when its fetch returns, unless
                    // the switch has gone off by then.
                    update_list_boxes();

                    this.expander_scary_processes.IsExpanded = true;
                    this.expander_scary_processes.Header = "Scary Processes (on)";
                    this.expander_scary_registry.IsExpanded = true;
                    this.expander_scary_registry.Header = "Scary Registry Entries (on)";

                }
                else
                {
                    Trace.WriteLine(" Scarecrow Toggle: OFF", "GUI (info)");
                    this.enabled_toggle_progressring.IsActive = true;
                    this.enabled_toggle_progressring.Visibility = Visibility.Visible;
                    await Ipc_handler.send_scarecrow_turn_off();

                    this.enabled_toggle_progressring.IsActive = false;
                    this.enabled_toggle_progressring.Visibility = Visibility.Collapsed;

                    // The lists are cleared here, and update_list_boxes checks IsOn after each
                    // fetch, so the lists stay empty while the switch is off.
                    this.scary_running_processes.Clear();
                    this.scary_running_registry.Clear();

                    this.expander_scary_processes.IsExpanded = false;
                    this.expander_scary_processes.Header = "Scary Processes (off)";
                    this.expander_scary_registry.IsExpanded = false;
                    this.expander_scary_registry.Header = "Scary Registry Entries (off)";
                }
            }
        }

        /// <summary>
        /// The result of the launch is ignored and the button is hidden at once. If the next
        /// polling pass still finds no agent answering, it shows the button again and sets "Not
        /// Running".
        /// </summary>
        private void Button_Launch_Agent_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Launch Agent button clicked", "GUI (info)");
            this.textblock_is_agent_connected.Text = "Launching...";
            this.button_launch_agent.Visibility = Visibility.Collapsed;

            Util.launch_scarecrow_agent();
        }


        // every so often, check whether the background agent is running and whether we're connected
        private async Task poll_agent_check_if_connected()
        {
            // The loop never exits. Each pass takes the two-second delay plus any IPC time, and a
            // ping is sent only when the agent process exists.
            while (true)
            {
                bool pong = false;
                if (Util.is_scarecrow_agent_process_running())
                {
                    pong = await Ipc_handler.send_scarecrow_agent_ping();
                }
                else
                {
                    Trace.WriteLine("Scarecrow background agent not running", "GUI (info)");
                }

                if (pong)
                {
                    // Version and license are fetched only when the connection goes from offline
                    // to online, not on every pass.
                    if (!this.IS_AGENT_CONNECTED)
                    {
                        Trace.WriteLine("Agent connection has come back online", "GUI (info)");
                        this.IS_AGENT_CONNECTED = true;
                        this.enable_toggle_button.IsEnabled = true; // allow the user to interact with the scarecrow toggle switch
                        await set_version_number();
                        await set_license_level();
                    }

                    // The status text and colour are rewritten on every connected pass. This
                    // replaces any "Launching..." text left by the launch paths.
                    this.IS_AGENT_CONNECTED = true;
                    this.textblock_is_agent_connected.Text = "Running";
                    SolidColorBrush brush = new(Microsoft.UI.Colors.Green);
                    this.textblock_is_agent_connected.Foreground = brush;
                    this.button_launch_agent.Visibility = Visibility.Collapsed;

                    // The switch is resynced on every connected pass, so a change in the agent's
                    // on or off state shows up within about one pass.
                    await set_enabled_disabled_switch();
                }
                else
                {
                    if (this.IS_AGENT_CONNECTED)
                    {
                        Trace.WriteLine("Agent connection has gone offline", "GUI (info)");
                        this.IS_AGENT_CONNECTED = false;
                        // Setting IsOn to false raises Toggled. That runs the handler's off
                        // branch, which clears both lists and collapses the expanders.
                        this.enable_toggle_button.IsOn = false;   // if the agent has crashed, we'll need to turn scarecrow off 
                        this.enable_toggle_button.IsEnabled = false; // block the user from interacting with scarecrow toggle switch
                    }

                    this.IS_AGENT_CONNECTED = false;
                    this.textblock_is_agent_connected.Text = "Not Running";
                    SolidColorBrush brush = new(Microsoft.UI.Colors.Red);
                    this.textblock_is_agent_connected.Foreground = brush;
                    this.button_launch_agent.Visibility = Visibility.Visible;
                }

                // This sets the polling interval. The delay is awaited, so a slow ping only
                // lengthens the pass and passes never overlap.
                await Task.Delay(2000);
            }
        }
        #endregion background_agent_communication

    }


}
