// Stand-in for the maker's AbCommons library (also called AlbeLix): application information,
// the settings file base class, path and URL helpers, the log, RelayCommand and BaseViewModel,
// WindowHelper.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;

namespace AbCommons.Models
{
    public class AppFeatures
    {
        /// <summary>True while the program runs unlicensed: the tip screens limit some functions.</summary>
        public bool TipScreen { get; set; } = true;
    }

    public class AppInformation
    {
        public string AppName { get; set; }
        public int Year { get; set; }
        public string Company { get; set; }
        public string WebsiteUrl { get; set; }
        public AppFeatures Features { get; set; } = new AppFeatures();
    }

    /// <summary>Settings kept as an XML file at FilePath.</summary>
    public abstract class BaseSettings
    {
        protected BaseSettings() { }
        protected BaseSettings(string path) { FilePath = path; }

        [XmlIgnore]
        public string FilePath { get; set; }

        public static T Load<T>(string filePath) where T : BaseSettings, new()
        {
            if (!File.Exists(filePath)) return new T { FilePath = filePath };
            using var stream = File.OpenRead(filePath);
            var settings = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            settings.FilePath = filePath;
            return settings;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            using var stream = File.Create(FilePath);
            new XmlSerializer(GetType()).Serialize(stream, this);
        }
    }
}

namespace AbCommons.Helper
{
    using AbCommons.Models;

    /// <summary>Bounds of the day, week, month and year that a moment lies in.</summary>
    public static class DateTimeExtensions
    {
        public static DateTime StartOfDay(this DateTime date) => date.Date;
        public static DateTime EndOfDay(this DateTime date) => date.Date.AddDays(1).AddTicks(-1);
        public static DateTime StartOfWeek(this DateTime date) =>
            date.Date.AddDays(-(((int)date.DayOfWeek - (int)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
        public static DateTime EndOfWeek(this DateTime date) => date.StartOfWeek().AddDays(7).AddTicks(-1);
        public static DateTime StartOfMonth(this DateTime date) => new DateTime(date.Year, date.Month, 1);
        public static DateTime EndOfMonth(this DateTime date) => date.StartOfMonth().AddMonths(1).AddTicks(-1);
        public static DateTime StartOfYear(this DateTime date) => new DateTime(date.Year, 1, 1);
        public static DateTime EndOfYear(this DateTime date) => date.StartOfYear().AddYears(1).AddTicks(-1);
    }

    public static class AggregateExceptionHelper
    {
        /// <summary>The exceptions inside an AggregateException, nested aggregates flattened.</summary>
        public static System.Collections.Generic.IEnumerable<Exception> GetInnerExceptions(this AggregateException exception) =>
            exception.Flatten().InnerExceptions;
    }

    public class Log
    {
        private readonly string _filePath;
        private readonly object _lock = new object();

        public Log(string filePath) { _filePath = filePath; }

        public void Info(string message) => Write("INFO", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(Exception ex) => Write("ERROR", ex.ToString());
        public void Error(string message, Exception ex) => Write("ERROR", message + Environment.NewLine + ex);

        private void Write(string level, string message)
        {
            lock (_lock)
                File.AppendAllText(_filePath, $"{DateTime.Now:O} {level} {message}{Environment.NewLine}");
        }
    }

    public static class ApplicationPathHelper
    {
        public static string GetApplicationLocalAppDataPath(AppInformation appInformation)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appInformation.Company ?? "", appInformation.AppName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The program that starts the application: its own executable here.</summary>
        public static string GetAbLauncherPath(AppInformation appInformation, bool quoted, string arguments)
        {
            var path = Environment.ProcessPath;
            return quoted ? "\"" + path + "\"" : path;
        }
    }

    public static class InternetHelper
    {
        public static void OpenUrl(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    public static class WindowHelper
    {
        /// <summary>
        /// Fits the window to content, the element it hosts, dropping any fixed size; with center,
        /// the fitted window is then centred on the work area.
        /// </summary>
        public static void ResizeToContent(Window window, FrameworkElement content, bool center)
        {
            window.ClearValue(FrameworkElement.WidthProperty);
            window.ClearValue(FrameworkElement.HeightProperty);
            window.SizeToContent = SizeToContent.WidthAndHeight;
            if (!center)
                return;
            window.UpdateLayout();
            var area = SystemParameters.WorkArea;
            window.Left = area.Left + (area.Width - window.ActualWidth) / 2;
            window.Top = area.Top + (area.Height - window.ActualHeight) / 2;
        }
    }
}

namespace AbCommons.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
    }
}

namespace AbCommons.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value)) return false;
            storage = value;
            InvokePropertyChanged(propertyName);
            return true;
        }

        public void InvokePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
