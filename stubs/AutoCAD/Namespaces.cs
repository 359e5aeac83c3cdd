// Stand-in for AutoCAD (not Autodesk code): namespaces the plug-ins import although they use nothing from them.
// C# needs a type in a namespace before it can be imported; these internal placeholders are that type.
namespace Autodesk.AutoCAD.Publishing { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.GraphicsSystem { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.GraphicsInterface { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.LayerManager { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.Internal { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.Interop.Common { internal static class NamespacePlaceholder { } }
