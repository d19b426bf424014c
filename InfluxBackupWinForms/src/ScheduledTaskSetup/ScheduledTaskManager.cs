/*
 * Manages one Windows Task Scheduler task by name in the root folder: it checks for the task,
 * creates it, relaxes its settings and deletes it. Each method opens its own TaskService and turns
 * any exception into a false return, so callers learn of failure only through the boolean.
 */
using System;
using Microsoft.Win32.TaskScheduler;

namespace ScheduledTaskSetup
{
    public class ScheduledTaskManager
    {
        public static bool IsTaskExists(string taskName)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    return ts.RootFolder.Tasks.Exists(taskName);
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Deletes any existing task of the same name first, so calling this again replaces the
        /// schedule rather than failing.
        /// </summary>
        public static bool CreateTask(string taskName, string exePath, int hour, int minute)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    if (ts.RootFolder.Tasks.Exists(taskName))
                    {
                        ts.RootFolder.DeleteTask(taskName);
                    }

                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = "EZ-UAQ Utility System InfluxDB Backup Daily at " + hour + ":" + minute.ToString("D2") + " Automatic backup task defined by the software.";
                    td.Settings.DisallowStartIfOnBatteries = false;
                    td.Settings.StopIfGoingOnBatteries = false;
                    // TimeSpan.Zero removes the run-time limit, so the started program can stay
                    // running in the tray.
                    td.Settings.ExecutionTimeLimit = TimeSpan.Zero;

                    td.Principal.RunLevel = TaskRunLevel.Highest;

                    // The start boundary is today at the chosen time, repeated every day; hour 2
                    // and minute 5 give 02:05 daily.
                    td.Triggers.Add(new DailyTrigger
                    {
                        DaysInterval = 1,
                        StartBoundary = DateTime.Today.AddHours(hour).AddMinutes(minute)
                    });

                    // Also starts the program at each user logon, so the in-process timer is
                    // running even if no scheduled start has happened yet.
                    td.Triggers.Add(new LogonTrigger());

                    // /scheduled makes the form start hidden. The working directory is the
                    // executable's folder.
                    td.Actions.Add(exePath, "/scheduled", System.IO.Path.GetDirectoryName(exePath));
                    ts.RootFolder.RegisterTaskDefinition(taskName, td);
                    return true;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Rewrites an existing task's settings in place. It returns false when the task is absent
        /// or the update throws.
        /// </summary>
        public static bool FixExecutionTimeLimit(string taskName)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    if (ts.RootFolder.Tasks.Exists(taskName))
                    {
                        Task task = ts.RootFolder.Tasks[taskName];
                        TaskDefinition td = task.Definition;

                        td.Settings.DisallowStartIfOnBatteries = false;
                        td.Settings.StopIfGoingOnBatteries = false;
                        td.Settings.ExecutionTimeLimit = TimeSpan.Zero;

                        ts.RootFolder.RegisterTaskDefinition(taskName, td);
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// False means either that no such task exists or that the delete failed.
        /// </summary>
        public static bool DeleteTask(string taskName)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    if (ts.RootFolder.Tasks.Exists(taskName))
                    {
                        ts.RootFolder.DeleteTask(taskName);
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
