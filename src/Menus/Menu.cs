/*
 * Holds menu items in insertion order, along with a header and a width. Items are appended,
 * counted through Length, and read or replaced by index without changing the count.
 */
using System.Collections.Generic;

namespace TelraNix.Engine.Menus
{
    public class Menu
    {
        public string Header { get; set; }
        public int Width { get; set; }
        public int Length { get { return this._items.Count; } }

        private List<MenuItem> _items = new List<MenuItem>();
        public void Add(MenuItem item)
        {
            this._items.Add(item);
        }

        public MenuItem this[int index]
        {
            get { return this._items[index]; }
            set { this._items[index] = value; }
        }
    }
}
