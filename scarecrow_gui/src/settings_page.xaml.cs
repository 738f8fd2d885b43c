/*
 * Lets the user switch the agent's autostart on or off through a checkbox. On Loaded the page
 * pings the agent over Ipc_handler, enabling the checkbox only if it answered, then asks for the
 * current autostart state and reflects it in the checkbox. The Checked and Unchecked handlers
 * forward a change to the agent only while IS_AGENT_CONNECTED is true.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.UI.Notifications;
using System.Text.Json;
using System.IO.Pipes;


namespace scarecrow_gui
{
    public sealed partial class settings_page : Page
    {
        public bool IS_AGENT_CONNECTED = false;

        public settings_page()
        {
            this.InitializeComponent();
            Loaded += page_loaded;
            

        }

        private async void page_loaded(object sender, RoutedEventArgs e)
        {
            await check_if_agent_connected();
            // Started after the ping finishes, whatever its result, and not awaited.
            set_autostart_enabled_switch_to_current_status();
        }


        private async void checkbox_autorun_on_startup_Checked(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("autorun checkbox checked, setting autostart on", "GUI(info)");

            // Without a connection the box still changes state but nothing is sent.
            if (IS_AGENT_CONNECTED == true)
            {
                await Ipc_handler.send_scarecrow_autostart_turn_on();
            }

        }

        private async void checkbox_autorun_on_startup_Unchecked(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("autorun checkbox unchecked, setting autostart off", "GUI(info)");

            if (IS_AGENT_CONNECTED == true)
            {
                await Ipc_handler.send_scarecrow_autostart_turn_off();
            }

        }

        private async Task<bool> check_if_agent_connected()
        {
            bool result = await Ipc_handler.send_scarecrow_agent_ping();

            if (result == true)
            {
                IS_AGENT_CONNECTED = true;
                checkbox_autorun_on_startup.IsEnabled = true;

            }
            else
            {
                IS_AGENT_CONNECTED = false;
                checkbox_autorun_on_startup.IsEnabled = false;
            }
            return result;
        }

        private async Task<bool> set_autostart_enabled_switch_to_current_status()
        {
            // Setting IsChecked raises Checked or Unchecked when the value changes, so while
            // connected those handlers send the state just read back to the agent.
            if (await Ipc_handler.send_scarecrow_is_autostart_enabled() == true)
            {
                checkbox_autorun_on_startup.IsChecked = true;
            } else
            {
                checkbox_autorun_on_startup.IsChecked = false;

            }
            return false;
        }
        
    }
}
