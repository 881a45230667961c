namespace Zenvitor.ZalveTec.Localization
{
    /// <summary>
    /// Texts of the current language.
    /// </summary>
    public static class LangEx
    {
        /// <summary>
        /// The text for key in the current language; the key itself when the table lacks it.
        /// </summary>
        public static string Get(string key)
        {
            string text;
            if (key != null && Localization.Instance.Strings.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }
    }
}
