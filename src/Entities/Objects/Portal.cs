/*
 * A portal entity that grows into view and waits, on the server only, for a visible character to
 * come within range on its facing side. It then pulls every visible character in, hides each one
 * as it arrives, and records the arrival order and timing. The server then advances the level area
 * and sends that order and timing in NET_CHANGE_AREA, which clients copy into their own lists
 * before setting the area. ThrowPlayersOut, also called by Teleport, switches to throwing out,
 * which releases the characters with the recorded gaps and then shrinks the portal. Each frame the
 * scale animation runs first, and reaching scale zero hides the portal, which stops all further
 * updates.
 */
using System;
using System.Collections.Generic;

namespace TALBETRA.Entities.Objects
{
    /// <summary>
    /// Update, the pull and throw steps and the network handlers all share State, ThrowOrder,
    /// ThrowGap, TimeTracker and FinishedPullingIn, so changes to one path must keep the others
    /// consistent.
    /// </summary>
    class Portal : Entity
    {
        #region Constants

        /// <summary>
        /// Update switches on these three values; IDLE goes to PULLING_IN through Activate, and
        /// THROWING_OUT is entered only through ThrowPlayersOut.
        /// </summary>
        public const byte STATE_IDLE = 0;
        public const byte STATE_PULLING_IN = 1; // has chosen character(s), pull them towards it
        public const byte STATE_THROWING_OUT = 2;


        /// <summary>
        /// Event IDs passed to NetworkObjectEvent and dispatched again in OnNetworkObjectEvent on
        /// the receiving side.
        /// </summary>
        public const int NET_CHANGE_AREA = 20;
        public const int NET_ACTIVATE = 21;

        #endregion

        #region Fields

        public byte State = STATE_IDLE;
        /// <summary>
        /// Either 1 or -1; it sets the sign of the sprite's X scale, the side characters are pulled
        /// from and the opposite side they are thrown to.
        /// </summary>
        public int Direction = 1;
        /// <summary>
        /// With Direction 1 and the portal at X 1000, a character at X 700 or more activates it;
        /// with Direction -1 the test is X 1300 or less.
        /// </summary>
        public float PullDistance = 300;
        /// <summary>
        /// Horizontal knockback applied on every pulling frame, signed by Direction.
        /// </summary>
        public float PullSpeed = 100;

        /// <summary>
        /// Update eases ScaleY toward this value; 1 grows the portal, and 0 shrinks it until it is
        /// hidden.
        /// </summary>
        float ScaleTarget = 0;
        /// <summary>
        /// Player indices in the order their characters reached the portal, used as a queue when
        /// throwing out.
        /// </summary>
        List<byte> ThrowOrder = new List<byte>();
        /// <summary>
        /// Runs parallel to ThrowOrder: the entry at the same index is the TimeTracker value when
        /// that player arrived.
        /// </summary>
        List<float> ThrowGap = new List<float>();
        /// <summary>
        /// While pulling in, this counts time since the first arrival; while throwing out, it
        /// counts time since ThrowPlayersOut reset it to 0.
        /// </summary>
        float TimeTracker = 0;
        /// <summary>
        /// Set when no visible character is left outside the portal, which lets the pull step hand
        /// over to the area change.
        /// </summary>
        bool FinishedPullingIn = false;

        #endregion

        #region Properties
        #endregion

        #region Constructors

        /// <summary>
        /// The sprite starts at scale 0, so the portal shows nothing until ScaleTarget is raised.
        /// </summary>
        public Portal(Game Game) : base(Game, Display.Graphics.GetAnimatedSprite(Game, "object/portal.xml", true, true), true)
        {
            SpawnType = ObjectSpawnType.Portal;

            // The sprite sits 80 units above the entity's origin, and the smoke effects use the
            // same Y - 80 offset to line up with it.
            Model.Y = -80;
            Model.GotoAndStop(1);
            Model.SetAlpha(190);
            Model.SetScale(0);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Clients on the parliament level register this portal with the level so that the level
        /// can reach it.
        /// </summary>
        public override void Init()
        {
            base.Init();

            SyncOverNetwork(-1);

            if (!Game.IsServer)
                if (Game.CurrentLevel == Game.LEVEL.PARLIAMENT_BUILDING)
                    ((Levels.ParliamentBuilding)Game.Level).Portal = this;
        }

        /// <summary>
        /// Resets the portal to idle and sets ScaleTarget to 1 so that Update grows it from its
        /// current scale. ThrowOrder and ThrowGap are left unchanged.
        /// </summary>
        public void Appear(SFML.System.Vector2f pos, int frame = 1, int dir = 1) //will spawn and animate it to the destination position
        {
            Position = pos;
            SetDirection(dir);
            State = STATE_IDLE;
            Visible = true;
            ScaleTarget = 1;
            TimeTracker = 0.25f;
            Model.GotoAndStop(frame);
            FinishedPullingIn = false;
        }

        public void Teleport(int frame, float x, int dir = -1)
        {
            Visible = true;
            Model.GotoAndStop(frame);
            X = x;
            SetDirection(dir);
            ThrowPlayersOut();
        }

        /// <summary>
        /// The model is accessed as dynamic so that ScaleX and ScaleY can be assigned; mirroring
        /// comes from the sign of Direction.
        /// </summary>
        public void SetDirection(int dir)
        {
            Direction = dir;
            dynamic Model = this.Model;
            Model.ScaleX = Model.ScaleY * Direction;
        }

        /// <summary>
        /// Hides each existing character at the portal's position with no velocity, control or
        /// collision, ready for Update to release them from the queue. TimeTracker restarts at 0 so
        /// that the stored gaps play back relative to this call.
        /// </summary>
        public void ThrowPlayersOut()
        {
            State = STATE_THROWING_OUT;
            TimeTracker = 0;

            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i] == null || Game.Players[i].Character == null) continue;

                Game.Players[i].Character.Visible = false;
                Game.Players[i].Character.Velocity = new SFML.System.Vector2f(0, 0);
                Game.Players[i].Character.Position = Position;
                Game.Players[i].Character.CanMove = false;
                Game.Players[i].Character.CanControl = false;
                ((Characters.Rupert)Game.Players[i].Character).ToggleAimline(false);
                Game.Players[i].Character.IgnoreEntityCollision = true;
                Game.Players[i].Character.IgnoreAllCollision = true;
            }
        }

        /// <summary>
        /// OnNetworkObjectEvent passes false here, so a received activation is not sent out again.
        /// </summary>
        public void Activate(bool syncOverNetwork = true)
        {
            State = STATE_PULLING_IN;
            Visible = true;

            if (syncOverNetwork)
                NetworkObjectEvent(NET_ACTIVATE);

            // Stop spawning enemies over time during the portal animation
            if (Game.AIManager != null)
                Game.AIManager.StopSpawnEnemiesOverTime();
        }

        public override void Update(float dt)
        {
            // Hidden portals skip everything, including the scale animation, so a portal stays
            // hidden until something sets Visible again.
            if (!Visible)
                return;

            base.Update(dt);

            // if it's not fully the desired size, grow it!
            if (Model.ScaleY != ScaleTarget)
            {
                Model.ScaleY = Utils.LinearInterpolate(Model.ScaleY, ScaleTarget, 3 * dt, true, 0.001f);
                Model.ScaleX = Model.ScaleY * Direction;
                // A completed shrink hides the portal. After a throw-out with an empty queue, in
                // area 2 or later, the level is also asked to show its next portal.
                if (Model.ScaleY == ScaleTarget && ScaleTarget == 0)
                {
                    Visible = false;
                    if (State == STATE_THROWING_OUT && ThrowOrder.Count <= 0 && ((Levels.ParliamentBuilding)Game.Level).CurrentArea >= 2)
                        ((Levels.ParliamentBuilding)Game.Level).ShowNextPortal();
                    return;
                }
                else if (ScaleTarget == 0) return;
            }

            switch (State)
            {
                case STATE_IDLE:
                    // only on the server
                    if (!Game.IsServer) break;

                    // check if player is close enough to activate
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        // Characters already inside the portal are hidden, so this check leaves
                        // them out of the activation test.
                        if (Game.Players[i] == null || Game.Players[i].Character == null || !Game.Players[i].Character.Visible)
                            continue;

                        if ((Direction == 1 && Game.Players[i].Character.X >= X - PullDistance) || (Direction == -1 && Game.Players[i].Character.X <= X + PullDistance))
                        {
                            Activate();
                            // This break only ends the player loop; the case ends at the break
                            // that follows.
                            break;
                        }
                    }

                    break;
                case STATE_PULLING_IN: // Pull players towards the portal
                    // Only the server advances the area and broadcasts the recorded queue. Hiding
                    // the portal stops it from calling NextArea again on later frames.
                    if (FinishedPullingIn)
                    {
                        // next stage
                        if (Game.Level is Levels.ParliamentBuilding && Game.IsServer)
                        {
                            Visible = false;
                            ((Levels.ParliamentBuilding)Game.Level).NextArea();

                            NetworkObjectEvent(NET_CHANGE_AREA, (byte)((Levels.ParliamentBuilding)Game.Level).CurrentArea, ThrowOrder, ThrowGap);
                        }
                    }
                    else
                    {
                        // The clock starts only after the first arrival, so the first gap is 0. If
                        // A arrives first and B arrives 0.5 s later, the gaps are 0 and 0.5, and
                        // on throw-out A leaves at once and B 0.5 s later.
                        if (ThrowGap.Count > 0) TimeTracker += dt;

                        // Assume that pulling is finished; any character still outside sets this
                        // back to false below.
                        FinishedPullingIn = true;
                        bool foundPlayers = false;
                        for (int i = 0; i < Game.Players.Count; i++)
                        {
                            if (Game.Players[i] == null || Game.Players[i].Character == null || !Game.Players[i].Character.Visible)
                                continue;

                            foundPlayers = true;

                            // init
                            Game.Players[i].Character.IgnoreEntityCollision = true;
                            // IgnoreAllCollision acts as a first-frame flag, so input and movement
                            // flags are cleared only once per character.
                            if (!Game.Players[i].Character.IgnoreAllCollision)
                            {
                                Game.Players[i].Character.IgnoreAllCollision = true;
                                Game.Players[i].Character.CanControl = false;
                                ((Characters.Rupert)Game.Players[i].Character).CanEvade = false;
                                Game.Players[i].Character.MoveUp = false;
                                Game.Players[i].Character.MoveDown = false;
                                Game.Players[i].Character.MoveLeft = false;
                                ((Characters.Rupert)Game.Players[i].Character).Leap = false;
                                ((Characters.Rupert)Game.Players[i].Character).Evade = false;

                                if (Game.Players[i].Character.Model.CurrentFrame == 4) // Changed standing frame since the standing frame bugs out the backgrounds with the new Rupert mask
                                    Game.Players[i].Character.Model.GotoAndStop(1);
                            }

                            Game.Players[i].Character.SnapNetworkPos = false;
                            // Velocity.Y pulls the character toward the portal's Y in proportion
                            // to the distance; a character 20 units below gets a Y velocity of
                            // -120.
                            Game.Players[i].Character.KnockBack(new SFML.System.Vector2f(PullSpeed * Direction, 0), true, true, true);
                            Game.Players[i].Character.Velocity.Y = (Y - Game.Players[i].Character.Y) * 6; // realign y

                            // smoeky to show them getting tele'd
                            if (Math.Abs(Game.Players[i].Character.X - X) < 200)
                            {
                                Effects.SmokeParticle smoke = new Effects.SmokeParticle(Game, new SFML.System.Vector2f(X + Utils.RandomInt(-40, 40), Y - 80 + Utils.RandomInt(-40, 30)), 200, 1.4f);
                                smoke.SetColor(new SFML.Graphics.Color(87, 40, 255));
                                Game.Layer_OtherAbove.AddChild(smoke, true);
                            }

                            // Within 30 units on the approach side counts as arrived. Hiding the
                            // character here keeps it out of later loops, so each character is
                            // queued once.
                            if ((Direction == 1 && Game.Players[i].Character.X >= X - 30) || (Direction == -1 && Game.Players[i].Character.X <= X + 30))
                            {
                                Game.Players[i].Character.Visible = false;
                                Game.Players[i].Character.Velocity = new SFML.System.Vector2f(0, 0);
                                Game.Players[i].Character.MoveDown = false;
                                Game.Players[i].Character.MoveUp = false;
                                Game.Players[i].Character.MoveLeft = false;
                                ((Characters.Rupert)Game.Players[i].Character).Leap = false;
                                ((Characters.Rupert)Game.Players[i].Character).Evade = false;
                                Game.Players[i].Character.X = X;
                                Game.Players[i].Character.Y = Y + 1;
                                Game.Players[i].Character.CanMove = false;
                                Game.Players[i].Character.CanControl = false;
                                ((Characters.Rupert)Game.Players[i].Character).ToggleAimline(false);

                                ThrowOrder.Add((byte)i);
                                ThrowGap.Add(TimeTracker);
                            }
                            else FinishedPullingIn = false;
                        }

                        // With no visible characters, pulling finishes at once and the queue may
                        // be empty.
                        if (!foundPlayers) FinishedPullingIn = true;
                    }

                    break;
                case STATE_THROWING_OUT:
                    // With an empty queue nothing happens here, and ScaleTarget is not changed.
                    if (ThrowOrder.Count <= 0) return;

                    TimeTracker += dt;

                    // Only the head of the queue is checked, so at most one character is released
                    // per frame.
                    if (TimeTracker >= ThrowGap[0])
                    {
                        int playerIndex = ThrowOrder[0];
                        ThrowGap.RemoveAt(0);
                        ThrowOrder.RemoveAt(0);

                        Game.Players[playerIndex].Character.Visible = true;
                        Game.Players[playerIndex].Character.IgnoreEntityCollision = false;
                        Game.Players[playerIndex].Character.IgnoreAllCollision = false;
                        Game.Players[playerIndex].Character.CanMove = true;
                        Game.Players[playerIndex].Character.CanControl = true;
                        ((Characters.Rupert)Game.Players[playerIndex].Character).ToggleAimline(true);
                        // Thrown opposite to Direction at a random speed of 1000 to 1500, with a
                        // random vertical speed of -800 to 800.
                        Game.Players[playerIndex].Character.KnockBack(new SFML.System.Vector2f(Utils.RandomInt(1000, 1500) * -Direction, Utils.RandomInt(-800, 800)), true, true, true);
                        ((Characters.Rupert)Game.Players[playerIndex].Character).CanEvade = true;
                        Game.Players[playerIndex].Character.SnapNetworkPos = true;

                        // Four smoke puffs in the portal colour mark each release.
                        for (int i = 0; i < 4; i++)
                        {
                            Effects.SmokeParticle smoke = new Effects.SmokeParticle(Game, new SFML.System.Vector2f(X + Utils.RandomInt(-40, 40), Y - 80 + Utils.RandomInt(-40, 30)), 200, 1.4f);
                            smoke.SetColor(new SFML.Graphics.Color(87, 40, 255));
                            Game.Layer_OtherAbove.AddChild(smoke, true);
                        }
                    }

                    // Once the queue is empty, shrinking to 0 lets the scale step hide the portal
                    // on later frames.
                    if (ThrowOrder.Count <= 0) //all players have been thrown out!
                        ScaleTarget = 0;
                    break;
            }
        }

        #region Networking

        /// <summary>
        /// Unpack must read in this same order. Direction + 1 turns -1 and 1 into 0 and 2 so that
        /// they fit in an unsigned byte, and ScaleTarget, which is 0 or 1, also fits.
        /// </summary>
        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
            buffer.Write((byte)ScaleTarget);
            buffer.Write((byte)Model.CurrentFrame);
            buffer.Write((byte)(Direction + 1));
        }

        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // Fields are read in the order PackUpdateSpawn writes them, and subtracting 1 restores
            // Direction to -1 or 1.
            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
            ScaleTarget = buffer.ReadByte();
            Model.CurrentFrame = buffer.ReadByte();
            Direction = buffer.ReadByte() - 1;
        }

        public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case NET_ACTIVATE:
                    Activate(false);
                    break;

                case NET_CHANGE_AREA:
                    if (Game.Level is Levels.ParliamentBuilding)
                    {
                        // The payload is the area byte, a count byte followed by that many
                        // player-index bytes, and then a count byte followed by that many float
                        // gaps. Marking pulling as finished stops this client's own pull step from
                        // adding to the queue.
                        int areaID = args.ReadByte();

                        // read data sent by network throwing order and gaps

                        FinishedPullingIn = true;
                        byte len = args.ReadByte();
                        for (int i = 0; i < len; i++)
                        {
                            byte id = args.ReadByte();
                            // Entries that already exist are overwritten by index and missing ones
                            // are appended; entries beyond the received count stay.
                            if (ThrowOrder.Count > i)
                                ThrowOrder[i] = id;
                            else
                                ThrowOrder.Add(id);
                        }
                        len = args.ReadByte();
                        for (int i = 0; i < len; i++)
                        {
                            float gap = args.ReadFloat();
                            if (ThrowGap.Count > i)
                                ThrowGap[i] = gap;
                            else
                                ThrowGap.Add(gap);
                        }

                        //NOTE
                        //this next command makes it so the area is only updated on the client that receives this network event, the other clients get their area updated when the player(s) get teleported to that area on that client.
                        //if it does not stay this way then the other players would change all at once without them going.
                        ((Levels.ParliamentBuilding)Game.Level).SetArea(areaID, true);                
                    }
                    break;
            }
        }
        #endregion

        #endregion
    }
}
