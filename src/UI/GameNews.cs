/*
 * Shows a scrollable news panel built from a news.txt file next to the executable. The panel
 * slides up from below the screen over a darkening backdrop. SetupGraphics builds the panel and
 * calls SetupContent, whose measured height then sizes the stretched middle background piece. The
 * mouse wheel, mouse drag and right thumbstick all go through Scroll, which clamps the panel's
 * target Y. Update eases the panel, backdrop alpha and close button toward their targets each
 * frame. Close reverses those targets and sets Closing, which mutes input, and Update removes the
 * panel from its parent once it has left the bottom of the screen.
 */
using System;
using System.IO;

using SFML;
using SFML.Graphics;
using SFML.Window;
using SFML.System;

using TALBETRA.Display;
using TALBETRA.UI.Components;

using Math = System.Math;

namespace TALBETRA.UI
{
	internal class GameNews : UserInterface
	{
		AnimatedSprite BackTop;
		AnimatedSprite BackMid;
		AnimatedSprite BackBot;
		DisplayObject Menu;
		RectangleShape Grey;

		TextOutlined TitleText;

		DisplayObject Content;

		Button ButtonClose;
		ControlTutorial ControlPrompt;

		Vector2f PosDestination;

		float RightStickPos = 0;

		bool MouseDown = false;
		float DragLastY = 0;

		byte GreyAlphaTarget = 100;
		bool Closing = false;

		float ButtonCloseTargetY = 0;

		float ActualHeight = 0;

		public GameNews(Game Game)
			: base(Game)
		{
			CloseOnEsc = true;
		}

		public override void Init()
		{
			base.Init();

			Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
			Game.Window.MouseButtonPressed += OnMouseButtonPressed;
			Game.Window.MouseButtonReleased += OnMouseButtonReleased;
		}

		/// <summary>
		/// Detaches the same three handlers Init and OnNewWindow attach, so no input reaches a
		/// removed panel.
		/// </summary>
		public override void Deinit()
		{
			base.Deinit();

			Game.Window.MouseWheelScrolled -= OnMouseWheelMoved;
			Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
			Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
		}

		protected override void OnNewWindow(object sender, EventArgs e)
		{
			base.OnNewWindow(sender, e);

			// Attaches the handlers again to whatever Game.Window now refers to, so wheel and drag
			// scrolling keep working after a new window.
			Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
			Game.Window.MouseButtonPressed += OnMouseButtonPressed;
			Game.Window.MouseButtonReleased += OnMouseButtonReleased;
		}

		public override void SetupGraphics(bool recreated)
		{
			if (recreated)
				Clear();

			Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
			// The backdrop starts fully transparent, and Update fades it toward GreyAlphaTarget
			// (100).
			Grey.FillColor = new Color(0, 0, 0, 0);
			AddChild(Grey, true, true);

			Menu = new DisplayObject();

			AddChild(Menu, true, true);

			BackTop = Graphics.GetAnimatedSprite(Game, "gui/menu/paperWideTop.xml", true, true);
			BackMid = Graphics.GetAnimatedSprite(Game, "gui/menu/paperWideMid.xml", true, true);
			BackBot = Graphics.GetAnimatedSprite(Game, "gui/menu/paperWideBot.xml", true, true);

			BackMid.Sprite.Texture.Smooth = false;

			Menu.AddChild(BackTop, true, true);
			Menu.AddChild(BackMid, true, true);
			Menu.AddChild(BackBot, true, true);

			// The panel is placed 50 px below the bottom edge and eased up to Y 100 by Update.
			PosDestination.Y = 100;
			Menu.Position = new Vector2f((Game.Size.X - BackTop.Width) / 2f, Game.Size.Y + 50);

			TitleText = new TextOutlined("NEWS", Fonts.Grobold, 55, 4, new Vector2f(0, 3.5f));
			TitleText.Color = new Color(225, 221, 218);
			TitleText.OutlineColour = new Color(39, 31, 21);
			TitleText.Position = new Vector2f((BackTop.Width - TitleText.GetLocalBounds().Width) / 2, -12);

			Menu.AddChild(TitleText, true, true);

			ButtonClose = AddButton("gui/button/close.xml", 1);
			// The button starts off screen at Y -100 and Update slides it to ButtonCloseTargetY;
			// the cancel prompt copies its Y.
			ButtonClose.Position = new Vector2f(Menu.X + 970, -100);
			ButtonCloseTargetY = 100;

			ControlPrompt = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[0].Control_Cancel, new Vector2f(Menu.X + 940, -100),
				this, true, true, true);
			ControlPrompt.VisibleChange += OnControlPromptVisibleChange;

			// The mouse button is hidden while the last input was a joystick and the cancel prompt
			// shows; OnControlPromptVisibleChange keeps this in sync afterwards.
			ButtonClose.Enabled = !(Game.TouchedJoystickLast && ControlPrompt.Visible);
			ButtonClose.Visible = ButtonClose.Enabled;

			SelectionDefault = ButtonClose;

			SetupContent();

			// Stretches the middle piece to fit the content and uses ScaleY as a pixel length for
			// placing the bottom piece; e.g. ActualHeight 900 gives ScaleY 270, BackMid at
			// BackTop.Y+479, BackBot at BackTop.Y+749.
			BackMid.ScaleY = ActualHeight - 630;
			BackMid.Y = BackTop.Y + 479;
			BackBot.Y = BackMid.Y + BackMid.ScaleY;
		}

		public override void Close(bool esc = false)
		{
			base.Close(esc);

			GreyAlphaTarget = 0;
			// Sends the panel 100 px below the screen; clearing MouseDown stops any drag in
			// progress.
			PosDestination.Y = Game.Size.Y + 100;

			Closing = true;
			MouseDown = false;
			ButtonCloseTargetY = -100;
		}

		public override void OnFunction(int id, int joystickID = -1, object[] args = null)
		{
			base.OnFunction(id, joystickID, args);

			// Id 1 is the function given to the close button through AddButton.
			if (id == 1) Close();
		}

		private void OnControlPromptVisibleChange(object obj, EventArgs e)
		{
			ButtonClose.Enabled = !ControlPrompt.Visible;
			ButtonClose.Visible = ButtonClose.Enabled;
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			// Without XInput enabled RightStickPos stays 0, so the stick never scrolls.
			if (Game.Config.XInputDotNetEnabled)
				RightStickPos = XInputDotNetPure.GamePad.GetState((XInputDotNetPure.PlayerIndex)MainPlayerJoystickID, XInputDotNetPure.GamePadDeadZone.Circular).ThumbSticks.Right.Y;

			// Dead zone of ±0.4 and a speed of 400 px per second; pushing up gives a positive
			// amount, which moves the panel down.
			if (RightStickPos > 0.4f)
				Scroll(400 * dt);
			else if (RightStickPos < -0.4f)
				Scroll(-(400 * dt));

			if (Grey.FillColor.A != GreyAlphaTarget)
				Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8 * dt, true, 1, false));

			if (Menu.Position != PosDestination)
				Menu.Y = Utils.LinearInterpolate(Menu.Y, PosDestination.Y, 10 * dt);

			if (ButtonClose.Y != ButtonCloseTargetY)
			{
				ButtonClose.Y = Utils.LinearInterpolate(ButtonClose.Y, ButtonCloseTargetY, 15 * dt);
				ControlPrompt.Y = ButtonClose.Y;
			}

			// The close destination is Size.Y+100, so easing passes this 20 px threshold before it
			// stops.
			if (Closing && Menu.Y > Game.Size.Y + 20)
				Parent.RemoveChild(this, false, true);
		}

		private void OnMouseWheelMoved(object sender, MouseWheelScrollEventArgs e)
		{
			if (!ComponentsEnabled || Closing)
				return;

			// Each wheel notch moves the panel 20 px.
			Scroll(e.Delta * 20);
		}

		public void Scroll(float amount)
		{
			if (Closing)
				return;

			// Clamps between 100 (resting top) and a lower bound that keeps the bottom piece 300
			// px above the screen's bottom edge; e.g. Size.Y 720 and BackBot.Y 1200 give a minimum
			// of -780.
			if (PosDestination.Y + amount <= -(BackBot.Y + 300 - Game.Size.Y))
				PosDestination.Y = -(BackBot.Y + 300 - Game.Size.Y);
			else if (PosDestination.Y + amount >= 100)
				PosDestination.Y = 100;
			else
				PosDestination.Y += amount;
		}

		protected override void OnMouseMoved(object sender, MouseMoveEventArgs e)
		{
			base.OnMouseMoved(sender, e);

			if (Closing)
				return;

			if (MouseDown)
			{
				// Scrolls by the pointer's vertical movement since the last event, so the panel
				// follows the drag.
				Scroll(Game.MousePos.Y - DragLastY);
				DragLastY = Game.MousePos.Y;
			}
		}

		protected virtual void OnMouseButtonPressed(object sender, MouseButtonEventArgs e = null)
		{
			if (Closing)
				return;

			// Takes the anchor only at the first press, so a second press during a drag doesn't
			// reset it.
			if (!MouseDown)
				DragLastY = Game.MousePos.Y;

			MouseDown = true;
		}

		protected virtual void OnMouseButtonReleased(object sender, MouseButtonEventArgs e = null)
		{
			MouseDown = false;
		}

		public void SetupContent()
		{
			Content = new DisplayObject();
			Content.Position = new Vector2f(50, 60);
			Menu.AddChild(Content, true, true);

			string path = AppDomain.CurrentDomain.BaseDirectory + "news.txt";

			// If the file is missing, the content stays empty and ActualHeight keeps its previous
			// value.
			if (!File.Exists(path))
				return;

			StreamReader file = File.OpenText(path);

			int listCount = 0;

			Vector2f posStart = new Vector2f(0, 0);
			int listLayer = 0;

			string line = file.ReadLine();
			// Reads simple tag markup line by line, stacking elements downward through posStart.Y.
			// Blank lines and lines that match no tag are skipped.
			while (line != null)
			{
				if (line.Equals(""))
				{
					line = file.ReadLine();
					continue;
				}

				// Any line containing "h1" anywhere is treated as a heading. It gets 12 px above,
				// an underline 4 px below the text bounds, and 40 px of advance.
				if (line.IndexOf("h1") != -1)
				{
					line = line.Replace("[h1]", "");
					line = line.Replace("[/h1]", "");

					posStart.Y += 12;

					TextOutlined t1 = new TextOutlined(line, Fonts.ComicBook, 30, 2, new Vector2f(0, 2));
					t1.Position = posStart;
					t1.Color = new Color(82, 156, 222);
					t1.OutlineColour = new Color(33, 32, 29);
					Content.AddChild(t1, true, true);

					float y = posStart.Y + (float)t1.GetLocalBounds().Height + 4;
					Line l = new Line(new Vector2f(0, y), new Vector2f(860, y), 3, new Color(33, 32, 29));
					Content.AddChild(l, true, true);

					posStart.Y += 40;
				}
				else if (line.IndexOf("[list]") == 0)
				{
					listLayer++;
				}
				else if (line.IndexOf("[*]") == 0)
				{
					line = line.Replace("[*]", "");

					float leftInc = 0;
					// Only depth 2 is indented by 40 px; deeper lists line up with depth 1.
					if (listLayer == 2)
						leftInc = 40;

					CircleShape bullet = new CircleShape(4);
					bullet.Origin = new Vector2f(bullet.Radius, bullet.Radius);
					bullet.FillColor = line.IndexOf("[b]") == 0 ? new Color(87, 85, 78) : new Color(117, 114, 105);
					bullet.Position = new Vector2f(leftInc + posStart.X + 10, posStart.Y + 12);
					Content.AddChild(bullet, true, true);

					// Bold tags become the ^1 and ^0 alt codes; a closing tag at the very end is
					// dropped instead, e.g. "[b]Fixed[/b] crash" gives "^1Fixed^0 crash", but
					// "[b]New[/b]" gives "^1New".
					line = line.Replace("[b]", "^1");
					if (line.IndexOf("[/b]") == line.Length - 4)
						line = line.Replace("[/b]", "");
					else
						line = line.Replace("[/b]", "^0");

					TextBox t2 = new TextBox(this, line, Fonts.ComicBook, 24, 0, 860 - leftInc, 0, false);
					t2.MaxLineLength = -1;
					t2.LimitToWidth = true;
					t2.WordWrapForEnglish = true;
					t2.AltCodes = true;
					t2.Position = new Vector2f(leftInc + posStart.X + 20, posStart.Y);
					t2.DefaultColour = new Color(117, 114, 105);
					Content.AddChild(t2, true, true);

					// Advances by the wrapped height plus a 6 px gap.
					posStart.Y += t2.ActualHeight + 6;
				}
				else if (line.IndexOf("[/list]") == 0)
				{
					listLayer--;

					// Only closing a top-level list counts toward the limit. The twentieth one
					// adds a footer and stops reading the file.
					if (listLayer == 0)
					{
						posStart.Y += 20;

						listCount++;
						if (listCount >= 20)
						{
							posStart.Y += 20;

							TextBox t3 = new TextBox(this, "see full patch notes on the forums", Fonts.ComicBook, 20, 0, 860, 0, false);
							t3.MaxLineLength = -1;
							t3.LimitToWidth = true;
							t3.WordWrapForEnglish = true;
							t3.AltCodes = true;
							t3.Position = new Vector2f(posStart.X + 20, posStart.Y);
							t3.DefaultColour = new Color(95, 95, 95);
							Content.AddChild(t3, true, true);

							posStart.Y += 60;
							break;
						}
					}
				}

				line = file.ReadLine();
			}

			// The total stacked height drives the background stretch in SetupGraphics.
			ActualHeight = posStart.Y;

			file.Close();
		}
	}
}
