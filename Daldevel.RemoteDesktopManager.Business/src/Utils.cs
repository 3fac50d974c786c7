namespace Daldevel.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Puts the text in quotes unless it is empty or already quoted; without enforceQuote only a
        /// text with a space is quoted.
        /// </summary>
        public static string EnsureQuote(string text, bool enforceQuote = true)
        {
            if (string.IsNullOrEmpty(text) || (text.Length > 1 && text.StartsWith('"') && text.EndsWith('"')))
            {
                return text;
            }
            return enforceQuote || text.Contains(' ') ? "\"" + text + "\"" : text;
        }
    }

    public static class FileUtils
    {
        /// <summary>
        /// Joins two group paths with a backslash; an empty part is left out.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
            {
                return path2 ?? string.Empty;
            }
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }
            return path1.TrimEnd('\\') + "\\" + path2.TrimStart('\\');
        }
    }
}
