/*
 * Holds the user-facing message and label texts as static string fields, read where the
 * synchronizers and dialogs show progress, errors and field captions.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static class MsgResources
    {
        /// <summary>
        /// A composite format string: fill {0} with string.Format, so "assets" gives "Fetching
        /// assets...".
        /// </summary>
        public static string FetchingX = "Fetching {0}...";
        public static string TheServerReturnedAnError = "The server returned an error.";
        public static string AnErrorOccuredPleaseVerifyYourRsqlFilter = "An error occurred, please verify your RSQL filter.";
        public static string AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog = "An unexpected error has occurred, please check the execution log.";
    }

    public static class UIResources
    {
        public static string lblFields = "Fields";
        public static string lblInstances = "Instances";
        public static string lblData = "Data";
        public static string lblAsset = "Asset";
    }
}
