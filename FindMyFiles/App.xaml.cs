/*
 * The start: sets up the log, the language and the settings file in the app's local data folder,
 * hands them to the MinoDor screens, creates the search view model (which loads the SQLite index
 * and starts the background scan) and shows the main window. While the licence check refuses,
 * the trial screen is shown and the lite limits (TipScreen) stay on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using AbCommons.Helper;
using AbCommons.Models;
using AbLanguage;
using AbRegistration;
using FindMyFiles.Model;
using FindMyFiles.View.Windows;
using FindMyFiles.ViewModel.ViewModels;
using MinoDor;
using MinoDor.Model.TrialScreen;
using MinoDor.View.Controls.TrialScreen;

namespace FindMyFiles
{
    public partial class App : Application
    {
        private static FileSearchViewModel _fileSearchViewModel;
        private static SettingsViewModel _settingsViewModel;

        public static AppInformation AppInformation { get; } = new AppInformation
        {
            AppName = "FindMyFiles",
            WebsiteUrl = "https://example.com/findmyfiles"
        };

        public static AppSettings Settings { get; private set; }
        public static Language Language { get; private set; }
        public static Log Log { get; private set; }

        public static FileSearchViewModel GetFileSearchViewModel() => _fileSearchViewModel ??= new FileSearchViewModel();

        public static SettingsViewModel GetSettingsViewModel() => _settingsViewModel ??= new SettingsViewModel();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string dataPath = ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation);
            Directory.CreateDirectory(dataPath);
            Log = new Log(Path.Combine(dataPath, "FindMyFiles.log"));
            Language = new Language();
            AbstractApplication.Log = Log;
            AbstractApplication.Language = Language;
            AbstractApplication.AppInformation = AppInformation;
            AppInformation.Features.TipScreen = !AbRegistrationFacade.IsRegistered();
            DispatcherUnhandledException += (sender, args) =>
            {
                TriggerExceptionHandler(args.Exception);
                args.Handled = true;
            };

            string settingsPath = Path.Combine(dataPath, "settings.xml");
            Settings = AppSettings.Load(settingsPath) ?? new AppSettings(settingsPath);
            Settings.StartCount++;
            Settings.LastStartingDay = DateTime.Now;
            Settings.Save();

            var window = new MainWindow();
            MainWindow = window;
            if (!e.Args.Contains("-minimized"))
            {
                window.Show();
            }

            if (AppInformation.Features.TipScreen)
            {
                new TrialRunningScreenWindow(new TrialScreenParameter
                {
                    AppInformation = AppInformation,
                    Language = Language,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    WebsiteUrl = AppInformation.WebsiteUrl
                }).Show();
            }
        }

        /// <summary>
        /// Logs an error that reached no handler of its own, so the program keeps running.
        /// </summary>
        public void TriggerExceptionHandler(Exception exception)
        {
            Log?.Error("Unhandled exception", exception);
        }
    }
}
