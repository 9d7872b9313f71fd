/*
 * Gives every on-screen control a shared base: a pixel area, a list of child controls it updates,
 * draws and initializes, and a focus and close handshake that runs over frames. Focus and Close
 * only start timers; Update later completes them, raising Focused or Closed on the second call. A
 * parent subscribes to each child's events, so a child that finishes focusing becomes the parent's
 * focused child, and that child alone gets HandleInput calls. The constructor pulls the menu,
 * graphics and on-screen keyboard services from HostGame, so HostGame must be set and the services
 * registered before any control is built.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TelraNix.Engine.Input;

namespace TelraNix.Engine
{
    public abstract class Control : DrawableGameComponent
    {
        /// <summary>
        /// The one child that receives HandleInput calls; null means this control handles input
        /// itself, which HasExclusiveFocus depends on. It changes through SetChildControlFocus, and
        /// it is cleared when that child closes or when this control finishes its own focus.
        /// </summary>
        private Control _focusedChildControl;
        protected readonly SpriteBatch SpriteBatch;
        protected readonly IGraphicsService GraphicsProvider;
        protected readonly IOnScreenKeyboardService OnScreenKeyboard;
        private Point _topLeftPosition;

        public virtual void NotifyError()
        {
        }

        public virtual void NotifySaveComplete()
        {
        }
        /// <summary>
        /// Every control reads the same shared instance, so all of them see the same per-frame
        /// input.
        /// </summary>
        protected InputProvider InputProvider { get { return InputProvider.Instance; } }
        /// <summary>
        /// Subscribing here lets a child that focuses itself become the focused child and a closing
        /// child stop receiving input.
        /// </summary>
        protected void AddChildControl(Control childControl)
        {
            _childControls.Add(childControl);
            childControl.Focused += childControl_Focused;
            childControl.Closed += childControl_Closed;
        }
        void childControl_Closed(object sender, EventArgs e)
        {
            if (sender == _focusedChildControl)
            {
                _focusedChildControl = null;
            }
        }
        void childControl_Focused(object sender, EventArgs e)
        {
            SetChildControlFocus(sender as Control);
        }
        protected IMenuService MenuService { get; private set; }
        protected virtual void OnPositionChanged()
        {
        }
        public Point TopLeftPosition
        {
            get
            {
                return _topLeftPosition;
            }
            set
            {
                // The early return keeps OnPositionChanged from firing when the position does not
                // change.
                if (_topLeftPosition == value)
                {
                    return;
                }
                _topLeftPosition = value;
                OnPositionChanged();
            }
        }
        public int Width { get; set; }
        public int Height { get; set; }
        public Rectangle MyArea
        {
            get
            {
                return new Rectangle(TopLeftPosition.X, TopLeftPosition.Y, Width, Height);
            }
        }
        /// <summary>
        /// Position is assigned first, so OnPositionChanged runs while Width and Height still hold
        /// their old values; SetDimensions has the same order.
        /// </summary>
        public virtual void SetArea(int x, int y, int width, int height)
        {
            TopLeftPosition = new Point(x, y);
            Width = width;
            Height = height;
        }
        public virtual void SetDimensions(Rectangle areaInTiles)
        {
            // Converts tiles to pixels: a tile rectangle at (2, 3) sized 4 by 1 gets origin (2 ×
            // TileSize, 3 × TileSize), width 4 × TileSize and height TileSize.
            TopLeftPosition = new Point(areaInTiles.Location.X * Constants.TileSize, areaInTiles.Location.Y * Constants.TileSize);
            Width = areaInTiles.Width * Constants.TileSize;
            Height = areaInTiles.Height * Constants.TileSize;
        }
        public static Game HostGame { get; set; }

        private readonly List<Control> _childControls = new List<Control>();

        protected Control()
            : base(HostGame)
        {
            // If no IGraphicsService is registered, the cast yields null and reading SpriteBatch
            // on the next line throws.
            MenuService = Game.Services.GetService(typeof(IMenuService)) as IMenuService;
            GraphicsProvider = Game.Services.GetService(typeof(IGraphicsService)) as IGraphicsService;
            SpriteBatch = GraphicsProvider.SpriteBatch;
            OnScreenKeyboard = Game.Services.GetService(typeof(IOnScreenKeyboardService)) as IOnScreenKeyboardService;
        }
        /// <summary>
        /// Passing null clears focus. A control not in the child list is rejected, and the child
        /// that held focus before is unfocused before it is replaced.
        /// </summary>
        private void SetChildControlFocus(Control control)
        {
            if (control == _focusedChildControl)
            {
                return;
            }
            if (control != null && !_childControls.Contains(control))
            {
                throw new InvalidOperationException("Attempted to focus a control that the parent does not own.");
            }

            if (_focusedChildControl != null)
            {
                _focusedChildControl.Unfocus();
            }

            _focusedChildControl = control;
        }
        private int _closeTimer;
        private int _focusTimer;
        public event EventHandler Closed;
        /// <summary>
        /// The close is deferred: a timer of 2 makes Update raise Closed on its second call. A
        /// close that is already pending is not restarted.
        /// </summary>
        public virtual void Close()
        {
            if (_closeTimer <= 0)
            {
                _closeTimer = 2;
            }
        }
        protected bool HasExclusiveFocus
        {
            get
            {
                // An open menu takes exclusive focus away from every control.
                if (MenuService.MenuIsVisible)
                {
                    return false;
                }
                return HasFocus && _focusedChildControl == null;
            }
        }
        public bool HasFocus { get; private set; }
        public event EventHandler Focused;
        /// <summary>
        /// Works like Close: after two Update calls the control gains focus, becomes visible, drops
        /// any focused child and raises Focused. A second call while the focus is pending does
        /// nothing, and each call cancels a pending close.
        /// </summary>
        public virtual void Focus()
        {
            if (_focusTimer > 0)
            {
                return;
            }
            Enabled = true;
            _focusTimer = 2;
            _closeTimer = 0;


        }

        public virtual void Unfocus()
        {
            HasFocus = false;
        }

        public override void Update(GameTime gameTime)
        {
            // The close is handled before the focus, so if Close follows Focus, both complete in
            // the same frame and HasFocus ends true.
            if (_closeTimer > 0)
            {
                _closeTimer--;
                if (_closeTimer <= 0)
                {
                    HasFocus = false;
                    if (Closed != null)
                    {
                        Closed(this, null);
                    }
                }
            }
            if (_focusTimer > 0)
            {
                _focusTimer--;
                if (_focusTimer <= 0)
                {
                    HasFocus = true;
                    Visible = true;
                    _focusedChildControl = null;
                    if (Focused != null)
                    {
                        Focused(this, null);
                    }
                }
            }
            base.Update(gameTime);
            // Only enabled children are updated, so a disabled child's timers stay frozen.
            foreach (var c in _childControls)
            {
                if (c.Enabled)
                {
                    c.Update(gameTime);
                }
            }
        }
        public virtual void HandleInput()
        {
            // Input travels down the chain of focused children; with no focused child, the base
            // does nothing.
            if (_focusedChildControl != null)
            {
                _focusedChildControl.HandleInput();
            }
        }
        public override void Draw(GameTime gameTime)
        {
            // A disabled control draws neither itself nor its children. Visible children are drawn
            // before this control's own base drawing.
            if (!Enabled)
            {
                return;
            }
            foreach (var c in _childControls)
            {
                if (c.Visible)
                {
                    c.Draw(gameTime);
                }
            }
            base.Draw(gameTime);
        }

        public override void Initialize()
        {
            foreach (var c in _childControls)
            {
                c.Initialize();
            }
            base.Initialize();
        }
    }
}
