using AppKit;
using CloudKit;
using CoreAnimation;
using CoreData;
using CoreFoundation;
using CoreGraphics;
using CoreImage;
using CoreLocation;
using CoreMedia;
using CoreText;
using CoreVideo;
using CryptoTokenKit;
using Foundation;
using ModelIO;
using ObjCRuntime;
using SceneKit;
using SpriteKit;
using SystemConfiguration;
using UniformTypeIdentifiers;
using Vision;
using WebKit;
namespace Daldevel.FreeRDP.Wrapper {
	// @interface ModernFreeRDPProtocol : NSObject
	[BaseType (typeof(NSObject))]
	interface ModernFreeRDPProtocol {
		// -(int)connect;
		[Export ("connect")]
		int Connect ();

		// @property (readonly, nonatomic) BOOL connected;
		[Export ("connected")]
		bool Connected { get; }

		// @property (readonly, nonatomic) int height;
		[Export ("height")]
		int Height { get; }

		// @property (readonly, nonatomic) int width;
		[Export ("width")]
		int Width { get; }

		// -(void)setSettings:(NSMutableDictionary *)settings;
		[Export ("setSettings:")]
		void SetSettings (NSMutableDictionary settings);

		// -(void)setValue:(NSString *)value forName:(NSString *)name;
		[Export ("setValue:forName:")]
		void SetValue (string value, string name);

		// -(void)addRedirectedDriveWithName:(NSString *)name withPath:(NSString *)path;
		[Export ("addRedirectedDriveWithName:withPath:")]
		void AddRedirectedDrive ([NullAllowed] string name, [NullAllowed] string path);

		// -(void)sendClipboardText:(NSString *)text;
		[Export ("sendClipboardText:")]
		void SendClipboard ([NullAllowed] string text);

		// -(void)sendOnVirtualChannelWithChannelName:(NSString *)channelName withData:(NSString *)data;
		[Export ("sendOnVirtualChannelWithChannelName:withData:")]
		void SendOnVirtualChannel (string channelName, string data);

		// -(void)sendKeyboardInputWithKeyFlags:(int)keyFlags withScancode:(UInt32)scancode;
		[Export ("sendKeyboardInputWithKeyFlags:withScancode:")]
		void SendKeyboardInput (int keyFlags, uint scancode);

		// -(void)sendUnicodeKeyboardInputWithUnicode:(int)unicode;
		[Export ("sendUnicodeKeyboardInputWithUnicode:")]
		void SendUnicodeKeyboardInput (int unicode);

		// -(void)sendMouseInputWithFlags:(int)flags withX:(int)x withY:(int)y;
		[Export ("sendMouseInputWithFlags:withX:withY:")]
		void SendMouseInput (int flags, int x, int y);

		// -(void)disconnect;
		[Export ("disconnect")]
		void Disconnect ();

		// -(NSString *)getErrorInfoString:(int)code;
		[Export ("getErrorInfoString:")]
		string GetErrorInfoString (int code);

		// -(BOOL)sendFocusInEventWithToggleStates:(short)toggleStates;
		[Export ("sendFocusInEventWithToggleStates:")]
		bool SendFocusInEvent (short toggleStates);

		// -(BOOL)sendMonitorLayoutWithWidth:(UInt32)width withHeight:(UInt32)height withDesktopScaleFactor:(UInt32)desktopScaleFactor withDeviceScaleFactor:(UInt32)deviceScaleFactor;
		[Export ("sendMonitorLayoutWithWidth:withHeight:withDesktopScaleFactor:withDeviceScaleFactor:")]
		bool SendMonitorLayout (uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor);

		// -(void)startUpdateProcess;
		[Export ("startUpdateProcess")]
		void StartUpdateProcess ();

		// -(BOOL)sendSynchronizeEventWithFlags:(UInt32)flags;
		[Export ("sendSynchronizeEventWithFlags:")]
		bool SendSynchronizeEvent (uint flags);
	}
}
