/*
 * Runs the built TaskschDemo tool as a child process from a private copy and checks the task XML
 * files that its scheduler library writes into the store folder. The constructor gives each test a
 * fresh temp tree with an empty ZalveTec.exe one level above the tool, and Dispose deletes the
 * whole tree. Run passes ZALVETEC_TASKS_DIR only to the child, so this process's own environment
 * is never changed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TaskschDemo.Tests
{
    // Runs the built tool as its own process from <tmp>/Task/, as the main program does, with the
    // stand-in task store pointed at <tmp>/store.
    public class ProgramTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "taskschdemo-" + Guid.NewGuid().ToString("N"));
        string Store => Path.Combine(root, "store");
        string MainExe => Path.Combine(root, "ZalveTec.exe");
        string TaskFile(string name) => Path.Combine(Store, name + ".xml");
        // The one task that "run" registers, under the name the tool gives it.
        string RegisteredTask => Directory.GetFiles(Store, "*.xml").Single(f => f != TaskFile("TestTask"));

        public ProgramTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Task"));
            Directory.CreateDirectory(Store);
            foreach (var f in new[] { "TaskschDemo.exe", "Microsoft.Win32.TaskScheduler.dll" })
            {
                // Both the tool and its scheduler library are copied, because the tool looks for
                // ZalveTec.exe in the folder above its own.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Path.Combine(root, "Task", f));
            }
            // An empty file is enough, because the tests need only that it exists and that its
            // path ends up in the Exec action.
            File.WriteAllText(MainExe, "");
        }

        public void Dispose() => Directory.Delete(root, true);

        string Run(params string[] args)
        {
            // Arguments are joined with spaces and no quotes, so Run("") gives the tool no
            // argument at all, which is how the theory tests the no-argument case.
            var info = new ProcessStartInfo(Path.Combine(root, "Task", "TaskschDemo.exe"), string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["ZALVETEC_TASKS_DIR"] = Store;
            using (var p = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so a full pipe cannot
                // block the child.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Run_RegistersTheTask_AndRunAgainOnlyReEnablesIt()
        {
            Run("run");
            string path = RegisteredTask;
            var task = XDocument.Load(path).Root;
            Assert.Equal("true", (string)task.Attribute("Enabled"));
            // The order is checked as well. LogonTrigger and BootTrigger have no StateChange
            // attribute, which leaves their part after the colon empty.
            Assert.Equal(new[] { "LogonTrigger:", "BootTrigger:", "SessionStateChangeTrigger:SessionUnlock", "SessionStateChangeTrigger:ConsoleConnect" },
                task.Element("Triggers").Elements().Select(t => t.Name + ":" + (string)t.Attribute("StateChange")));
            Assert.All(task.Element("Triggers").Elements(), t => Assert.Equal("true", (string)t.Attribute("Enabled")));
            var settings = task.Element("Settings");
            // PT0S is TimeSpan.Zero written as an XML duration, so the tool must clear the
            // execution time limit rather than keep a default.
            Assert.Equal(new[] { "true", "IgnoreNew", "PT0S" },
                new[] { "WakeToRun", "MultipleInstances", "ExecutionTimeLimit" }.Select(a => (string)settings.Attribute(a)));
            Assert.Equal("S-1-5-32-545", (string)task.Element("Principal").Attribute("GroupId"));
            Assert.Equal("LUA", (string)task.Element("Principal").Attribute("RunLevel"));
            Assert.Equal(MainExe, (string)task.Element("Actions").Element("Exec").Attribute("Path"));

            // A disabled task with an old definition is enabled again and otherwise kept as it is.
            task.SetAttributeValue("Enabled", false);
            task.Element("Description").Value = "old";
            // The second run must only switch Enabled back on; if it registered the task again,
            // the description would return to its original text and the comparison would fail.
            File.WriteAllText(path, task.ToString());
            Run("run");
            task.SetAttributeValue("Enabled", true);
            Assert.Equal(task.ToString(), XDocument.Load(path).Root.ToString());
        }

        [Theory]
        [InlineData("stop", false)]
        [InlineData("", false)]
        [InlineData("other", true)]
        public void StopAndNoArgument_DeleteTheTaskAndTestTask_OtherArgumentsTouchNothing(string arg, bool kept)
        {
            Run("run");
            string path = RegisteredTask;
            File.Copy(path, TaskFile("TestTask"));
            string before = File.ReadAllText(path);
            Run(arg);
            Assert.Equal(kept, File.Exists(TaskFile("TestTask")));
            // A task that is kept must be unchanged, and a deleted one compares as null on both
            // sides.
            Assert.Equal(kept ? before : null, File.Exists(path) ? File.ReadAllText(path) : null);
        }

        [Fact]
        public void Run_WithoutTheMainExeAboveTheTool_RegistersNothing()
        {
            File.Delete(MainExe);
            // Without the main exe, the tool prints a message and must leave the store empty.
            Assert.Contains("file not exists", Run("run"));
            Assert.Empty(Directory.GetFiles(Store));
        }
    }
}
