using System;
using SFML.System;

using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.UI;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;

using Lidgren.Network;

namespace TALBETRA.Entities.Objects.Pickups
{
	class Pickup : Interactable
	{
		public float ShadowY = 0f; //Where shadow should visually go on the Y axis, because Util.lerp
		private float GroundY = 0f;
		private float ActualX = 0f;
		private Shadow Shadow = null; //Keep track of shadow
		
		private const int NET_FADE = 2; //Network object event to fade out pickup
		
		protected bool ActivateOnPlayerTouch = true; //Will activate on local player touch
		protected bool ClientSide = false; //If true, not synced over network, handled locally
		protected bool ClientCanActivate = false; //If true, clients are allowed to activate this pickup locally too (they will send the server an activate request)
		
		protected Vector2f ModelSize = new Vector2f(); //Used for shadow stuff only
		public float CollisionDistance = 25f;
		
		public Vector2f RemotePosition = new Vector2f();
		private Vector2f LastPosition = new Vector2f(); //Pack pos to network only if changed
		
		private bool FadeOverTime = false;
		private float FadeTimer = 0f;
		private float FadeAlpha = 255f;
		
		private bool SentNetFadeMsg = false; //Only for server, so it only sends NET_FADE event 1 time
		
		public Pickup(Game game, object model = null) : base(game, model)
		{
			ReinteractTimeGap = 0f;
			
			IgnoreEntityCollision = true;
		}
		
		public override void Init()
		{
			base.Init();
			
			// Each copy removes itself on the pickup's own events (use, fade), so no despawn is
			// sent: it would reach the clients before the use and drop it.
			if (!ClientSide) SyncOverNetwork(-1, true, false);
		}
		
		public override void OnRemoved()
		{
			base.OnRemoved();
			RemoveShadow();
		}
		
		public override void Update(float dt)
		{
			base.Update(dt);
			
			//Update shadow always
			UpdateShadow(dt);
			
			//Don't process below stuff while on particle
			if (Parent is Particle) return;
			
			// RemotePosition.X of zero is treated as "nothing received yet", so a pickup really at
			// X zero is never eased.
			if (Game.Multiplayer && Game.ClientNo != BelongsToClient && RemotePosition.X != 0)
			{
				Vector2f v = RemotePosition - Position;
				// Eases about 5x the gap per second; gaps under half a unit or forward jumps of 50
				// or more snap instead, but large negative gaps still ease.
				if (Math.Abs(v.X) <= 0.5f || v.X >= 50) X = RemotePosition.X;
				else X += (v.X * dt * 5);
				
				if (Math.Abs(v.Y) <= 0.5f || v.Y >= 50) Y = RemotePosition.Y;
				else Y += (v.Y * dt * 5);
			}
			
			if (FadeOverTime) //Fade pickup, meant to only be called for server
			{
				if (FadeTimer > 0) FadeTimer -= dt;
				// Sent once when 1.1s remain, slightly before the local fade starts at 1s, so
				// clients run their own one-second fade in step.
				if (Game.Multiplayer && Game.IsLevelHost && !SentNetFadeMsg && FadeTimer <= 1.1f) //Send message to clients it will disappear
				{
					NetworkObjectEvent(NET_FADE);
					SentNetFadeMsg = true;
				}
				
				if (FadeTimer <= 1)
				{
					// FadeTimer runs 1 to 0 here, so 0.5s left gives alpha 127 and shadow alpha
					// 30.
					FadeAlpha = 255 * FadeTimer; //Just linear roll 1 to 0 basically	
					Model.SetAlpha((byte)FadeAlpha);
					
					if (Shadow != null) Shadow.Alpha = (byte)((float)60 * FadeTimer);
				}
				
				if (FadeTimer <= 0)
				{
					FadeTimer = 0f;
					//Just remove from parent
					if (Parent != null) Parent.RemoveChild(this);
					// Return so a removed pickup cannot also activate this frame.
					return;
				}
			}
			
			//Don't operate on server if this is not server - handled over network
			if (!Game.IsServer && !ClientSide && !ClientCanActivate) return;
			
			//Don't process pick-up stuff if not touch
			if (!ActivateOnPlayerTouch) return;
			
			//Find nearby player
			for (int i = 0; i < Game.Players.Count; i++)
			{
				if (Game.Players[i]?.Character == null) continue;
				else if (ClientSide && !Game.LocalMultiplayer && i != Game.ClientNo) continue;
				if (Utils.Distance(Game.Players[i].Character.Position, Position) <= CollisionDistance)
				{
					Activate(Game.Players[i].Character); //Call virtual method
					return;
				}
			}
		}
		
		public override void Activate(object obj = null)
		{
			base.Activate(obj);
			if (Parent == null) return;
			
			// A pickup riding a particle is removed with that particle.
			if (Parent is Particle && Parent.Parent != null) Parent.Parent.RemoveChild(Parent);
			else Parent.RemoveChild(this);
		}
		
		protected virtual void MessagePopup(string msg, Vector2f offset = new Vector2f())
		{
			MessageFade mf = new MessageFade(Game, msg, 35, Position + offset);
			Game.Layer_OtherAbove.AddChild(mf);
		}
		
		//Turn on pickup fade, will have TIME, then only be visible starting from ZERO
		public void SetFadeTime(float time)
		{
			FadeOverTime = true;
			
			// Only restore full visibility when leaving the visible fade window; a new time below
			// 1 continues from the current alpha.
			if (FadeTimer < 1 && time >= 1) //reset to 100% visible
			{
				Model.SetAlpha(255);
				if (Shadow != null) Shadow.Alpha = 60;
			}
			
			FadeTimer = time;
		}
		
		private void UpdateShadow(float dt = 0)
		{
			if (Shadow == null) return;
			
			float scale = 1f;
			if (Parent is Particle)
			{
				GroundY = (Parent as Particle).GroundY;
				// Shadow grows with height above the particle, e.g. Y of -500 gives scale 1.5,
				// capped at 1.9.
				scale = 1f + (Math.Min((Math.Abs(Y) / 1000), 0.9f));
				ActualX = Parent.X;
				// Shadow snaps to ground once it has reached it or the item is above the top edge;
				// otherwise it slides down from the item's first height.
				if (Parent.Y + Y < 0 || ShadowY == GroundY) ShadowY = GroundY;
				else
				{
					if (ShadowY == 0) ShadowY = Parent.Y + Y;
					ShadowY = Utils.LinearInterpolate(ShadowY, GroundY, 5f * dt, true);
				}
				
				Shadow.Alpha = (byte)Utils.LinearInterpolate(Shadow.Alpha, 60f, 12f * dt, true);
			}	
			else if (GroundY != Y || Shadow.Alpha != 60)
			{
				ShadowY = Y;
				GroundY = Y;
				ActualX = X;
				Shadow.Alpha = 60;
			}
			
			// A set ModelSize overrides the drawn size; the shadow is flattened to 40% of the
			// height.
			Vector2f scaling = ModelSize != new Vector2f() ? ModelSize : (Vector2f)Model.TransformedSize();
			Shadow.Update(new Vector2f(ActualX, ShadowY), scaling.X * scale, scaling.Y * 0.4f * scale);
		}
		
		public void AddShadow(DisplayObject layer)
		{
			Shadow = new Shadow();
			layer.AddChild(Shadow);
			// Starts hidden; UpdateShadow raises alpha to 60 on the next update.
			Shadow.Alpha = 0; //Will be turned on after
		}
		
		public void RemoveShadow()
		{
			if (Shadow == null) return;
			if (Shadow.Parent != null) Shadow.Parent.RemoveChild(Shadow);
			Shadow = null;
		}
		
		public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
		{
			base.OnNetworkObjectEvent(eventID, args);
			
			if (eventID == NET_FADE)
			{
				FadeOverTime = true;
				// Clients start a one-second fade from full alpha, not the host's remaining timer.
				FadeTimer = 1f;
			}
		}
		
		public override void PackUpdate(NetBuffer buffer)
		{
			base.PackUpdate(buffer);
			
			//Don't send pos if on particle
			bool cond = Parent is Particle || Position.Equals(LastPosition);
			
			buffer.Write(cond);
			if (cond) return;
			
			buffer.Write(Position.X);
			buffer.Write(Position.Y);
			LastPosition = Position;
		}
		
		public override bool UnpackUpdate(NetBuffer buffer)
		{
			if (!base.UnpackUpdate(buffer)) return false;
			// Must mirror PackUpdate: a true flag means no position follows, so nothing more may
			// be read from this buffer.
			if (buffer.ReadBoolean()) return true;
			
			RemotePosition = new Vector2f(buffer.ReadFloat(), buffer.ReadFloat());
			// Snap only when the pickup is placed but not riding a particle, and is unplaced (X is
			// zero) or 50 or more units off on either axis; smaller gaps are left for Update to
			// ease toward.
			if (Parent != null && !(Parent is Particle) && (Position.X == 0 || Math.Abs(RemotePosition.X - Position.X) >= 50 || Math.Abs(RemotePosition.Y - Position.Y) >= 50)) Position = RemotePosition; 
			return true;
		}
	}
}
