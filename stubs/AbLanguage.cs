// Stand-in for the maker's AbLanguage library: the current interface language, its translations
// (read from a "key=value" text file per language) and the LanguageChanged event.
using System;
using System.Collections.Generic;
using System.IO;

namespace AbLanguage.Model
{
    public class LanguageMeta
    {
        public string Name { get; set; }
        public string CultureCode { get; set; }
        public string FilePath { get; set; }
        public override string ToString() => Name;
    }
}

namespace AbLanguage
{
    using AbLanguage.Model;

    public delegate void LanguageChangedEventHandler(LanguageMeta newLanguage);

    public class Language
    {
        private readonly Dictionary<string, string> _translations = new Dictionary<string, string>();

        public event LanguageChangedEventHandler LanguageChanged;

        public LanguageMeta CurrentLanguage { get; private set; }

        public List<LanguageMeta> AvailableLanguages { get; } = new List<LanguageMeta>();

        /// <summary>The translation of key in the current language, or the key itself when it has none.</summary>
        public string GetTranslation(string key) => _translations.TryGetValue(key, out var text) ? text : key;

        public void SetLanguage(LanguageMeta language)
        {
            _translations.Clear();
            if (language?.FilePath != null && File.Exists(language.FilePath))
                foreach (var line in File.ReadAllLines(language.FilePath))
                {
                    var split = line.IndexOf('=');
                    if (split > 0) _translations[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            CurrentLanguage = language;
            LanguageChanged?.Invoke(language);
        }
    }
}
