/*
 * Shows a weapon pickup as a powerup model whose "anim" node holds a weapon sprite with a glow
 * child, both set to the frame given by the weapon type. SetType drives this display and can
 * broadcast the type. Remote copies receive the type through network event 1 or through the spawn
 * packet. The glow fades in while a player is in range and fades out when they leave. If no type
 * is set before OnAdded, the model's current frame becomes the type.
 */
using System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Levels;
using SFML.Graphics;
using SFML.System;
using Lidgren.Network;

namespace TALBETRA.Entities.Objects.Pickups
{
	class WeaponPickup : Pickup
	{
		protected AnimatedSprite Obj;
		private AnimatedSprite Glow;
		private byte GlowTargetAlpha = 0;
		private byte GlowAlpha = 0;
		public int Type = 0;
		
		public WeaponPickup(Game Game, string obj) : base(Game, Graphics.GetAnimatedSpriteData("object/pickup/powerup.xml"))
		{
			Obj = Graphics.GetAnimatedSprite(Game, obj + ".xml", true, true);
			Obj.Y = 10;

			Glow = Graphics.GetAnimatedSprite(Game, obj + "Glow.xml", true, true);
			// The glow starts fully transparent, and Update raises its alpha only after
			// OnEnterRange sets a higher target.
			Glow.SetBaseColor(new Color(255, 255, 255, 0), true);
			Obj.AddChildAt(Glow, 0, true);
		}

		public WeaponPickup(Game Game, string obj, int type) : base(Game, Graphics.GetAnimatedSpriteData("object/pickup/powerup.xml"))
		{
			Obj = Graphics.GetAnimatedSprite(Game, obj + ".xml", true, true);
			Obj.Y = 10;

			Glow = Graphics.GetAnimatedSprite(Game, obj + "Glow.xml", true, true);
			Glow.SetBaseColor(new Color(255, 255, 255, 0), true);
			Obj.AddChildAt(Glow, 0, true);

			SetType(type);
		}

		public override void Init()
		{
			base.Init();
			ActivateOnPlayerTouch = false;
			ShowControlPrompt = true;

			Collision_Base = new RectangleShape(new Vector2f(80, 60));
			Collision_Base.Origin = new Vector2f(40, 40);

			IgnoreEntityCollision = true;
			IgnoreProjectileCollision = true;
		}
		
		public override void OnAdded()
		{
			base.OnAdded();
			
			// A type of zero or less means none was set, so the model's current frame is used as
			// the type.
			if (Type <= 0)
				SetType(Model.CurrentFrame);
		}
		
		public virtual void SetType(int type, bool sendNetworkEvent = false)
		{
			Type = type;
			Obj.GotoAndStop(Type);

			// Obj is attached only on the first call, so later calls change frames without
			// clearing the anim node again.
			if (Obj.Parent == null)
			{
				Model.GetNode("anim").Clear();
				Model.GetNode("anim").AddChild(Obj);

				// Scaling by the inverse cancels the model's texture scale; for example, a texture
				// scale of 2.0 gives Obj a scale of 0.5.
				if ((Model as AnimatedSprite).Data.TextureScale != 1.0f)
					Obj.SetScale(1.0f / (Model as AnimatedSprite).Data.TextureScale);
			}

			Model.GotoAndPlay(Utils.RandomInt(1, Model.TotalFrames));

			if (type == 12)
			{
				var t = Obj.GetNode("chainBoneSaw", false, 10);
				if (t?.GetNode("chain") != null)
					t.GetNode("chain").GotoAndStop(1);

				t = Obj.GetNode("chainBoneSaw", false, 10);
				if (t?.GetNode("chainBoneSawCenter") != null)
					t.GetNode("chainBoneSawCenter").GotoAndStop(1);
			}

			if (Glow != null)
				Glow.GotoAndStop(type);

			if (sendNetworkEvent)
				NetworkObjectEvent(1, (byte)Type);

			if (Game.Level.Mode == GameMode.BaseDefence)
				SetFadeTime(31);
		}
		
		protected override void OnEnterRange(int playerNo)
		{
			base.OnEnterRange(playerNo);
			GlowTargetAlpha = 255;
		}

		protected override void OnExitRange()
		{
			base.OnExitRange();
			GlowTargetAlpha = 0;
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			if (Glow != null && GlowAlpha != GlowTargetAlpha)
			{
				// Eases GlowAlpha toward its target by a factor of 15*dt each frame, and the tint
				// is rebuilt only while the two values differ.
				GlowAlpha = (byte)Utils.LinearInterpolate(GlowAlpha, GlowTargetAlpha, 15 * dt, true, 1.0f);
				Glow.SetBaseColor(new Color(255, 255, 255, GlowAlpha), true);
			}
		}

		public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
		{
			base.OnNetworkObjectEvent(eventID, args);

			if (eventID == 1)
				SetType(args.ReadByte());
		}

		public override void PackUpdateSpawn(NetBuffer buffer)
		{
			base.PackUpdateSpawn(buffer);
			// Type is written as one byte after the base fields, and UnpackUpdateSpawn reads it
			// back in the same order.
			buffer.Write((byte)Type);
		}

		public override void UnpackUpdateSpawn(NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);
			SetType(buffer.ReadByte());
		}
	}
}
