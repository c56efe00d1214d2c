// Stand-in for the maker's OpenAbExtension library (also called CyreZa): LINQ helpers, the
// ordered hash list, the hotkey type and its handler, a batched file watcher, UI catch-up, and the
// file commands and drag handler of the result lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace OpenAbExtension.Linq
{
    public static class EnumerableExtensions
    {
        /// <summary>The first count items that match the predicate.</summary>
        public static IEnumerable<T> Take<T>(this IEnumerable<T> source, Func<T, bool> predicate, int count) =>
            source.Where(predicate).Take(count);

        public static List<T> ToList<T>(this IEnumerable<T> source, int capacity)
        {
            var list = new List<T>(capacity);
            list.AddRange(source);
            return list;
        }

        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size) => source.Chunk(size);
    }
}

namespace OpenAbExtension.Sys.DataStructure
{
    /// <summary>A list that keeps insertion order and finds, moves and removes items by hash.</summary>
    public class LinkedHashList<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> _list = new LinkedList<T>();
        private readonly Dictionary<T, LinkedListNode<T>> _nodes;

        public LinkedHashList(IEqualityComparer<T> comparer)
        {
            _nodes = new Dictionary<T, LinkedListNode<T>>(comparer);
        }

        /// <summary>When checkDuplicates is false the items are taken as unique and a later repeat replaces its earlier one.</summary>
        public LinkedHashList(IEnumerable<T> items, IEqualityComparer<T> comparer, bool checkDuplicates) : this(comparer)
        {
            foreach (var item in items)
                if (!checkDuplicates || !_nodes.ContainsKey(item)) Add(item);
        }

        public int Count => _nodes.Count;

        public bool Contains(T item) => _nodes.ContainsKey(item);

        /// <summary>Adds the item at the end; an equal item already held is replaced in place.</summary>
        public void Add(T item)
        {
            if (_nodes.TryGetValue(item, out var node)) { node.Value = item; return; }
            _nodes[item] = _list.AddLast(item);
        }

        /// <summary>Puts the item at the front, moving an equal item already held.</summary>
        public void AddFirst(T item)
        {
            Remove(item);
            _nodes[item] = _list.AddFirst(item);
        }

        public bool Remove(T item)
        {
            if (!_nodes.Remove(item, out var node)) return false;
            _list.Remove(node);
            return true;
        }

        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace OpenAbExtension.Sys.Input
{
    /// <summary>A key with its modifiers, printed and parsed as "Ctrl+Alt+F".</summary>
    public class Hotkey
    {
        public Hotkey() { }

        public Hotkey(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; set; }
        public ModifierKeys Modifiers { get; set; }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
            if (Modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
            if (Modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
            if (Modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
            parts.Add(Key.ToString());
            return string.Join("+", parts);
        }

        public static Hotkey Parse(string text)
        {
            var hotkey = new Hotkey();
            foreach (var part in text.Split('+', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
                switch (part.ToLowerInvariant())
                {
                    case "ctrl": hotkey.Modifiers |= ModifierKeys.Control; break;
                    case "alt": hotkey.Modifiers |= ModifierKeys.Alt; break;
                    case "shift": hotkey.Modifiers |= ModifierKeys.Shift; break;
                    case "win": hotkey.Modifiers |= ModifierKeys.Windows; break;
                    default: hotkey.Key = Enum.Parse<Key>(part, true); break;
                }
            return hotkey;
        }
    }

    /// <summary>Registers one system-wide hotkey for a window and raises HotkeyPressed.</summary>
    public class HotkeyHandler
    {
        private const int WmHotkey = 0x0312;
        private const int HotkeyId = 0x4D46;
        private readonly Window _window;
        private HwndSource _source;

        public HotkeyHandler(Window window) { _window = window; }

        public event EventHandler HotkeyPressed;

        public bool Init(Hotkey hotkey)
        {
            var handle = new WindowInteropHelper(_window).EnsureHandle();
            if (_source == null)
            {
                _source = HwndSource.FromHwnd(handle);
                _source.AddHook(WndProc);
            }
            UnregisterHotKey(handle, HotkeyId);
            return hotkey == null || RegisterHotKey(handle, HotkeyId, (uint)hotkey.Modifiers, (uint)KeyInterop.VirtualKeyFromKey(hotkey.Key));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmHotkey && wParam.ToInt32() == HotkeyId)
            {
                HotkeyPressed?.Invoke(this, EventArgs.Empty);
                handled = true;
            }
            return IntPtr.Zero;
        }

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}

namespace OpenAbExtension.Sys.IO
{
    public delegate void ChangesCollectedEventHandler(object sender, List<FileSystemEventArgs> files, bool isDirectory);

    /// <summary>Watches whole drives and reports the changes collected over one second at a time.</summary>
    public class FileWatcher : IDisposable
    {
        private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
        private readonly List<FileSystemEventArgs> _changes = new List<FileSystemEventArgs>();
        private readonly Timer _timer;

        public FileWatcher() { _timer = new Timer(_ => Flush(), null, 1000, 1000); }

        public event ChangesCollectedEventHandler ChangesCollected;

        public void Monitor(string[] paths)
        {
            foreach (var path in paths)
            {
                var watcher = new FileSystemWatcher(path) { IncludeSubdirectories = true };
                watcher.Created += Collect;
                watcher.Changed += Collect;
                watcher.Deleted += Collect;
                watcher.Renamed += (s, e) => Collect(s, e);
                watcher.EnableRaisingEvents = true;
                _watchers.Add(watcher);
            }
        }

        private void Collect(object sender, FileSystemEventArgs e) { lock (_changes) _changes.Add(e); }

        private void Flush()
        {
            List<FileSystemEventArgs> changes;
            lock (_changes)
            {
                if (_changes.Count == 0) return;
                changes = new List<FileSystemEventArgs>(_changes);
                _changes.Clear();
            }
            ChangesCollected?.Invoke(this, changes, false);
        }

        public void Dispose()
        {
            _timer.Dispose();
            _watchers.ForEach(w => w.Dispose());
        }
    }
}

namespace OpenAbExtension.GUI.Performance
{
    public static class UIPerformance
    {
        /// <summary>On a UI thread, lets its dispatcher work off its pending input and rendering.</summary>
        public static void UICatchUp()
        {
            if (SynchronizationContext.Current?.GetType().Name == "DispatcherSynchronizationContext") CatchUpDispatcher();
        }

        private static void CatchUpDispatcher() => Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
    }
}

namespace OpenAbExtension.GUI.Command
{
    /// <summary>Opens the file given as parameter with its associated program.</summary>
    public class ExecuteFileCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => parameter is string;
        public void Execute(object parameter) => Process.Start(new ProcessStartInfo((string)parameter) { UseShellExecute = true });
    }

    /// <summary>Shows the file given as parameter in the Explorer, where its shell menu is at hand.</summary>
    public class OpenShellContextMenuCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => parameter is string;
        public void Execute(object parameter) => Process.Start("explorer.exe", "/select,\"" + parameter + "\"");
    }
}

namespace OpenAbExtension.GUI.EventHandlers
{
    public class GeneralEventHandlers
    {
        /// <summary>Starts a copy drag of the given files while the left mouse button is down.</summary>
        public void DragAndDropEventHandler(object sender, MouseEventArgs e, string[] paths)
        {
            if (e.LeftButton != MouseButtonState.Pressed || paths == null || paths.Length == 0) return;
            DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DataFormats.FileDrop, paths), DragDropEffects.Copy);
        }
    }
}

namespace OpenAbExtension.Performance
{
    /// <summary>Hands memory freed by a large index rebuild back to the system.</summary>
    public static class ImproveMemoryUsage
    {
        public static void ReduceMemoryEx()
        {
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }
    }
}
