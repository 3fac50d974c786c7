/*
 * Wraps an Objective-C NSException in a managed exception, so that the exception's name, reason
 * and native call stack appear through the standard Message and StackTrace members.
 */
using System;
using Foundation;

namespace Daldevel.FreeRDP.Wrapper;

public class RdpIpcException : Exception
{
    private readonly NSException nativeException;

    public RdpIpcException(NSException nativeException)
    {
        this.nativeException = nativeException;
    }

    public override string Message => $"{nativeException.Name}: {nativeException.Reason}";

    public string NativeStacktrace
    {
        get
        {
            // An absent or empty symbol list gives an empty string, so StackTrace still appends
            // its header with nothing after it.
            if (nativeException.CallStackSymbols == null || nativeException.CallStackSymbols.Length < 1)
            {
                return String.Empty;
            }

            return String.Join("\n", nativeException.CallStackSymbols);
        }
    }

    public override string StackTrace => base.StackTrace + "\n\n\nNative stacktrace:\n\n" + NativeStacktrace;
    
}
