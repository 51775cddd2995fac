namespace LocalizedString
{
    public static class StringExtension
    {
        // The text of key in the loaded language, else defaultText; formatted with args when given.
        public static string T(string defaultText, string key, params object[] args)
        {
            string text = Localization.Get(key) ?? defaultText;
            return args != null && args.Length > 0 && text != null ? string.Format(text, args) : text;
        }
    }
}
