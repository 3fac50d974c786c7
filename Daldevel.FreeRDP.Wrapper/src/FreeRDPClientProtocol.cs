using System;

using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace Daldevel.FreeRDP.Wrapper {
	// @interface FreeRDPClientProtocol : NSObject
	[BaseType (typeof(NSObject))]
	interface FreeRDPClientProtocol {
		// -(void)addServerDrive:(NSObject *)drive;
		[Export ("addServerDrive:")]
		void AddServerDrive (NSObject drive);

		// -(BOOL)configure;
		[Export ("configure")]
		bool Configure ();

		// -(BOOL)getBooleanSettingForIdentifier:(int)identifier;
		[Export ("getBooleanSettingForIdentifier:")]
		bool GetBooleanSetting (int identifier);

		// -(NSString *)getErrorInfoString:(int)code;
		[Export ("getErrorInfoString:")]
		string GetErrorInfo (int code);

		// -(uint32_t)getInt32SettingForIdentifier:(int)identifier;
		[Export ("getInt32SettingForIdentifier:")]
		uint GetInt32Setting (int identifier);

		// -(uint64_t)getInt64SettingForIdentifier:(int)identifier;
		[Export ("getInt64SettingForIdentifier:")]
		ulong GetInt64Setting (int identifier);

		// -(int)getIntegerSettingForIdentifier:(int)identifier;
		[Export ("getIntegerSettingForIdentifier:")]
		int GetIntegerSetting (int identifier);

		// -(NSString *)getStringSettingForIdentifier:(int)identifier;
		[Export ("getStringSettingForIdentifier:")]
		string GetStringSetting (int identifier);

		// -(void)initLoggingWithFilter:(NSString *)filter filePath:(NSString *)filePath fileName:(NSString *)fileName;
		[Export ("initLoggingWithFilter:filePath:fileName:")]
		void InitLogging (string filter, string filePath, string fileName);

		// -(void)restart;
		[Export ("restart")]
		void Restart ();

		// -(void)sendAppSwitch;
		[Export ("sendAppSwitch")]
		void SendAppSwitch ();

		// -(void)sendCtrlAltDelete;
		[Export ("sendCtrlAltDelete")]
		void SendCtrlAltDelete ();

		// -(void)sendKey:(uint16_t)key;
		[Export ("sendKey:")]
		void SendKey (ushort key);

		// -(void)sendKey:(uint16_t)key withModifier:(uint16_t)modifier;
		[Export ("sendKey:withModifier:")]
		void SendKey (ushort key, ushort modifier);

		// -(void)sendKeystrokes:(NSString *)keys;
		[Export ("sendKeystrokes:")]
		void SendKeystrokes (string keys);

		// -(void)sendStart;
		[Export ("sendStart")]
		void SendStart ();

		// -(int)setBooleanSettingForIdentifier:(int)identifier withValue:(BOOL)value;
		[Export ("setBooleanSettingForIdentifier:withValue:")]
		int SetBooleanSetting (int identifier, bool value);

		// -(int)setInt32SettingForIdentifier:(int)identifier withValue:(uint32_t)value;
		[Export ("setInt32SettingForIdentifier:withValue:")]
		int SetInt32Setting (int identifier, uint value);

		// -(int)setInt64SettingForIdentifier:(int)identifier withValue:(uint64_t)value;
		[Export ("setInt64SettingForIdentifier:withValue:")]
		int SetInt64Setting (int identifier, ulong value);

		// -(int)setIntegerSettingForIdentifier:(int)identifier withValue:(int)value;
		[Export ("setIntegerSettingForIdentifier:withValue:")]
		int SetIntegerSetting (int identifier, int value);

		// -(void)setIsReadOnly:(BOOL)isReadOnly;
		[Export ("setIsReadOnly:")]
		void SetIsReadOnly (bool isReadOnly);

		// -(void)setLoadBalanceInfo:(NSString *)info;
		[Export ("setLoadBalanceInfo:")]
		void SetLoadBalanceInfo (string info);

		// -(int)setStringSettingForIdentifier:(int)identifier withValue:(NSString *)value;
		[Export ("setStringSettingForIdentifier:withValue:")]
		int SetStringSetting (int identifier, string value);

		// -(void)start;
		[Export ("start")]
		void Start ();

		// -(void)stop;
		[Export ("stop")]
		void Stop ();

		// @property NSEventModifierFlags alternateKeyMask;
		[Export ("alternateKeyMask", ArgumentSemantic.Assign)]
		NSEventModifierMask AlternateKeyMask { get; set; }

		// @property NSEventModifierFlags commandKeyMask;
		[Export ("commandKeyMask", ArgumentSemantic.Assign)]
		NSEventModifierMask CommandKeyMask { get; set; }

		// @property intptr_t context;
		[Export ("context", ArgumentSemantic.Assign)]
		nint Context { get; set; }

		// @property NSEventModifierFlags controlKeyMask;
		[Export ("controlKeyMask", ArgumentSemantic.Assign)]
		NSEventModifierMask ControlKeyMask { get; set; }

		// @property BOOL invertHungarianCharacter;
		[Export ("invertHungarianCharacter", ArgumentSemantic.Assign)]
		bool InvertHungarianCharacter { get; set; }

		// @property (readonly) BOOL isConnected;
		[Export ("isConnected")]
		bool IsConnected { get; }

		// @property NSArray<NSDictionary *> * mappedShortcuts;
		[Export ("mappedShortcuts", ArgumentSemantic.Retain)]
		NSDictionary[] MappedShortcuts { get; set; }

		// @property (readonly) NSView * _Nonnull rdpView;
		[Export ("rdpView")]
		NSView RDPView { get; }

		// @property NSEventModifierFlags shiftKeyMask;
		[Export ("shiftKeyMask", ArgumentSemantic.Assign)]
		NSEventModifierMask ShiftKeyMask { get; set; }

		// @property (nonatomic, weak) id delegate;
		[Export ("delegate", ArgumentSemantic.Weak)]
		NSObject WeakDelegate { get; set; }
	}
}
