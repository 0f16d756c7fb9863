/*
 * Holds an item's name, description and price; the strings start empty and the price starts at 25.
 */
using SFML.Graphics;
using SFML.Window;
using SFML.System;

using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	// Basic info about an item
	class ItemInfo
	{
		public string Name = "";
		public string Description = "";
		public int Price = 25;

		public ItemInfo() { }
	}
}
