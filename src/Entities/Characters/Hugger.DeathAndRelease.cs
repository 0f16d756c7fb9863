/*
 * Runs a Hugger's death, its release from a Rupert it has latched onto, the loss of its antlers,
 * its walk, run and angry movement profiles, and its network sync. While latched (OnPlayer set),
 * death goes to the Rupert's OnHuggerDeath, which can cancel it; otherwise the base death runs.
 * The Angry setter goes through the Running setter and then raises the speed values again. Spawn
 * data and per-tick data are read back in the same order they are written. A HuggerNewTarget event
 * latches the Hugger onto a Rupert, hiding it and stopping it from moving.
 */
using System;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using Steamworks;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Levels;
using TALBETRA.Network;
using TALBETRA.Weapons;

namespace TALBETRA.Entities.Characters {
  internal partial class Hugger : Character {
    protected override void OnDeath(object sourceObject = null, uint damageType = 0) {
      // Antlers are removed before either branch, so even a cancelled death drops them.
      RemoveAntlers();

      if (OnPlayer != null) {
        // A false result puts health back to 1 and skips the base death, so the latched Hugger
        // survives.
        if (!((Rupert)OnPlayer).OnHuggerDeath()) {
          Health = 1;
        }
      }
      else {
        base.OnDeath(sourceObject, damageType);

        // Frame 8 is the frame OnPushedOff sets on a kill; here it is replaced with frame 6.
        if (Model.CurrentFrame == 8) {
          Model.SetFrame(6);
        }

        Audio.PlaySound("voice/hugger/grunt2.ogg", Audio.SoundType.Enemy, volume: Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.3f);

        UpdateNodes();
      }
    }

    public void OnPushedOff(bool killed = false) {
      if (killed) {
        // The killer is saved before OnPlayer is cleared, so the base death still receives the
        // Rupert that pushed it off.
        Entity killer = OnPlayer;
        OnPlayer = null;

        Model.SetFrame(8);
        RemoveAntlers();

        UpdateNodes();

        Visible = true;

        Health = 0;

        base.OnDeath(killer);
        
        StartCorpseDisapearDelay(true);
      }
      else {
        Model.SetFrame(3);

        UpdateNodes();

        OnPlayer = null;

        // Restores a 100x145 body with its origin near the bottom centre, replacing the 160x155
        // body set when latching.
        Collision_Body = new RectangleShape(new Vector2f(100, 145)) { Origin = new Vector2f(50, 140) };

        Visible = true;
        CanMove = true;
        CanBeKnockedBack = true;

        if (AI != null) ((HuggerAI)AI).SetRandomWayPoint();
      }
    }

    private void RemoveAntlers() {
      // This guard means only the first call does anything, so the hat pickup spawns once.
      if (!Antlers) return;
      Antlers = false;

      // Only the server spawns the hat pickup particle.
      if (Game.IsServer) {
        Particle.SpawnParticle(new Vector2f(X, Y + 1), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Hat, Y, new MinMax(0, 120), new MinMax(-1200, -400), new MinMax(-400, 400));
      }

      for (int i = 0; i < Game.Players.Count; i++) {
        // Players that are null or have no hat unlocks are skipped; every other player gets unlock
        // 24.
        if (Game.Players[i] == null || Game.Players[i].SaveData?.HatUnlocks == null) continue;
        Game.Players[i].SaveData.HatUnlocks[24] = true;
      }

      if (TALBETRA.Game.SteamworksEnabled) {
        SteamUserStats.SetAchievement("XMAS_ANTLERS");
        SteamUserStats.StoreStats();
      }
    }

    public bool Running {
      get { return _Running; }
      set {
        _Running = value;

        // Running turns off level and entity collision and lets the AI always see, so the Hugger
        // charges straight at its target.
        if (Running) {
          SpeedMax = 600;
          Acc = 8000;
          Friction = 8000;
          IgnoreEntityCollision = true;
          IgnoreLevelCollision = true;

          if (AI != null) {
            AI.CanTargetBlocks = false;
            AI.CanAlwaysSee = true;

            // A block target is dropped and replaced with the closest player, since running
            // Huggers cannot target blocks.
            if (AI.Target is Block) {
              AI.SetTarget(null);
              AI.LookAtTarget = null;

              AI.TargetClosestPlayer(false);
            }

            AI.RemoveWaypoints(false);
            AI.Range = new Vector2f(0, 0);
            AI.RangeIncludesColBox = false;
            AI.WaypointRange = new Vector2f(60, 60);
          }
        }
        else {
          SpeedMax = 300;
          Acc = 3000;
          Friction = 3000;
          IgnoreEntityCollision = false;
          IgnoreLevelCollision = false;

          if (AI != null) {
            AI.CanAlwaysSee = false;
            AI.CanTargetBlocks = true;
            AI.RemoveWaypoints(false);
            AI.Range = new Vector2f(60, 40);
            AI.RangeIncludesColBox = true;
            AI.WaypointRange = new Vector2f(8, 8);
          }
        }
      }
    }

    public bool Angry {
      get { return _Angry; }
      set {
        // Because of this equality check, setting the same value again replays no roar and sets no
        // frame.
        if (_Angry == value) return;
        _Angry = value;

        if (Angry) {
          // Running is set first, and its SpeedMax of 600 is then raised to 1200.
          Running = true;
          SpeedMax = 1200;
          Acc = 8000;
          Friction = 8000;

          // The Hugger is frozen in place while the roar frame is shown.
          CanMove = false;
          Velocity = new Vector2f(0, 0);
          Model.SetFrame(7);
          Audio.PlaySound("voice/hugger/roar.ogg", Audio.SoundType.Enemy, 25, volume: Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.15f);
        }
        else {
          Running = false;
        }
      }
    }

    public override void HitWall() {
      base.HitWall();

      // Hitting a wall triggers an attack only in BaseDefence mode and only when the target is a
      // BaseObject.
      if (AI != null && Game.Level.Mode == GameMode.BaseDefence && AI.Target is BaseObject) {
        Attack = true;
        AI.ForceAttackGapTimer(0.5f);
      }
    }

    public override void PackUpdateSpawn(NetBuffer buffer) {
      base.PackUpdateSpawn(buffer);

      // The write order must match UnpackUpdateSpawn: damage (read back as a UInt32), then
      // antlers, then angry.
      buffer.Write(Melee.Damage);
      buffer.Write(Antlers);
      buffer.Write(Angry);
    }

    public override void UnpackUpdateSpawn(NetBuffer buffer) {
      base.UnpackUpdateSpawn(buffer);

      Melee.Damage = buffer.ReadUInt32();
      Antlers = buffer.ReadBoolean();
      // Angry is set through its setter, so a client that receives true also roars and switches to
      // the running profile.
      Angry = buffer.ReadBoolean();
    }

    public override void PackUpdate(NetBuffer buffer) {
      base.PackUpdate(buffer);

      buffer.Write(Attack);
    }

    public override bool UnpackUpdate(NetBuffer buffer) {
      // If the base update rejects the buffer, Attack is not read.
      if (!base.UnpackUpdate(buffer)) return false;

      Attack = buffer.ReadBoolean();

      return true;
    }

    public override void OnNetworkObjectEvent(int eventID, NetBuffer args) {
      base.OnNetworkObjectEvent(eventID, args);

      switch (eventID) {
        case (int)ObjectEvent.HuggerGiveUp:
          if (OnPlayer != null) {
            ((Rupert)OnPlayer).OnHuggerGiveUp();
            // The Hugger faces the player and is placed 350 units ahead of them; a player at X
            // 1000 with ScaleX -1 puts it at X 650.
            ScaleX = -OnPlayer.ScaleX;

            Position = new Vector2f(OnPlayer.X + 350 * OnPlayer.ScaleX, OnPlayer.Y);
          }

          break;
        case (int)ObjectEvent.HuggerNewTarget:
          bool isPlayer = args.ReadBoolean();
          // The byte indexes Players or AISurvivors; an index out of range leaves the target null,
          // and only a Rupert target latches.
          int playerID = args.ReadByte();
          Entity target = null;
          if (isPlayer) {
            if (playerID < Game.Players.Count) target = Game.Players[playerID]?.Character;
          }
          else if (playerID < Game.AISurvivors.Count) {
            target = Game.AISurvivors[playerID];
          }
          
          if (target is Rupert && OnPlayer != target) {
            OnPlayer = target;

            CanMove = false;
            Visible = false;
            // A larger 160x155 body is used while latched.
            Collision_Body = new RectangleShape(new Vector2f(160, 155)) { Origin = new Vector2f(80, 150) };
            Model.SetFrame(1);
            UpdateNodes();
            StopMoving();
            CanBeKnockedBack = false;
            DamageCount = 0;

            float vol = Audio.VolumeScaleBasedOnPos(X, Game.Camera);
            Audio.PlaySound("weapons/melee/sfx_melee_hit_1.ogg", Audio.SoundType.Auto, volume: vol);
            Audio.PlaySound("weapons/melee/sfx_melee_hit_2.ogg", Audio.SoundType.Auto, volume: vol);

            ((Rupert)OnPlayer).HuggerPounce(this);
          }
        break;
        case (int)ObjectEvent.HuggerUnangry:
          // Going through the setter restores the normal, non-running profile.
          Angry = false;
          break;
      }
    }
  }
}
