/*
 * Backs the settings screen: most properties read and write the shared settings object cast to
 * AppSettings. Some setters act at once, either creating or removing a startup task or
 * re-registering the global hotkey on the main window. Resetting filters rebuilds and saves the
 * search view model's per-tab filter settings, and a map from translated document type names to
 * DocumentType is rebuilt whenever the language changes.
 */
using AbAutostartManager;
using AbAutostartManager.Enum;
using AbCommons.Commands;
using AbCommons.Helper;
using MinoDor;
using MinoDor.ViewModel.ViewModels.Settings;
using AbLanguage;
using AbLanguage.Model;
using NorlaVex.FileSystemScanner;
using AbRegistration;
using FindMyFiles.Helper;
using FindMyFiles.Model;
using FindMyFiles.Model.Enums;
using FindMyFiles.View.Converter;
using FindMyFiles.View.Windows;
using OpenAbExtension.Sys;
using OpenAbExtension.Sys.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace FindMyFiles.ViewModel.ViewModels;

public class SettingsViewModel : SettingsViewModelBase
{
    private string _resetMessage = string.Empty;
    private bool _isNotScanning;
    private Dictionary<string, DocumentType> _documentTypeData;
    public bool IsNotScanning
    {
        get => _isNotScanning;
        set
        {
            _isNotScanning = value;
            InvokePropertyChanged(nameof(IsNotScanning));
        }
    }

    public string ResetMessage
    {
        get => _resetMessage;
        set => SetProperty(ref _resetMessage, value, nameof(ResetMessage));
    }

    /// <summary>
    /// Stores the choice first, then builds the Task Scheduler entry that starts the launcher with
    /// -minimized at startup. The entry is created only if it is not already enabled, and it is
    /// deleted whenever the option is turned off.
    /// </summary>
    public bool StartOnWindowsBoot
    {
        get => ((AppSettings)Settings).StartOnWindowsBoot;
        set
        {
            ((AppSettings)Settings).StartOnWindowsBoot = value;
            InvokePropertyChanged(nameof(StartOnWindowsBoot));
            var autostartEntry = AutostartEntryFactory.GetAutostartTaskSchedulerEntry(
                App.AppInformation,
                "FindMyFiles",
                ApplicationPathHelper.GetAbLauncherPath(App.AppInformation, true, null),
                "-minimized",
                null,
                null,
                StartTrigger.OnStartup,
                false,
                true,
                null,
                null);

            if (value)
            {
                if (!autostartEntry.IsAutostartEnabled)
                {
                    autostartEntry.CreateEntry();
                }
            }
            else
            {
                autostartEntry.DeleteEntry();
            }
        }
    }

    public DocumentType StartingTab
    {
        get => ((AppSettings)Settings).StartingTab;
        set
        {
            ((AppSettings)Settings).StartingTab = value;
            InvokePropertyChanged(nameof(StartingTab));
        }
    }

    public Hotkey Hotkey
    {
        get => ((AppSettings)Settings).Hotkey;
        set
        {
            ((AppSettings)Settings).Hotkey = value;
            // The value is always stored, but registration is tried only for null or for a hotkey
            // with both a key and modifiers. A key without modifiers is saved but not registered,
            // and a failed registration is only logged.
            if (value == null || (value != null && value.Key != Key.None && value.Modifiers != ModifierKeys.None))
            {
                if (!((MainWindow)Application.Current.MainWindow)!.HotkeyHandler.Init(App.Settings.Hotkey))
                {
                    App.Log.Error("Could not assign hotkey");
                }
            }
        }
    }

    public ObservableCollection<object> DrivesToIndex
    {
        get => ((AppSettings)Settings).DrivesToIndex;
        set
        {
            ((AppSettings)Settings).DrivesToIndex = value;
            InvokePropertyChanged(nameof(DrivesToIndex));
        }
    }

    public Dictionary<string, DocumentType> DocumentTypeData
    {
        get => _documentTypeData;
        set => SetProperty(ref _documentTypeData, value, nameof(DocumentTypeData));
    }


    public ICommand ResetCommand { get; }

    public SettingsViewModel() : base(App.AppInformation, App.Settings, App.Log,
        App.Language,
        AbRegistrationFacade.GetUserEmail(),
        null)
    {
        ResetCommand = new RelayCommand(ResetUserFilter);
        ResetMessage = string.Empty;
        DocumentTypeData = new Dictionary<string, DocumentType>();
        UpdateDocumentTypeData();
        App.Language.LanguageChanged += Language_LanguageChanged;
    }

    /// <summary>
    /// StartingTab is re-raised so its selection is shown against the newly translated names.
    /// </summary>
    private void Language_LanguageChanged(LanguageMeta newLanguage)
    {
        UpdateDocumentTypeData();
        InvokePropertyChanged(nameof(StartingTab));
    }


    /// <summary>
    /// Clears the stored list, the search view model's extension selection and its filter list,
    /// then rebuilds and saves the defaults. Selecting tab 1 and then tab 0 makes the selection
    /// change even when tab 0 was already open. On failure the error is logged and ResetMessage
    /// keeps its old value.
    /// </summary>
    private void ResetUserFilter(object obj)
    {
        try
        {
            App.Settings.FilterSettingList = null;
            var vm = App.GetFileSearchViewModel();
            vm.ExtensionFilter.Clear();
            vm.FilterSettingList.Clear();
            vm.CreateFilterSetting();
            App.Settings.FilterSettingList = vm.FilterSettingList;
            App.Settings.Save();

            if (MainWindow.Instance != null)
            {
                MainWindow.Instance.TheTabControl.SelectedIndex = 1;
                MainWindow.Instance.TheTabControl.SelectedIndex = 0;
            }

            ResetMessage = App.Language.GetTranslation("FindMyFiles.Settings.Reset.Success");
        }
        catch (Exception)
        {
            App.Log.Error("Reset user filter failed.");
        }
    }

    

    public void Save()
    {
        SaveSettings();
    }

    /// <summary>
    /// Keys are the translated names, so two document types that translate to the same text make
    /// Add throw. A new dictionary is assigned so the property change is raised for bindings.
    /// </summary>
    private void UpdateDocumentTypeData()
    {
        var resultData = new Dictionary<string, DocumentType>();
        foreach (DocumentType documentType in Enum.GetValues(typeof(DocumentType)).Cast<DocumentType>().ToList())
        {
            resultData.Add(App.Language.GetTranslation("FindMyFiles.Model.Enums.DocumentType." + documentType), documentType);
        }

        DocumentTypeData = resultData;
    }
}
