/*
 * Runs the Fisherman boss's fighting, from his attacks to the finisher that ends him.
 * AnimationUpdate drives it frame by frame. On the host it throws the fish at the throw frame,
 * pushes players away during the blow and hits them during the enraged swing, then hands control
 * back to the AI through EndAttack when each animation ends. Damage keeps a blow from killing him
 * outright and calls Enrage on the server once he is at half health. Enrage and ThrowFish send
 * network events, and clients replay them with syncOverNetwork false. When he is beaten, OnDeath
 * and the death frames play out the finisher, hand the player back and grant the rewards.
 */
using System;
using System.Collections.Generic;
using SFML.Audio;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Levels;
using TALBETRA.Weapons.Enemy;

namespace TALBETRA.Entities.Characters
{
    internal partial class Fisherman : Boss
    {
        /// <summary>
        /// Starts the blow attack by locking movement and showing the blow frame, then clears the
        /// per-blow state that AnimationUpdate fills while the blow plays.
        /// </summary>
        public void Blow(Entity target = null)
        {
            Attacking = true;
            CanMove = false;

            // A fresh list for each blow, so every player can be pushed once per blow and not once
            // per frame.
            HitEntities = new List<PhysicalEntity>();

            // AnimationUpdate sets this when it pushes a player, and at the blow's end it picks
            // between the laugh and the walk.
            BlewBackPlayer = false;

            if (AI != null && target != null)
            {
                // A target the AI already holds is kept, but he still turns to face the one given
                // here.
                if (AI.Target == null)
                    AI.SetTarget(target);

                AI.TurnToTarget(target);
                AI.FaceTarget = true;
            }

            ((dynamic)Model).SetFrame(3);

            // A laugh left over from an earlier blow is cut off, and the CPointer check skips a
            // sound whose native handle is zero.
            if (SoundLaugh != null && SoundLaugh.CPointer != System.IntPtr.Zero && SoundLaugh.Status == SoundStatus.Playing)
            {
                SoundLaugh.Stop();
                SoundLaugh = null;
            }

            Audio.PlaySound("voice/fisherman/blow.ogg", 3, 1, 1.75F);
        }

        /// <summary>
        /// Puts him into his enraged phase with higher speed and a roar. On the server it also
        /// widens the AI's ranges and, for a main boss, restarts enemy spawning at a rate set by
        /// difficulty and player count.
        /// </summary>
        public void Enrage(bool syncOverNetwork = true)
        {
            Enraged = true;

            // Reset attack stuff
            CanMove = false;
            // Any attack under way is dropped so the roar frame replaces it.
            Attacking = false;
            Attack = false;

            ((dynamic)Model).SetFrame(5);
            Audio.PlaySound("voice/fisherman/roar.ogg", 3, 1, 1.5F);

            // Increase speed & acceleration

            SpeedMax = 600;
            Acc = 6000;
            Friction = 14000;

            // Sync enraged stats
            if (syncOverNetwork)
                NetworkObjectEvent(NET_ENRAGE);

            // Clients stop here. The frame, sound and movement stats above are applied on every
            // machine, but the AI and the spawning below are the server's alone.
            if (!Game.IsServer) // Not the server? Don't need to do all the AI stuff lower
                return;

            if (AI != null)
            {
                AI.RangeIncludesColBox = true;

                // Range is how close he walks up to a target, while AttackRange is his swing
                // reach, 275 across and 50 up or down.
                AI.Range       = new Vector2f(80, 4);
                AI.AttackRange = new Vector2f(275, 50);
                
                AI.FaceTarget = true;
                AI.MoveWhenInAttackRange = true;
                AI.IgnoreDamage = true;
            }

            // Spawn enemies
            if (MainBoss)
            {
                // Worked example at Extreme with three players: rate 175 and 36 enemies. The cap
                // becomes min(36 + 36 × 0.5, 45) = 45, and the rate becomes 175 × (1 − 0.4) = 105.
                int rate = 200;
                
                if (Game.Difficulty <= GameDifficulty.Hard)
                {
                    rate = 500;
                    Game.AIManager.MaxEnemies = 20;
                }
                else if (Game.Difficulty >= GameDifficulty.Extreme)
                {
                    rate = 175;
                    Game.AIManager.MaxEnemies = 36;
                }
                else
                {
                    Game.AIManager.MaxEnemies = 30;
                }

                // More players on server? Spawn more enemies lol
                if (Game.Players.Count > 0)
                {
                    // Max enemies
                    Game.AIManager.MaxEnemies = (uint)Math.Min(Game.AIManager.MaxEnemies + (Game.AIManager.MaxEnemies * ((Game.Players.Count - 1) * 0.25F)), 45);

                    // Rate
                    rate = (int)(rate * (1 - ((Game.Players.Count - 1) * 0.2F)));
                }

                // Any running spawn schedule is cleared before a new one starts with the rate
                // worked out here.
                Game.AIManager.StopSpawnEnemiesOverTime();

                // In base defence the level's default spawner settings go first, then spawning
                // from both sides, half again as many enemies, and a rate cut by a quarter but
                // kept at 100 or more. For example, 500 becomes 375.
                if (Game.Level.Mode == GameMode.BaseDefence)
                {
                    if (Game.Level is BaseDefenceLevel)
                        (Game.Level as BaseDefenceLevel).WaveSpawner.SetDefaultAIManagerSettings();

                    Game.AIManager.SpawnLeft = Game.AIManager.SpawnRight = true;
                    Game.AIManager.MaxEnemies = (uint)(Game.AIManager.MaxEnemies * 1.5F);
                    rate = Math.Max((int)(rate * 0.75F), 100);
                }

                Game.AIManager.SpawnEnemiesOverTime(ObjectSpawnType.Character_Zombie, -1, rate);
            }
        }

        /// <summary>
        /// Fires one fish. The host passes netID −1 and sends the ID that Fire returns to clients,
        /// who call this with that ID so both sides name the same projectile.
        /// </summary>
        public void ThrowFish(float angle, Vector2f startPos, Vector2f targetPos, int netID = -1, bool syncOverNetwork = true)
        {
            // This tells AnimationUpdate the fish for this throw animation has already left, so
            // the throw frame cannot fire twice.
            ThrewFish = true;
            FishThrowCount++;

            // The fish type and scale are set on the thrower before Fire so the projectile takes
            // them.
            FishThrower.Frame = CurrentFishType;
            FishThrower.ProjectileScale = new Vector2f(CurrentFishScale, ScaleX);

            netID = FishThrower.Fire(startPos, angle, targetPos, null, netID);

            if (Game.IsServer && syncOverNetwork)
                NetworkObjectEvent(NET_THROW_FISH, angle, startPos.X, startPos.Y, targetPos.X, targetPos.Y, (short)netID);

            // Throws come in alternating groups of three slow and then six fast. The counter
            // resets as the mode flips.
            if ((FastThrowing && FishThrowCount >= 6) || (!FastThrowing && FishThrowCount >= 3))
            {
                FishThrowCount = 0;
                FastThrowing = !FastThrowing;
            }
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // A hit larger than his current health is cut to leave him at 1, so he goes down only
            // through a hit exactly equal to what is left. For example, 50 against 30 health
            // becomes 29, and at 1 health it becomes 0. Once enraged, the cap holds only while the
            // model shows frame 5.
            if (amount > Health && ((Enraged && ((dynamic)Model).CurrentFrame == 5) || !Enraged))
                amount = Health <= 1 ? 0 : Health - 1;

            // Damage and die haha
            base.Damage(amount, damageType, sourceObject, hitObject);

            // Enrage enemies if he's less than half health
            if (!Enraged && Health <= HealthMax / 2 && Game.IsServer)
                Enrage();

            // The health after the hit is returned, not the damage dealt.
            return Health;
        }

        /// <summary>
        /// Sets the kneeling finish-him pose and the music when he dies.
        /// </summary>
        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);

            ((dynamic)Model).SetFrame(8);
            IgnoreEntityCollision = true;

            if (ScaleX == -1 && ((dynamic)Model).CurrentFrame == 8)
                ((AnimatedSprite)((dynamic)Model).Anim.GetNode("finishHimText")).ScaleX = -1;

            // Only the server stops enemy spawning, and only for the main boss.
            if (Game.IsServer && MainBoss)
            {
                Game.AIManager.StopSpawnEnemiesOverTime();

                if (Game.Level is BaseDefenceLevel)
                    (Game.Level as BaseDefenceLevel).WaveSpawner.SetDefaultAIManagerSettings();
            }

            if (MainBoss)
            {
                // The main track fades to silence while the finish-him music plays.
                if (Audio.Music != null && Audio.Music.Tracks.ContainsKey("main"))
                    Audio.Music.Tracks["main"].VolumeTarget = 0F;
                
                Audio.PlaySound(Assets.Music_Fisherman_FinishHim, 1, -1, 1F);
            }
            else
                Audio.PlaySound(Assets.Music_Boss_FinishHim, 1, -1, 1F);
        }

        protected override void SetFinishingChar(Character obj)
        {
            base.SetFinishingChar(obj);

            // The finisher stands 188 units ahead of him on the side he faces, so facing left puts
            // the finisher at X − 188.
            FinishingChar.Position = new Vector2f(X + (188 * ScaleX), Y + 3);
        }

        /// <summary>
        /// Advances every animation-driven event: attacks while he lives, panting once he is
        /// beaten, and the finisher at the end.
        /// </summary>
        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            if (!IsDead())
            {
                // He grunts as the fish leaves his hand and as the enraged swing lands, once on
                // each (PlaySFXThisFrame keeps a held frame from grunting again)
                bool grunt = (Model.CurrentFrame == ANIM_THROW && Model.Anim.CurrentFrame == THROW_FISH_FRAME) || (Model.CurrentFrame == ANIM_MELEE && Model.Anim.CurrentFrame == MELEE_HIT_FRAME);
                if (grunt && !PlaySFXThisFrame)
                    Audio.PlaySound("voice/fisherman/grunt" + Utils.RandomInt(1, 3) + ".ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), Utils.RandomInt(90, 110) / 100f);
                PlaySFXThisFrame = grunt;

                if (Model.CurrentFrame == ANIM_THROW)
                {
                    // The host throws the fish at his target, once a throw; clients get it from
                    // event 21.
                    if (Model.Anim.CurrentFrame == THROW_FISH_FRAME && !ThrewFish && Game.IsServer && AI != null && AI.Target != null)
                    {
                        // The spawn offset is mirrored by his facing, so the fish leaves from the
                        // hand on the side he faces.
                        Vector2f startPos = Position + new Vector2f(FishSpawnPos.X * ScaleX, FishSpawnPos.Y);
                        ThrowFish(FishThrower.CalculateAngle(startPos, AI.Target.Position, false), startPos, AI.Target.Position);
                    }
                    else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                        EndAttack(ANIM_WALK);
                }
                else if (Model.CurrentFrame == ANIM_BLOW)
                {
                    // The blow pushes each player within its reach away once; one blown back
                    // makes him laugh after it.
                    for (int p = 0; HitEntities != null && p < Game.Players.Count; p++)
                    {
                        Character c = Game.Players[p]?.Character;
                        // The blow reaches 500 units to either side and 800 up or down. Players
                        // already pushed in this blow are skipped.
                        if (c == null || c.IsDead() || HitEntities.Contains(c) || Math.Abs(c.X - X) > 500 || Math.Abs(c.Y - Y) > 800) continue;

                        HitEntities.Add(c);
                        // The push points away from him, to whichever side the player stands on.
                        c.KnockBack(new Vector2f(1000 * (c.X < X ? -1 : 1), 0), true);
                        BlewBackPlayer = true;
                    }

                    if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        if (!BlewBackPlayer)
                            EndAttack(ANIM_WALK);
                        else
                        {
                            // The laugh is kept in SoundLaugh so a new blow can cut it short.
                            Model.SetFrame(ANIM_LAUGH);
                            SoundLaugh = Audio.PlaySound("voice/fisherman/laugh.ogg", 3, 1, Audio.VolumeScaleBasedOnPos(X, Game.Camera));
                        }
                    }
                }
                else if (Model.CurrentFrame == ANIM_LAUGH && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    EndAttack(ANIM_WALK);
                // The enrage ends in his enraged walk, the chase
                else if (Model.CurrentFrame == ANIM_ENRAGE && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    EndAttack(ANIM_WALK_ENRAGED);
                else if (Model.CurrentFrame == ANIM_MELEE)
                {
                    // The swing hits the players in front of him within about his enraged attack
                    // reach (275 past both bodies)
                    if (Model.Anim.CurrentFrame == MELEE_HIT_FRAME)
                    {
                        for (int p = 0; p < Game.Players.Count; p++)
                        {
                            Character c = Game.Players[p]?.Character;
                            // Players behind him are skipped, so only those on his facing side
                            // within 400 across and 100 up or down are hit.
                            if (c == null || !c.CanTakeDamage || c.IsDead() || ScaleX == 1 && c.X < X || ScaleX == -1 && c.X > X ||
                                Math.Abs(c.X - X) > 400 || Math.Abs(c.Y - Y) > 100) continue;

                            c.KnockBack(new Vector2f(1000 * ScaleX, 0), true);
                            c.Damage(AttackDamage, 0, this);
                        }
                    }
                    else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                        EndAttack(ANIM_WALK_ENRAGED);
                }
                // A living boss stops here, and the rest handles only the beaten one.
                return;
            }

            // Beaten, he kneels out of breath until a player finishes him: a puff each round of
            // his panting, on its first frame (the finisher stops it)
            if (Model.CurrentFrame == ANIM_FINISH_HIM)
            {
                // SoundPuff is kept so SetAsDead can stop it, and its volume is scaled by
                // SoundPuffVolume.
                if (Model.Anim.CurrentFrame == 1 && !PlaySFXThisFrame)
                    SoundPuff = Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "voice/fisherman/outOfBreath1.ogg" : "voice/fisherman/outOfBreath2.ogg", 3, 1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * SoundPuffVolume);
                PlaySFXThisFrame = Model.Anim.CurrentFrame == 1;
                return;
            }

            // Past this point a finishing player must be set and the death animation must be
            // playing.
            if (Model.CurrentFrame != ANIM_DEATH || FinishingChar == null)
                return;

            // The finisher plays inside his animation, with the player's head, hat and weapons
            if (Model.Anim.CurrentFrame < Model.Anim.TotalFrames)
                UpdatePlayerNodes();

            // The blow tears his arm off: the finish-him sting, a heavy hit and the arm flying
            // back from his shoulder
            if (!PlaySFXThisFrame && Model.Anim.CurrentFrame == ARM_OFF_FRAME)
            {
                // The shoulder point is mirrored by his facing, like the fish spawn point.
                Vector2f shoulder = Position + new Vector2f(ArmGibPos.X * ScaleX, ArmGibPos.Y);
                Audio.PlaySound(Assets.Music_Boss_FinishHimHit, 1, -1, 1f, 1f);
                Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", 0, -1, 1.2f, 1.2f);
                Audio.PlaySound("splat/sfx_splat_3.ogg", volume: 1.3f, pitch: 1.2f);
                Bleed(DamageType.INSTANT_DEATH, shoulder);
                Effects.Particles.Particle.SpawnParticle(shoulder, Game.Layer_Objects, Game, ObjectSpawnType.Character_Fisherman_Arm, Y, new MinMax(-40, 40), new MinMax(-1500, -1000), ScaleX == 1 ? new MinMax(-900, -600) : new MinMax(600, 900), 500, true, Game.Level.Mode == GameMode.BaseDefence, -1, true, false, ObjectSpawnType.Invalid, Game.Config.GibShadows, 0, -1, -1, 100, 255, 1, true, ScaleX == -1);
            }
            // This is true only on the arm-off frame, so a held frame doesn't repeat the sounds
            // and the arm gib.
            PlaySFXThisFrame = Model.Anim.CurrentFrame == ARM_OFF_FRAME;

            // The finisher's end, as the other bosses': the finishing player is handed back and a
            // main boss gives his rewards and the story progress.
            if (Model.Anim.CurrentFrame != Model.Anim.TotalFrames)
                return;

            // The animation is held on its last frame so the finisher does not replay.
            Model.Anim.GotoAndStop(Model.Anim.TotalFrames);
            LetFinisherGo();

            // In base defence a main boss drops a treasure chest. Elsewhere he gives story
            // progress, perks and a heart.
            if (MainBoss && Game.Level.Mode == GameMode.BaseDefence)
                Effects.Particles.Particle.SpawnParticle(new Vector2f(X, Y), Game.Layer_Objects, Game, (object)ObjectSpawnType.Object_TreasureChest, Y, new MinMax(0), new MinMax(-1200, -1000), Utils.RandomInt(0, 1) == 0 ? new MinMax(-700, -600) : new MinMax(600, 700), (float)500);
            else if (MainBoss)
            {
                Audio.PlayMusic(Assets.Music_RoamRandom(), 0, true, true, 1f, 0.6f, true);
                // The Fisherman marker on the overworld map is set to its second frame.
                if (Game.OverworldLevel != null) (Game.OverworldLevel as OverMap).Fisherman.GotoAndStop(2);

                for (int p = 0; p < Game.Players.Count; p++)
                {
                    // Players without save data get no progress or perks.
                    if (Game.Players[p]?.SaveData == null) continue;

                    Game.Players[p].Progress.KilledFisherman = true;
                    Game.Players[p].Progress.KilledFishermanAtDiff = Game.DifficutlyLowestThisLevel;

                    // The first perk is always granted, and the next three are granted at two,
                    // three and four boss kills.
                    int bossKillCount = Game.Players[p].Progress.BossKillCount();
                    Game.Players[p].Perks.p4_1 = true;
                    if (bossKillCount >= 2) Game.Players[p].Perks.p4_2 = true;
                    if (bossKillCount >= 3) Game.Players[p].Perks.p4_3 = true;
                    if (bossKillCount >= 4) Game.Players[p].Perks.p4_4 = true;
                }

                Game.AIManager.KilledBoss(ObjectSpawnType.Character_Fisherman, Position);
                DropHeart();
            }
        }

        // An attack, laugh or enrage has played: movement and facing go back to the AI.
        private void EndAttack(int frame)
        {
            Attacking = false;
            CanMove = true;
            InterpolateNetworkPos = true;
            Model.SetFrame(frame);
        }

        /// <summary>
        /// Jumps him straight to the dead state, with zero health, the model on frame 9 and its
        /// last frame, and the panting stopped. It also settles the AI manager's counts by hand and
        /// drops his heart.
        /// </summary>
        public void SetAsDead()
        {
            Health = 0;

            IgnoreEntityCollision = true;

            ((dynamic)Model).GotoAndStop(9);
            ((dynamic)Model).Anim.GotoAndStop(((dynamic)Model).Anim.TotalFrames);

            if (SoundPuff != null && SoundPuff.CPointer != System.IntPtr.Zero && SoundPuff.Status == SoundStatus.Playing)
                SoundPuff.Stop();

            SoundPuff = null;

            if (Game.AIManager != null)
            {
                // The manager's removal handler is unhooked here, so the counts decremented just
                // below aren't also changed by it when he is removed.
                Removed -= Game.AIManager.OnEnemyRemoved;
                Game.AIManager.EnemyCount--;
                Game.AIManager.SpecialEnemyCount--;
                Game.Level.LightUpExits();
            }

            DropHeart();
        }
    }
}
