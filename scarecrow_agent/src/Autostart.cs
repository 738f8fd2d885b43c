/*
 * Turns automatic start-up of the agent on and off through two mechanisms. The first is an
 * "autostart" value under the HKLM SOFTWARE\Scarecrow key. The second is a scheduled task that
 * launches the agent executable at logon with the highest run level. enable_auto_start and
 * disable_auto_start drive both mechanisms. The create_/delete_autostart_schedule_task wrappers
 * first consult does_startup_task_exists, so repeated calls report success without registering or
 * deleting again. Task scheduler exceptions are caught and turned into false, while a missing
 * registry key or value only shows up as a trace message.
 */
using System;
using System.Linq;
using Microsoft.Win32.TaskScheduler;
using Microsoft.Win32;
using System.Diagnostics;


namespace scarecrow_agent
{
    public static class Autostart
    {
        /// <summary>
        /// The result reflects only the task registration; the registry outcome is discarded, so a
        /// missing autostart value still yields true if the task registers.
        /// </summary>
        public static bool enable_auto_start()
        {
            autostart_registry_on();
            if (create_task())
            {
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// As with enabling, only the task deletion decides the returned value, and
        /// autostart_registry_off reports nothing back.
        /// </summary>
        public static bool disable_auto_start()
        {
            autostart_registry_off();
            if (delete_task())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only updates an existing value: if the key or the autostart value name is absent,
        /// nothing is created and false is returned.
        /// </summary>
        public static bool autostart_registry_on()
        {

            using RegistryKey? regKey_scarecrow = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Scarecrow", true);


            // This Contains is LINQ over the name array, so the match is case-sensitive even
            // though registry value names are not.
            if (regKey_scarecrow != null && regKey_scarecrow.GetValueNames().Contains("autostart"))
            {
                Trace.WriteLine("Autostart: Setting registry autostart to 1 - ON", "Agent (info)");
                // An int argument is stored as a DWORD value.
                regKey_scarecrow.SetValue("autostart", 1);
                return true;
            }
            else
            {
                Trace.WriteLine("Autostart: Unable to find the scarecrow autostart registry entry", "error");
                return false;
            }
        }
        /// <summary>
        /// Mirror of autostart_registry_on that writes 0, with the same existing-value requirement
        /// but no result for the caller.
        /// </summary>
        public static void autostart_registry_off()
        {
            using RegistryKey? regKey_scarecrow = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Scarecrow", true);
            if (regKey_scarecrow != null && regKey_scarecrow.GetValueNames().Contains("autostart"))
            {
                Trace.WriteLine("Autostart: Setting registry autostart to 0 - OFF", "Agent (info)");
                regKey_scarecrow.SetValue("autostart", 0);
            }
            else
            {
                Trace.WriteLine("Autostart: Unable to find the scarecrow autostart registry entry", "error");
            }
        }

        /// <summary>
        /// An existing task is left untouched and counted as success, so calling this twice does
        /// not re-register.
        /// </summary>
        public static bool create_autostart_schedule_task()
        {
            if (!does_startup_task_exists())
            {
                if (create_task())
                {
                    Trace.WriteLine("Autostart: AutoStartup of scarecrow schedule tasked created", "Agent (info)");
                    return true;
                }
                else
                {
                    Trace.WriteLine("Autostart: Tried to enable autostart schedule task, but there was a problem.", "error");
                    return false;
                }
            }
            else
            {
                Trace.WriteLine("Autostart: AutoStartup of scarecrow scheduled task **already** enabled", "Agent (info)");
                return true;
            }
        }
        /// <summary>
        /// An absent task counts as success, so callers can run this repeatedly without it failing.
        /// </summary>
        public static bool delete_autostart_schedule_task()
        {
            if (does_startup_task_exists())
            {
                if (delete_task())
                {
                    Trace.WriteLine("Autostart: AutoStartup scheduled task deleted", "Agent (info)");
                    return true;
                }
                else
                {
                    Trace.WriteLine("Autostart: Tried to delete autostartup scheduled task, but there was a problem..", "error");
                    return false;
                }
            }
            else
            {
                Trace.WriteLine("Autostart: AutoStartup scheduled task disabled (Couldnt find it)", "Agent (info)");
                return true;
            }
        }
        /// <summary>
        /// Matches by exact, case-sensitive name against the same name create_task registers and
        /// delete_task removes.
        /// </summary>
        public static bool does_startup_task_exists()
        {
            using TaskService ts = new TaskService();
            if (ts.RootFolder.AllTasks.Any(t => t.Name == "TelvoVik"))
            {
                return true;
            }
            else {
                return false;
            }
        }
       

        /// <summary>
        /// Builds a task that runs the agent executable on logon, elevated and without battery
        /// restrictions, then registers it in the root folder. Any exception during building or
        /// registration is traced and mapped to false.
        /// </summary>
        private static bool create_task()
        {
            try
            {
                TaskDefinition td = TaskService.Instance.NewTask();
                td.RegistrationInfo.Author = "TelvoVik.com";
                td.RegistrationInfo.Description = "Automatically runs telvovik on startup";
                td.Principal.RunLevel = TaskRunLevel.Highest;
                // Both battery settings are cleared so the task neither refuses to start nor stops
                // when the machine runs on battery.
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StopIfGoingOnBatteries = false;
                // No user is set on the trigger, so it is not tied to one account's logon.
                LogonTrigger lt = new LogonTrigger();
                td.Triggers.Add(lt);
                ExecAction ea = new ExecAction();
                ea.Path = "C:\\Program Files\\TelvoVik\\Agent\\scarecrow_agent.exe";
                ea.WorkingDirectory = "C:\\Program Files\\TelvoVik\\Agent";
                td.Actions.Add(ea);
                TaskService.Instance.RootFolder.RegisterTaskDefinition("TelvoVik", td);
                Trace.WriteLine("Autostart: Scarecrow auto start task created sucessfully", "Agent (info)");
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Autostart: Probelm creating scarecrow auto start task:: {ex}", "error");
                return false;
            }
        }
        /// <summary>
        /// Checks existence with a fresh TaskService but deletes through TaskService.Instance; a
        /// missing task returns true early without touching success.
        /// </summary>
        private static bool delete_task()
        {
            bool success;
            using TaskService ts = new TaskService();
            if (ts.RootFolder.AllTasks.Any(t => t.Name == "TelvoVik"))
            {
                try
                {
                    // The second argument asks the library to throw if the task is missing, so a
                    // task removed between the check and this call lands in the catch.
                    TaskService.Instance.RootFolder.DeleteTask("TelvoVik", true);
                    Trace.WriteLine("Autostart: TelvoVik start task sucessfully deleted", "Agent (info)");
                    success = true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Autostart: Issue deleting scarecrow auto startup task: {ex}", "error");
                    success = false;
                }
            }
            else {
                Trace.WriteLine("Autostart: Tried to delete scarecrow auto start task, but it didnt exist.", "Agent (info)");
                return true;
            }
            return success;
        }
        /// <summary>
        /// Removes the task registered under the name "Scarecrow Autostart" if present; errors are
        /// traced and swallowed, and nothing is returned.
        /// </summary>
        public static void cleanup_old_scarecrow_autostart_task()
        {
            using TaskService ts = new TaskService();
            if (ts.RootFolder.AllTasks.Any(t => t.Name == "Scarecrow Autostart"))
            {
                try
                {
                    TaskService.Instance.RootFolder.DeleteTask("Scarecrow Autostart", true);
                    Trace.WriteLine("Autostart: old telvovik startup task found, and its now deleted", "Agent (info)");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Autostart: Old telvovik startup task found, but there was a problem deleting it: {ex}", "error");
                }
            }

        }

    }
}
