/*
 * Owns one menu viewer and one tool tip and forwards update, input and draw calls to them.
 * Initialize must run before any other member, because it creates both objects. Menu visibility is
 * simply the viewer's focus. Update hides the tool tip whenever the menu lacks focus.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TelraNix.Engine.Menus
{
    public class MenuService : IMenuService
    {
        private static Rectangle MenuDimensions = new Rectangle(3, 2, 18, 11);
        ToolTip _toolTip;
        MenuViewer menuViewer;

        public bool HasFocus
        {
            get { return menuViewer.HasFocus; }
        }

        /// <summary>
        /// A different menu is assigned before focusing, while showing the current menu again only
        /// refocuses it without reassigning.
        /// </summary>
        public void ShowMenu(Menu newMenu)
        {
            if (this.menuViewer.Menu != newMenu)
                this.menuViewer.Menu = newMenu;

            menuViewer.Focus();
        }

        public bool MenuIsVisible
        {
            get
            {
                return menuViewer.HasFocus;
            }
        }

        public void ShowToolTip(string text)
        {
            this._toolTip.Show(text);
        }

        public void Initialize()
        {
            this.menuViewer = new MenuViewer();
            this.menuViewer.Initialize();
            this.menuViewer.SetDimensions(MenuDimensions);

            this._toolTip = new ToolTip();
        }

        public void Update(GameTime gameTime)
        {
            menuViewer.Update(gameTime);
            this._toolTip.Update(gameTime);

            // Hide runs after the tool tip's own Update, so the tip disappears on the following
            // Update, unless ShowForever is set.
            if (!this.HasFocus)
                this._toolTip.Hide();
        }

        public void HandleInput()
        {
            this.menuViewer.HandleInput();
        }

        /// <summary>
        /// The menu is drawn only while focused, but the tool tip is drawn in either case and
        /// relies on its own visibility.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if (menuViewer.HasFocus)
                menuViewer.Draw(gameTime);

            this._toolTip.Draw(gameTime);
        }
    }
}
