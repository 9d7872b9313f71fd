/*
 * Hosts one real Game for the whole test run on a background thread, so tests get a live
 * GraphicsDevice and the engine's registered services. Start creates the game once under a lock
 * and waits until LoadContent has run. Do then queues an action that Update takes, one per frame,
 * and blocks the test thread until it finishes, rethrowing any failure. Key drives the real
 * keyboard and lets frames pass, while Render and CountPixels draw a frame off screen and count
 * matching pixels.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Engine;
using TelraNix.Engine.Menus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraNix.Engine.Tests
{
    /// <summary>
    /// The one Game of the test run. It runs its real loop on its own thread (one Game.Run per process),
    /// registers the engine's services as a game does, and runs each test's work inside its Update.
    /// </summary>
    public sealed class TestGame : Game, IContentService
    {
        public const int Width = 400;
        public const int Height = 240;

        /// <summary>
        /// Set only by Start, under Gate, once the game has loaded; every later Start returns it.
        /// </summary>
        private static TestGame _instance;
        private static readonly object Gate = new object();
        /// <summary>
        /// Filled by Do from test threads and drained one action at a time on the game thread in
        /// Update.
        /// </summary>
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        /// <summary>
        /// Set by LoadContent, or when the game exits, to release the wait in Start.
        /// </summary>
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim();

        public GraphicsProvider GraphicsProvider { get; private set; }
        public MenuService MenuService { get; private set; }
        public OnScreenKeyboard OnScreenKeyboard { get; private set; }
        public SpriteBatch SpriteBatch { get; private set; }

        private TestGame()
        {
            var graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Width;
            graphics.PreferredBackBufferHeight = Height;
            Content.RootDirectory = "Content";
            IsFixedTimeStep = false;
        }

        /// <summary>Runs the work on the game's thread, inside an Update, and waits for it.</summary>
        public static void Do(Action<TestGame> work)
        {
            TestGame game = Start();
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                // The wrapper stores any exception instead of letting it escape into the game
                // loop, and the finally block signals done whether or not the work threw.
                game._work.Add(() =>
                {
                    try { work(game); }
                    catch (Exception e) { failure = e; }
                    finally { done.Set(); }
                });
                // If no frame takes the work within a minute, the test ends with a timeout instead
                // of blocking forever.
                if (!done.Wait(TimeSpan.FromSeconds(60)))
                    throw new TimeoutException("The game loop did not run the work.");
            }
            // Rethrowing through ExceptionDispatchInfo keeps the stack trace the failure had on
            // the game thread.
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// result is written on the game thread and read here only after Do has waited for the work
        /// to finish.
        /// </summary>
        public static T Get<T>(Func<TestGame, T> work)
        {
            T result = default(T);
            Do(g => result = work(g));
            return result;
        }

        private static TestGame Start()
        {
            lock (Gate)
            {
                if (_instance == null)
                {
                    TestGame created = null;
                    var started = new ManualResetEventSlim();
                    Exception failure = null;
                    // Construction and Run both happen on this thread, and Run blocks for the life
                    // of the game.
                    var thread = new Thread(() =>
                    {
                        try
                        {
                            created = new TestGame();
                            // Hooking Exiting lets a game that quits before loading still release
                            // the ready wait below.
                            created.Exiting += (s, e) => created._ready.Set();
                            started.Set();
                            created.Run();
                        }
                        catch (Exception e)
                        {
                            failure = e;
                            started.Set();
                        }
                    });
                    // As a background thread it does not keep the test process alive once the
                    // tests end.
                    thread.IsBackground = true;
                    thread.Start();
                    started.Wait();
                    if (failure != null)
                        throw new InvalidOperationException("The test game did not start.", failure);
                    // No test may queue work until LoadContent has finished.
                    if (!created._ready.Wait(TimeSpan.FromSeconds(60)))
                        throw new TimeoutException("The test game did not load.");
                    _instance = created;
                }
                return _instance;
            }
        }

        protected override void Initialize()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            GraphicsProvider = new GraphicsProvider(SpriteBatch, Width, Height);
            // Registers the services a game registers and sets the static hosts that Control and
            // Actor use, all before base.Initialize, which is where LoadContent gets called.
            Services.AddService(typeof(IContentService), this);
            Services.AddService(typeof(IGraphicsService), GraphicsProvider);
            MenuService = new MenuService();
            Services.AddService(typeof(IMenuService), MenuService);
            OnScreenKeyboard = new OnScreenKeyboard(this);
            Services.AddService(typeof(IOnScreenKeyboardService), OnScreenKeyboard);
            Control.HostGame = this;
            Actor.GraphicsProvider = GraphicsProvider;
            base.Initialize();
        }

        protected override void LoadContent()
        {
            GraphicsProvider.LoadContent(this);
            MenuService.Initialize();
            _ready.Set();
        }

        protected override void Update(GameTime gameTime)
        {
            // One piece of work a frame, so that SDL's events are read between two of them.
            Action work;
            // TryTake never blocks, so a frame with no queued work just runs the base update.
            if (_work.TryTake(out work))
                work();
            base.Update(gameTime);
        }

        /// <summary>Presses or releases a key of the real keyboard (xdotool keydown/keyup) and lets a few frames pass.</summary>
        public static void Key(string upOrDown, string key)
        {
            Start();
            // xdotool waits for this process's visible window, focuses it and sends keydown or
            // keyup, since upOrDown is appended to the word key.
            using (var xdotool = System.Diagnostics.Process.Start("xdotool", "search --sync --onlyvisible --pid " + Environment.ProcessId + " windowfocus key" + upOrDown + " " + key))
                xdotool.WaitForExit();
            // Five 20 ms pauses, each followed by an empty Do, make the game run at least five
            // Updates so it reads the key event.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(20);
                Do(g => { });
            }
        }

        /// <summary>Draws one frame the way a game does (Begin BackToFront) and returns its pixels, Width wide.</summary>
        public Color[] Render(Action draw, int height = Height)
        {
            // height may vary, but the width stays Width, so the indexing in CountPixels still
            // holds.
            using (var target = new RenderTarget2D(GraphicsDevice, Width, height))
            {
                GraphicsDevice.SetRenderTarget(target);
                GraphicsDevice.Clear(Color.Black);
                SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
                draw();
                SpriteBatch.End();
                GraphicsDevice.SetRenderTarget(null);
                var pixels = new Color[Width * height];
                target.GetData(pixels);
                return pixels;
            }
        }

        public static int CountPixels(Color[] pixels, Rectangle area, Func<Color, bool> match)
        {
            int count = 0;
            // Pixels are read row-major at y * Width + x, so area must lie inside the rendered
            // frame.
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (match(pixels[y * Width + x]))
                        count++;
            return count;
        }
    }
}
