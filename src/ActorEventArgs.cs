/*
 * Event payload that carries the Actor an event concerns, in a readonly field.
 */
using System;

namespace TelraNix.Engine
{
    public class ActorEventArgs : EventArgs
    {
        public readonly Actor Actor;

        public ActorEventArgs(Actor actor)
        {
            Actor = actor;
        }
    }
}
