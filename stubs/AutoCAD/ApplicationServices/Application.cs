// Stand-in for AutoCAD (not Autodesk code): the application facade, documents and system variables.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.StandIn;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        private static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            // 0 = plot in the foreground; the plug-ins switch it off while they plot and restore it afterwards
            { "BACKGROUNDPLOT", (short)2 },
            // 1 = colour-dependent plot styles (.ctb), 0 = named plot styles (.stb)
            { "PSTYLEMODE", (short)1 },
        };

        internal static readonly List<KeyValuePair<RXClass, ContextMenuExtension>> contextMenus = new List<KeyValuePair<RXClass, ContextMenuExtension>>();

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static Version Version { get; } = new Version(18, 0, 0, 0);

        /// <summary>Pull-down menus of the menu bar (an <see cref="Interop.AcadMenuBar"/>).</summary>
        public static object MenuBar => ComMenus.Bar;

        /// <summary>Loaded menu groups (an <see cref="Interop.AcadMenuGroups"/>).</summary>
        public static object MenuGroups => ComMenus.Groups;

        /// <summary>Options (an <see cref="Interop.AcadPreferences"/>).</summary>
        public static object Preferences { get; } = new ComPreferences();

        public static object GetSystemVariable(string name)
        {
            lock (systemVariables)
            {
                if (!systemVariables.TryGetValue(name ?? "", out var v)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                return v;
            }
        }

        public static void SetSystemVariable(string name, object value)
        {
            lock (systemVariables)
            {
                if (!systemVariables.TryGetValue(name ?? "", out var old)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                systemVariables[name] = Convert.ChangeType(value, old.GetType());
            }
        }

        public static void AddObjectContextMenuExtension(RXClass runtimeClass, ContextMenuExtension e)
            => contextMenus.Add(new KeyValuePair<RXClass, ContextMenuExtension>(runtimeClass, e));

        public static void UpdateScreen() { }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    /// <summary>The open documents and the active one.</summary>
    public class DocumentCollection
    {
        private readonly List<Document> documents = new List<Document>();
        internal DocumentCollection() { }

        public Document MdiActiveDocument { get; private set; }

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        internal Document Add(Database db, string name)
        {
            var doc = new Document(db, name);
            documents.Add(doc);
            MdiActiveDocument = doc;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            return doc;
        }

        internal void Activate(Document doc)
        {
            if (!documents.Contains(doc)) documents.Add(doc);
            MdiActiveDocument = doc;
        }

        internal void Close(Document doc)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(doc));
            documents.Remove(doc);
            if (MdiActiveDocument == doc) MdiActiveDocument = documents.Count > 0 ? documents[documents.Count - 1] : null;
        }
    }

    /// <summary>An open drawing with its command line.</summary>
    public sealed class Document
    {
        internal Document(Database db, string name)
        {
            Database = db;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        /// <summary>Path of the drawing file.</summary>
        public string Name { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        public DocumentWindow Window { get; } = new DocumentWindow();

        /// <summary>Raised when the pickfirst set changes.</summary>
        public event EventHandler ImpliedSelectionChanged;

        internal void RaiseImpliedSelectionChanged() => ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);

        public DocumentLock LockDocument() => new DocumentLock();

        /// <summary>Queues text that the host runs after the current command returns ("\n" and a space act as Enter).</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            lock (HostServices.queued) HostServices.queued.Enqueue(command ?? "");
        }
    }

    public class DocumentLock : IDisposable
    {
        internal DocumentLock() { }
        public void Dispose() { }
    }

    /// <summary>The document's window.</summary>
    public class DocumentWindow
    {
        internal DocumentWindow() { }
        /// <summary>Native handle of the host's main window (HostServices.MainWindowHandle).</summary>
        public IntPtr Handle => HostServices.MainWindowHandle;
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>Second facade over the same application state.</summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager => ApplicationServices.Application.DocumentManager;
        public static object GetSystemVariable(string name) => ApplicationServices.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => ApplicationServices.Application.SetSystemVariable(name, value);
        public static void UpdateScreen() => ApplicationServices.Application.UpdateScreen();
    }
}
