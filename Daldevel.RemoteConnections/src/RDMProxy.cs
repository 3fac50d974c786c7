/*
 * Bridges events from the native Objective-C remote desktop client into .NET. Native code calls
 * the exported selectors, and each one forwards its arguments to a delegate property that the host
 * assigns. No call order is enforced. Any delegate may be set, replaced or left null at any time,
 * and an unset delegate gives a fixed fallback instead of an exception. Credential prompts go
 * through a ref-based overload so the host can rewrite the username, password and domain, and the
 * result is packed into an NSDictionary for the native side. Cursor pixels are read through a
 * shared memory buffer named after the cursor id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CoreFoundation;
using Daldevel.RemoteConnections;
using Daldevel.Rdp.macOS;
using Foundation;
using ObjCRuntime;

namespace Daldevel.RemoteConnections {
public class RDMProxy : NSObject, IRDMProxy {
    /// <summary>
    /// These are static, so every instance and every reply dictionary reuses the same three key
    /// objects instead of allocating new ones per call.
    /// </summary>
    static readonly NSString usernameKey = new NSString("username"),
    passwordKey = new NSString("password"),
    domainKey = new NSString("domain");

    /// <summary>
    /// Every callback is optional. When one is null, the matching exported method either does
    /// nothing or returns a fixed fallback (false, null, true or 0, depending on the method).
    /// </summary>
    public OnAuthentication AuthenticateCallback { get; set; }
    public OnServerClipboard ClipboardUpdatedCallback { get; set; }
    public OnConnectionLost ConnectionLostCallback { get; set; }
    public OnJumpMessageReceived JumpMessageReceivedCallback { get; set; }
    public OnDisconnectionCompleted DisconnectionCompletedCallback { get; set; }
    public OnError ErrorCallback { get; set; }
    public OnAuthentication GatewayAuthenticateCallback { get; set; }
    public OnGatewayMessage GatewayMessageCallback { get; set; }
    public OnRegionUpdated RegionUpdatedCallback { get; set; }
    public OnDesktopSizeChanged DesktopSizeChangedCallback { get; set; }
    public OnVerifyCertificate VerifyCertificateCallback { get; set; }
    public OnVerifyX509Certificate VerifyX509CertificateCallback { get; set; }
    public OnNewCursor NewCursorCallback { get; set; }
    public OnFreeCursor FreeCursorCallback { get; set; }
    public OnSetCursor SetCursorCallback { get; set; }
    public OnDefaultCursor DefaultCursorCallback { get; set; }
    public OnClientConnected ClientConnectedCallback { get; set; }
    public OnSurfaceCreated OnSurfaceCreatedCallback { get; set; }
    [Export("onAuthenticationWithUsername:withPassword:withDomain:")]
    public NSDictionary OnAuthentication(string username, string password, string domain) {
        if (!OnAuthentication(ref username, ref password, ref domain)) return null;
        // Keys are the shared static NSStrings, so every reply dictionary uses the same
        // "username", "password" and "domain" names. A null value, such as no domain, is sent as an
        // empty string, since NSString takes no null.
        return NSDictionary.FromObjectsAndKeys([new NSString(username ?? string.Empty), new NSString(password ?? string.Empty), new NSString(domain ?? string.Empty)], [usernameKey, passwordKey, domainKey]);
    }
    /// <summary>
    /// The ref parameters let the callback replace the credentials the native side proposed. A
    /// false result, or no callback at all, makes the exported overload reply with null instead of
    /// a dictionary.
    /// </summary>
    public bool OnAuthentication(ref string username, ref string password, ref string domain) {
        return AuthenticateCallback != null ? AuthenticateCallback(ref username, ref password, ref domain) : false;
    }

    [Export("onConnectionLost")]
    public void OnConnectionLost() {
        if (ConnectionLostCallback != null) ConnectionLostCallback();
    }

    [Export("onJumpMessageReceivedWithChannelName:withData:")]
    public void OnJumpMessageReceived(string channelName, string data) {
        if (JumpMessageReceivedCallback != null) JumpMessageReceivedCallback(channelName, data);
    }

    [Export("onDisconnectionCompleted")]
    public void OnDisconnectionCompleted() {
        if (DisconnectionCompletedCallback != null) DisconnectionCompletedCallback();
    }

    [Export("onErrorWithCode:")]
    public void OnError(int code) {
        if (ErrorCallback != null) ErrorCallback(code);
    }

    /// <summary>
    /// Follows the same path as the desktop credential prompt but consults
    /// GatewayAuthenticateCallback, so gateway and host credentials can differ.
    /// </summary>
    [Export("onGatewayAuthenticationWithUsername:withPassword:withDomain:")]
    public NSDictionary OnGatewayAuthentication(string username, string password, string domain) {
        if (!OnGatewayAuthentication(ref username, ref password, ref domain)) return null;
        return NSDictionary.FromObjectsAndKeys([new NSString(username ?? string.Empty), new NSString(password ?? string.Empty), new NSString(domain ?? string.Empty)], [usernameKey, passwordKey, domainKey]);
    }

    public bool OnGatewayAuthentication(ref string username, ref string password, ref string domain) {
        return GatewayAuthenticateCallback != null ? GatewayAuthenticateCallback(ref username, ref password, ref domain) : false;
    }

    [Export("onGatewayMessageWithType:displayMandatory:consentMandatory:message:")]
    public bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message) {
        // With no callback the gateway message counts as accepted (true), unlike the certificate
        // checks, which default to refusal.
        return GatewayMessageCallback != null ? GatewayMessageCallback(type, displayMandatory, consentMandatory, message) : true;
    }

    [Export("onRegionUpdatedWithX:withY:withWidth:withHeight:")]
    public void OnRegionUpdated(int x, int y, int width, int height) {
        if (RegionUpdatedCallback != null) RegionUpdatedCallback(x, y, width, height);
    }

    [Export("onDesktopSizeChangedWithWidth:withHeight:")]
    public void OnDesktopSizeChanged(int width, int height) {
        if (DesktopSizeChangedCallback != null) DesktopSizeChangedCallback(width, height);
    }

    [Export("onServerClipboardWithText:")]
    public void OnServerClipboard(string text) {
        if (ClipboardUpdatedCallback != null) ClipboardUpdatedCallback(text);
    }

    [Export("onVerifyCertificateWithSubject:withIssuer:withFingerprint:")]
    public bool OnVerifyCertificate(string subject, string issuer, string fingerprint) {
        // Without a callback, every certificate is refused by returning false.
        return VerifyCertificateCallback != null ? VerifyCertificateCallback(subject, issuer, fingerprint) : false;
    }

    [Export("onVerifyX509CertificateWithData:withHostname:withPort:withFlags:")]
    public int OnVerifyX509Certificate(string data, string hostname, int port, uint flags) {
        // The callback's integer result goes straight back to native code. When no callback is
        // set, the reply is 0.
        if (VerifyX509CertificateCallback != null) return VerifyX509CertificateCallback(data, hostname, port, flags);
        return 0;
    }

    [Export("onNewCursorWithId:withData:withX:withY:withW:withH:withHotX:withHotY:")]
    public void OnNewCursor(long id, long data, uint x, uint y, uint w, uint h, uint hotX, uint hotY) {
        if (NewCursorCallback != null) {
            // Opens for reading the shared memory segment whose name is the cursor id in decimal,
            // sized at four bytes per pixel. For example, a 32 by 32 cursor gives 32 * 32 * 4 =
            // 4096 bytes. The callback receives the buffer's handle, and the segment is opened
            // only when a callback exists.
            IMemoryBuffer cursorData = SharedMemoryBuffer.NewInstanceRead(id.ToString(), (int)(w * h) * 4);
            NewCursorCallback(id, cursorData.Handle, x, y, w, h, hotX, hotY);
        }
    }

    [Export("onFreeCursorWithId:")]
    public long OnFreeCursor(long id) {
        // The callback's result is returned to native code. With no callback, the reply is 0.
        if (FreeCursorCallback != null) return FreeCursorCallback(id);
        return 0;
    }

    [Export("onSetCursorWithId:")]
    public void OnSetCursor(long id) {
        if (SetCursorCallback != null) SetCursorCallback(id);
    }

    [Export("onDefaultCursor")]
    public void OnDefaultCursor() {
        if (DefaultCursorCallback != null) DefaultCursorCallback();
    }

    [Export("onClientConnected")]
    public void OnClientConnected() {
        if (ClientConnectedCallback != null) ClientConnectedCallback();
    }

    [Export("onSurfaceCreatedWithId:")]
    public void OnSurfaceCreated(UInt32 csid) {
        // The null-conditional form behaves like the explicit null checks used by the other
        // handlers.
        OnSurfaceCreatedCallback?.Invoke(csid);
    }
}
}
