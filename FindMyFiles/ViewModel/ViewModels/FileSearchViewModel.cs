/*
 * Holds the search screen's filter state (text, size, date, extension and drive) and turns each
 * change into a background filter-and-sort pass over the file index. The filter setters lead into
 * SearchFilterChanged. It cancels the pass still running, copies the current filters into the
 * selected tab's FilterSettings entry, starts a new pass and saves the settings. The predicate
 * handed to the index ORs per-criterion predicates, each true for an entry outside its criterion.
 * The constructor calls Init, which builds the drive list, loads or creates the per-tab filter
 * settings and indexes the drives on a worker task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.ViewModels;
using MinoDor;
using AbLanguage.Model;
using NorlaVex.FileSystemScanner;
using FindMyFiles.Helper;
using FindMyFiles.Model;
using FindMyFiles.Model.Enums;
using FindMyFiles.Model.Indexer;
using FindMyFiles.Model.SQLite;
using FindMyFiles.View.Converter;
using FindMyFiles.View.Windows;
using OpenAbExtension.Linq;
using OpenAbExtension.Sys.IO;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace FindMyFiles.ViewModel.ViewModels;

public partial class FileSearchViewModel : BaseViewModel
{
    /// <summary>
    /// Replaced on every search; the previous source is cancelled only while its pass is still
    /// unfinished.
    /// </summary>
    private CancellationTokenSource _cancelTokenSource;
    private DateFilter _dateFilter;
    /// <summary>
    /// GetDriveFilter checks the type "any" to skip drive filtering; the Name is the translated
    /// label and changes with the language.
    /// </summary>
    private DriveFilterViewModel _anyDrive = new DriveFilterViewModel("Any", "any");
    /// <summary>
    /// The latest filter pass, checked so that a new search cancels it only while it is still
    /// running.
    /// </summary>
    private Task _lastTask;
    /// <summary>
    /// Entries are found by casting TabFilterType to int and comparing it with the selected tab
    /// index, so the DocumentType order must match the tab order.
    /// </summary>
    private List<FilterSettings> _filterSettingList;
    private DriveFilterViewModel _selectedDrive;
    private List<DriveFilterViewModel> _driveFilter = new List<DriveFilterViewModel>();
    
    private SizeFilter _sizeFilter;
    private SQLiteDriveScanner _scanner;
    private ObservableCollection<object> _extensionFilter = new ObservableCollection<object>();
    private string _searchFilter = string.Empty;
    public List<FilterSettings> FilterSettingList
    {
        get => _filterSettingList;
        private set => _filterSettingList = value;
    }

    public DriveFilterViewModel AnyDrive
    {
        get => _anyDrive;
        set => _anyDrive = value;
    }

    /// <summary>
    /// Every assignment starts a new search, even of the same drive, and this setter raises no
    /// change notification itself.
    /// </summary>
    public DriveFilterViewModel SelectedDrive
    {
        get => _selectedDrive;
        set
        {
            _selectedDrive = value;
            SearchFilterChanged();
        }
    }

    public List<DriveFilterViewModel> DriveFilter
    {
        get => _driveFilter;
        set
        {
            _driveFilter = value;
            SearchFilterChanged();
        }
    }
    
    public DateFilter DateFilter
    {
        get => _dateFilter;
        set
        {
            if (SetProperty(ref _dateFilter, value, nameof(DateFilter)))
            {
                SearchFilterChanged();
            }
        }
    }
    public SizeFilter SizeFilter
    {
        get => _sizeFilter;
        set
        {
            if (SetProperty(ref _sizeFilter, value, nameof(SizeFilter)))
            {
                SearchFilterChanged();
            }
        }
    }
    public ObservableCollection<object> ExtensionFilter
    {
        get => _extensionFilter;
        set
        {
            // A null value, or an empty collection replacing an empty one, is stored without a
            // change notification and without starting a search.
            if (value == null || (_extensionFilter != null && _extensionFilter.Count == 0 && value.Count == 0))
            {
                _extensionFilter = value;
                return;
            }
            if (SetProperty(ref _extensionFilter, value, nameof(ExtensionFilter)))
            {
                SearchFilterChanged();
            }
        }
    }
    public string SearchFilter
    {
        get => _searchFilter;
        set
        {
            if (SetProperty(ref _searchFilter, value, nameof(SearchFilter)))
            {
                SearchFilterChanged();
            }
        }
    }
    public IFileIndex FileIndex { get; }
    public ISQLiteRepository SQLiteRepository { get; }
    public ICommand SearchCommand { get; }
    public ICommand TabChangedCommand { get; }
    public SortAttributViewModel Sorting { get; } = new SortAttributViewModel();

    public FileSearchViewModel()
    {
        // The database lives in the app's local data folder; the index and the scanner created in
        // Init share this repository.
        SQLiteRepository = new SQLiteRepository(ApplicationPathHelper.GetApplicationLocalAppDataPath(App.AppInformation) + "\\sqlitedb.db");
        FileIndex = new SqliteFileIndex(SQLiteRepository);
        SearchCommand = new RelayCommand(o => SearchFilterChanged());
        TabChangedCommand = new RelayCommand(TabChanged);
        
        AnyDrive.Name = App.Language.GetTranslation("FindMyFiles.Model.Enums.DriveFilter.AnyDrive");
        App.Language.LanguageChanged += OnLanguageChanged;
        Init();
    }

    /// <summary>
    /// Takes the selected tab's DocumentType: its media type's extensions become the extension
    /// filter (none for Overview and All), the tab's stored date, size and drive follow, and the
    /// search runs again.
    /// </summary>
    private void TabChanged(object documentType)
    {
        new MediaTypeFilterMultiConverter().Convert(new[] { documentType, FileMediaTypeInformation.Informations }, null, null, null);
        LoadFromFilterSettings();
        SearchFilterChanged();
    }

    public bool IsNotScanning()
    {
        // True when there is no scanner yet or when the scanner reports that it is not scanning.
        return _scanner?.IsNotScanning == null || _scanner.IsNotScanning;
    }

    /// <summary>
    /// Rebuilds the drive list with Any first and one entry per configured drive, then keeps the
    /// stored filter settings or builds defaults. The scanner is created once and reused on later
    /// calls, and indexing runs on a worker task.
    /// </summary>
    public void Init()
    {
        var filterSettingsList = App.Settings.FilterSettingList;
        DriveFilter.Clear();
        DriveFilter.Add(AnyDrive);
        foreach (var drive in App.Settings.DrivesToIndex)
        {
            DriveFilter.Add(new DriveFilterViewModel((string)drive, (string)drive));
        }

        // Goes through the setter, so this assignment already starts a search.
        SelectedDrive = AnyDrive;

        InvokePropertyChanged(nameof(DriveFilter));

        if (filterSettingsList == null || !filterSettingsList.Any())
        {
            CreateFilterSetting();
        }
        else
        {
            FilterSettingList = filterSettingsList;
        }

        if (_scanner == null)
        {
            _scanner = new SQLiteDriveScanner(FileIndex, SQLiteRepository);
        }
        Task.Factory.StartNew(CreateFileList).RunAsyncMethodAndStartExceptionHandlerOnException();

    }

    /// <summary>
    /// Builds one default entry per DocumentType value: any time, all sizes, any drive and the
    /// extensions of that type. It replaces the list but does not save it.
    /// </summary>
    public void CreateFilterSetting()
    {
        var filterSettingList = new List<FilterSettings>();

        foreach (DocumentType documentType in Enum.GetValues(typeof(DocumentType)))
        {
            filterSettingList.Add(
                new FilterSettings
                {
                    TabFilterType = documentType,
                    DateFilterType = DateFilter.AnyTime,
                    SizeFilterType = SizeFilter.AllSizes,
                    DriveFilterName = AnyDrive.Name,
                    DriveFilterType = AnyDrive.Type,
                    Extensions = GetExtensionBasedOnDocumentType(documentType)
                }
            );
        }

        FilterSettingList = filterSettingList;
    }

    /// <summary>
    /// Writes the current filters into the selected tab's entry; Single throws unless exactly one
    /// entry carries that tab's index.
    /// </summary>
    private void UpdateFilterSetting()
    {
        if (MainWindow.Instance == null || !FilterSettingList.Any())
        {
            return;
        }
        var filterSetting = FilterSettingList.Single(c=>(int)c.TabFilterType == MainWindow.Instance.TheTabControl.SelectedIndex);
        filterSetting.Extensions = ConvertExtensionToListString(ExtensionFilter);
        filterSetting.DateFilterType = DateFilter;
        filterSetting.SizeFilterType = SizeFilter;
        filterSetting.DriveFilterName = SelectedDrive.Name;
        filterSetting.DriveFilterType = SelectedDrive.Type;
    }

    /// <summary>
    /// Applies the stored date, size and drive of the selected tab, or of the configured starting
    /// tab while there is no main window. The drive is used only if its name is still among the
    /// configured drives; otherwise the current drive stays. Each assignment goes through its
    /// setter, so a changed value starts a new search.
    /// </summary>
    private void LoadFromFilterSettings()
    {
        var configuredDrives = App.Settings.DrivesToIndex.Select(c => c.ToString()).ToList();
        if (FilterSettingList.Any() == false)
        {
            InvokePropertyChanged(nameof(SelectedDrive));
            return;
        }
        if (MainWindow.Instance != null)
        {
            var filterSetting = FilterSettingList.Single(c=> (int)c.TabFilterType == MainWindow.Instance.TheTabControl.SelectedIndex);
            // A copy: each setter below saves the current filters into this tab's entry.
            filterSetting = new FilterSettings { DateFilterType = filterSetting.DateFilterType, SizeFilterType = filterSetting.SizeFilterType, DriveFilterName = filterSetting.DriveFilterName, DriveFilterType = filterSetting.DriveFilterType };
            DateFilter = filterSetting.DateFilterType;
            SizeFilter = filterSetting.SizeFilterType;
            if (configuredDrives.Contains(filterSetting.DriveFilterName))
            {
                SelectedDrive = new DriveFilterViewModel(filterSetting.DriveFilterName, filterSetting.DriveFilterType);
            }
        }
        else
        {
            var filterSetting = FilterSettingList.Single(c => c.TabFilterType == App.Settings.StartingTab);
            DateFilter = filterSetting.DateFilterType;
            SizeFilter = filterSetting.SizeFilterType;
            if (configuredDrives.Contains(filterSetting.DriveFilterName))
            {
                SelectedDrive = new DriveFilterViewModel(filterSetting.DriveFilterName, filterSetting.DriveFilterType);
            }
        }

        InvokePropertyChanged(nameof(SelectedDrive));
    }

    /// <summary>
    /// Renames Any and re-raises the bound properties so the views pick up the new translation.
    /// </summary>
    private void OnLanguageChanged(LanguageMeta newLanguage)
    {
        AnyDrive.Name = App.Language.GetTranslation("FindMyFiles.Model.Enums.DriveFilter.AnyDrive");
        InvokePropertyChanged(nameof(ExtensionFilter));
        InvokePropertyChanged(nameof(SelectedDrive));
    }

    /// <summary>
    /// Returns a predicate that is true for entries outside the chosen range, using AllocatedSize
    /// in bytes with 1048576 per MB. For Between1And10MB, 5,000,000 bytes is neither below 1048576
    /// nor above 10485760, so it is kept; exactly 1 MB and exactly 10 MB are kept too. AllSizes
    /// rejects nothing.
    /// </summary>
    private Predicate<FileEntry> GetSizeFilterPredicate(SizeFilter filter)
    {
        switch (filter)
        {
            case SizeFilter.Below1MB:
                return (p) => p.AllocatedSize > 1048576;
            case SizeFilter.Above1MB:
                return (p) => p.AllocatedSize < 1048576;
            case SizeFilter.Between1And10MB:
                return (p) => p.AllocatedSize < (1024 * 1024) || p.AllocatedSize > (1024 * 1024 * 10);
            case SizeFilter.Between10And100MB:
                return (p) => p.AllocatedSize < (1024 * 1024 * 10) || p.AllocatedSize > (1024 * 1024 * 100);
            case SizeFilter.Above100MB:
                return (p) => p.AllocatedSize < (1024 * 1024 * 100);
            case SizeFilter.AllSizes:
            default:
                return (p) => false;
        }
    }

    /// <summary>
    /// Cancels an unfinished pass, records the filters for the current tab, starts the new pass
    /// with a fresh token and then persists all filter settings.
    /// </summary>
    private void SearchFilterChanged()
    {
        if (_lastTask != null && !_lastTask.IsCompleted)
        {
            _cancelTokenSource.Cancel();
        }

        _cancelTokenSource = new CancellationTokenSource();
        UpdateFilterSetting();
        // The token goes both to StartNew, so a pass cancelled before it starts never runs, and as
        // state to FilterFileList, which forwards it to Filter and Sort.
        _lastTask = Task.Factory.StartNew((ct) =>
        {
            FilterFileList(ct);
        }, _cancelTokenSource.Token);
        
        App.Settings.FilterSettingList = FilterSettingList;
        App.Settings.Save();
    }

    /// <summary>
    /// Filters the index with the combined predicate, then sorts by the current sort order. Any
    /// exception from either step is swallowed, so the pass ends without surfacing an error.
    /// </summary>
    private void FilterFileList(object ct)
    {
        CancellationToken cancelToken = (CancellationToken)ct;
        if (cancelToken.IsCancellationRequested)
        {
            return;
        }
        try
        {
            FileIndex.Filter(
               SearchFilter,
               cancelToken,
               GetFilterPredicate(SizeFilter, DateFilter, ExtensionFilter)
               , false);

            FileIndex.Sort(Sorting.SortingOrder.ToList(), cancelToken);
        }
        catch (Exception)
        {
                
        }
    }

    /// <summary>
    /// Combines the criteria with OR, so an entry is rejected as soon as one criterion rejects it
    /// and the later ones are not evaluated. Extensions are converted once, but the size, date and
    /// drive predicates are rebuilt for each entry. As a result, DateTime.Now and SelectedDrive are
    /// read at the moment each entry is tested.
    /// </summary>
    private Predicate<FileEntry> GetFilterPredicate(
        SizeFilter sizeFilter, DateFilter dateFilter, IList<object> extensionFilter)
    {
        string[] extensions = ConvertExtensionToListString(extensionFilter).ToArray();

        return (p) =>
            GetSizeFilterPredicate(sizeFilter)(p) ||
            GetDateFilterPredicate(dateFilter)(p) ||
            GetExtensionFilter(extensions)(p) ||
            GetDriveFilter()(p);
    }

    /// <summary>
    /// Collects the keys of the selected items. Each non-null item must be a boxed
    /// KeyValuePair&lt;string, FileMediaTypeInformation&gt;, or the unboxing cast throws. Null or
    /// empty input gives an empty list.
    /// </summary>
    private List<string> ConvertExtensionToListString(IList<object> extensionFilter)
    {
        var extensions = new List<string>();
        if (extensionFilter != null && extensionFilter.Count > 0)
        {
            var selectedExtensions = extensionFilter?.ToList();

            if (selectedExtensions != null)
                foreach (var selectedExtension in selectedExtensions)
                {
                    if (selectedExtension != null)
                    {
                        var kvp =
                            (KeyValuePair<string,
                                FileMediaTypeInformation>)selectedExtension;
                        extensions.Add(kvp.Key);
                    }
                }
        }

        return extensions;
    }

    /// <summary>
    /// With no extensions nothing is rejected. Otherwise an entry is rejected unless its lowercased
    /// extension, dot included, is in the list, so Report.PDF is looked up as .pdf.
    /// </summary>
    private Predicate<FileEntry> GetExtensionFilter(IList<string> extensions)
    {
        if (extensions == null || extensions.Count == 0)
        {
            return p => false;
        }

        return (p) =>
            !(extensions.Contains(Path.GetExtension(p.Name).ToLowerInvariant()));
    }

    /// <summary>
    /// Any, or no selection, rejects nothing. Otherwise an entry is rejected when its path does not
    /// contain the drive name as a substring, and SelectedDrive is read each time the predicate
    /// runs.
    /// </summary>
    private Predicate<FileEntry> GetDriveFilter()
    {
        if (SelectedDrive == null || SelectedDrive.Type == "any")
        {
            return (p) => false;
        }

        return (p) => !p.Path.Contains(SelectedDrive.Name);
    }

    /// <summary>
    /// Each predicate is true for entries modified outside the chosen window, measured from the
    /// moment this method runs. PastHour keeps times from one hour ago up to now, and Yesterday
    /// shifts today's start and end back one day. Week, month and year use the bounds from the
    /// StartOf and EndOf helpers.
    /// </summary>
    private Predicate<FileEntry> GetDateFilterPredicate(DateFilter filter)
    {
        var currentDateTime = DateTime.Now;
        switch (filter)
        {
            case DateFilter.PastHour:
                return (p) => p.ModificationTime < currentDateTime.AddHours(-1) || p.ModificationTime > currentDateTime;
            case DateFilter.Today:
                return (p) => p.ModificationTime < currentDateTime.StartOfDay() || p.ModificationTime > currentDateTime.EndOfDay();
            case DateFilter.Yesterday:
                return (p) => p.ModificationTime < currentDateTime.StartOfDay().AddDays(-1) || p.ModificationTime > currentDateTime.EndOfDay().AddDays(-1);
            case DateFilter.PastWeek:
                return (p) => p.ModificationTime < currentDateTime.StartOfWeek() || p.ModificationTime > currentDateTime.EndOfWeek();
            case DateFilter.PastMonth:
                return (p) => p.ModificationTime < currentDateTime.StartOfMonth() || p.ModificationTime > currentDateTime.EndOfMonth();
            case DateFilter.PastYear:
                return (p) => p.ModificationTime < currentDateTime.StartOfYear() || p.ModificationTime > currentDateTime.EndOfYear();
            case DateFilter.AnyTime:
            default:
                return (p) => false;
        }
    }

    /// <summary>
    /// Marks the scanner as indexing and scans all drives. A non-empty result is processed, the
    /// media type information is refreshed and the first tab selected on the UI thread, and a
    /// background scan then starts without being awaited. An empty result instead runs the
    /// background scan with true and blocks this worker until it ends, doing the same UI refresh in
    /// a continuation. Either way, the file watcher of the previous call is released first and a
    /// new one then watches the drives to index.
    /// </summary>
    private void CreateFileList()
    {
        // The old watcher is unsubscribed before it is disposed, so no late events reach the
        // index while it is rebuilt.
        if (_fileWatcher != null)
        {
            _fileWatcher.ChangesCollected -= ChangesCollectedSingle;
            _fileWatcher.Dispose();
        }
        _scanner.SetIsIndexing(true);
        var res = _scanner.ScanAll(false, true);
        if (res.Count > 0)
        {
            _scanner.ProcessFileIndex(res, true, true);
            try
            {
                // Invoke is synchronous, so this worker waits until the UI thread has applied the
                // update.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MediaTypeFilterMultiConverter.UpdateSearchVMAndFilterTypeInformations(
                        FileMediaTypeInformation.Informations,
                        FileMediaType.All,
                        true);
                    if (MainWindow.Instance != null)
                    {
                        MainWindow.Instance.TheTabControl.SelectedIndex = 0;
                    }
                });

                Task.Run(()=>_scanner.BackGroundScan(false));
            }
            catch (Exception)
            {

            }
        }
        else
        {
            var t = Task.Run(()=>_scanner.BackGroundScan(true));
            t.ContinueWith((t) =>
            {
                if (t.IsCompletedSuccessfully)
                {
                    App.Log?.Info("Initial background scan completed.");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MediaTypeFilterMultiConverter.UpdateSearchVMAndFilterTypeInformations(
                            FileMediaTypeInformation.Informations,
                            FileMediaType.All,
                            true);
                        if (MainWindow.Instance != null)
                        {
                            MainWindow.Instance.TheTabControl.SelectedIndex = 0;
                        }
                    });
                }
                else if (t.IsFaulted)
                {
                    App.Log?.Error($"Initial background scan encountered an error: {t.Exception}");
                }
            });
            // Waits only for the scan task, not for its continuation.
            t.Wait();
        }

        // The watcher starts only once the index holds the stored entries, so change events never
        // reach an index that is still being built.
        _fileWatcher = new FileWatcher();
        var driveStrings = App.Settings.DrivesToIndex.Select(p => p.ToString()).ToArray();
        _fileWatcher.ChangesCollected += ChangesCollectedSingle;
        _fileWatcher.Monitor(driveStrings);
    }

    /// <summary>
    /// Maps Documents, Pictures, Music and Videos to their media type and any other value to All.
    /// It returns the extension keys of the result, which must be a List of extension pairs for the
    /// cast to succeed.
    /// </summary>
    private List<string> GetExtensionBasedOnDocumentType(DocumentType docType)
    {
        var retVal = new List<string>();
        var fileMediaTypeInformation = docType switch
        {
            DocumentType.Documents =>
                MediaTypeFilterMultiConverter.UpdateSearchVMAndFilterTypeInformations(
                    FileMediaTypeInformation.Informations, FileMediaType.Documents, false),
            DocumentType.Pictures =>
                MediaTypeFilterMultiConverter.UpdateSearchVMAndFilterTypeInformations(
                    FileMediaTypeInformation.Informations, FileMediaType.Pictures, false),
            DocumentType.Music =>
                MediaTypeFilterMultiConverter.UpdateSearchVMAndFilterTypeInformations(
                    FileMediaTypeInformation.Informations, FileMediaType.Music, false),
            DocumentType.Videos =>
                MediaTypeFilterMultiConverter.UpdateSearchVMAndFilterTypeInformations(
                    FileMediaTypeInformation.Informations, FileMediaType.Videos, false),
            _ => MediaTypeFilterMultiConverter.UpdateSearchVMAndFilterTypeInformations(
                FileMediaTypeInformation.Informations, FileMediaType.All, false)
        };

        if (fileMediaTypeInformation != null)
        {
            retVal.AddRange(((List<KeyValuePair<string, FileMediaTypeInformation>>)fileMediaTypeInformation)
                .Select(kvp => kvp.Key));
        }

        return retVal;
    }
}
