/*
 * Base for every game object that pairs a physics Body with an optional Sprite. The constructor
 * tags the body with the actor and subscribes to the body's room-leaving and intersection events,
 * forwarding hits to OnIntersection and removing the actor once it fully leaves the room. The body
 * holds the position; each warp and each UpdateGraphics call copies the body's screen pixel
 * position, minus TileOffset, into the sprite's draw position. Destroy only raises a flag, and the
 * next UpdateGraphics call does the removal, so UpdateGraphics must keep being called after
 * Destroy.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace TelraNix.Engine
{
    public abstract class Actor
    {
        /// <summary>
        /// Subtracted from the body's screen position to get the sprite's draw position; (8, 8)
        /// puts the sprite's top-left corner eight pixels up and left of the body position.
        /// </summary>
        protected Point TileOffset = new Point(8, 8);
        protected bool DestroyedOnLeavingRoom = true;
        protected TileIndex DebrisIndex = new TileIndex(6, 7);

        public Materials Material;
        public Point StartingGridPosition;

        
        private Sprite _sprite;

        public int Life { get; protected set; }
        public Sprite Sprite
        {
            get { return _sprite; }
            // Assigning the sprite that is already set does nothing, so callers may set it every
            // frame without restarting its animation; only a different sprite restarts.
            set 
            {
                if (_sprite == value) return;

                _sprite = value;
                if (_sprite != null)
                    _sprite.RestartAnimation();
            }
        }
        public Body Body { get; private set; }
        public string Name { get; set; }
        public Point ScreenPosition 
        { 
            get { return new Point(Body.XScreenPixels, Body.YScreenPixels); }
        }
        public Point TopLeftPositionPixel
        {
            // Body half-sizes are in subpixels, 256 per pixel, so a half-width of 1024 subtracts 4
            // pixels; the map-placement offset is subtracted once on X but twice on Y.
            get { return new Point(Body.XScreenPixels - Body.HalfWidthSubpixel/256 - OffsetWithinCellForMapPlacement.X, 
                                   Body.YScreenPixels - Body.HalfHeightSubpixel/256 - (OffsetWithinCellForMapPlacement.Y*2)); }
        }
        
        public Point OffsetWithinCellForMapPlacement;
        public static IGraphicsService GraphicsProvider;
        
        public event ActorEventHandler Destroyed;

        private bool _expireNextFrame;
        public bool IsKinematicCollisionAreaVisible;
        public bool IsCollisionAreaVisible;

        public object Tag;

        protected Actor(Body body)
        {
            this.Body = body;
            // Lets Body_IntersectionDetected map the other body back to its owning actor through
            // Tag.
            this.Body.Tag = this;

            this.Body.LeavingRoom += Body_LeavingRoom;
            this.Body.IntersectionDetected += Body_IntersectionDetected;

        }

        protected virtual void OnIntersection(Actor collidedActor) { }

        void Body_IntersectionDetected(Body movingBody, Body collidedBody, Directions direction)
        {
            // Bodies whose Tag is not an Actor are ignored.
            Actor collidedActor = collidedBody.Tag as Actor;
            if (collidedActor != null)
            {
                OnIntersection(collidedActor);
            }
        }

        protected virtual void Body_LeavingRoom(Body leavingBody, RoomBoundsState myState, Directions leaveDirection)
        {
            // Partial exits are ignored; only a body that has completely left the room is removed,
            // and only while DestroyedOnLeavingRoom stays true.
            if (DestroyedOnLeavingRoom && myState == RoomBoundsState.CompletelyLeftRoom) { Destroy(); }
        }

        public void WarpToMyPosition(Actor actor)
        {
            // Uses the other actor's body pixel position directly, so this actor's map-placement
            // offset is not applied.
            WarpToScreenPosition(actor.Body.PositionPixel.X, actor.Body.PositionPixel.Y);
        }

        public void WarpToRoomGridPosition(int x, int y)
        {
            // Records the cell before warping; cell (2, 3) with no placement offset lands at
            // (2*TileSize+8, 3*TileSize+8).
            StartingGridPosition = new Point(x, y);
            int gx = (x * Constants.TileSize) + 8;
            int gy = (y * Constants.TileSize) + 8;
            
            WarpToScreenPosition(gx + OffsetWithinCellForMapPlacement.X, gy + OffsetWithinCellForMapPlacement.Y);
        }

        public void WarpToScreenPosition(Point p)
        {
            WarpToScreenPosition(p.X, p.Y);
        }
        public virtual void WarpToScreenPosition(int x, int y)
        {
            Body.WarpTo(x, y);
            if (Sprite != null)
            {
                // Moves the sprite at once, so a warped actor does not draw at its old spot until
                // the next UpdateGraphics.
                Sprite.DrawPosition = new Point(Body.XScreenPixels - TileOffset.X, Body.YScreenPixels - TileOffset.Y);
            }
        }

        public abstract void SetIntention();

        public virtual void Damage(DamageZone dmg)
        {
        }

        public virtual void Damage(DamageTypes damageType)
        {
            // DamageZone decides whether this damage type affects this actor; each hit that does
            // removes one point of Life.
            if (DamageZone.IsDamagedBy(damageType, this))
            {
                Life -= 1;
            }
            // Only a negative Life destroys, so an actor at Life 1 is left at 0 by the first hit
            // and destroyed by the second.
            if (Life < 0)
            {
                Destroy();
            }
        }

        public bool IsExpired { get; private set; }

        public IWorldService WorldService { get; set; }

        public void Destroy()
        {
            // The actor stays live for the rest of this frame and is torn down in the next
            // UpdateGraphics call; calling Destroy again before then changes nothing.
            _expireNextFrame = true;
        }

        protected virtual void OnDestroyed() { }

        public virtual void ValidateIntention() { }

        public virtual void UpdateGraphics()
        {
            // Teardown order: mark expired, hide the sprite, destroy the body, raise Destroyed,
            // then run OnDestroyed; the sprite is still updated below in the same call.
            if (_expireNextFrame)
            {
                _expireNextFrame = false;
                IsExpired = true;
                if (Sprite != null) Sprite.Invisible = true;
                Body.Destroy();

                if (Destroyed != null)
                {
                    Destroyed(this, null);
                }
                OnDestroyed();
            }

            if (Sprite != null)
            {
                Sprite.Update();
                Sprite.DrawPosition = new Point(Body.XScreenPixels - TileOffset.X, Body.YScreenPixels - TileOffset.Y);
            }

        }

        public virtual void Draw()
        {
            if (Sprite != null)
            {
                Sprite.Draw();
            }
            if (IsCollisionAreaVisible) DrawCollisionArea();
            // The kinematic overlay is drawn only for KinematicBody bodies, which makes the cast
            // in DrawKinematicArea succeed.
            if (IsKinematicCollisionAreaVisible && Body is KinematicBody) { DrawKinematicArea(); }

            if (EditorOverlaySprite != null)
            {
                // The editor overlay is drawn last, at the actor sprite's draw position.
                EditorOverlaySprite.DrawPosition = Sprite.DrawPosition;
                EditorOverlaySprite.Draw();
            }
        }

        static Color collisionRectColor = new Color(255, 0, 0, 128);
        protected virtual void DrawCollisionArea()
        {
            // Draws the dynamic obstruction rect in half-transparent red and a single white pixel
            // at the body's position.
            Rectangle dynamicRect = Body.DynamicObstructionRect;
            GraphicsProvider.DrawSolidRectangle(dynamicRect, collisionRectColor, SpriteLayers.UIBackdrop);

            GraphicsProvider.DrawSolidRectangle(new Rectangle(Body.PositionPixel.X, Body.PositionPixel.Y, 1, 1), Color.White, SpriteLayers.UIBackdrop);
        }

        public Sprite EditorOverlaySprite;
        static Color kinematicRectColor = new Color(0, 255, 255, 8);
        protected void DrawKinematicArea()
        {
            Rectangle kinematicRect = (Body as KinematicBody).KinematicObstructionRect;
            // convert tile coordinates to pixel based coodinates
            Rectangle kinematicAreaInPixels = new Rectangle(kinematicRect.X * Constants.KinematicObstructionGridSize,
                                                            kinematicRect.Y * Constants.KinematicObstructionGridSize,
                                                            kinematicRect.Width * Constants.KinematicObstructionGridSize,
                                                            kinematicRect.Height * Constants.KinematicObstructionGridSize);
            Color kinematicColor = kinematicRectColor;
            // Moving kinematic bodies show in orange; all others use the faint cyan default.
            if (Body.BodyType == BodyTypes.MovingKinematic) kinematicColor = Color.Orange;

            GraphicsProvider.DrawSolidRectangle(kinematicAreaInPixels, kinematicColor, SpriteLayers.UIBackdrop);
        }

        public override string ToString()
        {
            return Body.ToString();
        }

        internal bool IsInGridPosition(int gridX, int gridY)
        {
            // Each cell is a half-open range starting 8 pixels in, matching the +8 in
            // WarpToRoomGridPosition, so an actor warped to cell (x, y) with no placement offset
            // tests as inside that cell.
            if (this.Body.XScreenPixels >= gridX * Constants.TileSize + 8 &&
                this.Body.XScreenPixels < gridX * Constants.TileSize + Constants.TileSize + 8 &&
                this.Body.YScreenPixels >= gridY * Constants.TileSize + 8 &&
                this.Body.YScreenPixels < gridY * Constants.TileSize + Constants.TileSize + 8)
            {
                return true;
            }
            return false;
        }

        protected void SpawnDebris(int velocityX, int velocityY)
        {
            // Debris is a separate actor registered through WorldService, so WorldService must be
            // set before spawning.
            Debris d = new Debris(DebrisIndex);
            d.WarpToScreenPosition(Body.XScreenPixels, Body.YScreenPixels);
            d.Body.SetVelocityVector(velocityX, velocityY);
            // Pieces thrown right spin clockwise; zero or leftward X velocity spins
            // counterclockwise.
            if (velocityX > 0)
            {
                d.Sprite.AutoRotateDirection = RotationDirections.Clockwise;
            }
            else
            {
                d.Sprite.AutoRotateDirection = RotationDirections.Counterclockwise;
            }
            d.Sprite.AutoRotateFrameDelay = 1;
            WorldService.AddActor(d);
        }

        protected void SpawnDebris(Materials debrisMaterial)
        {
            switch (debrisMaterial)
            {
                case Materials.Wood:
                    {
                        // Wood breaks into four pieces, two thrown left and two right, each pair
                        // with one piece sent up (negative Y on screen) and one down.
                        SpawnDebris(-32 * 8, -48 * 8);
                        SpawnDebris(-32 * 8, 16 * 8);

                        SpawnDebris(32 * 8, -48 * 8);
                        SpawnDebris(32 * 8, 16 * 8);
                        break;
                    }
                default:
                    throw new System.NotImplementedException();
            }
        }
    }

}
