using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.UI;
using System;
using TALBETRA.Display;

namespace TALBETRA.UI
{
	/// <summary>
	/// Different submenu interface that resides within the options menu
	/// </summary>
	class OptionsSubMenu : UserInterface
	{
		public OptionsMenu OptionsMenu;
		
		protected AnimatedSprite Background;
		
		public DisplayObject Title;
		public UI.Components.TextOutlined TitleText;
		
		/// <summary>
		/// Vectors for resting position and slide position
		/// </summary>
		protected Vector2f PosDefault;
		public Vector2f PosDestination;
	
		/// <summary>
		/// Initialise a new OptionsSubMenu
		/// </summary>
		/// <param name="optionsMenu">Options menu</param>
		/// <param name="graphic">Graphic tag to display</param>
		/// <param name="pos">Position of the submenu</param>
		public OptionsSubMenu(OptionsMenu optionsMenu, String graphic, Vector2f pos) : base(optionsMenu.Game)
		{
			OptionsMenu = optionsMenu;
			
			Background = Graphics.GetAnimatedSprite(Game, "gui/menu/paperbackground.xml", true, true);
			Background.Position = new Vector2f(621, 502);
			// Randomly mirrors the backdrop horizontally, so instances can differ.
			if(Utils.RandomInt(0, 1) == 0)
				Background.ScaleX = -1;
			AddChild(Background, true, true);
			
			Title = new DisplayObject();
			Title.Position = new Vector2f(0, 30);

			String text = "";
			// Any other tag leaves the heading text empty.
			switch(graphic)
			{
				case "game":
					text = Language.UI_SET_GAME;
					break;
				case "display":
					text = Language.UI_SET_DISPLAY;
					break;
				case "audio":
					text = Language.UI_SET_AUDIO;
					break;
				case "controls":
					text =  Language.UI_SET_CONTROLS;
					break;
			}
			
			TitleText = new Components.TextOutlined(text.ToUpper(),(Language.FONT == Language.Font.FONT_Grobold) ? Fonts.Grobold : Fonts.Default, 50, 5f, new Vector2f(0, 3));
			TitleText.Color = new Color(225, 221, 218);
			TitleText.OutlineColour = new Color(39, 31, 21);
			// Centres the heading horizontally across the backdrop's width.
			TitleText.Position = new Vector2f( (Background.Width - TitleText.GetLocalBounds().Width) / 2f, 0);
			Title.AddChild(TitleText, true, true);

			AddChild(Title, true, true);
			
			Position = pos;
			PosDefault = pos;
			// Position, rest point and target all start equal, so no slide runs until one is
			// requested.
			PosDestination = pos;
		
		}

		/// <summary>
		/// Updates the OptionsSubMenu
		/// </summary>
		public override void Update(float dt)
		{
			base.Update(dt);
			if(Position != PosDestination)
			{
				// Only the vertical component is eased towards the destination; X is never changed
				// here, so slides move the panel up or down only.
				Y = Utils.LinearInterpolate(Y, PosDestination.Y, 8 * dt, true, 1, true);
				// Buttons under a still cursor would keep stale hover states while the panel
				// moves. Re-running their mouse-moved handler refreshes them, but only when the
				// mouse was the last input used.
				if(Game.TouchedMouseLast)
					for(int c = 0; c < OptionsMenu.Components.Count; c++)
						if(OptionsMenu.Components[c] is Components.Button)
							(OptionsMenu.Components[c] as Components.Button).OnMouseMoved(null, null);
			}
		}

		/// <summary>
		/// Passes an event back to the OptionsMenu that manages it
		/// </summary>
		/// <param name="id">Function ID to run</param>
		/// <param name="joystickID">Joystick that instigated the event</param>
		/// <param name="args">Any arguments passed to the event</param>
		public override void OnFunction(int id, int joystickID = -1, object[] args = null)
		{
			base.OnFunction(id, joystickID, args);
			// The base handler runs first, then the action is passed to the owning options menu.
			OptionsMenu.OnFunction(id, joystickID, args);
		}
		
		/// <summary>
		/// Slides the OptionsSubMenu to a new destination
		/// </summary>
		public void SlideTo(Vector2f pos)
		{
			PosDestination = pos;
		}
		
		/// <summary>
		/// Slides the OptionsSubMenu to its default position
		/// </summary>
		public void RetractToDefaultPos()
		{
			PosDestination = PosDefault;
		}
		
		/// <summary>
		/// Checks if the OptionsSubMenu is already at its resting position or not
		/// </summary>
		public bool InDefaultPos()
		{
			// Compares the destination, not the current position, so this is true as soon as a
			// retract is requested, even while the panel is still sliding back.
			return PosDestination == PosDefault;
		}

	}
}
