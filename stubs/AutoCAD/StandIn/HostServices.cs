// Stand-in for AutoCAD (not Autodesk code): what the host program does around the plug-in.
// The host example (stubs/AcadHost) and the tests use this class; the plug-ins never see it.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.StandIn
{
    /// <summary>Hooks of the AutoCAD stand-in for the host program. See /tmp/team/acad-hooks.md.</summary>
    public static class HostServices
    {
        /// <summary>What the user types: one line per call; null = end of input (the prompt is cancelled).
        /// Points "x,y" or "x,y,z"; keywords and strings as typed; an empty line = Enter;
        /// "*Cancel*" or "^C" or "ESC" = cancel.</summary>
        public static Func<string> ReadLine;

        /// <summary>Native handle of the host's main window (Document.Window.Handle).</summary>
        public static IntPtr MainWindowHandle;

        /// <summary>Where prompts and Editor.WriteMessage go (default: standard output).</summary>
        public static TextWriter Output = Console.Out;

        internal static readonly Queue<string> queued = new Queue<string>();

        /// <summary>Takes the text queued by Document.SendStringToExecute, cut into lines at "\n" and at
        /// a space (both act as Enter). The host runs these lines after the current command returns.</summary>
        public static string[] TakeQueuedInput()
        {
            var lines = new List<string>();
            lock (queued)
            {
                while (queued.Count > 0)
                {
                    var text = queued.Dequeue();
                    var parts = text.Split('\n', ' ');
                    // a final terminator leaves one empty piece behind: it is the Enter of the last line
                    int n = text.EndsWith("\n") || text.EndsWith(" ") ? parts.Length - 1 : parts.Length;
                    for (int i = 0; i < n; i++) lines.Add(parts[i].TrimEnd('\r'));
                }
            }
            return lines.ToArray();
        }

        /// <summary>Creates a document on a new, empty drawing named <paramref name="name"/>, makes it active
        /// and raises DocumentCreated.</summary>
        public static Document NewDocument(string name) => Application.DocumentManager.Add(new Database(), name);

        /// <summary>Reads a drawing file (the stand-in's JSON format) into a new active document.</summary>
        public static Document OpenDocument(string path) => Application.DocumentManager.Add(DrawingFile.Read(path), Path.GetFullPath(path));

        /// <summary>Makes <paramref name="doc"/> the active document (it is added to the documents if needed).</summary>
        public static void SetActiveDocument(Document doc) => Application.DocumentManager.Activate(doc);

        /// <summary>Raises DocumentToBeDestroyed and removes the document.</summary>
        public static void CloseDocument(Document doc) => Application.DocumentManager.Close(doc);

        /// <summary>QSAVE: writes the document's drawing to its Name (or to <paramref name="path"/>).</summary>
        public static void SaveDocument(Document doc, string path = null) => DrawingFile.Write(doc.Database, path ?? doc.Name);

        /// <summary>Reads / writes a drawing file without a document.</summary>
        public static Database ReadDrawing(string path) => DrawingFile.Read(path);
        public static void WriteDrawing(Database db, string path) => DrawingFile.Write(db, path);

        /// <summary>Sets the pickfirst set of the active document (raises ImpliedSelectionChanged).</summary>
        public static void SetImpliedSelection(ObjectId[] ids) => Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelectionCore(ids);

        /// <summary>The object context menus the plug-in registered, with the runtime class they are for.</summary>
        public static IList<KeyValuePair<RXClass, ContextMenuExtension>> ContextMenus => Application.contextMenus;

        /// <summary>Opens a context menu: raises its Popup with the extension as sender.</summary>
        public static void OpenContextMenu(ContextMenuExtension menu) => menu.RaisePopup();

        /// <summary>Chooses a menu item: raises its Click with the item as sender.</summary>
        public static void Click(MenuItem item) => item.RaiseClick();

        /// <summary>The COM menu objects (Application.MenuGroups / MenuBar, typed).</summary>
        public static Interop.AcadMenuGroups MenuGroups => (Interop.AcadMenuGroups)Application.MenuGroups;
        public static Interop.AcadMenuBar MenuBar => (Interop.AcadMenuBar)Application.MenuBar;

        /// <summary>Creates the ribbon (ComponentManager.Ribbon) and raises ComponentManager.ItemInitialized.
        /// Plug-in code that then fills the ribbon touches WPF.</summary>
        public static void CreateRibbon()
        {
            if (Autodesk.Windows.ComponentManager.Ribbon != null) return;
            Autodesk.Windows.ComponentManager.Ribbon = new Autodesk.Windows.RibbonControl();
            Autodesk.Windows.ComponentManager.RaiseItemInitialized(Autodesk.Windows.ComponentManager.Ribbon);
        }

        /// <summary>Model-space entities of a drawing, opened for read outside any transaction
        /// (plotting and listing use them; Entity.GeometricExtents gives each one's extents).</summary>
        public static IEnumerable<Entity> ModelSpaceEntities(Database db) => db.ModelSpaceEntities();
    }
}
