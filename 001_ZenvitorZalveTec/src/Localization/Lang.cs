using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zenvitor.ZalveTec.Localization
{
    public class LangInfo
    {
        /// <summary>
        /// The name stored in AppSettings.Language, e.g. ChineseSimplified.
        /// </summary>
        public string LanguageName { get; set; }

        /// <summary>
        /// The language's name in itself, for the language list.
        /// </summary>
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// The string tables shipped in the assembly: one embedded resource "Lang.{LanguageName}.txt"
    /// per language, each line "key=text" ("\n" in a text stands for a line break; lines starting
    /// with # are comments). The table's own name is under the key LanguageDisplayName.
    /// </summary>
    public static class Lang
    {
        public const string DefaultLanguage = "English";
        private const string Prefix = "Lang.";
        private const string Suffix = ".txt";

        private static List<LangInfo> langInfos;

        /// <summary>
        /// The languages that have a string table, English first.
        /// </summary>
        public static IEnumerable<LangInfo> LangInfos
        {
            get
            {
                if (langInfos == null)
                {
                    langInfos = typeof(Lang).Assembly.GetManifestResourceNames()
                        .Where(n => n.StartsWith(Prefix) && n.EndsWith(Suffix))
                        .Select(n => n.Substring(Prefix.Length, n.Length - Prefix.Length - Suffix.Length))
                        .Select(name => new LangInfo { LanguageName = name, DisplayName = Load(name)["LanguageDisplayName"] })
                        .OrderBy(info => info.LanguageName != DefaultLanguage)
                        .ToList();
                }
                return langInfos;
            }
        }

        /// <summary>
        /// Reads the table of languageName; null when there is none.
        /// </summary>
        public static Dictionary<string, string> Load(string languageName)
        {
            using (Stream stream = typeof(Lang).Assembly.GetManifestResourceStream(Prefix + languageName + Suffix))
            {
                if (stream == null)
                    return null;
                var table = new Dictionary<string, string>();
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int index = line.IndexOf('=');
                        if (line.StartsWith("#") || index <= 0)
                            continue;
                        table[line.Substring(0, index).Trim()] = line.Substring(index + 1).Replace("\\n", "\n");
                    }
                }
                return table;
            }
        }
    }
}
