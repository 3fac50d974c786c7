// Stand-in for .NET for macOS's ObjCRuntime: the binding attributes, and message sending, which calls
// the method that an [Export] selector names as the Objective-C runtime does.
using System;
using System.Linq;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
    public class BaseTypeAttribute : Attribute
    {
        public BaseTypeAttribute(Type baseType)
        {
            BaseType = baseType;
        }

        public Type BaseType { get; }
    }

    public class NullAllowedAttribute : Attribute
    {
    }

    public enum ArgumentSemantic
    {
        None,
        Assign,
        Copy,
        Retain,
        Weak
    }

    public static class Messaging
    {
        /// <summary>
        /// Sends the selector to the receiver with the arguments converted to the method's parameter
        /// types, and returns what the method returns.
        /// </summary>
        public static object SendMessage(NSObject receiver, string selector, params object[] arguments)
        {
            var method = receiver.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.GetCustomAttribute<ExportAttribute>()?.Selector == selector);
            var parameters = method.GetParameters();

            return method.Invoke(receiver, arguments.Select((argument, i) => Convert.ChangeType(argument, parameters[i].ParameterType)).ToArray());
        }
    }
}
