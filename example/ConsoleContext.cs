/*
 * Implements the execution contexts of the four synchronizers for a console run. Progress, errors,
 * debug lines and silent errors become prefixed lines on the given writer, while hiding progress,
 * batching and refreshing do nothing. CreateFromTemplate always returns null, so CreateTemplate
 * falls back to a new entry or null.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;

/// <summary>
/// The application's part in a sync, on the console: progress, errors and logs are written to the
/// output, and there are no templates.
/// </summary>
public class ConsoleContext : IKeePassXmlSynchronizerExecutionContext, IEC2SynchronizerExecutionContext, IJamfSynchronizerExecutionContext, ILansweeperSynchronizerExecutionContext
{
    readonly TextWriter output;

    public ConsoleContext(TextWriter output)
    {
        this.output = output;
    }

    public bool AllowVirtualGroups { get; set; }

    public void ShowWaitProgress(string message, WaitProgressMode mode) => output.WriteLine(message);

    public void HideProgress()
    {
    }

    public void ShowErrorMessage(string message) => output.WriteLine("error: " + message);

    public void LogDebug(string message) => output.WriteLine("debug: " + message);

    /// <summary>
    /// Only the exception's message is written, not its stack trace.
    /// </summary>
    public void LogSilentError(Exception exception) => LogSilentError(exception.Message);

    public void LogSilentError(string message) => output.WriteLine("log: " + message);

    public void LogSilentErrorWithoutErrorHandling(string message) => LogSilentError(message);

    public Connection CreateFromTemplate(string templateID, bool checkForPermissions, ConnectionType defaultConnectionType) => null;

    /// <summary>
    /// The new entry has only its type set.
    /// </summary>
    public Connection CreateConnectionInstance(ConnectionType connectionType) => new Connection { ConnectionType = connectionType };

    /// <summary>
    /// Returns null when LANSWEEPER_IDENTITY_CODE is not set.
    /// </summary>
    public string GetUserIdentityCode() => Environment.GetEnvironmentVariable("LANSWEEPER_IDENTITY_CODE");

    public string ExpandEnvironmentVariables(string text) => Environment.ExpandEnvironmentVariables(text);

    public void BeginBatch()
    {
    }

    public void EndBatch()
    {
    }

    public void Refresh()
    {
    }
}
