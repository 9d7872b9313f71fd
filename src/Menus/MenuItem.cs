/*
 * Holds a menu entry's text and data, and raises Selected with null event args when Select is
 * called.
 */
using System;

namespace TelraNix.Engine.Menus
{
	public class MenuItem
	{
		public string Text;
		public event EventHandler Selected;
		public bool DoesNotCloseMenu;
		public string ToolTipText = string.Empty;
		public object Tag;

		public MenuItem(string text)
		{
			Text = text;
		}

		public void Select()
		{
			if (Selected != null)
			{
				Selected(this, null);
			}
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
