/*
 * Gives an Actor a new DynamicBody and keeps a typed reference to it, read back from Body.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelraNix.Engine
{
    public abstract class DynamicActor : Actor
    {
        public DynamicBody DynamicBody { get; private set; }
        protected DynamicActor()
            : base(new DynamicBody())
        {
            DynamicBody = Body as DynamicBody;
        }
    }
}
