/*
 * Lists the materials something can be made of; None comes first, so it is the default value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelraNix.Engine;
namespace TelraNix.Engine
{
    public enum Materials
    {
        None,
        Stone,
        Wood,
        Ice,
        Flesh,
        Plasma,
        TNT,
        Metal,
        Soap
    }
}
