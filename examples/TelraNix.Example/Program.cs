/*
 * Builds a one-room platformer on top of the engine and drives it frame by frame. Initialize
 * registers the services and static hooks, and LoadContent, which base.Initialize calls
 * afterwards, builds the menus, the walls, the floor, the door and the hero. Update merges newly
 * added actors, then runs each actor's intention, validation and graphics steps around the
 * collision pass, but only while no menu is visible. Draw renders everything in one scaled sprite
 * batch. A Hero refills its jump and dash counters whenever it lands.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TelraNix.Engine;
using TelraNix.Engine.Input;
using TelraNix.Engine.Menus;

namespace TelraNix.Example
{
    // A one-room game that plays the caller's part: it registers the engine's services, builds a room and
    // runs the engine's frame order. Arrows walk, Z jumps, C dashes, Up enters the door, Enter pauses.
    public class ExampleGame : Game, IContentService, IWorldService
    {
        /// <summary>
        /// Tiles are 16 pixels square, so the logical room is 400 by 240 pixels and the window is
        /// 800 by 480 at Scale 2.
        /// </summary>
        const int WidthInTiles = 25;
        const int HeightInTiles = 15;
        const int Scale = 2;

        /// <summary>
        /// Live actors. AddActor never touches this list directly, so adding an actor while it is
        /// being enumerated cannot throw.
        /// </summary>
        readonly List<Actor> _actors = new List<Actor>();
        /// <summary>
        /// Actors added since the last frame. Update moves them into the live list before any actor
        /// loop runs.
        /// </summary>
        readonly List<Actor> _newActors = new List<Actor>();
        readonly CollisionService _collision = new CollisionService(WidthInTiles, HeightInTiles);
        SpriteBatch _spriteBatch;
        GraphicsProvider _graphicsProvider;
        MenuService _menuService;
        StoryTextService _storyText;
        ModalPopup _popup;
        Menu _pauseMenu;
        Hero _hero;
        Door _door;

        public ExampleGame()
        {
            var graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = WidthInTiles * 16 * Scale;
            graphics.PreferredBackBufferHeight = HeightInTiles * 16 * Scale;
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            // The provider gets the unscaled 400 by 240 size. Draw applies the Scale transform.
            _graphicsProvider = new GraphicsProvider(_spriteBatch, WidthInTiles * 16, HeightInTiles * 16);
            _menuService = new MenuService();
            Services.AddService(typeof(IContentService), this);
            Services.AddService(typeof(IGraphicsService), _graphicsProvider);
            Services.AddService(typeof(IMenuService), _menuService);
            Services.AddService(typeof(IOnScreenKeyboardService), new OnScreenKeyboard(this));
            Control.HostGame = this;
            // These are set before base.Initialize because that call runs LoadContent, whose Tile
            // and Hero constructors use Actor.GraphicsProvider.
            Actor.GraphicsProvider = _graphicsProvider;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            _graphicsProvider.LoadContent(this);
            _menuService.Initialize();
            _storyText = new StoryTextService();
            _storyText.Initialize();
            _popup = new ModalPopup();
            _popup.Initialize();

            _pauseMenu = new Menu { Header = "Paused" };
            _pauseMenu.Add(new MenuItem("Resume"));
            var quit = new MenuItem("Quit");
            quit.Selected += (sender, e) => Exit();
            _pauseMenu.Add(quit);

            // The floor is row 13, one row above the bottom. The walls fill columns 0 and 24 from
            // row 0 through row 12.
            for (int x = 0; x < WidthInTiles; x++)
                AddTile(x, HeightInTiles - 2);
            for (int y = 0; y < HeightInTiles - 2; y++)
            {
                AddTile(0, y);
                AddTile(WidthInTiles - 1, y);
            }

            _door = new Door { CurrentState = DoorStates.Open };
            // Row 12 is the row just above the floor, and the hero is placed on the same row.
            _door.WarpToRoomGridPosition(20, HeightInTiles - 3);
            AddActor(_door);

            _hero = new Hero();
            _hero.WarpToRoomGridPosition(4, HeightInTiles - 3);
            AddActor(_hero);
            InputProvider.Instance.Controllers[0].ControlledEntity = _hero;

            _storyText.ShowIntroText("Find the door. Arrows walk, Z jumps, C dashes, Up enters.", 30, 60);
        }

        void AddTile(int x, int y)
        {
            var tile = new Tile();
            tile.WarpToRoomGridPosition(x, y);
            AddActor(tile);
        }

        protected override void Update(GameTime gameTime)
        {
            var input = InputProvider.Instance;
            // While a menu is open, the controller stops driving the hero and the world is frozen
            // in place.
            bool playing = !_menuService.MenuIsVisible;
            input.Controllers[0].SuspendEntityInput = !playing;
            _actors.AddRange(_newActors);
            _newActors.Clear();
            // Per frame, intentions are set first, then input is read, then collision runs and
            // intentions are validated.
            if (playing)
                foreach (var actor in _actors)
                    actor.SetIntention();
            input.Update();
            if (playing)
            {
                _collision.Update();
                foreach (var actor in _actors)
                    actor.ValidateIntention();
                foreach (var actor in _actors)
                    actor.UpdateGraphics();
                // Expired actors are dropped only after this frame's graphics update.
                _actors.RemoveAll(a => a.IsExpired);
                if (input.IsButtonNew(Buttons.Start))
                    _menuService.ShowMenu(_pauseMenu);
            }

            // The menu service updates every frame, so the pause menu keeps responding while the
            // world is frozen.
            _menuService.Update(gameTime);
            if (_menuService.MenuIsVisible)
                _menuService.HandleInput();
            _storyText.Update(gameTime);
            _popup.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            // Point sampling keeps the pixels sharp. The scale matrix maps logical coordinates
            // onto the doubled window.
            _spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Scale, Scale, 1));
            foreach (var actor in _actors)
                actor.Draw();
            _menuService.Draw(gameTime);
            _storyText.TextAnimator.Draw(gameTime);
            if (_popup.Visible)
                _popup.Draw(gameTime);
            _spriteBatch.End();
            base.Draw(gameTime);
        }

        public void AddActor(Actor actor)
        {
            actor.WorldService = this;
            _newActors.Add(actor);
            // The body joins collision at once, although the actor itself only joins the live list
            // on the next Update.
            _collision.AddBody(actor.Body);
        }

        public Creature GetHeroOnSamePlaneVisible(Creature lookingCreature)
        {
            // Integer division turns pixel Y into a tile row. For example, Y values 192 and 207
            // both give row 12.
            bool sameRow = _hero.Body.YScreenPixels / 16 == lookingCreature.Body.YScreenPixels / 16;
            // The hero is never reported as seeing itself, and the hero is returned only with a
            // clear line of sight.
            if (lookingCreature != _hero && sameRow && _collision.LineOfSightBetweenBodies(lookingCreature.Body, _hero.Body))
                return _hero;
            return null;
        }

        public void TryEnterDoor(Door door, Creature creature)
        {
            _popup.Show("A door!", 120);
        }

        public Actor GetRoomExit()
        {
            return _door;
        }
    }

    public class Tile : KinematicActor
    {
        public Tile() : base(BodyTypes.NonMoving)
        {
            // Each tile draws region tile (0, 0), tinted slate grey.
            Sprite = GraphicsProvider.CreateRegionTile(0, 0);
            Sprite.DrawColor = Color.SlateGray;
        }
    }

    // The hero: an orange sprite for every pose, and a jump and a dash back on landing.
    public class Hero : Creature
    {
        public Hero()
        {
            // Each pose takes the sprite in column (int)pose of row 0.
            foreach (CreaturePoses pose in System.Enum.GetValues(typeof(CreaturePoses)))
            {
                AnimationTable[pose] = GraphicsProvider.CreateCreatureSprite(new TileIndex((int)pose, 0));
                AnimationTable[pose].DrawColor = Color.Orange;
            }
        }

        protected override void OnSupported()
        {
            // Landing allows one jump and one dash again.
            _jumpsLeftCounter = 1;
            _dashesLeftCounter = 1;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            // The using block disposes the game once Run returns.
            using (var game = new ExampleGame())
                game.Run();
        }
    }
}
