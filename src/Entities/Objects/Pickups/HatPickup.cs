using System;
using System.Linq;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using Lidgren.Network;
using SFML.System;
using SFML.Graphics;
using SFML.Window;
using TALBETRA;
using TALBETRA.Levels;
using TALBETRA.UI;
namespace TALBETRA.Entities.Objects.Pickups
{
	internal class HatPickup : Pickup
	{
		public bool Facewear = false;
		private AnimatedSprite Glow;
		private byte GlowAlpha = 0;
		private byte GlowTargetAlpha = 0;
		private ItemInfoPopup InfoPopup;
		//---------------------------------------------------------------------
		/// <summary>
		/// Constructor for Pickup.
		/// </summary>
		/// <param name="Game"> Game Class </param>
		public HatPickup(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/hatsObject.xml"))
		{
			SpawnType = ObjectSpawnType.Pickup_Hat;
			Setup();
		}
		/// <summary>
		/// Constructor for HatPickup using the hat or facewear XML file.
		/// </summary>
		/// <param name="Game"> Game Class </param>
		/// <param name="facewear"> Is facewear </param>
		public HatPickup(Game Game, bool facewear = false) : base(Game, Graphics.GetAnimatedSpriteData(facewear ? "object/facewearObject.xml" : "object/hatsObject.xml"))
		{
			// The spawn type follows the facewear flag.
			SpawnType = facewear ? ObjectSpawnType.Pickup_Facewear : ObjectSpawnType.Pickup_Hat;
			Facewear = facewear;
			Setup();
		}
		/// <summary>
		/// Default settings that apply to all HatPickups.
		/// </summary>
		public void Setup()
		{
			// We don't want to activate on touch, as they are level objects, not items, the player will have
			// to press the interact button.
			ActivateOnPlayerTouch = false;
			ShowControlPrompt = true;
			ControlPromptOffset.Y = -80;
			// Hat collision box will be slightly lesser than hat object bounds.
			Collision_Base = new RectangleShape(new Vector2f(80, 60));
			Collision_Base.Origin = new Vector2f(40, 40);
			// Hats don't block player or projectiles.
			IgnoreEntityCollision = true;
			IgnoreProjectileCollision = true;
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Called when this GameObject has been added to the specified layer of the Level.
		/// </summary>
		public override void OnAdded()
		{
			base.OnAdded();
			// Frame defines the sprite.
			SetType(Model.CurrentFrame);
			// Add shadow to it.
			AddShadow(Game.Layer_Other);
			// Base defence objective is 30 seconds
			if (Game.Level.Mode == GameMode.BaseDefence)
				SetFadeTime(31);
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Called when removed, called even during completion.
		/// </summary>
		public override void OnRemoved()
		{
			base.OnRemoved();
			// If we have a popup, remove it
			if (InfoPopup != null)
			{
				// A popup still attached is released through its parent; a detached one is
				// deinitialised directly, so it is cleaned up in either state.
				if (InfoPopup.Parent != null)
					InfoPopup.Parent.RemoveChild(InfoPopup, false, true);
				else InfoPopup.Deinit();
				InfoPopup = null;
			}
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// This function is called for prompt activation.
		/// </summary>
		/// <param name="obj"> Object </param>
		public override void Activate(object obj = null)
		{
			// Activate on touch
			if (obj == null)
				base.Activate();
			else
			{
				// Set rupert hat
				if (obj is Rupert rupert)
				{
					// The current frame is the item id passed to the player.
					if (Facewear)
						rupert.ChangeFacewear(Model.CurrentFrame);
					else rupert.ChangeHat(Model.CurrentFrame);
					base.Activate(obj);
				}
			}
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Set the type of hat this object represents.
		/// </summary>
		/// <param name="type"> Type </param>
		public virtual void SetType(int type)
		{
			// Change image frame
			Model.GotoAndStop(type);
			// Scale accordingly
			AnimatedSprite model = Model.GetNode(Facewear ? "facewear" : "hat", true, 36);
			// ModelSize is taken from the hat or facewear node after the frame change, divided by
			// the texture scale, so it follows the chosen item.
			ModelSize = model.TransformedSize() / model.Data.TextureScale;
			if (Facewear && type == 30)
				Model.GetNode("facewear30").GotoAndStop(1);
			if (Glow == null)
			{
				// The glow is created once and reused; later calls only change its frame. Index 0
				// draws it behind the item, and it starts fully transparent.
				Glow = Graphics.GetAnimatedSprite(Game, Facewear ? "object/facewearGlow.xml" : "object/hatsGlow.xml", true, true);
				Glow.SetBaseColor(new Color(255, 255, 255, 0));
				// Add into the main thing with an index of 0
				Model.AddChildAt(Glow, 0);
			}
			Glow.GotoAndStop(type);
			// If buffs menu is enabled, show popups
			if (Game.Config.ShowHatInfoPopups)
			{
				// SetType can run again, for example from UnpackUpdateSpawn, so the popup for the
				// old type is released before its replacement is built.
				if (InfoPopup != null)
				{
					if (InfoPopup.Parent != null)
						InfoPopup.Parent.RemoveChild(InfoPopup, false, true);
					else InfoPopup.Deinit();
					InfoPopup = null;
				}
				// Set an info window
				InfoPopup = new ItemInfoPopup(Game, Facewear ? HubShop.Facewear[type - 1].Name : HubShop.Hats[type - 1].Name, Facewear ? HatBuffMenu.FacewearBuffs[type - 1] : HatBuffMenu.HatBuffs[type - 1], Position);
				// Adding then removing the popup leaves it initialised but detached; OnEnterRange
				// attaches it again when a player comes near.
				Game.Layer_Foreground.AddChild(InfoPopup, true, true);
				Game.Layer_Foreground.RemoveChild(InfoPopup, true, false);
			}
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Flip the model horizontally.
		/// </summary>
		public void FlipModel()
		{
			// Always -1, so this only mirrors the model and never restores it.
			Model.ScaleX = -1;
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Returns true if we are not the rupert's hat.
		/// </summary>
		/// <param name="obj"> Rupert </param>
		/// <returns></returns>
		public override bool CanBeUsed(Rupert obj)
		{
			// A pickup is usable only if it differs from what the player already wears in the same
			// slot, so the player can't swap an item for an identical one.
			return (Facewear && obj.CurrentFaceWear != Model.CurrentFrame) || (!Facewear && obj.CurrentHat != Model.CurrentFrame);
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// When a player enters range of this object.
		/// </summary>
		/// <param name="playerNo"> Player No </param>
		protected override void OnEnterRange(int playerNo)
		{
			// Call base method
			base.OnEnterRange(playerNo);
			// Glow
			GlowTargetAlpha = 255;
			// Active the info picture
			if (InfoPopup != null)
			{
				// The popup stays detached until a player first comes near.
				if (InfoPopup.Parent == null)
					Game.Layer_Foreground.AddChild(InfoPopup, true, true);
				InfoPopup.Show();
			}
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// When this object is out of range.
		/// </summary>
		protected override void OnExitRange()
		{
			// Call base method
			base.OnExitRange();
			// Glow
			GlowTargetAlpha = 0;
			// Deactivate the info picture
			if (InfoPopup != null)
			{
				InfoPopup.Hide();
			}
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Updates the Entity every frame.
		/// </summary>
		/// <param name="dt"> The deltatime value </param>
		public override void Update(float dt)
		{
			// Update physics
			base.Update(dt);
			// Update glow
			if (Glow != null)
			{
				if (GlowAlpha != GlowTargetAlpha)
				{
					// Each frame moves the alpha 15 * dt of the way toward the target. At dt =
					// 0.016 that is about 24% of the remaining gap, so the glow eases in and out
					// rather than snapping. The byte cast truncates, so a fade toward 255 may
					// settle a few steps short and keep interpolating.
					GlowAlpha = (byte)Utils.LinearInterpolate(GlowAlpha, GlowTargetAlpha, 15 * dt);
					Glow.SetBaseColor(new Color(255, 255, 255, GlowAlpha));
				}
			}
			// If we have an info popup, set the position to our current position
			if (InfoPopup != null && InfoPopup.Visible)
				InfoPopup.UpdatePosition(Position);
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Initialize the update-spawn packet
		/// </summary>
		/// <param name="buffer"> NetBuffer </param>
		public override void PackUpdateSpawn(NetBuffer buffer)
		{
			base.PackUpdateSpawn(buffer);
			// Must stay in the same order and byte width as the ReadByte in UnpackUpdateSpawn.
			buffer.Write((byte)Model.CurrentFrame);
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Initialize the update-spawn packet.
		/// </summary>
		/// <param name="buffer"> NetBuffer </param>
		public override void UnpackUpdateSpawn(NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);
			// Read as one byte, matching PackUpdateSpawn, so frame numbers above 255 do not
			// survive the round trip. An out-of-range type from the wire is ignored and the pickup
			// keeps its current frame.
			int type = buffer.ReadByte();
			if (IsKnownType(type))
				SetType(type);
		}
		//---------------------------------------------------------------------
		/// <summary>
		/// Returns true if the type refers to an existing hat or facewear entry.
		/// </summary>
		/// <param name="type"> Type </param>
		private bool IsKnownType(int type)
		{
			// Types start at 1. Both lists must hold the entry, since SetType reads the name and
			// the buffs.
			if (type < 1)
				return false;
			if (Facewear)
				return type <= HubShop.Facewear.Count() && type <= HatBuffMenu.FacewearBuffs.Count();
			return type <= HubShop.Hats.Count() && type <= HatBuffMenu.HatBuffs.Count();
		}
	}
}
