/*
 * Passes console messages and their format arguments to ACadHelper.WriteDebugMessage.
 */
using System;
using RALRITIA.UI.Interface;
using Autodesk.AutoCAD.ApplicationServices;

namespace DormeLix.Operation
{
	class MessageDisplayer : IMessageDisplayer
	{
		public void Console(string message, params Object[] args)
		{
			ACadHelper.WriteDebugMessage(message, args);
		}
	}
}
