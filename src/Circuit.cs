/*
 * Groups relays under one group number so that a state change on any one of them switches the
 * whole group on or off together. Adding a relay subscribes the circuit to that relay's local
 * state-change event and powers the relay down. A later change then asks the two guard properties
 * whether the group may follow the change. A relay whose remote control is disabled can block the
 * change, and in that case the group is driven the opposite way.
 */
using System;
using System.Collections.Generic;

namespace TelraNix.Engine
{
    public class Circuit
    {
        public readonly int GroupID;

        private List<Relay> _relays = new List<Relay>();

        public Circuit(int groupID)
        {
            GroupID = groupID;
        }

        public void AddRelay(Relay relay)
        {
            _relays.Add(relay);
            // A fresh delegate is passed here, but RemoveRelay can still unsubscribe it because
            // delegates compare equal by target and method.
            relay.ConnectionStateChangedLocally += new EventHandler(relay_ConnectionStateChanged);
            // A new relay always starts powered down, whatever state the rest of the group is in.
            relay.PowerDown();
        }

        public void RemoveRelay(Relay relay)
        {
            _relays.Remove(relay);
            relay.ConnectionStateChangedLocally -= new EventHandler(relay_ConnectionStateChanged);
        }

        public void PowerUp()
        {
            foreach (Relay relay in _relays)
                relay.PowerOn();
        }

        public void PowerDown()
        {
            foreach (Relay relay in _relays)
                relay.PowerDown();
        }

        /// <summary>
        /// A connected relay powers the group up unless a disconnected relay with remote control
        /// disabled is present, in which case the whole group is powered down; the disconnect
        /// branch mirrors this. Example: relay A is connected with remote control disabled; relay B
        /// disconnects, CircuitCanBeBroken returns false because of A, so PowerUp is called on
        /// both.
        /// </summary>
        void relay_ConnectionStateChanged(object sender, EventArgs e)
        {
            // The sender must be a Relay; any other sender makes relay null and the State read
            // below throws.
            var relay = sender as Relay;
            if (relay.State == ConnectionStates.ConnectedFloating || relay.State == ConnectionStates.ConnectedLocked)
            {
                if (CircuitCanBeCompleted)
                    PowerUp();
                else
                    PowerDown();
            }
            else
            {
                if (CircuitCanBeBroken)
                    PowerDown();
                else
                    PowerUp();
            }
        }

        /// <summary>
        /// True unless some connected relay has remote control disabled; an empty circuit returns
        /// true.
        /// </summary>
        private bool CircuitCanBeBroken 
        {
            get 
            {
                foreach (Relay relay in _relays)
                    if (relay.State == ConnectionStates.ConnectedLocked
                        || relay.State == ConnectionStates.ConnectedFloating)
                        if (relay.DisableRemoteControl) 
                            return false;
                return true;
            }
        }

        /// <summary>
        /// True unless some disconnected relay has remote control disabled; an empty circuit
        /// returns true.
        /// </summary>
        private bool CircuitCanBeCompleted
        {
            get 
            {
                foreach (Relay relay in _relays)
                    if (relay.State == ConnectionStates.DisconnectedLocked
                        || relay.State == ConnectionStates.DisconnectedFloating)
                        if (relay.DisableRemoteControl) return false;
                return true;
            }
        }


        /// <summary>
        /// Removes every relay from the group without changing their power state or event
        /// subscriptions.
        /// </summary>
        public void ClearAll()
        {
            _relays.Clear();
        }

        public override string ToString()
        {
            return "Circuit " + GroupID + ", Relays:" + _relays.Count;
        }
    }
}
