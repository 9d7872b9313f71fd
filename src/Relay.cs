/*
 * Holds a connection state for its host actor, with a lock that blocks PowerOn and PowerDown.
 * SetStateLocally can set any state and decides the lock from whether the new state is a Locked
 * variant. Only SetStateLocally raises ConnectionStateChangedLocally, and only when the state
 * actually changes.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Engine
{
    public class Relay
    {
        public Actor HostActor;
        public ConnectionStates State { get; private set; }

        /// <summary>
        /// Both connected variants count as powered, locked or not.
        /// </summary>
        public bool HasPower
        {
            get
            {
                return State == ConnectionStates.ConnectedFloating
                    || State == ConnectionStates.ConnectedLocked;
            }
        }

        public event EventHandler ConnectionStateChangedLocally;
        private bool Locked;
        public bool DisableRemoteControl;

        public void SetStateLocally(ConnectionStates newState)
        {
            // The lock is updated before the equality check, so repeating the current state still
            // changes the lock without raising the event.
            if (newState == ConnectionStates.ConnectedLocked
                || newState == ConnectionStates.DisconnectedLocked)
            {
                this.Locked = true;
            }
            else
            {
                this.Locked = false;
            }

            if (this.State == newState)
                return;
            this.State = newState;
            if (this.ConnectionStateChangedLocally != null)
                this.ConnectionStateChangedLocally(this, null);
        }

        /// <summary>
        /// PowerOn and PowerDown change the state silently, without raising the event, and do
        /// nothing while locked.
        /// </summary>
        public void PowerOn()
        {
            if (Locked)
                return;
            this.State = ConnectionStates.ConnectedFloating;
        }

        public void PowerDown()
        {
            if (Locked)
                return;
            this.State = ConnectionStates.DisconnectedFloating;
        }

        public override string ToString()
        {
            return "Relay for " + this.HostActor + ", " + this.State + ", Powered:" + this.HasPower + ", Locked:" + this.Locked;
        }
    }
}
