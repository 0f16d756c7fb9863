/*
 * A bell that players or a network event can ring. Ringing plays the bell animation, and a sound
 * plays on two of its frames. On the server, frame 23 also tells the level's wave spawner once per
 * ring. When the animation ends, the bell goes back to idle and can be used again. Rings within
 * three seconds of each other count toward a Steam achievement, and Update clears the count once
 * that time passes.
 */
using System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Levels;
using Steamworks;
using Lidgren.Network;

namespace TALBETRA.Entities.Objects.Base
{
    class Bell : BaseObject
    {
        /// <summary>
        /// Frame 1 is the idle pose; ringing plays from frame 2.
        /// </summary>
        public Bell(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/building/bell.xml"))
        {
            SpawnType = ObjectSpawnType.Base_Bell;
            CanTakeDamage = false;
            Model.GotoAndStop(1);
            Model.GetNode("glow").Hide();
            Model.UnnestedAdvFrameEvents = true;
        }

        public override void OnAdded()
        {
            base.OnAdded();
            // Loads the bell sound before the first ring; OnRemoved releases it.
            Audio.GetSoundBuffer("misc/Church Bell alt.ogg", false, true);
            AddInteractable();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            Audio.RemoveSoundFromMemory("misc/Church Bell alt.ogg");
        }

        int TimesRang = 0;
        float TimesRangeTimer = 0f;

        public override void Update(float dt)
        {
            base.Update(dt);

            // A timer of zero means no streak of rings is being counted.
            if (TimesRangeTimer != 0)
            {
                TimesRangeTimer -= dt;
                if (TimesRangeTimer <= 0)
                {
                    TimesRangeTimer = 0;
                    TimesRang = 0;
                }
            }
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);
            if (Model.Playing)
            {
                // The flag keeps the spawner call to one per ring even if frame 23 is reported
                // more than once; RingBell clears it.
                if (Game.IsServer && !UpdatedWaveSpawner && Model.CurrentFrame == 23 && (Game.Level as BaseDefenceLevel).WaveSpawner != null)
                {
                    UpdatedWaveSpawner = true;
                    (Game.Level as BaseDefenceLevel).WaveSpawner.RingBell();
                }

                // The pitch is picked at random, between about 1.0 and 1.4.
                if (Model.CurrentFrame == 18 || Model.CurrentFrame == 23) Audio.PlaySound("misc/Church Bell alt.ogg", 0, -1, 1f, (Utils.RandomInt(100, 140) / 100f));
                if (Model.CurrentFrame == Model.TotalFrames)
                {
                    Model.GotoAndStop(1);
                    Model.GetNode("glow").Hide();

                    Interactable.Enabled = true;

                    // Each finished ring restarts the 3-second window. If seven rings finish
                    // before it runs out, BD_DINNER_TIME is unlocked, unless Steam reports it as
                    // already earned.
                    if (Game.SteamworksEnabled && TimesRang < 7)
                    {
                        TimesRang++;
                        TimesRangeTimer = 3f;
                        if (TimesRang == 7)
                        {
                            if (SteamUserStats.GetAchievement("BD_DINNER_TIME", out bool achieved) && !achieved)
                            {
                                SteamUserStats.SetAchievement("BD_DINNER_TIME");
                                SteamUserStats.StoreStats();
                            }
                        }
                    }
                }
            }
        }

        protected override void Activated(object sender, InteractableEventArgs e)
        {
            base.Activated(sender, e);
            // Passes true so other peers ring as well.
            RingBell(true);
        }

        public void RingBell(bool syncOverNetwork = false)
        {
            Interactable.Enabled = false;
            Interactable.Highlighted = false;
            Interactable.SetControlPrompt(-1, -1);
            GlowAlpha = 0;
            GlowTargetAlpha = 0;
            // Starts at frame 2, skipping the idle frame.
            Model.GotoAndPlay(2);
            UpdatedWaveSpawner = false;
            if (syncOverNetwork) NetworkObjectEvent(NET_ACTIVATE);
        }

        private const int NET_ACTIVATE = 20;

        private bool UpdatedWaveSpawner = false;

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            // Calls RingBell without sync, so the event is not sent back out.
            if (eventID == NET_ACTIVATE) RingBell();
        }
    }
}
