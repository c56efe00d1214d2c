// Stand-in for MinoDor's SettingsViewModelBase: the base of an application's settings view model,
// holding its settings object and saving it.
using AbCommons.Helper;
using AbCommons.Models;
using AbCommons.ViewModels;
using AbLanguage;

namespace MinoDor.ViewModel.ViewModels.Settings
{
    public abstract class SettingsViewModelBase : BaseViewModel
    {
        /// <summary>
        /// Only settings is kept here; the application information, log, language, the registered
        /// user's email and licence key are taken for the settings screen, which this stand-in
        /// does not show.
        /// </summary>
        protected SettingsViewModelBase(AppInformation appInformation, BaseSettings settings, Log log, Language language, string userEmail, string licenseKey = null)
        {
            Settings = settings;
        }

        public BaseSettings Settings { get; }

        /// <summary>Writes the settings file.</summary>
        public void SaveSettings()
        {
            Settings.Save();
        }
    }
}
