/*
 * Disposable interaction session exposing only SwitchToACAD beyond Dispose.
 */
using System;

namespace RALRITIA.UI.Interface
{
    public interface IUserInteraction : IDisposable
    {
        void SwitchToACAD();
    }
}
