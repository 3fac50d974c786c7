using System.IO;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;

/// <summary>
/// The console context with a template, and a record of whether the wait progress is still shown.
/// </summary>
public class RecordingContext : ConsoleContext, ISynchronizerExecutionContext
{
    public RecordingContext(TextWriter output) : base(output)
    {
    }

    public Connection Template { get; init; }

    public bool ProgressShown { get; private set; }

    public new void ShowWaitProgress(string message, WaitProgressMode mode) => ProgressShown = true;

    public new void HideProgress() => ProgressShown = false;

    public new Connection CreateFromTemplate(string templateID, bool checkForPermissions, ConnectionType defaultConnectionType) => Template?.Clone(false, true);
}
