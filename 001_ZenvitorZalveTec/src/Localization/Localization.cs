using System;
using System.Collections.Generic;
using log4net;

namespace Zenvitor.ZalveTec.Localization
{
    /// <summary>
    /// Holds the current language's string table and tells listeners when it changes.
    /// </summary>
    public class Localization
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Localization));

        public static Localization Instance { get; } = new Localization();

        /// <summary>
        /// Raised after ChangeLanguage has loaded a table.
        /// </summary>
        public event EventHandler LanguageChanged;

        internal Dictionary<string, string> Strings { get; private set; }

        /// <summary>
        /// Starts in the language stored in AppSettings.
        /// </summary>
        private Localization()
        {
            Load(AppSettings.Language);
        }

        /// <summary>
        /// Switches to the table of languageName, or to English when there is no such table.
        /// </summary>
        public void ChangeLanguage(string languageName)
        {
            Load(languageName);
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Load(string languageName)
        {
            var table = string.IsNullOrEmpty(languageName) ? null : Lang.Load(languageName);
            if (table == null)
            {
                log.WarnFormat("no string table for {0}, using {1}", languageName, Lang.DefaultLanguage);
                languageName = Lang.DefaultLanguage;
                table = Lang.Load(languageName) ?? new Dictionary<string, string>();
            }
            Strings = table;
        }
    }
}
