/*
 * Declares the delegate types for the events of a remote session (sign-in, clipboard, connection
 * and disconnection, errors, gateway messages, screen regions and desktop size, certificates,
 * cursors and surfaces) and an interface whose settable properties hold one handler of each type.
 * An app assigns the handlers it needs to these properties.
 */
using System;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// The parameters are passed by ref, so a handler can write the user name, password and domain
    /// back for the caller to use. Both the session and the gateway sign-in properties use this one
    /// delegate type.
    /// </summary>
    public delegate bool OnAuthentication(ref string username, ref string password, ref string domain);
    public delegate void OnServerClipboard(string text);
    public delegate void OnConnectionLost();
    public delegate void OnJumpMessageReceived(string channelName, string data);
    public delegate void OnDisconnectionCompleted();
    public delegate void OnError(int code);
    public delegate bool OnGatewayMessage(uint type, bool displayMandatory, bool consentMandatory, string message);
    public delegate void OnRegionUpdated(int x, int y, int width, int height);
    public delegate void OnDesktopSizeChanged(int width, int height);
    public delegate bool OnVerifyCertificate(string subject, string issuer, string fingerprint);
    /// <summary>
    /// Unlike OnVerifyCertificate, this one gets the certificate data together with the host name
    /// and port, and it answers with an int rather than a bool.
    /// </summary>
    public delegate int OnVerifyX509Certificate(string data, string hostname, int port, uint flags);
    /// <summary>
    /// The cursor image arrives as a raw pointer with its width and height, plus the hot spot.
    /// OnSetCursor and OnFreeCursor take the same long id.
    /// </summary>
    public delegate void OnNewCursor(long id, IntPtr data, uint x, uint y, uint w, uint h, uint hotX, uint hotY);
    public delegate long OnFreeCursor(long id);
    public delegate void OnSetCursor(long id);
    public delegate void OnDefaultCursor();
    public delegate void OnClientConnected();
    public delegate void OnSurfaceCreated(uint csid);

    /// <summary>
    /// The handlers that the app sets on the proxy; the native engine's callbacks reach them.
    /// </summary>
    public interface IRDMProxy
    {
        OnAuthentication AuthenticateCallback { get; set; }
        OnServerClipboard ClipboardUpdatedCallback { get; set; }
        OnConnectionLost ConnectionLostCallback { get; set; }
        OnJumpMessageReceived JumpMessageReceivedCallback { get; set; }
        OnDisconnectionCompleted DisconnectionCompletedCallback { get; set; }
        OnError ErrorCallback { get; set; }
        /// <summary>
        /// This property shares the OnAuthentication type with AuthenticateCallback, so a gateway
        /// handler can also fill in the credentials through the ref parameters.
        /// </summary>
        OnAuthentication GatewayAuthenticateCallback { get; set; }
        OnGatewayMessage GatewayMessageCallback { get; set; }
        OnRegionUpdated RegionUpdatedCallback { get; set; }
        OnDesktopSizeChanged DesktopSizeChangedCallback { get; set; }
        OnVerifyCertificate VerifyCertificateCallback { get; set; }
        OnVerifyX509Certificate VerifyX509CertificateCallback { get; set; }
        OnNewCursor NewCursorCallback { get; set; }
        OnFreeCursor FreeCursorCallback { get; set; }
        OnSetCursor SetCursorCallback { get; set; }
        OnDefaultCursor DefaultCursorCallback { get; set; }
        OnClientConnected ClientConnectedCallback { get; set; }
        OnSurfaceCreated OnSurfaceCreatedCallback { get; set; }
    }
}
