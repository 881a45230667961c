// Stands in for the Windows Task Scheduler (the Microsoft.Win32.TaskScheduler library), which does not exist
// off Windows. Only the members TaskschDemo calls. Each registered task is one XML file named after the task in
// the folder named by ZALVETEC_TASKS_DIR (default: <local app data>/ZalveTec/Tasks).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskSessionStateChangeType { ConsoleConnect = 1, SessionUnlock = 8 }

    public enum TaskInstancesPolicy { IgnoreNew = 2 }

    public enum TaskRunLevel { LUA = 0 }

    public class TaskService : IDisposable
    {
        internal static string Folder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("ZALVETEC_TASKS_DIR");
                return string.IsNullOrEmpty(dir)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalveTec", "Tasks")
                    : dir;
            }
        }

        internal static string FileOf(string name) => Path.Combine(Folder, name + ".xml");

        public TaskFolder RootFolder { get; } = new TaskFolder();

        public Task GetTask(string taskPath) => File.Exists(FileOf(taskPath)) ? new Task(taskPath) : null;

        public TaskDefinition NewTask() => new TaskDefinition();

        /// <summary>
        /// Dispose does nothing here, while the real TaskService releases its connection to the
        /// Task Scheduler.
        /// </summary>
        public void Dispose() { }
    }

    public class TaskFolder
    {
        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            string file = TaskService.FileOf(name);
            if (!File.Exists(file))
            {
                if (exceptionOnNotExists)
                {
                    throw new FileNotFoundException("The task does not exist.", name);
                }
                return;
            }
            File.Delete(file);
        }

        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            var d = definition;
            // The file uses this stub's own layout, with element names taken from the trigger
            // classes, not the Task Scheduler task XML schema that the real library registers
            // through Windows.
            var root = new XElement("Task", new XAttribute("Name", path), new XAttribute("Enabled", true),
                new XElement("Description", d.RegistrationInfo.Description),
                new XElement("Triggers", d.Triggers.Items.Select(t => new XElement(t.GetType().Name,
                    new XAttribute("Enabled", t.Enabled),
                    t is SessionStateChangeTrigger s ? new XAttribute("StateChange", s.StateChange) : null))),
                new XElement("Settings", new XAttribute("WakeToRun", d.Settings.WakeToRun),
                    new XAttribute("MultipleInstances", d.Settings.MultipleInstances),
                    new XAttribute("ExecutionTimeLimit", XmlConvert.ToString(d.Settings.ExecutionTimeLimit))),
                new XElement("Principal", new XAttribute("RunLevel", d.Principal.RunLevel),
                    new XAttribute("GroupId", d.Principal.GroupId ?? "")),
                new XElement("Actions", d.Actions.Items.Select(a => new XElement("Exec", new XAttribute("Path", a.Path),
                    new XAttribute("Arguments", a.Arguments ?? ""), new XAttribute("WorkingDirectory", a.WorkingDirectory ?? "")))));
            Directory.CreateDirectory(TaskService.Folder);
            Task.Save(path, new XDocument(new XComment(" Stands in for a Windows Task Scheduler task (Microsoft.Win32.TaskScheduler). "), root));
            return new Task(path);
        }
    }

    public class Task
    {
        internal Task(string name) { Name = name; }

        public string Name { get; }

        public bool Enabled
        {
            get => (bool)XDocument.Load(TaskService.FileOf(Name)).Root.Attribute("Enabled");
            set
            {
                var doc = XDocument.Load(TaskService.FileOf(Name));
                doc.Root.SetAttributeValue("Enabled", value);
                Save(Name, doc);
            }
        }

        internal static void Save(string name, XDocument doc) => File.WriteAllText(TaskService.FileOf(name), doc.ToString());
    }

    public class TaskDefinition
    {
        internal TaskDefinition() { }

        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();

        public TriggerCollection Triggers { get; } = new TriggerCollection();

        public TaskSettings Settings { get; } = new TaskSettings();

        public TaskPrincipal Principal { get; } = new TaskPrincipal();

        public ActionCollection Actions { get; } = new ActionCollection();
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public class TaskSettings
    {
        public bool WakeToRun { get; set; }

        public TaskInstancesPolicy MultipleInstances { get; set; } = TaskInstancesPolicy.IgnoreNew;

        public TimeSpan ExecutionTimeLimit { get; set; } = TimeSpan.FromHours(72);
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }

        public string GroupId { get; set; }
    }

    public abstract class Trigger
    {
        public bool Enabled { get; set; } = true;
    }

    public class LogonTrigger : Trigger { }

    public class BootTrigger : Trigger { }

    public class SessionStateChangeTrigger : Trigger
    {
        public TaskSessionStateChangeType StateChange { get; set; }
    }

    public class TriggerCollection
    {
        internal readonly List<Trigger> Items = new List<Trigger>();

        public void Add(Trigger trigger) => Items.Add(trigger);
    }

    public class ExecAction
    {
        public ExecAction(string path, string arguments, string workingDirectory)
        {
            Path = path;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
        }

        public string Path { get; }

        public string Arguments { get; }

        public string WorkingDirectory { get; }
    }

    public class ActionCollection
    {
        internal readonly List<ExecAction> Items = new List<ExecAction>();

        public void Add(ExecAction action) => Items.Add(action);
    }
}
