// Stand-in for .NET for macOS's AppKit: the two types that the binding definition names.
using Foundation;

namespace AppKit
{
    public class NSView : NSObject
    {
    }

    [System.Flags]
    public enum NSEventModifierMask : ulong
    {
    }
}
