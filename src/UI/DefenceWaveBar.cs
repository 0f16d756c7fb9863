/*
 * Drives the defence-mode HUD bar: a line with a base icon, a wave label, and wave icons that are
 * updated each frame with the bar's running time. When WaveSpawner is set, Update copies the
 * spawner's clock and adds icons as waves come within MaxTimeShown. Without it, the bar advances
 * its own clock, optionally sped up or paused, and receives icons, wave changes and speed changes
 * as network misc events. A newly added non-server peer asks for the full state in OnAdded, and
 * the reply goes to that client alone. Each send and its matching read in OnNetworkMiscEvent must
 * keep the same field order and types.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Network;
using TALBETRA.UI.Components;
using Lidgren.Network;
using Steamworks;

namespace TALBETRA.UI
{
    class DefenceWaveBar : Entity
    {
        /// <summary>
        /// Source of wave times; when null, the bar runs its own clock.
        /// </summary>
        public BaseDefenceWaveSpawner WaveSpawner;

        public List<WaveIcon> Icons;
        AnimatedSprite Line;
        AnimatedSprite BaseIcon;
        TextOutlined WaveText;
        int CurrentWave = 0;
        public float Time = 0;
        float CurrentTime = 0;

        bool SpeedUp = false;
        float SpeedUpMulti = 1;

        /// <summary>
        /// Update eases the scale toward this value; setting it to 0 shrinks the bar and then
        /// detaches it from its parent.
        /// </summary>
        public float ScaleTarget = 1;

        float WaveTextAlpha = 0;
        float WaveTextAlphaTarget = 255;

        float LineColour = 255;
        float LineColourTarget = 255;

        /// <summary>
        /// Lead time: a wave's icon is added once the spawner clock is within this many units of
        /// the wave's Time, so a wave at 300 gets its icon at 180.
        /// </summary>
        public static float MaxTimeShown = 120;
        /// <summary>
        /// WaveNo of the newest wave given an icon; -1 before any.
        /// </summary>
        int LastWaveIcon = -1;

        /// <summary>
        /// Set by a received wave change; it stops the local clock until NET_TIMER_UNPAUSE arrives.
        /// </summary>
        bool ClientPauseTimer = false;

        public DefenceWaveBar(Game game) : base(game, null, true)
        {
            Line = Graphics.GetAnimatedSprite(Game, "gui/hud/defenceWaveBar.xml", false);
            AddChild(Line);

            BaseIcon = Graphics.GetAnimatedSprite(Game, "gui/icon/base.xml", false);
            AddChild(BaseIcon);

            Icons = new List<WaveIcon>();

            WaveText = new TextOutlined("wave 1", Fonts.ComicBook, 26, 2, new Vector2f(0, 2));
            WaveText.Y = -55;
            WaveText.Visible = false;
            AddChild(WaveText);

            // Starts at scale 0 so it grows toward ScaleTarget.
            SetScale(0);
        }


        public override void OnAdded()
        {
            base.OnAdded();
            // A client asks for the current state, tagging the request with its client number so
            // the reply can be addressed back.
            if (!Game.IsServer && Game.Conn.Client != null) NetworkMiscEvent(NET_INFO_REQUEST, (byte)Game.ClientNo);
        }


        public override void Update(float dt)
        {
            base.Update(dt);

            if (Scale.X != ScaleTarget)
            {
                // Shrinking runs at 8*dt and growing at 4*dt; reaching exactly 0 with a zero
                // target removes the bar.
                SetScale(Utils.LinearInterpolate(ScaleX, ScaleTarget, (ScaleTarget == 0 ? 8 : 4) * dt, true, 0.005f));
                if (Scale.X == 0 && ScaleTarget == 0) Parent?.RemoveChild(this);
            }

            if (LineColour != LineColourTarget)
            {
                LineColour = Utils.LinearInterpolate(LineColour, LineColourTarget, 8 * dt, true, 0.1f);
                // Only green and blue follow LineColour, so 80 during a speed-up tints the line
                // toward red and 255 restores it.
                Line.SetColor(new Color(255, (byte)LineColour, (byte)LineColour));
            }

            if (WaveText.Visible && WaveTextAlpha != WaveTextAlphaTarget)
            {
                WaveTextAlpha = Utils.LinearInterpolate(WaveTextAlpha, WaveTextAlphaTarget, 8 * dt, true, 0.1f);
                WaveText.Color = new Color(WaveText.Color.R, WaveText.Color.G, WaveText.Color.B, (byte)WaveTextAlpha);
                WaveText.OutlineColour = new Color(WaveText.OutlineColour.R, WaveText.OutlineColour.G, WaveText.OutlineColour.B, (byte)WaveTextAlpha);
            }

            if (WaveSpawner != null)
            {
                for (int i = 0; i < WaveSpawner.Waves.Count; i++)
                {
                    // Waves that already have an icon are skipped by number, so each wave gets at
                    // most one icon.
                    if (WaveSpawner.Waves[i].WaveNo <= LastWaveIcon) continue;

                    // An icon is added when the wave is within MaxTimeShown, for the first wave
                    // when there are no icons, or for the second wave when it comes 10 or less
                    // after the first; the loop stops at the first wave that fails, so Waves must
                    // be in time order.
                    if (WaveSpawner.CurrentTime >= WaveSpawner.Waves[i].Time - MaxTimeShown || (Icons.Count == 0 && i == 0) ||
                        (Icons.Count == 1 && i == 1 && WaveSpawner.Waves[1].Time - WaveSpawner.Waves[0].Time <= 10))
                    {
                        AddIcon(WaveSpawner.Waves[i].Icon, WaveSpawner.Waves[i].LeftSide, WaveSpawner.Waves[i].Time);
                        LastWaveIcon = WaveSpawner.Waves[i].WaveNo;
                    }
                    else break;
                }

                // With a spawner the clock follows the spawner's, so local speed-up and pause are
                // not applied.
                CurrentTime = WaveSpawner.CurrentTime;
            }
            else if (!ClientPauseTimer)
            {
                if (SpeedUp) CurrentTime += dt * SpeedUpMulti;
                else CurrentTime += dt;
            }

            for (int i = 0; i < Icons.Count; i++)
            {
                Icons[i].Update(dt, CurrentTime);

                // An icon with no parent has left the bar; it is dropped and the index stepped
                // back so the next icon is not skipped.
                if (Icons[i]?.Parent == null) //if moved off the bar
                {
                    Icons.RemoveAt(i);
                    i--;
                }
            }
        }

        public void AddIcon(int icon, bool leftSide, float time, bool syncOverNetwork = true)
        {
            Icons.Add(new WaveIcon(Game, icon, leftSide, time));
            AddChild(Icons[Icons.Count - 1]);
            // Sent as byte icon, bool side, float time, the order NET_ADD_ICON reads back.
            if (syncOverNetwork) NetworkMiscEvent(NET_ADD_ICON, (byte)icon, leftSide, time);
        }

        public void SpeedChange(bool speedUp, float speedUpMulti = 1, bool syncOverNetwork = true)
        {
            SpeedUp = speedUp;
            SpeedUpMulti = speedUpMulti;
            if (SpeedUp) LineColourTarget = 80;
            else LineColourTarget = 255;

            // Only speed-ups are sent; peers go back to normal speed through WaveChange, which
            // calls SpeedChange(false).
            if (syncOverNetwork && speedUp) NetworkMiscEvent(NET_SPEED_CHANGE, speedUpMulti);
        }

        public void WaveChange(int wave, float currentTime = -1, int musicID = -1, bool pauseTimer = false, bool syncOverNetwork = true)
        {
            CurrentWave = wave;

            // Time, pause and music are applied only on non-server peers; a time of -1 and
            // out-of-range music ids are ignored.
            if (!Game.IsServer)
            {
                if (currentTime != -1) CurrentTime = currentTime;

                ClientPauseTimer = pauseTimer;

                if (musicID >= 0 && musicID < Assets.Music.Count)
                {
                    Audio.PlayMusic(Assets.Music[musicID]);
                }
            }

            WaveText.Visible = true;
            // Wave numbers are zero-based, so wave 0 shows as "wave 1"; the label is then centred
            // on the bar.
            WaveText.DisplayedString = "wave " + (wave + 1);
            WaveText.X = -WaveText.GetLocalBounds().Width / 2;

            SpeedChange(false, 1, false);
            //Level seal stuff
            Game.Level?.DimOutExits();

            // The music id is sent shifted up by one in a byte so -1 becomes 0; receivers subtract
            // one to recover it.
            if (syncOverNetwork) NetworkMiscEvent(NET_WAVE_CHANGE, (short)wave, currentTime, (byte)(musicID + 1), pauseTimer);
        }

        public void TimerUnpause()
        {
            // Only notifies peers; the local ClientPauseTimer is not changed here.
            NetworkMiscEvent(NET_TIMER_UNPAUSE);
        }


        public void OnNetworkMiscEvent(int eventID, NetBuffer args) //for this
        {
            switch (eventID)
            {
                case NET_INFO_REQUEST:
                    {
                        // Reply layout: short wave, float time, byte music id plus one, byte icon
                        // count, then byte frame, bool side and float time per icon, then the
                        // speed-up flag and its multiplier only when the flag is set.
                        byte clientNo = args.ReadByte();
                        List<object> args2 = new List<object>();
                        args2.Add((short)CurrentWave);
                        args2.Add(CurrentTime);
                        args2.Add((byte)(Audio.GetCurrentMusicID() + 1));

                        args2.Add((byte)Icons.Count);
                        for (int i = 0; i < Icons.Count; i++)
                        {
                            args2.Add((byte)Icons[i].IconFrame);
                            args2.Add(Icons[i].LeftSide);
                            args2.Add(Icons[i].Time);
                        }

                        args2.Add(SpeedUp);
                        if (SpeedUp) args2.Add(SpeedUpMulti);
                        NetworkMiscEventTo(Game.Conn.GetClient(clientNo), NET_INFO_RETURN, args2.ToArray());
                    }
                    break;
                case NET_INFO_RETURN:
                    {
                        int wave = args.ReadInt16();
                        // A different wave is applied without resending, and exits are lit up
                        // after WaveChange has dimmed them; the time is read separately because -1
                        // was passed.
                        if (CurrentWave != wave)
                        {
                            WaveChange(wave, -1, -1, false, false);
                            Game.Level?.LightUpExits();
                        }
                        CurrentTime = args.ReadFloat();
                        int musicID = args.ReadByte() - 1;
                        if (musicID >= 0 && musicID < Assets.Music.Count)
                        {
                            Audio.PlayMusic(Assets.Music[musicID]);
                        }


                        int icons = args.ReadByte();
                        for (int i = 0; i < icons; i++)
                        {
                            AddIcon(args.ReadByte(), args.ReadBoolean(), args.ReadFloat(), false);
                        }

                        // The multiplier is present only when the flag is true, matching the
                        // sender.
                        SpeedUp = args.ReadBoolean();
                        if (SpeedUp)
                        {
                            SpeedUpMulti = args.ReadFloat();
                            LineColourTarget = 80;
                        }
                    }
                    break;
                case NET_ADD_ICON:
                    AddIcon(args.ReadByte(), args.ReadBoolean(), args.ReadFloat(), false);
                    break;
                case NET_WAVE_CHANGE:
                    WaveChange(args.ReadInt16(), args.ReadFloat(), args.ReadByte() - 1, args.ReadBoolean(), false);
                    break;
                case NET_SPEED_CHANGE:
                    SpeedChange(true, args.ReadFloat(), false);
                    break;
                case NET_TIMER_UNPAUSE:
                    ClientPauseTimer = false;
                    break;
            }
        }

        public const byte NET_INFO_REQUEST = 10;
        public const byte NET_INFO_RETURN = 11;
        const byte NET_ADD_ICON = 12;
        const byte NET_WAVE_CHANGE = 13;
        const byte NET_SPEED_CHANGE = 14;
        const byte NET_TIMER_UNPAUSE = 15;
        void NetworkMiscEvent(int eventID, params object[] args)
        {
            // In single player nothing is sent.
            if (!Game.Multiplayer) return;

            NetBuffer message = Game.Conn.CreateMessage(DataMessageType.MiscEvent);
            // Each message carries a fixed leading byte 7, then the event id, then the arguments
            // in order through NetUtils.WriteToNetBuffer, and goes out reliably on the event
            // channel.
            message.Write((byte)7);
            message.Write((byte)eventID);
            for (int i = 0; i < args.Length; i++)
            {
                NetUtils.WriteToNetBuffer(message, args[i]);
            }

            Game.Conn.SendMessage(message, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
        }
        void NetworkMiscEventTo(Client client, int eventID, params object[] args)
        {
            if (!Game.Multiplayer) return;

            // Same framing as NetworkMiscEvent, but sent only to the given client; the info reply
            // uses it.
            NetBuffer message = Game.Conn.CreateMessage(DataMessageType.MiscEvent);
            message.Write((byte)7);
            message.Write((byte)eventID);
            for (int i = 0; i < args.Length; i++)
            {
                NetUtils.WriteToNetBuffer(message, args[i]);
            }

            Game.Conn.SendMessageTo(message, client, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
        }
    }
}
