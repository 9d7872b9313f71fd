/*
 * Base for kinematic actors that belong to a numbered group and own a Relay pointing back at them.
 * With the FullDecal style, a decal sprite tinted with the group's color sits one layer below the
 * main sprite and is moved with it on every warp and frame.
 */
using Microsoft.Xna.Framework;

namespace TelraNix.Engine
{
    public abstract class PoweredActor : KinematicActor
    {
        private static readonly Color[] _groupIDColorTable;
        protected PoweredActorStyles Style;
        static PoweredActor()
        {
            _groupIDColorTable = new Color[] { Color.Red, Color.Blue, Color.Green, Color.Yellow, 
                                               Color.Brown, Color.Magenta, Color.Cyan, Color.Violet };
        }
        public static Color GetColorForGroup(int groupID)
        {
            // Negative IDs map to gray and IDs past the eight-entry table to black; e.g. group 2
            // is green and group 8 is black.
            if (groupID < 0)
                return Color.Gray;
            if (groupID >= _groupIDColorTable.Length)
                return Color.Black;

            return _groupIDColorTable[groupID];
        }

        protected Sprite Decal;
        public readonly Relay Relay;
        public int GroupID;

        protected PoweredActor(BodyTypes bodyType, int groupID)
            : this(bodyType, groupID, PoweredActorStyles.FullDecal)
        {
        }
        protected PoweredActor(BodyTypes bodyType, int groupID, PoweredActorStyles style)
            : base(bodyType)
        {
            this.Style = style;
            this.GroupID = groupID;
            Relay = new Relay();
            // Gives the relay a back-reference to the actor it belongs to.
            Relay.HostActor = this;

        }

        protected void SetDecal(Sprite decal)
        {
            // Any other style always clears the decal. A non-null decal reads Sprite.Layer, so the
            // main sprite must be set first.
            if (Style == PoweredActorStyles.FullDecal)
            {
                this.Decal = decal;
                if (decal != null)
                {
                    Decal.DrawColor = GetColorForGroup(this.GroupID);
                    Decal.Layer = this.Sprite.Layer - 1;
                }
            }
            else
            {
                Decal = null;
            }
        }

        public override void WarpToScreenPosition(int x, int y)
        {
            base.WarpToScreenPosition(x, y);

            if (Decal != null)
            {
                // Uses the same TileOffset arithmetic as the base sprite, so decal and sprite stay
                // aligned.
                Decal.DrawPosition = new Point(this.Body.XScreenPixels - TileOffset.X, this.Body.YScreenPixels - TileOffset.Y);
            }
        }

        public override void UpdateGraphics()
        {
            if (Decal != null)
            {
                Decal.DrawPosition = new Point(Body.XScreenPixels - TileOffset.X, Body.YScreenPixels - TileOffset.Y);
            }
            base.UpdateGraphics();
        }

        public override void Draw()
        {
            // The decal is drawn before the actor's sprite and debug overlays.
            if (Decal != null)
                Decal.Draw();
            base.Draw();
        }
    }


}
