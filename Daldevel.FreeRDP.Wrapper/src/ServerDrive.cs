/*
 * Pairs a drive name with a path as a registered NSObject. Both properties are private in C# but
 * exported, so Objective-C code reads them through the keys "name" and "path".
 */
using ObjCRuntime;
using Foundation;

namespace Daldevel.FreeRDP.Wrapper
{
	[Register("ServerDrive")]
	public class ServerDrive : NSObject
    {
		string name;
        string path;

		public ServerDrive(string name, string path)
		{
            Name = name;
            Path = path;
		}

		[Export("name")]
		private string Name
        {
            get { return name; }
            set
            {
                // The key strings passed to the change notifications match the Export names.
                WillChangeValue("name");
                name = value;
                DidChangeValue("name");
            }
        }

		[Export("path")]
		private string Path
        {
            get { return path; }
            set
            {
                WillChangeValue("path");
                path = value;
                DidChangeValue("path");
            }
        }
	}
}
