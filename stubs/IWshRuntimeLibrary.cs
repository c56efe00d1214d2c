// Stand-in for the Windows Script Host COM type library (IWshRuntimeLibrary) that edits .lnk
// shortcuts: it reaches the same "WScript.Shell" COM object late-bound.
using System;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Hotkey { get; set; }
        void Save();
    }

    public class WshShell
    {
        private readonly dynamic _shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));

        public object CreateShortcut(string pathLink) => new Shortcut(_shell.CreateShortcut(pathLink));

        private class Shortcut : IWshShortcut
        {
            private readonly dynamic _shortcut;
            public Shortcut(dynamic shortcut) { _shortcut = shortcut; }
            public string Hotkey { get => _shortcut.Hotkey; set => _shortcut.Hotkey = value; }
            public void Save() => _shortcut.Save();
        }
    }
}
