/*
 * Shows a gravestone on the overworld map that, on the server, starts an encounter when the local
 * player's character comes within 30 units. Triggering calls Despawn, which flags removal locally
 * and sends object event 0 so receivers flag it too. While removing, Update shrinks the scale
 * until it reaches 0.05, then detaches and deinitialises the object. Each animation frame event
 * also throws a burst of dirt particles at its position.
 */
using Lidgren.Network;
using System;
using TALBETRA.Levels;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using SFML.System;
using SFML.Graphics;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects
{
    class GravestoneIcon : CollisionEntity
    {
        public int Icon = 1;
        bool Removing = false;

        public GravestoneIcon(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/map/gravestone.xml"))
		{
            SpawnType = ObjectSpawnType.Object_GravestoneIcon;
            Model.Looping = false;
            Model.UnnestedAdvFrameEvents = true;
		}

		public override void Init()
		{
			base.Init();
            IgnoreEntityCollision = true;
            SyncOverNetwork();
		}

		public override void Update(float dt)
		{
			base.Update(dt);
			if (Removing)
			{
                SetScale(Utils.LinearInterpolate(ScaleX, 0, 6 * dt, true, 0.005f));
                // Removal completes only once the icon has a parent; at 0.05 or below it is
                // detached and Deinit runs.
                if (ScaleX <= 0.05f && Parent != null)
                {
                    Parent.RemoveChild(this);
                    Deinit();
                }
            }
			else
			{
                // Grows back toward full scale whenever it differs from 1.
                if (ScaleX != 1.0f)
                    SetScale(Utils.LinearInterpolate(ScaleX, 1, 8 * dt, true, 0.005f));

                // Encounters
                if (Game.IsServer 
                    && Game.Player.Character != null 
                && !((Game.OverworldLevel as OverMap).EnteringEncounter) 
                    && Utils.Distance(Game.Player.Character.Position, Position) <= 30f)
                {
                    (Game.OverworldLevel as OverMap).Encounter(15, 1, Position);
                    // Setting Removing through Despawn moves later frames into the shrinking
                    // branch, so the encounter check cannot fire again.
                    Despawn();
                }
            }
		}

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);
            Particle.Explosion(Position, 2.0f, Game.Layer_Objects, Game, Game.GetLevelDirt(), Y
                , new MinMax(-24, 18), new MinMax(-500, -150), new MinMax(-240, 240), 500, true, true);
        }

		public void Despawn()
		{
            Removing = true;
            NetworkObjectEvent(0);
		}

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            // Positions travel as 16-bit integers, so fractions are dropped.
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            SetPosition((float)buffer.ReadInt16(), (float)buffer.ReadInt16());
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
		{
			base.OnNetworkObjectEvent(eventID, args);
			switch (eventID)
			{
				case 0:
					Removing = true;
					break;
			}
		}
	}
}
