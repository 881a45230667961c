namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// An add-on's name and description in one language; Lang is the language setting's name,
    /// e.g. "English" or "ChineseSimplified".
    /// </summary>
    public class PlugLocalize
    {
        public string Lang { get; set; }

        public string Name { get; set; }

        public string Describe { get; set; }
    }
}
