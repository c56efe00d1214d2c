// Stand-in for the maker's AbAutostartManager library: a start entry in the Windows Task
// Scheduler, handled through schtasks.exe.
using System.Diagnostics;
using AbAutostartManager.Enum;
using AbCommons.Models;

namespace AbAutostartManager.Enum
{
    public enum StartTrigger
    {
        OnStartup,
        OnLogon
    }
}

namespace AbAutostartManager
{
    public class AutostartTaskSchedulerEntry
    {
        private readonly string _taskName;
        private readonly string _command;
        private readonly StartTrigger _trigger;
        private readonly bool _runElevated;

        internal AutostartTaskSchedulerEntry(string taskName, string command, StartTrigger trigger, bool runElevated)
        {
            _taskName = taskName;
            _command = command;
            _trigger = trigger;
            _runElevated = runElevated;
        }

        public bool IsAutostartEnabled => Schtasks("/Query", "/TN", _taskName) == 0;

        public void CreateEntry()
        {
            if (_runElevated) Schtasks("/Create", "/F", "/TN", _taskName, "/TR", _command, "/SC", _trigger == StartTrigger.OnStartup ? "ONSTART" : "ONLOGON", "/RL", "HIGHEST");
            else Schtasks("/Create", "/F", "/TN", _taskName, "/TR", _command, "/SC", _trigger == StartTrigger.OnStartup ? "ONSTART" : "ONLOGON");
        }

        public void DeleteEntry() => Schtasks("/Delete", "/F", "/TN", _taskName);

        private static int Schtasks(params string[] arguments)
        {
            var startInfo = new ProcessStartInfo("schtasks.exe") { CreateNoWindow = true, UseShellExecute = false };
            foreach (var argument in arguments) startInfo.ArgumentList.Add(argument);
            using var process = Process.Start(startInfo);
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    public static class AutostartEntryFactory
    {
        public static AutostartTaskSchedulerEntry GetAutostartTaskSchedulerEntry(AppInformation appInformation, string taskName,
            string programPath, string arguments, string workingDirectory, string description, StartTrigger trigger,
            bool runElevated, bool currentUserOnly, string userName, string password)
        {
            return new AutostartTaskSchedulerEntry(taskName, programPath + " " + arguments, trigger, runElevated);
        }
    }
}
