using System;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.Synchronizers
{
    /// <summary>
    /// What a synchronizer asks of the application that runs it.
    /// </summary>
    public interface ISynchronizerExecutionContext
    {
        bool AllowVirtualGroups { get; }
        void ShowWaitProgress(string message, WaitProgressMode mode);
        void HideProgress();
        void ShowErrorMessage(string message);
        void LogDebug(string message);
        void LogSilentError(Exception exception);
        void LogSilentError(string message);
        void LogSilentErrorWithoutErrorHandling(string message);

        /// <summary>
        /// A new entry from the template with that ID, or null when there is none.
        /// </summary>
        Connection CreateFromTemplate(string templateID, bool checkForPermissions, ConnectionType defaultConnectionType);
        Connection CreateConnectionInstance(ConnectionType connectionType);
        string ExpandEnvironmentVariables(string text);
        void BeginBatch();
        void EndBatch();
        void Refresh();
    }

    public interface IEC2SynchronizerExecutionContext : ISynchronizerExecutionContext
    {
    }

    public interface IJamfSynchronizerExecutionContext : ISynchronizerExecutionContext
    {
    }

    public interface ILansweeperSynchronizerExecutionContext : ISynchronizerExecutionContext
    {
        /// <summary>
        /// The current user's Lansweeper identity code.
        /// </summary>
        string GetUserIdentityCode();
    }

    public interface IKeePassXmlSynchronizerExecutionContext : ISynchronizerExecutionContext
    {
    }
}
