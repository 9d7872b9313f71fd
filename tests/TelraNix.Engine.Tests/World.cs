using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelraNix.Engine.Input;

namespace TelraNix.Engine.Tests
{
    /// <summary>
    /// The caller's world in the tests: it hands actors their world and their bodies to a CollisionService,
    /// and runs a frame in the order the engine expects.
    /// </summary>
    public class World : IWorldService
    {
        /// <summary>
        /// 400 / 16 by 240 / 16 gives a 25 x 15 grid of 16-pixel cells.
        /// </summary>
        public readonly CollisionService Collision = new CollisionService(TestGame.Width / 16, TestGame.Height / 16);
        public readonly List<Actor> Actors = new List<Actor>();
        public readonly List<Door> DoorsEntered = new List<Door>();
        /// <summary>Runs where a controller drives its entity: after SetIntention, before the collisions.</summary>
        public System.Action Input;
        private readonly List<Actor> _added = new List<Actor>();

        public DynamicBody AddBody(int x, int y)
        {
            // A bare 6 x 6 dynamic body lives only in the collision service, never in Actors, so
            // it gets no intention or graphics updates.
            var body = new DynamicBody();
            body.SetDimensions(6, 6);
            body.WarpTo(x, y);
            Collision.AddBody(body);
            return body;
        }

        public T Add<T>(T actor, int x, int y) where T : Actor
        {
            // The actor is warped before its body joins the collision service.
            actor.WarpToScreenPosition(x, y);
            AddActor(actor);
            return actor;
        }

        /// <summary>A row of immovable blocks, tiles [fromX, toX] of tile row y.</summary>
        public List<Block> Row(int fromX, int toX, int y)
        {
            var blocks = new List<Block>();
            for (int x = fromX; x <= toX; x++)
                blocks.Add(Add(new Block(BodyTypes.NonMoving), x * 16 + 8, y * 16 + 8));
            return blocks;
        }

        public void AddActor(Actor actor)
        {
            actor.WorldService = this;
            // The actor is queued and joins Actors at the start of the next frame, but its body
            // collides at once.
            _added.Add(actor);
            Collision.AddBody(actor.Body);
        }

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                // Actors added during a frame, such as debris, wait in _added, because changing
                // Actors while iterating it would throw.
                Actors.AddRange(_added);
                _added.Clear();
                foreach (var actor in Actors)
                    actor.SetIntention();
                InputProvider.Instance.Update();
                if (Input != null)
                    Input();
                // Collisions run after intentions and input, and ValidateIntention runs after
                // collisions.
                Collision.Update();
                foreach (var actor in Actors)
                    actor.ValidateIntention();
                foreach (var actor in Actors)
                    actor.UpdateGraphics();
                // Expired actors leave at the end of the frame, after their last graphics update.
                Actors.RemoveAll(a => a.IsExpired);
            }
        }

        public int Count<T>()
        {
            // The count includes queued actors too.
            return Actors.FindAll(a => a is T).Count + _added.FindAll(a => a is T).Count;
        }

        public Creature GetHeroOnSamePlaneVisible(Creature lookingCreature)
        {
            // A creature never sees a hero here.
            return null;
        }

        public void TryEnterDoor(Door door, Creature creature)
        {
            // The door is recorded instead of entered.
            DoorsEntered.Add(door);
        }

        public Actor GetRoomExit()
        {
            return null;
        }
    }

    /// <summary>The caller's wall or crate; a wooden one bursts into debris.</summary>
    public class Block : KinematicActor
    {
        public Block(BodyTypes bodyType) : base(bodyType)
        {
            Sprite = GraphicsProvider.CreateRegionTile(0, 0);
        }

        protected override void OnDestroyed()
        {
            // Only wood leaves debris.
            if (Material == Materials.Wood)
                SpawnDebris(Material);
        }
    }

    /// <summary>The caller's creature: a sprite for every pose, jumps and dashes back on landing.</summary>
    public class Hero : Creature, IItemObtainer
    {
        public readonly List<int> Items = new List<int>();

        public Hero()
        {
            foreach (CreaturePoses pose in System.Enum.GetValues(typeof(CreaturePoses)))
                AnimationTable[pose] = GraphicsProvider.CreateCreatureSprite(new TileIndex((int)pose, 0));
        }

        public int JumpsLeft { get { return _jumpsLeftCounter; } }

        protected override void OnSupported()
        {
            // Every landing restores one jump and one dash.
            _jumpsLeftCounter = 1;
            _dashesLeftCounter = 1;
        }

        public void ObtainItem(int id)
        {
            Items.Add(id);
        }
    }
}
