using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;
using Zenvitor.ZalveTec.Localization;

namespace ZalveTec.Tests
{
    /// <summary>
    /// The shipped string tables, read through LangEx as the program reads them.
    /// </summary>
    public class LocalizationTests
    {
        /// <summary>
        /// Every key the source asks for: LangEx.Get("key"), GroupMirrorMgr's T("key") and the
        /// key MainViewModel hands to the authorization window.
        /// </summary>
        private static List<string> KeysInSource([CallerFilePath] string thisFile = "")
        {
            var src = Path.Combine(Path.GetDirectoryName(thisFile), "..", "src");
            var pattern = new Regex(@"(?:LangEx\.Get|\bT|GetAuthorityFromWin)\(\s*""([^""]+)""");
            return Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .SelectMany(f => pattern.Matches(File.ReadAllText(f)).Cast<Match>().Select(m => m.Groups[1].Value))
                .Distinct().ToList();
        }

        [Fact]
        public void EveryKeyTheCodeUsesHasATextInEachLanguage()
        {
            var keys = KeysInSource();
            Assert.True(keys.Count > 150);
            var languages = Lang.LangInfos.Select(l => l.LanguageName).ToList();
            Assert.Equal(new[] { "ChineseSimplified", "English" }, languages.OrderBy(l => l));
            foreach (var language in languages)
            {
                var table = Lang.Load(language);
                var missing = keys.Where(k => !table.ContainsKey(k) || string.IsNullOrEmpty(table[k])).ToList();
                Assert.True(missing.Count == 0, language + " lacks: " + string.Join(", ", missing));
                // Texts passed to string.Format with an argument keep the placeholder.
                foreach (var key in keys.Where(k => k.EndsWith("Format") || k == "groupControlLimitReached"))
                    Assert.Contains("{0}", table[key]);
            }
        }
    }
}
