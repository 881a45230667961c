namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// One combo box entry. Compared by value, so List.Contains finds duplicates.
    /// </summary>
    public class ComboBoxInfo
    {
        public string DisplayName { get; set; }

        public string LanguageName { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ComboBoxInfo;
            return other != null && DisplayName == other.DisplayName && LanguageName == other.LanguageName;
        }

        public override int GetHashCode()
        {
            return ((DisplayName ?? "").GetHashCode() * 397) ^ (LanguageName ?? "").GetHashCode();
        }
    }
}
