/*
 * Runs a boss's spit attack, its swallowing of a character, and the damage and death rules tied to
 * that. Spit sets up the shared BoneSpitter, fires it, plays sounds and sets the head frame. On
 * the server it also broadcasts NET_SPIT with the network ID that Fire returned. EatCharacter
 * kills any character already held, then freezes both the new one and the boss. Damage and OnDeath
 * read EatingChar. They cancel the meal at low health, while running or on death, and switch to
 * running once health falls to 100000 or below while still eating.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Network;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Enemy;

namespace TALBETRA.Entities.Characters
{
    partial class Goliath : Boss
    {
        public void Spit(BoneSpitter.SpitObjects spitObject, float angle, Vector2f spawnPos, Vector2f targetPos, bool last, int netID = -1, bool syncOverNetwork = true)
        {
            if(spitObject == BoneSpitter.SpitObjects.Skull)
            {
                // A skull gets heavier knockback, trail and damage, and head frame 2, which
                // louder, lower-pitched sounds below check for.
                BoneSpitter.KnockBack = 400;
                BoneSpitter.Trail.Thickness = 15;
                BoneSpitter.Damage = 2000;
                SpitHeadFrame = 2;
            }

            BoneSpitter.CurrentSpitObject = spitObject;
            // Fire returns the projectile's network ID, which replaces netID before it is
            // broadcast.
            netID = BoneSpitter.Fire(spawnPos, angle, targetPos, null, netID);

            // With head frame 2 the volume is scaled by 1.4 and the pitch is fixed at 0.6.
            // Otherwise the pitch is RandomInt(95, 105) divided by 100.
            Audio.PlaySound((Utils.RandomInt(0, 1) == 1 ? "voice/goliath/spit1.ogg" : "voice/goliath/spit2.ogg"), 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * (SpitHeadFrame == 2 ? 1.4f : 1), (SpitHeadFrame == 2 ? 0.6f : Utils.RandomInt(95, 105) / 100f));
            Audio.PlayRandomSound(Assets.Sounds_Woosh, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * (SpitHeadFrame == 2 ? 0.75f : 0.5f), (SpitHeadFrame == 2 ? 0.6f : Utils.RandomInt(75, 90) / 100f));

            SpitAngle = BoneSpitter.CalculateAngle(spawnPos, targetPos, false);
            
            // A skull that is not the last one restarts the animation at frame 1 for the next
            // spit.
            if(!last && spitObject == BoneSpitter.SpitObjects.Skull)
            {
                SpitHeadFrame = 2;
                Model.Anim.GotoAndPlay(1);
            }
            
            if(Model.Anim.NodeExists("head2"))
                Model.Anim.GetNode("head2").GotoAndStop(SpitHeadFrame);

            if (Game.IsServer && syncOverNetwork)
                NetworkObjectEvent(NET_SPIT, (byte)spitObject, angle, spawnPos.X, spawnPos.Y, targetPos.X, targetPos.Y, last, (short)netID);
        }

        public void EatCharacter(Character obj, bool syncOverNetwork = true)
        {
            if (obj == null || obj.IsDead())
                return;
            
            // Only one character is held at a time, so the previous one is removed with no-blood
            // damage equal to its full health.
            if(EatingChar != null)
            {
                EatingChar.Visible = false;
                EatingChar.CanTakeDamage = true;
                EatingChar.Damage(EatingChar.Health, (uint)DamageType.NO_BLOOD);
                EatingChar.Parent?.RemoveChild(EatingChar);
                EatingChar = null;
            }
            
            EatingChar = obj;

            // The held character is shielded from damage and projectiles until CancelEating or the
            // next swallow.
            EatingChar.CanMove = false;
            EatingChar.CanTakeDamage = false;
            EatingChar.IgnoreProjectileCollision = true;
            CanMove = false;
            Attacking = false;
            Velocity = new Vector2f();

            if (AI != null)
                AI.FaceTarget = false;
            EatingCharStart = true;

            // A NetworkID of -1 skips the NET_EAT broadcast.
            if (syncOverNetwork && EatingChar.NetworkID != -1)
                NetworkObjectEvent(NET_EAT, (short)EatingChar.NetworkID);
        }

        public bool IsEating()
        {
            // Reports eating from the start flag or while the eat animation frame is showing.
            return EatingCharStart || Model.CurrentFrame == ANIM_EAT;
        }

        private void CancelEating()
        {
            if (EatingChar == null)
                return;
            
            // CanTakeDamage is set back to true before the damage equal to its full health is
            // dealt.
            EatingChar.Visible = false;
            EatingChar.CanTakeDamage = true;
            EatingChar.Damage(EatingChar.Health, (uint)DamageType.NO_BLOOD);
            EatingChar.Parent?.RemoveChild(EatingChar);
            EatingChar = null;
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // For example, 1000 damage in BaseDefence becomes 700, and then ceil(700 * 0.75) = 525
            // while running.
            if (Game.Level.Mode == Levels.GameMode.BaseDefence)
                amount = (uint)Math.Ceiling(amount * 0.7f);

            if (Running)
                amount = (uint)Math.Ceiling(amount * 0.75f);

            if(EatingChar != null)
            {
                // At 20000 health or less, or while running, the meal is cancelled. Above that,
                // damage is capped so the boss keeps at least 1 health. For example, Health 30000
                // and amount 40000 gives amount 29999.
                if (Health <= 20000 || Running)
                {
                    CancelEating();
                }
                else
                {
                    if (Health <= 1)
                        amount = 0;
                    else if ((int)(Health - amount) <= 0)
                        amount = Health - 1;
                }
            }

            base.Damage(amount, damageType, sourceObject, hitObject);

            // Running starts only once, because the check requires !Running.
            if(!Running && Health <= 100000 && EatingChar != null)
            {
                Running = true;

                if (Game.IsServer && Game.AIManager != null && Game.Level.Mode != Levels.GameMode.BaseDefence)
                {
                    // For example, MaxEnemies 40 gives 60, which is capped to 56. Coin drops turn
                    // off until OnDeath turns them back on.
                    Game.AIManager.MinEnemies *= 3;
                    Game.AIManager.MaxEnemies = (uint)Math.Min(Game.AIManager.MaxEnemies * 1.5f, 56);
                    Game.AIManager.CoinDrops = false;
                }
            }

            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            if (Game.IsServer && Game.AIManager != null && Game.Level.Mode != Levels.GameMode.BaseDefence)
                Game.AIManager.CoinDrops = true;

            base.OnDeath(sourceObject, damageType);

            if (EatingChar != null)
                CancelEating();
            // When the boss faces left (ScaleX -1), the finish-him text node is also given ScaleX
            // -1.
            Model.SetFrame(ANIM_FINISH_HIM);
            IgnoreEntityCollision = true;
            if(ScaleX == -1 && Model.CurrentFrame == ANIM_FINISH_HIM)
                ((AnimatedSprite)Model.Anim.GetNode("finishHimText")).ScaleX = -1;

            if (Game.IsServer && MainBoss && Game.Level.Mode != Levels.GameMode.BaseDefence)
                Game.AIManager.StopSpawnEnemiesOverTime();

            Audio.PlaySound("voice/goliath/death.ogg", 3, 1, 1, 1);

            // The "main" track is faded out by setting its VolumeTarget to 0, and the finish-him
            // music plays.
            if (MainBoss && Audio.Music?.Tracks != null && (Audio.Music.Tracks?.Count ?? 0) > 0)
                Audio.Music.Tracks["main"].VolumeTarget = 0;
            Audio.PlaySound(Assets.Music_Boss_FinishHim, 1, -1, 1, 1);
        }

        protected override void SetFinishingChar(Character obj)
        {
            base.SetFinishingChar(obj);

            // Places the finishing character 70 units along the boss's facing and 3 units down.
            FinishingChar.Position = new Vector2f(X + 70 * ScaleX, Y + 3);
        }
    }
}
