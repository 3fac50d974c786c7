// Stand-in for .NET for macOS's Foundation: NSObject with key-value coding and observing, NSString,
// NSDictionary, NSException and the export attributes, with only the members that this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ObjCRuntime;

namespace Foundation
{
    public class NSObject
    {
        readonly Dictionary<string, List<Action<NSObject, NSObject>>> observers = new();
        readonly Dictionary<string, NSObject> oldValues = new();

        /// <summary>
        /// The observer is called with the old and the new value after each change of the key.
        /// </summary>
        public void AddObserver(string key, Action<NSObject, NSObject> observer)
        {
            if (!observers.TryGetValue(key, out var list))
            {
                observers[key] = list = new List<Action<NSObject, NSObject>>();
            }
            list.Add(observer);
        }

        public void WillChangeValue(string key)
        {
            if (observers.ContainsKey(key))
            {
                oldValues[key] = ValueForKey(new NSString(key));
            }
        }

        public void DidChangeValue(string key)
        {
            if (observers.TryGetValue(key, out var list))
            {
                oldValues.Remove(key, out var oldValue);
                var newValue = ValueForKey(new NSString(key));
                list.ForEach(observer => observer(oldValue, newValue));
            }
        }

        /// <summary>
        /// Reads the property exported under the key, private ones too, as native code does.
        /// </summary>
        public NSObject ValueForKey(NSString key)
        {
            var property = GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(p => p.GetCustomAttribute<ExportAttribute>()?.Selector == key)
                ?? throw new KeyNotFoundException(key);
            var value = property.GetValue(this);

            // In this stub a value that is neither an NSObject nor a string gives null, unlike
            // key-value coding in .NET for macOS, which wraps numbers and booleans in NSNumber.
            return value as NSObject ?? (value is string text ? new NSString(text) : null);
        }
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string value)
        {
            this.value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static implicit operator string(NSString text) => text?.value;

        public override string ToString() => value;

        public override bool Equals(object other) => other is NSString text && text.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }

    public class NSDictionary : NSObject
    {
        readonly Dictionary<NSObject, NSObject> items = new();

        public static NSDictionary FromObjectsAndKeys(NSObject[] objects, NSObject[] keys)
        {
            var dictionary = new NSDictionary();
            for (var i = 0; i < keys.Length; i++)
            {
                dictionary.items[keys[i]] = objects[i];
            }
            return dictionary;
        }

        public NSObject this[NSObject key] => items.TryGetValue(key, out var value) ? value : null;

        public override string ToString() => "{ " + string.Join("; ", items.Select(item => $"{item.Key} = {item.Value}")) + " }";
    }

    public class NSMutableDictionary : NSDictionary
    {
    }

    public class NSException : NSObject
    {
        /// <summary>
        /// This stub takes the call stack symbols in the constructor, unlike .NET for macOS, where
        /// NSException is built from a name, a reason and a user-info dictionary, and the runtime
        /// fills CallStackSymbols when the exception is raised.
        /// </summary>
        public NSException(string name, string reason, string[] callStackSymbols)
        {
            Name = name;
            Reason = reason;
            CallStackSymbols = callStackSymbols;
        }

        public string Name { get; }

        public string Reason { get; }

        public string[] CallStackSymbols { get; }
    }

    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public ExportAttribute(string selector, ArgumentSemantic semantic) : this(selector)
        {
            ArgumentSemantic = semantic;
        }

        public string Selector { get; }

        public ArgumentSemantic ArgumentSemantic { get; }
    }

    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
