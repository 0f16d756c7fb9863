/*
 * Drives the wizard boss's green spell blast and its teleport, each optionally mirrored to peers
 * through network object events. ChargeSpellBlast creates the blast and starts the charge sound,
 * ReleaseSpellBlastGreen fires it, and FiredSpellBlast clears the charging state.
 */
using SFML.Window;
using SFML.Graphics;
using SFML.System;
using SFML.Audio;
using TALBETRA;
using TALBETRA.Weapons.Sidearms;

namespace TALBETRA.Entities.Characters
{
	partial class Wizard : Boss
	{
		public void ChargeSpellBlast(Vector2f pos, Vector2f spawnPos = new Vector2f(), bool syncOverNetwork = true)
		{
			if (syncOverNetwork)
			{
				// Only the sending side derives the spawn point from the arm node; a receiver
				// keeps the spawnPos it was passed. The result is made relative to the camera.
				spawnPos = Model.Anim.GetNode("armback").LocalToGlobal(Model.Anim.GetNode("armback").GetNode("projSpawnPos").Position) - Game.Camera.Position;
			}
			SpellBlastGreen = new SpellBlast(Game, this, spawnPos, pos, 0);
			Game.Layer_OtherAbove.AddChild(SpellBlastGreen, true, true);
			ChargingSpellBlastGreen = true;
			SpellChargeSound.Play();
            // The coordinates are sent as shorts, so fractions are dropped.
            if (syncOverNetwork)
                NetworkObjectEvent(NET_CHARGE_GREEN_BLAST, (short)pos.X, (short)pos.Y, (short)spawnPos.X, (short)spawnPos.Y);
		}

		public void ReleaseSpellBlastGreen(bool syncOverNetwork = true)
		{
			// SpellBlastGreen is assigned by ChargeSpellBlast, so that call must come first.
			SpellBlastGreen.Release();
            if (syncOverNetwork)
                NetworkObjectEvent(NET_RELEASE_GREEN_BLAST);
		}

		public void FiredSpellBlast()
		{
			ChargingSpellBlastGreen = false;
			SpellChargeSound?.Stop();
		}

		public void Teleport(bool syncOverNetwork = true)
		{
			Model.GotoAndStop(2);
			Model.Anim.FrameLength = 0.008333334f;
			Audio.PlaySound("misc/Poof.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera));
			Teleporting = 0;
			GasEmitterBack.Visible = false;
			GasEmitter.Visible = true;
			GasEmitterAlphaTarget = 0;
			foreach (GreenGas gg in GreenGasBits)
			{
				// The gas bits stop looping and take the model's new frame length.
				gg.Loop = false;
				gg.Model.Anim.FrameLength = Model.Anim.FrameLength;
			}
			HoldingFire = false;
			HandBlast.StopCharging(false);
            if (syncOverNetwork)
                NetworkObjectEvent(NET_TELEPORT);
		}
	}
}
