/*
 * Empty base class shared by the command classes here; it adds no members.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Publishing;

namespace DormeLix
{
    public class CommandsBase
    {

    }
}
