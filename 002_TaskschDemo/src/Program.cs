using Microsoft.Win32.TaskScheduler;
using System;
using System.IO;

namespace TaskschDemo
{
    class Program
    {
        static void Main(string[] args)
        {

            try
            {
                bool isRun = false;
                // With no arguments isRun stays false, so a bare call deletes the task like
                // "stop"; any other first argument exits before the scheduler is touched.
                if (args.Length != 0)
                {
                    switch (args[0])
                    {
                        case "run":
                            isRun = true;
                            break;
                        case "stop":
                            isRun = false;
                            break;
                        default:
                            return;
                    }
                }

                using (TaskService service = new TaskService())
                {
                    Console.WriteLine("start run!");
                    string taskName = "LetsViewTask";
                    Task task = service.GetTask(taskName);
                    // The old test task is deleted on every run, whatever the argument and whether
                    // or not the main task exists.
                    Task taskOther = service.GetTask("TestTask");
                    if (taskOther != null)
                    {
                        service.RootFolder.DeleteTask(taskOther.Name, true);
                    }

                    if (task != null)
                    {
                        // An existing task is only re-enabled, never updated, so its triggers and
                        // exe path stay as first registered even if the app has moved.
                        if (isRun)
                        {
                            task.Enabled = true;
                        }
                        else
                        {
                            service.RootFolder.DeleteTask(task.Name, true);
                        }
                    }
                    else
                    {
                        if (isRun)
                        {
                            Console.WriteLine("getpath");
                            var startPath = AppDomain.CurrentDomain.BaseDirectory;
                            // BaseDirectory ends with a separator, so the first GetDirectoryName
                            // only strips it and the second yields the parent folder; with just
                            // one call the exe would be looked for beside this tool.
                            string exePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(startPath)), "ZalveTec.exe");
                            if (!File.Exists(exePath))
                            {
                                Console.WriteLine("file not exists");
                                return;
                            }

                            Console.WriteLine("getpathsuccess");

                            TaskDefinition taskDefinition = service.NewTask();
                            taskDefinition.RegistrationInfo.Description = "letsview start tasksch";

                            // 设置任务为在登录时运行
                            taskDefinition.Triggers.Add(new LogonTrigger { Enabled = true });
                            taskDefinition.Triggers.Add(new BootTrigger { Enabled = true });
                
                            // 添加解锁和控制台连接触发器
                            taskDefinition.Triggers.Add(new SessionStateChangeTrigger { Enabled = true, StateChange = TaskSessionStateChangeType.SessionUnlock });
                            taskDefinition.Triggers.Add(new SessionStateChangeTrigger { Enabled = true, StateChange = TaskSessionStateChangeType.ConsoleConnect });

                            taskDefinition.Settings.WakeToRun = true;
                
                            // Several triggers can fire close together, such as logon and unlock;
                            // a new start is skipped while one instance is running.
                            taskDefinition.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
                            taskDefinition.Principal.RunLevel = TaskRunLevel.LUA;
                            // The task runs for the built-in Users group, so it starts in
                            // whichever user's session logs on or unlocks rather than under one
                            // account.
                            taskDefinition.Principal.GroupId = "S-1-5-32-545";
                            // A zero limit lets the app run with no time limit.
                            taskDefinition.Settings.ExecutionTimeLimit = TimeSpan.Zero;

                            // 设置任务操作
                            taskDefinition.Actions.Add(new ExecAction(exePath, null, null));

                            // 注册任务
                            service.RootFolder.RegisterTaskDefinition(taskName, taskDefinition);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // All failures, including access denied when not elevated, end up only as a
                // printed message.
                Console.WriteLine(e.Message);
            }
        }
    }
}
