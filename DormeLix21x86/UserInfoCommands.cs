/*
 * Declares a command class with no commands; it only inherits the empty base.
 */
using Autodesk.AutoCAD.Runtime;
using NB.Common;
using RALRITIA.UI.Analytics;
using RALRITIA.UI.Window;
using System;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;

namespace DormeLix
{
    public class UserInfoCommands : CommandsBase
    {
        
    }
}
