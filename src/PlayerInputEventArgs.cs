/*
 * Event payload that identifies which XNA PlayerIndex raised an input event.
 */
using Microsoft.Xna.Framework;
using System;

namespace TelraNix.Engine
{
    public class PlayerInputEventArgs : EventArgs
    {
        public readonly PlayerIndex PlayerIndex;

        public PlayerInputEventArgs(PlayerIndex index)
        {
            PlayerIndex = index;
        }
    }
}
