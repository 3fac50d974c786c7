namespace Daldevel.Utils
{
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
