// Stand-in for the TaskScheduler package (Microsoft.Win32.TaskScheduler), built where the Windows
// Task Scheduler is missing (Mono on Linux): only the members that ScheduledTaskManager calls. The
// registered tasks are kept in scheduled-tasks.json beside the program; nothing runs them.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskRunLevel { LUA, Highest }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask() => new TaskDefinition();

        public void Dispose() { }
    }

    public class TaskFolder
    {
        public static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scheduled-tasks.json");
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented };

        public TaskCollection Tasks => new TaskCollection(Read());

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            var tasks = Read();
            tasks[path] = definition;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(tasks, JsonSettings));
            return new Task { Definition = definition };
        }

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            var tasks = Read();
            if (!tasks.Remove(name) && exceptionOnNotExists) throw new FileNotFoundException("No task " + name);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(tasks, JsonSettings));
        }

        private static Dictionary<string, TaskDefinition> Read()
        {
            if (!File.Exists(FilePath)) return new Dictionary<string, TaskDefinition>();
            return JsonConvert.DeserializeObject<Dictionary<string, TaskDefinition>>(File.ReadAllText(FilePath), JsonSettings);
        }
    }

    public class TaskCollection
    {
        private readonly Dictionary<string, TaskDefinition> tasks;

        internal TaskCollection(Dictionary<string, TaskDefinition> tasks) { this.tasks = tasks; }

        public bool Exists(string taskName) => tasks.ContainsKey(taskName);

        public Task this[string name] => new Task { Definition = tasks[name] };
    }

    public class Task
    {
        public TaskDefinition Definition { get; set; }
    }

    public class TaskDefinition
    {
        public TaskRegistrationInfo RegistrationInfo { get; set; } = new TaskRegistrationInfo();
        public TaskSettings Settings { get; set; } = new TaskSettings();
        public TaskPrincipal Principal { get; set; } = new TaskPrincipal();
        public List<Trigger> Triggers { get; set; } = new List<Trigger>();
        public ActionCollection Actions { get; set; } = new ActionCollection();
    }

    public class TaskRegistrationInfo
    {
        public string Description { get; set; }
    }

    public class TaskSettings
    {
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public bool StopIfGoingOnBatteries { get; set; } = true;
        public TimeSpan ExecutionTimeLimit { get; set; } = TimeSpan.FromHours(72);
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
    }

    public abstract class Trigger
    {
        public DateTime StartBoundary { get; set; }
    }

    public class DailyTrigger : Trigger
    {
        public short DaysInterval { get; set; } = 1;
    }

    public class LogonTrigger : Trigger { }

    public class ExecAction
    {
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    public class ActionCollection : List<ExecAction>
    {
        public ExecAction Add(string path, string arguments = null, string workingDirectory = null)
        {
            var action = new ExecAction { Path = path, Arguments = arguments, WorkingDirectory = workingDirectory };
            Add(action);
            return action;
        }
    }
}
