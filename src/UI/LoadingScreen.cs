using System;

using SFML.System;
using SFML.Window;
using SFML.Graphics;

using TALBETRA.UI.Components;
using TALBETRA.Display;

namespace TALBETRA.UI
{
	// Loading screen
	class LoadingScreen : UserInterface
	{
		public RectangleShape Grey;
		private byte GreyAlphaTarget = 255;
		
		private AnimatedSprite LoadingIcon;
		private byte LoadingAlphaTarget = 255;
		
		private TextOutlined Message;
		private byte MessageAlphaTarget = 255;

		public event EventHandler FadeEnd;

		public bool CalledFadeEnd = false;

		public LoadingScreen(Game game, bool fadeIn = true, byte alpha = 255, string msg = "") : base(game)
		{
			// Grey
			Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
			// When not fading in, the grey already matches its target, so Update never runs the
			// fade and FadeEnd never fires.
			Grey.FillColor = new Color(0, 0, 0, (byte)(fadeIn ? 0 : alpha));
			AddChild(Grey, true, true);

			GreyAlphaTarget = alpha;
			
			// Loading icon
			LoadingIcon = Graphics.GetAnimatedSprite(Game, "gui/menu/loadingIcon.xml", true, true);
			// The icon always starts invisible and fades in, whatever fadeIn says.
			LoadingIcon.SetColor(new Color(255, 255, 255, 0));
			LoadingIcon.SetScale(0.5f);
			// The icon is anchored to the bottom-right corner using its scaled size, so SetScale
			// must come first.
			LoadingIcon.Position = new Vector2f(Game.Size.X - LoadingIcon.Width * LoadingIcon.Scale.X + 4, Game.Size.Y - LoadingIcon.Height * LoadingIcon.Scale.Y + 14);
			AddChild(LoadingIcon, true, true);

			LoadingAlphaTarget = 255;
			
			// Message
			SetMessage(msg, fadeIn);
		}
		
		// Close loading screen
		public void Close()
		{
			GreyAlphaTarget = 0;
			LoadingAlphaTarget = 0;
			MessageAlphaTarget = 0;
		}
		
		// Open loading screen
		public void Open(bool fadeIn, byte alpha = 255)
		{
			// fadeIn is not used here, and CalledFadeEnd is not reset, so reopening fires FadeEnd
			// only after ClearEvents.
			GreyAlphaTarget = alpha;
			LoadingAlphaTarget = 255;
			MessageAlphaTarget = 255;
		}
		
		// Update
		public override void Update(float dt)
		{
			// Remove if fading is complete and grey alpha target is 0
			if (Grey == null || (GreyAlphaTarget == 0 && Grey.FillColor.A == 0))
			{
				// The screen removes itself and clears the game's reference only after the grey
				// has fully faded out to zero.
				Parent?.RemoveChild(this);
				Game.LoadingScreen = null;
			}
			else
			{
				// Update childs first
				base.Update(dt);

				// Update grey
				if (Grey.FillColor.A != GreyAlphaTarget)
				{
					// Fading in uses rate 12 and fading out rate 8, both scaled by dt. Whole steps
					// (floating false), so the byte alpha reaches its target and FadeEnd fires.
					Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, (GreyAlphaTarget == 0 ? 8 : 12) * dt, true, 1f, false));

					// CalledFadeEnd makes FadeEnd fire once per ClearEvents cycle.
					if (!CalledFadeEnd && Grey.FillColor.A == GreyAlphaTarget)
					{
						CalledFadeEnd = true;
						FadeEnd?.Invoke(this, EventArgs.Empty);
					}
				}

				// Update icon
				if (LoadingIcon != null)
				{
					LoadingIcon.Rotate(240 * dt);

					if (LoadingIcon.GetColor().A != LoadingAlphaTarget)
						LoadingIcon.SetColor(new Color(255, 255, 255, (byte)Utils.LinearInterpolate(LoadingIcon.GetColor().A, LoadingAlphaTarget, (LoadingAlphaTarget == 0 ? 9 : 2) * dt)));
				}

				// Update message
				if (Message != null && Message.Color.A != MessageAlphaTarget)
					Message.SetAlpha((byte)Utils.LinearInterpolate(Message.Color.A, MessageAlphaTarget, (MessageAlphaTarget == 0 ? 12 : 8) * dt));
			}
		}

		// Check if grey is max opacity
		public bool FullyOpen()
		{
			// This is true only at alpha 255, so a screen opened with a lower alpha never reports
			// fully open.
			return Grey.FillColor.A == 255;
		}
		
		// Clear events
		public void ClearEvents()
		{
			CalledFadeEnd = false;

			if (FadeEnd != null)
			{
				// The invocation list is a snapshot, so handlers can be removed while looping over
				// it.
				foreach (Delegate d in FadeEnd.GetInvocationList())
					 FadeEnd -= (EventHandler)d; 
			}
		}
		
		// Set message
		public void SetMessage(string msg, bool fadeIn = true)
		{
			// Don't update if message is blank
			if (msg == "")
				return;
			
			// Create or update message
			if (Message == null)
			{
				// Message is created on the first non-empty text, so Update must allow it to be
				// null.
				Message = new TextOutlined(msg, Fonts.Default, 50, 2, new Vector2f(0, 2));
				AddChild(Message, true, true);
			}
			else
				Message.DisplayedString = msg;

			var bounds = Message.GetLocalBounds();

			// Update position
			if (msg == Language.UI_LOADING)
			{
				// The loading text sits to the left of the icon and is centred on the icon's Y.
				Message.Position = new Vector2f((Game.Size.X - 100u) - bounds.Width, LoadingIcon.Y - bounds.Height / 2.0f);
				Message.Color = new Color(112, 103, 82);
			}
			else
			{
				Message.Position = new Vector2f((Game.Size.X - bounds.Width) / 2, (Game.Size.Y - bounds.Height) / 2);
				Message.Color = Color.White;
			}

			// Reset alpha's
			if (fadeIn)
				Message.SetAlpha(0);
		}
	}
}
