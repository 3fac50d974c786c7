using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public enum InventoryManagementType
    {
        None,
        Lansweeper
    }

    /// <summary>
    /// One condition of a Lansweeper asset query: the asset field at Path equals Value.
    /// </summary>
    public class LansweeperAssetQueryParameters
    {
        public string Path { get; set; }
        public string Value { get; set; }
    }

    public static class LansweeperAssetQueryParametersExtensions
    {
        /// <summary>
        /// Reads the saved path=value pairs, one a line or separated by semicolons.
        /// </summary>
        public static LansweeperAssetQueryParameters[] SplitParameters(this string text)
        {
            return text.Split(new[] { ';', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(pair => pair.Split('=', 2, StringSplitOptions.TrimEntries))
                .Where(parts => parts.Length == 2)
                .Select(parts => new LansweeperAssetQueryParameters { Path = parts[0], Value = parts[1] })
                .ToArray();
        }
    }
}
