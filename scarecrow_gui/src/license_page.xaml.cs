/*
 * Shows the license held by the background agent. On Loaded the page first pings the agent over
 * Ipc_handler and records the answer in IS_AGENT_CONNECTED, which every setter checks before
 * asking for anything. The five setters are then started without being awaited: each runs to its
 * first await and returns, so their requests may overlap and complete in any order, each filling
 * its own TextBlock. Issue and expiry dates are not requested separately but read from the payload
 * of the license key, decoded as a JSON Web Token.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace scarecrow_gui
{
    public sealed partial class license_page : Page
    {

        /// <summary>
        /// Stays false until the ping in page_loaded succeeds; while false, the setters leave their
        /// TextBlocks untouched.
        /// </summary>
        public bool IS_AGENT_CONNECTED = false;


        public license_page()
        {
            InitializeComponent();
            Loaded += page_loaded;


        }

        private async void page_loaded(object sender, RoutedEventArgs e)
        {
            await check_if_agent_connected();
            set_license_level();
            set_license_type();
            set_issued_to();
            set_license_key();
            set_license_dates();
        }

        private async Task<bool> set_license_level()
        {
            if (IS_AGENT_CONNECTED == true)
            {
                string result = await Ipc_handler.send_get_license_level();
                // PRO shows green, FREE red, and any other reply, including an empty one, shows
                // "unknown" in red.
                if (result == "PRO")
                {
                    textblock_license_level.Text = "PRO";
                    textblock_license_level.Foreground = new SolidColorBrush(Microsoft.UI.Colors.Green);
                }
                else if (result == "FREE")
                {
                    textblock_license_level.Text = "FREE";
                    textblock_license_level.Foreground = new SolidColorBrush(Microsoft.UI.Colors.Red);
                }
                else
                {
                    textblock_license_level.Text = "unknown";
                    textblock_license_level.Foreground = new SolidColorBrush(Microsoft.UI.Colors.Red);
                }
            }
            // Every setter on this page returns false whatever happened, so callers cannot tell
            // success from failure by the result.
            return false;
        }

        private async Task<bool> set_license_type()
        {
            if (IS_AGENT_CONNECTED == true)
            {
                string result = await Ipc_handler.send_get_license_type();
                textblock_license_type.Text = result;
            }
            return false;
        }

        private async Task<bool> set_issued_to()
        {
            if (IS_AGENT_CONNECTED == true)
            {
                string result = await Ipc_handler.send_get_license_issued_to();
                // A "*" holder is shown as Everyone; any other value is shown unchanged.
                if (result == "*") { result = "Everyone";  }
                textblock_issued_to.Text = result;
            }
            return false;
        }

        private async Task<bool> set_license_key()
        {
            if (IS_AGENT_CONNECTED == true)
            {
                string result = await Ipc_handler.send_get_license_key();
                textblock_license_key.Text = result;
            }
            return false;
        }

        private async Task<bool> set_license_dates()
        {
            if (IS_AGENT_CONNECTED == true)
            {
                // Makes the same request as set_license_key and treats the key itself as a JWT.
                string jwt = await Ipc_handler.send_get_license_key();
                // An empty key or the literal "unknown" leaves the date fields unchanged.
                if (string.IsNullOrEmpty(jwt) || jwt == "unknown")
                    return false;

                try
                {
                    // Split JWT into parts: header.payload.signature
                    var parts = jwt.Split('.');
                    // A key that does not split into exactly three dot-separated parts is skipped
                    // without error.
                    if (parts.Length == 3)
                    {
                        var payload = parts[1];
                        var jsonBytes = Base64UrlDecode(payload);
                        using var doc = JsonDocument.Parse(jsonBytes);
                        var root = doc.RootElement;

                        // iat = issued at (Unix timestamp)
                        if (root.TryGetProperty("iat", out var iatElem) && iatElem.TryGetInt64(out var iatVal))
                        {
                            // Seconds since the Unix epoch are converted to local time, and "g"
                            // prints the current culture's short date and time; values outside
                            // DateTimeOffset's range throw and are caught below.
                            var iatDate = DateTimeOffset.FromUnixTimeSeconds(iatVal).LocalDateTime;
                            textblock_issued_at.Text = iatDate.ToString("g");
                        }

                        // exp = expires at (Unix timestamp)
                        if (root.TryGetProperty("exp", out var expElem) && expElem.TryGetInt64(out var expVal))
                        {
                            var expDate = DateTimeOffset.FromUnixTimeSeconds(expVal).LocalDateTime;
                            textblock_expires_at.Text = expDate.ToString("g");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Bad base64, invalid JSON or an out-of-range timestamp ends here; a date
                    // already written stays on screen.
                    Trace.WriteLine("Error parsing license JWT: " + ex.Message, "GUI (error)");
                }
            }
            return false;
        }

        /// <summary>
        /// Turns base64url into standard base64: - and _ become + and /, then the stripped =
        /// padding is restored. A 22-character segment has 22 % 4 = 2, so == is added to reach 24;
        /// a remainder of 1 cannot come from valid base64 and throws. The decoded bytes are read as
        /// UTF-8 text.
        /// </summary>
        private string Base64UrlDecode(string input)
        {
            string s = input;
            s = s.Replace('-', '+');
            s = s.Replace('_', '/');
            switch (s.Length % 4)
            {
                case 0: break;
                case 2: s += "=="; break;
                case 3: s += "="; break;
                default: throw new ArgumentException("Illegal base64url string!");
            }
            byte[] bytes = Convert.FromBase64String(s);
            return Encoding.UTF8.GetString(bytes);
        }

        private async Task<bool> check_if_agent_connected()
        {

            // The result is stored so the setters can check it without pinging again.
            if (await Ipc_handler.send_scarecrow_agent_ping() == true)
            {
                IS_AGENT_CONNECTED = true;
                return true;

            }
            else
            {
                IS_AGENT_CONNECTED = false;
                return false;
            }
        }


    }
}
