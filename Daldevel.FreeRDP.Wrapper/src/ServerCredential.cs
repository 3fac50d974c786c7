/*
 * Holds a server's hostname, domain, username and password as an NSObject registered with the
 * Objective-C runtime. Native code reads and observes each value through its exported key.
 */
using ObjCRuntime;
using Foundation;

namespace Daldevel.FreeRDP.Wrapper
{
	[Register("ServerCredential")]
	public class ServerCredential : NSObject
    {
		string serverHostname;
        string username;
		string password;
		string domain;

		/// <summary>
		/// The parameter order is hostname, domain, username, password, which differs from the
		/// property order. Each assignment goes through its setter, so the same change
		/// notifications fire as for later updates.
		/// </summary>
		public ServerCredential(string hostName, string domain, string userName, string password)
		{
            ServerHostname = hostName;
            Domain = domain;
			Username = userName;
            Password = password;
		}

		[Export("serverHostname")]
		public string ServerHostname
        {
            get { return serverHostname; }
            set
            {
                // WillChangeValue and DidChangeValue bracket the store so key-value observers see
                // the change. The key string must match the Export name.
                WillChangeValue("serverHostname");
                serverHostname = value;
                DidChangeValue("serverHostname");
            }
        } 

		[Export("username")]
		public string Username
        {
            get { return username; }
            set
            {
                WillChangeValue("username");
                username = value;
                DidChangeValue("username");
            }
        }

		[Export("password")]
		public string Password
        {
            get { return password; }
            set
            {
                WillChangeValue("password");
                password = value;
                DidChangeValue("password");
            }
        }

		[Export("domain")]
		public string Domain
        {
            get { return domain; }
            set
            {
                WillChangeValue("domain");
                domain = value;
                DidChangeValue("domain");
            }
        }
	}
}
