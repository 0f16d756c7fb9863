/*
 * A speech bubble entity draws a white rectangle and a downward triangle behind a centred text
 * box, then opens by growing its vertical scale from zero. Each update it can track an entity's
 * screen position, clamp itself inside the game window and, once fading, lower its alpha until it
 * removes itself from its parent. Init registers it for updates, and Deinit unregisters it and
 * disposes the display timer. The timer's Elapsed handler only sets the fading flag, and Update
 * does the actual fade.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Timers;
using TALBETRA.Entities;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	class ChatBubble : Entity
	{

		private const float BUBBLE_PADDING = 10f;
		public Entity FollowEntity;
		public float OffsetY = 0f;

		/// <summary>
		/// Update eases OffsetY toward this value, so setting it moves the bubble smoothly instead
		/// of jumping.
		/// </summary>
		public float OffsetYTarget = 0f;
		/// <summary>
		/// Keeps the constructor's offset so the clamps in Update can measure how far the bubble
		/// has been raised above it.
		/// </summary>
		private float OffsetYDefault = 0f;

		public Timer DisplayTimer = null;

		public byte FadeSpeed = 6;
		private bool Fading = false;
		private const int LINE_MAX_LENGTH = 20;
		private byte Alpha = 180;

		private TextBox Message;
		private RectangleShape Bubble;
		private ConvexShape Triangle;
		
		private float TriangleSize = 0f;

		private float TargetScale = 1f;
		/// <summary>
		/// Counts the triangle's tip below the rectangle, so the height reaches down to where the
		/// bubble points.
		/// </summary>
		public override float Height {
			get { return Bubble.Size.Y + TriangleSize; }
			set { }
		}

		public ChatBubble(Game game, string message = "", Entity followEntity = null, float offsetY = 50, double displayTime = 0) : base(game, null, true)
		{
			FollowEntity = followEntity;

			OffsetY = offsetY;
			OffsetYDefault = offsetY;
			OffsetYTarget = offsetY;

			Message = new TextBox(Game.HUD, message, Fonts.Default, 40);
			Message.UseBestFitFonts = true;
			Message.MaxLineLength = -1;
			Message.LimitToWidth = true;
			Message.LimitToWidthFlexible = true;
			Message.CenterLines = true;
			Message.AllowCodes = false;
			Message.UpdateText(true);
			Message.SetAlpha(Alpha, true);


			Message.DefaultColour = new Color(0, 0, 0, (byte)Alpha);
			FloatRect messageBounds = new FloatRect(
				Message.X,
				Message.Y,
				Message.ActualWidth, 
				Message.ActualHeight
			);
			Message.Origin = new Vector2f(0, (messageBounds.Top / 2) + 3);

			// Shifts the text left by half the box's unused width so the visible text starts at
			// zero, inside the padded rectangle.
			Message.X = -((Message.Width - Message.ActualWidth) / 2);

			this.Bubble = new RectangleShape(new Vector2f(messageBounds.Width + (BUBBLE_PADDING * 2), messageBounds.Height + (BUBBLE_PADDING * 2)));
			this.Bubble.Position = new Vector2f(-BUBBLE_PADDING, -BUBBLE_PADDING);
			this.Bubble.FillColor = new Color(255, 255, 255, (byte)Alpha);

			this.Triangle = new ConvexShape(3);
			this.Triangle.FillColor = new Color(255, 255, 255, (byte)Alpha);


			// Half of the smaller of 40 and the bubble width. For example, a 30-wide bubble gives
			// 15 and a 100-wide one gives 20.
			TriangleSize = Math.Min(BUBBLE_PADDING * 4, this.Bubble.Size.X) / 2f;
			this.Triangle.SetPoint(0, new Vector2f(messageBounds.Width / 2, messageBounds.Height + BUBBLE_PADDING + TriangleSize));
			this.Triangle.SetPoint(1, new Vector2f(messageBounds.Width / 2 + TriangleSize, messageBounds.Height + BUBBLE_PADDING));
			this.Triangle.SetPoint(2, new Vector2f(messageBounds.Width / 2 - TriangleSize, messageBounds.Height + BUBBLE_PADDING));
			

			AddChild(this.Bubble);
			AddChild(this.Triangle);
			AddChild(Message);

			// Puts Position at the bottom centre of the text, which is the point the follow and
			// clamp code in Update works with.
			this.Origin = new Vector2f(messageBounds.Width / 2, messageBounds.Height);
			// The bubble starts flat, and Update grows ScaleY toward TargetScale so it opens over
			// several frames.
			ScaleY = 0;

			// A display time of -1 creates no timer, so the bubble stays until Fade is called.
			if (displayTime != -1)
			{
				if (displayTime == 0)
					displayTime = 2000 + (message.Length * 100);
				DisplayTimer = new Timer(displayTime);
				DisplayTimer.AutoReset = false;
				DisplayTimer.Elapsed += OnDisplayEnd;
				DisplayTimer.Start();
			}
		}

		public override void Init() => Game.AddToUpdateList(this);

		public override void Deinit()
		{
			Game.RemoveFromUpdateList(this);
			if (DisplayTimer != null)
			{
				DisplayTimer.Stop();
				DisplayTimer.Dispose();
				DisplayTimer = null;
			}
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			if (ScaleY != TargetScale)
				ScaleY = Utils.LinearInterpolate(ScaleY, TargetScale, 10f * 1.8f * dt, roundRange: 0.01f);

			if (Fading)
			{
				Alpha = (byte)Utils.LinearInterpolate(Alpha, 0f, FadeSpeed * dt);
				Message.SetAlpha(Alpha, true);
				this.Bubble.FillColor = new Color(Bubble.FillColor.R, Bubble.FillColor.G, Bubble.FillColor.B, Alpha);
				this.Triangle.FillColor = new Color(Triangle.FillColor.R, Triangle.FillColor.G, Triangle.FillColor.B, Alpha);

				// Alpha is a byte, so this only matches zero. The early return skips positioning
				// for a bubble that has just been removed.
				if (Alpha <= 0)
				{
					Parent.RemoveChild(this);
					return;
				}
			}

			if (OffsetY != OffsetYTarget)
			{
				OffsetY = Utils.LinearInterpolate(OffsetY, OffsetYTarget, 10f * dt);
			}	

			if (FollowEntity != null)
			{ 

				// Converts the entity's position to screen space with the camera zoom and offsets,
				// and also lifts the bubble by the collision body height when the entity has one.
				Position = new Vector2f(
					FollowEntity.X * Game.Camera.Zoom + Game.Stage.X,
					((FollowEntity.Y + FollowEntity.Model.Y) * Game.Camera.Zoom) - (FollowEntity is CollisionEntity ? ((CollisionEntity)FollowEntity).Collision_Body.Size.Y : 0) - OffsetY + Game.Camera.Y
				);
			}


			// Keeps the centred bubble inside the window. With an 800-wide window and a 200-wide
			// bubble, an X of 750 becomes 700.
			if (Position.X + (Bubble.Size.X / 2) > Game.Size.X)
			{
				Position = new Vector2f(Game.Size.X - (Bubble.Size.X / 2), Position.Y);
			}
			else if (Position.X - (Bubble.Size.X / 2) < 0)
			{
				
				Position = new Vector2f(Bubble.Size.X / 2, Position.Y);
				
			}

			// The bottom clamp adds any offset above the default. The top clamp only applies while
			// the bubble has not been raised.
			if (Position.Y + BUBBLE_PADDING + this.TriangleSize + (this.OffsetY - this.OffsetYDefault) > Game.Size.Y)
				Position = new Vector2f(Position.X,
					Game.Size.Y - BUBBLE_PADDING - this.TriangleSize - (this.OffsetY - this.OffsetYDefault));
			else if (this.OffsetY <= this.OffsetYDefault && Position.Y - Bubble.Size.Y + BUBBLE_PADDING < 0)
				Position = new Vector2f(Position.X, Bubble.Size.Y - BUBBLE_PADDING);
			


			// When clamping has moved the bubble off the entity, the triangle slides by that
			// difference, limited to half the bubble width either way, so it still points at the
			// entity.
			if (FollowEntity != null && Position.X != FollowEntity.X * Game.Camera.Zoom + Game.Stage.X)
				Triangle.Position =
					new Vector2f(
						Math.Max(
							Math.Min((FollowEntity.X * Game.Camera.Zoom + Game.Stage.X) - Position.X, Bubble.Size.X / 2), -(Bubble.Size.X / 2)),
						0
					);
				
		}

		private void OnDisplayEnd(object source = null, ElapsedEventArgs e = null) => Fade();

		public void Fade()
		{
			if (Parent != null)
				Fading = true;
		}

		/// <summary>
		/// Sets alpha back to 180, the starting value, on the text, the rectangle and the triangle.
		/// </summary>
		public void StopFading()
		{
			Fading = false;
			this.Alpha = 180;
			Message.SetAlpha(Alpha, true);
			this.Bubble.FillColor = new Color(this.Bubble.FillColor.R, this.Bubble.FillColor.G, this.Bubble.FillColor.B, Alpha);
			this.Triangle.FillColor = new Color(this.Triangle.FillColor.R, this.Triangle.FillColor.G, this.Triangle.FillColor.B, Alpha);
		}
	}
}
