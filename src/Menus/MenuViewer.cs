/*
 * Shows a menu in a bordered window with a cursor, and drives navigation through submenus. Setting
 * Menu starts fresh with an empty stack. Choosing an item whose Tag is a Menu pushes the current
 * menu and cursor row. B, or a closing selection, pops back to the parent with its row restored,
 * and the control closes only when the stack is empty. After a new menu or Focus, a countdown in
 * Update holds off both input and drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TelraNix.Engine;
using System;
using System.Collections.Generic;

namespace TelraNix.Engine.Menus
{
    public class MenuViewer : Control
    {
        /// <summary>
        /// After Menu is set or Focus is called, five Update calls pass before input or drawing
        /// resume. The timer stops at 0.
        /// </summary>
        readonly int TransitionTime = 5;
        public bool ShowBorder = true;
        Stack<Menu> _menuStack = new Stack<Menu>();
        /// <summary>
        /// Runs in step with _menuStack: each push stores the cursor row of the menu pushed
        /// alongside it, and both stacks are cleared together.
        /// </summary>
        Stack<int> _menuStackCursorPosition = new Stack<int>();
        Menu _menu;
        int _transitionTimer;
        Window _window;
        Cursor _cursor;
        public Point HeaderTextPositionInTiles;
        public Point ToolTipPositionInTiles;

        public Menu Menu 
        {
            get { return _menu;  }
            set
            {
                if (value.Length == 0)
                    throw new ArgumentException("Cannot add empty menu!");

                _menuStack.Clear();
                _menuStackCursorPosition.Clear();
                _menu = value;
                _transitionTimer = TransitionTime;
                InitializeMenu();
            }
        }

        private void InitializeMenu()
        {
            // The row limit is the last item index and the column limit is 0, so a three-item menu
            // gives rows 0..2 in one column.
            _cursor.YMax = _menu.Length - 1;
            _cursor.XMax = 0;
            _cursor.ResetPosition();
        }

        public Window Window { get { return _window; } }
        public Cursor Cursor { get { return _cursor; } }
        public CursorStyles CursorStyle { set { _cursor.Style = value; } }

        public MenuViewer()
        {
            _window = new Window();
            AddChildControl(_window);

            _cursor = new Cursor();
            AddChildControl(_cursor);
        }

        public override void Initialize()
        {
            _window.Visible = ShowBorder;
            _cursor.Moved += new EventHandler(_cursor_Moved);
            base.Initialize();
        }

        public event EventHandler CursorMoved;

        void _cursor_Moved(object sender, EventArgs e)
        {
            if ( CursorMoved != null )
                CursorMoved(this, null);
        }

        public override void SetDimensions(Rectangle areaInTiles)
        {
            base.SetDimensions(areaInTiles);

            // TopLeftPosition is divided by the tile size, so it is in pixels, while areaInTiles
            // is in tiles. The header sits one tile in from the top-left. The tooltip sits three
            // tiles in from the left and two rows above the bottom.
            HeaderTextPositionInTiles = new Point(TopLeftPosition.X / Constants.TileSize + 1, TopLeftPosition.Y / Constants.TileSize + 1);
            ToolTipPositionInTiles = new Point(areaInTiles.X + 3, areaInTiles.Bottom - 2);

            _window.SetDimensions(areaInTiles, Color.White, Color.Red);
            _window.Active = true;

            // The cursor starts one tile right of and 32 pixels below the top-left corner.
            _cursor.TopLeftPosition = new Point(TopLeftPosition.X + Constants.TileSize, TopLeftPosition.Y + 32);
        }

        public override void HandleInput()
        {
            if (_transitionTimer == 0)
            {
                _cursor.Move(InputProvider.GetDirectionInput());

                // If A and B are both new in the same frame, B wins.
                if (InputProvider.IsButtonNew(Buttons.B))
                {
                    BeginClose();
                }
                else if (InputProvider.IsButtonNew(Buttons.A))
                {
                    Select(CurrentMenuItem);
                }
            }

            base.HandleInput();
        }

        public void EnterSubMenu(Menu menu)
        {
            // The transition timer is not restarted here, so a submenu appears at once.
            _menuStack.Push(Menu);
            _menuStackCursorPosition.Push(_cursor.Y);
            _menu = menu;
            InitializeMenu();
        }

        private void Select(MenuItem item)
        {
            // The item's Select runs before the type check, so a submenu item still fires it.
            item.Select();

            if (item.Tag is Menu)
            {
                EnterSubMenu(item.Tag as Menu);
            }

            else
            {
                if (item.DoesNotCloseMenu == false)
                {
                    BeginClose();
                }
            }
        }

        public bool CannotBeClosed;

        public void CloseAll()
        {
            _menuStack.Clear();
            _menuStackCursorPosition.Clear();
            BeginClose();
        }

        private void BeginClose()
        {
            if ( _menuStack.Count > 0 )
            {
                _menu = _menuStack.Pop();
                InitializeMenu();
                _cursor.MoveTo(new Point(0, _menuStackCursorPosition.Pop()));
            }
            else if (!CannotBeClosed)
            {
                Close();
            }
        }

        public override void Focus()
        {
            _transitionTimer = TransitionTime;
            base.Focus();
        }

        public override void Update(GameTime gameTime)
        {
            if (--_transitionTimer < 0)
                _transitionTimer = 0;

            base.Update(gameTime);

            // Losing focus hides the control after its own update has run.
            if (!HasFocus)
                Visible = false;
        }

        private MenuItem CurrentMenuItem
        {
            get
            {
                return _menu[_cursor.Y];
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible || _transitionTimer > 0 || Menu == null)
                return;

            base.Draw(gameTime);

            GraphicsProvider.DrawString(Menu.Header, HeaderTextPositionInTiles);

            for (int y = 0; y < _menu.Length; y++)
                GraphicsProvider.DrawString(_menu[y].Text, new Point(TopLeftPosition.X / Constants.TileSize + 2, TopLeftPosition.Y / Constants.TileSize + y + 2));

            if (HasFocus && _menu != null && CurrentMenuItem.ToolTipText != string.Empty)
                GraphicsProvider.DrawString(CurrentMenuItem.ToolTipText, ToolTipPositionInTiles);

            // Border visibility is resynced from ShowBorder on every drawn frame.
            _window.Visible = ShowBorder;
        }
    }
}
