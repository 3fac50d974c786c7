/*
 * Checks the native RDP wrapper types through the Objective-C runtime. ServerCredential and
 * ServerDrive expose their values by key-value coding, and ServerCredential notifies observers of
 * the key that changes. RdpIpcException wraps an NSException and appends its native frames to the
 * stack trace. RDMProxy answers selectors sent with Messaging.SendMessage by calling its delegate
 * properties. With no delegate set it returns fixed defaults, and authentication replies are an
 * NSDictionary, or null when declined. New cursor pixels are read from a file under /dev/shm named
 * by the cursor ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Daldevel.FreeRDP.Wrapper;
using Daldevel.RemoteConnections;
using Foundation;
using ObjCRuntime;
using Xunit;

public class RdpTests
{
    /// <summary>
    /// Each colon in a selector marks one argument, so this one takes username, password and
    /// domain.
    /// </summary>
    const string Authenticate = "onAuthenticationWithUsername:withPassword:withDomain:";

    [Fact]
    public void ServerCredentialNotifiesObserversOfItsExportKey()
    {
        var credential = new ServerCredential("host", "CORP", "alice", "old");
        var changes = new List<string>();
        // Only the "password" key is observed, so the later username change adds nothing to
        // changes.
        credential.AddObserver("password", (oldValue, newValue) => changes.Add($"{oldValue}>{newValue}"));

        credential.Password = "new";
        credential.Username = "bob";

        Assert.Equal(new[] { "old>new" }, changes);
        Assert.Equal("bob", (string)(NSString)credential.ValueForKey(new NSString("username")));
    }

    [Fact]
    public void ServerDriveExposesItsPrivateExportsByKey()
    {
        var drive = new ServerDrive("share", "/srv/share");

        Assert.Equal("share", drive.ValueForKey(new NSString("name")).ToString());
        Assert.Equal("/srv/share", drive.ValueForKey(new NSString("path")).ToString());
    }

    [Fact]
    public void RdpIpcExceptionCarriesTheNativeNameReasonAndFrames()
    {
        // The frames are joined with newlines after a "Native stacktrace:" header; with null
        // frames NativeStacktrace is empty and only the header remains.
        var withFrames = new RdpIpcException(new NSException("NSRangeException", "index 3", new[] { "0 a", "1 b" }));
        var withoutFrames = new RdpIpcException(new NSException("NSRangeException", "index 3", null));

        Assert.Equal("NSRangeException: index 3", withFrames.Message);
        Assert.EndsWith("\n\n\nNative stacktrace:\n\n0 a\n1 b", withFrames.StackTrace);
        Assert.Equal(string.Empty, withoutFrames.NativeStacktrace);
        Assert.EndsWith("Native stacktrace:\n\n", withoutFrames.StackTrace);
    }

    [Fact]
    public void AuthenticationReturnsTheHandlersEditedCredentials()
    {
        var proxy = new RDMProxy();
        // The handler gets the credentials by ref, and its edits are what the proxy returns in the
        // reply.
        proxy.AuthenticateCallback = (ref string username, ref string password, ref string domain) =>
        {
            username += "2";
            password = "secret";
            domain = "CORP";
            return true;
        };

        // The reply is a dictionary keyed "username", "password" and "domain" holding the values
        // after the handler ran, such as "alice" becoming "alice2".
        var reply = (NSDictionary)Messaging.SendMessage(proxy, Authenticate, "alice", "", "");

        Assert.Equal("alice2", reply[new NSString("username")].ToString());
        Assert.Equal("secret", reply[new NSString("password")].ToString());
        Assert.Equal("CORP", reply[new NSString("domain")].ToString());
    }

    [Theory]
    [InlineData(Authenticate)]
    [InlineData("onGatewayAuthenticationWithUsername:withPassword:withDomain:")]
    public void AnAcceptedLoginWithoutADomainRepliesWithAnEmptyOne(string selector)
    {
        var proxy = new RDMProxy();
        // The chained assignment gives both selectors the same accepting handler.
        proxy.AuthenticateCallback = proxy.GatewayAuthenticateCallback = (ref string username, ref string password, ref string domain) => true;

        // A null domain comes back as an empty string rather than a missing key.
        var reply = (NSDictionary)Messaging.SendMessage(proxy, selector, "alice", "pw", null);

        Assert.Equal(("alice", "pw", ""), (reply[new NSString("username")].ToString(), reply[new NSString("password")].ToString(), reply[new NSString("domain")].ToString()));
    }

    [Fact]
    public void AuthenticationIsDeclinedWithNullWithoutHandlerOrWhenTheHandlerRefuses()
    {
        var proxy = new RDMProxy();
        // With no handler the proxy declines by returning null, and a handler that returns false
        // does the same.
        Assert.Null(Messaging.SendMessage(proxy, Authenticate, "alice", "pw", ""));

        proxy.GatewayAuthenticateCallback = (ref string username, ref string password, ref string domain) => false;
        Assert.Null(Messaging.SendMessage(proxy, "onGatewayAuthenticationWithUsername:withPassword:withDomain:", "alice", "pw", ""));
    }

    [Fact]
    public void NewCursorPixelsArriveThroughSharedMemory()
    {
        // The ID is the process ID times ten plus seven, for example process 4321 gives 43217, so
        // test processes running at once use different files.
        long cursorId = Environment.ProcessId * 10L + 7;
        // Three by two pixels at four bytes each gives 24 bytes, matching the w * h * 4 the
        // callback copies.
        var pixels = new byte[3 * 2 * 4];
        // Seed 1 makes the bytes the same on every run.
        new Random(1).NextBytes(pixels);
        File.WriteAllBytes("/dev/shm/" + cursorId, pixels);
        var proxy = new RDMProxy();
        byte[] received = null;
        proxy.NewCursorCallback = (id, data, x, y, w, h, hotX, hotY) =>
        {
            received = new byte[w * h * 4];
            Marshal.Copy(data, received, 0, received.Length);
        };

        try
        {
            // The data pointer passed is zero; the pixels reach the callback only from the
            // /dev/shm file, which finally removes even if the send throws.
            Messaging.SendMessage(proxy, "onNewCursorWithId:withData:withX:withY:withW:withH:withHotX:withHotY:", cursorId, 0L, 0, 0, 3, 2, 0, 0);
        }
        finally
        {
            File.Delete("/dev/shm/" + cursorId);
        }

        Assert.Equal(pixels, received);
    }

    [Fact]
    public void UnsetHandlersAnswerWithTheirDefaults()
    {
        var proxy = new RDMProxy();

        // The defaults are true for a gateway message, false and 0 for the two certificate checks,
        // and 0 for freeing a cursor.
        Assert.Equal(true, Messaging.SendMessage(proxy, "onGatewayMessageWithType:displayMandatory:consentMandatory:message:", 1, true, true, "notice"));
        Assert.Equal(false, Messaging.SendMessage(proxy, "onVerifyCertificateWithSubject:withIssuer:withFingerprint:", "s", "i", "f"));
        Assert.Equal(0, Messaging.SendMessage(proxy, "onVerifyX509CertificateWithData:withHostname:withPort:withFlags:", "pem", "host", 3389, 0));
        Assert.Equal(0L, Messaging.SendMessage(proxy, "onFreeCursorWithId:", 5L));
        // Cursor ID -1 with no handler and no shared-memory file must still return without
        // throwing.
        Messaging.SendMessage(proxy, "onNewCursorWithId:withData:withX:withY:withW:withH:withHotX:withHotY:", -1L, 0L, 0, 0, 1, 1, 0, 0);
        Messaging.SendMessage(proxy, "onSurfaceCreatedWithId:", 1);
    }
}
