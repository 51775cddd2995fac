// "text".T(key, args): LocalizedString.StringExtension.T as a string extension, visible in every file.
public static class LocalizedStringExtension
{
    public static string T(this string defaultText, string key, params object[] args)
    {
        return LocalizedString.StringExtension.T(defaultText, key, args);
    }
}
