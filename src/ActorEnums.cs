/*
 * Declares the states a door can be in and the drawing styles for powered actors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Engine;
using TelraNix.Engine.Audio;

namespace TelraNix.Engine
{
    public enum DoorStates { Closed, Open, Sealed }

    public enum PoweredActorStyles { NoDecal, FullDecal, Hidden };
}
