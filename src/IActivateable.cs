/*
 * Declares an object that can be activated and reports this through an event.
 */
using System;
namespace TelraNix.Engine
{
    public interface IActivateable
    {
        void Activate();
        event EventHandler Activated;
    }
}
