using MinoDor;
using MinoDor.ViewModel.ViewModels.Settings;
using AbRegistration;
using FindMyFiles.Model;
using FindMyFiles.View.Windows;
using OpenAbExtension.Sys.Input;
using System.Collections.ObjectModel;

namespace FindMyFiles.ViewModel.ViewModels
{
    public class SettingsViewModel : SettingsViewModelBase
    {
        public ObservableCollection<object> _drivesToIndex = new ObservableCollection<object>();

        public SettingsViewModel() : base(AbstractApplication.AppInformation,
            App.Settings, AbstractApplication.Log, AbstractApplication.Language, AbRegistrationFacade.GetUserEmail())
        {
        }

        /// <summary>
        /// The setters only change the in-memory settings object. Nothing is written until this
        /// runs.
        /// </summary>
        public void Save()
        {
            SaveSettings();
        }

        public DocumentType StartingTab
        {
            get => ((AppSettings) Settings).StartingTab;
            set => ((AppSettings) Settings).StartingTab = value;
        }

        public Hotkey Hotkey
        {
            get => ((AppSettings) Settings).Hotkey;
            set
            {
                ((AppSettings) Settings).Hotkey = value;
                // A half-entered hotkey (key without modifiers, or the reverse) is stored but not
                // registered. Null still goes through Init.
                if (value == null || (value.Key != default(System.Windows.Input.Key) && value.Modifiers != default(System.Windows.Input.ModifierKeys)))
                {
                    // A failed registration is only logged, and the new hotkey stays in the
                    // settings.
                    if (!((MainWindow) System.Windows.Application.Current.MainWindow).HotkeyHandler.Init(
                        App.Settings.Hotkey))
                    {
                        AbstractApplication.Log.Error("Could not assign hotkey");
                    }
                }
            }
        }

        public ObservableCollection<object> DrivesToIndex
        {
            get => ((AppSettings) Settings).DrivesToIndex;
            set
            {
                ((AppSettings) Settings).DrivesToIndex = value;
                InvokePropertyChanged(nameof(DrivesToIndex));
            }
        }

    }
}
