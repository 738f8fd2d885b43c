// Stand-in for Windows' Task Scheduler service, which the real TaskScheduler package needs and no
// machine here has. It holds only the members that the agent's Autostart calls. Each registered
// task is kept as a file in one folder, so a registration outlives the process that made it; no
// task is ever run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskRunLevel { LUA, Highest }

    public class TaskService : IDisposable
    {
        public static TaskService Instance { get; } = new TaskService();

        /// <summary>
        /// Holds no connection to release: the tasks are plain files.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Every task lives in this one folder, under the user's local application data.
        /// </summary>
        public TaskFolder RootFolder { get; } = new TaskFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskScheduler"));

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }
    }

    public class TaskFolder
    {
        private readonly string folder;

        public TaskFolder(string folder)
        {
            this.folder = folder;
        }

        private string task_file(string name)
        {
            return Path.Combine(folder, name + ".task");
        }

        public IEnumerable<Task> AllTasks
        {
            get
            {
                if (!Directory.Exists(folder))
                {
                    return Enumerable.Empty<Task>();
                }
                return Directory.GetFiles(folder, "*.task").Select(f => new Task(Path.GetFileNameWithoutExtension(f))).ToList();
            }
        }

        /// <summary>
        /// Writes the definition to the task's file, replacing a task of the same name.
        /// </summary>
        public void RegisterTaskDefinition(string name, TaskDefinition definition)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllLines(task_file(name), definition.to_lines());
        }

        /// <summary>
        /// A task that is not there throws unless ignore_missing is true.
        /// </summary>
        public void DeleteTask(string name, bool ignore_missing)
        {
            if (!File.Exists(task_file(name)) && !ignore_missing)
            {
                throw new FileNotFoundException("No task named " + name);
            }
            File.Delete(task_file(name));
        }
    }

    public class Task
    {
        public string Name { get; }

        public Task(string name)
        {
            Name = name;
        }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public TaskSettings Settings { get; } = new TaskSettings();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();

        internal IEnumerable<string> to_lines()
        {
            yield return "Author=" + RegistrationInfo.Author;
            yield return "Description=" + RegistrationInfo.Description;
            yield return "RunLevel=" + Principal.RunLevel;
            yield return "DisallowStartIfOnBatteries=" + Settings.DisallowStartIfOnBatteries;
            yield return "StopIfGoingOnBatteries=" + Settings.StopIfGoingOnBatteries;
            foreach (Trigger trigger in Triggers)
            {
                yield return "Trigger=" + trigger.GetType().Name;
            }
            foreach (ExecAction action in Actions.OfType<ExecAction>())
            {
                yield return "Exec=" + action.Path + "|" + action.WorkingDirectory;
            }
        }
    }

    public class RegistrationInfo
    {
        public string? Author { get; set; }
        public string? Description { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public class TaskSettings
    {
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool StopIfGoingOnBatteries { get; set; }
    }

    public abstract class Trigger
    {
    }

    /// <summary>
    /// With no user set, it stands for the sign-in of any user.
    /// </summary>
    public class LogonTrigger : Trigger
    {
    }

    public abstract class Action
    {
    }

    public class ExecAction : Action
    {
        public string? Path { get; set; }
        public string? WorkingDirectory { get; set; }
    }
}
