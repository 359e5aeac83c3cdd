/*
 * Implements IMessageDisplayer by passing each Console message and its format arguments straight
 * to ACadHelper.WriteDebugMessage, adding nothing of its own.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.LayerManager;

using RALRITIA.UI.Interface;
using DormeLix.Presenter.Geometry;


namespace DormeLix.Operation
{
    class MessageDisplayer : IMessageDisplayer
    {
        #region IMessageDisplayer Members

        public void Console(string message, params object[] args)
        {
            ACadHelper.WriteDebugMessage(message, args);
        }

        #endregion
    }
}
