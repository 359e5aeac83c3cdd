// Stand-in for AutoCAD (not Autodesk code): runtime attributes, the plug-in entry interface, errors and classes.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>Marks a public instance method as the command <see cref="GlobalName"/>.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    /// <summary>Names the class the host creates and initializes when it loads the plug-in assembly.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    /// <summary>Called by the host when the plug-in is loaded and when the host closes.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus
    {
        OK = 0,
        InvalidInput,
        InvalidIndex,
        KeyNotFound,
        DuplicateKey,
        NullObjectId,
        WasErased,
        NotInDatabase,
        InvalidExtents,
        BadDxf,
        NoFileName,
        FileNameIsInvalid,
        UserBreak,
        OperationCanceled,
        OperationStopped,
    }

    /// <summary>The host's error: Message is "e" + the status name.</summary>
    public class Exception : System.Exception
    {
        public Exception(ErrorStatus status) : base("e" + status) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }

    /// <summary>Base of the host's disposable objects. Dispose never invalidates a database-resident object.</summary>
    public class DisposableWrapper : IDisposable
    {
        public void Dispose() { }
    }

    public class RXClass
    {
        internal RXClass(Type type) { Type = type; }
        internal Type Type { get; }
        public string Name => Type.Name;
    }

    public class RXObject : DisposableWrapper
    {
        public static RXClass GetClass(Type type) => new RXClass(type);
    }
}
