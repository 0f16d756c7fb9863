/*
 * Defines a wandering rabbit character that a player catches by being close while the player's
 * character is in certain leap frames. The constructor picks a random body colour, which is sent
 * in spawn data so that remote copies show the same colour. A catch records unlocks and stats,
 * pays money, and sets a flag so the rabbit is removed on its next update. A catch is relayed as a
 * network object event, and the receiving side runs it without relaying it again.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Display;
using TALBETRA.Entities.AI;

namespace TALBETRA.Entities.Characters
{
    class Rabbit : Character
    {
        int BodyColourID = 0;
        Color BodyColour = Color.White;
        /// <summary>
        /// Five of the twelve entries are plain white. The index into this table is the value sent
        /// over the network.
        /// </summary>
        static Color[] PossibleColours = { Color.White, Color.White, Color.White, Color.White, Color.White, new Color(152, 135, 18), new Color(120, 78, 20), new Color(86, 53, 31), new Color(106, 81, 53), new Color(225, 156, 97), new Color(52, 41, 49), new Color(205, 179, 166) };

        public Rabbit(Game game)
            : base(game, Graphics.GetAnimatedSprite(game, "character/rabbit/rabbit.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Character_Rabbit;

            // The body box is 60 by 80, with its origin at the bottom centre (30, 75). The base
            // box is the strip at the feet.
            Collision_Body = new RectangleShape() { Size = new Vector2f(60, 80) };
            Collision_Body.Origin = new Vector2f(30, 75);

            Collision_Base = new RectangleShape() { Size = new Vector2f(60, 15) };
            Collision_Base.Origin = new Vector2f(30, 10);

            IgnoreEntityCollision = true;
            IgnoreLevelCollision = true;
            IgnoreLevelBoundaries = true;
            // The rabbit passes through everything and cannot be damaged, so only the distance
            // check in Update can catch it.
            IgnoreAllCollision = true;
            IgnoreLevelBoundariesSide = true;

            BodyColourID = Utils.RandomInt(0, PossibleColours.Length - 1);
            BodyColour = PossibleColours[BodyColourID];
            Model.GotoAndStop(1);

            SpeedMax = 350;
            Acc = 3500;
            Friction = 3500;

            CanTakeDamage = false;
            IgnoreProjectileCollision = true;
        }

        public override void SetDefaultAI()
        {
            SetAI(new RabbitAI(Game));
        }

        public override void OnAdded()
        {
            base.OnAdded();
            
            // A newly added rabbit starts with no AI target.
            if (AI != null)
                AI.Target = null;
        }

        bool RemoveNextFrame = false;

        public override void Update(float dt)
        {
            base.Update(dt);

            // Caught only sets the flag. The actual removal happens here on the following Update,
            // after base.Update, and the method then stops.
            if (RemoveNextFrame)
            {
                Parent?.RemoveChild(this, false, true);
                return;
            }

            for (int i = 0; i < Game.Players.Count; i++)
            {
                // Catch test: the model frame must be 13, 25 or 26, the animation frame must be
                // from 18 to 32, and the player must be within 20 vertically and 60 horizontally.
                // For example, a rabbit at X=100 and a player at X=150 gives a gap of 50, so it
                // counts.
                if (Game.Players[i] != null && Game.Players[i].Character != null && (Game.Players[i].Character as Rupert).Leaping
                    && (Game.Players[i].Character.Model.CurrentFrame == 13 || Game.Players[i].Character.Model.CurrentFrame == 25 || Game.Players[i].Character.Model.CurrentFrame == 26)
                    && Game.Players[i].Character.Model.Anim.CurrentFrame >= 18 && Game.Players[i].Character.Model.Anim.CurrentFrame <= 32
                    && Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) <= 20 && Math.Abs(Position.X - Game.Players[i].Character.Position.X) <= 60)
                {
                    if (Game.Players[i].SaveData != null)
                    {
                        Game.Players[i].SaveData.HatUnlocks[29] = true;
                        Game.Players[i].SaveData.BodyUnlocks[1] = true;

                        if (Game.Players[i].SaveData.Stats != null)
                            Game.Players[i].SaveData.Stats.RabbitsCaught++;
                    }
                    
                    Caught();

                    // The loop stops at the first player who catches the rabbit, so only that
                    // player gets the unlocks and the stat.
                    return;
                }
            }
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            // A moving rabbit shows frame 2 and halves its velocity on animation frame 5. A still
            // rabbit shows frame 1.
            if (IsMoving())
            {
                Model.SetFrame(2);

                if (Model.Anim.CurrentFrame == 5)
                    Velocity /= 2;
            }
            else
                Model.SetFrame(1);

            // A white body needs no tint, so it is left unchanged.
            if (BodyColour != Color.White)
                Model.SetColor(BodyColour);
        }

        public void Caught(bool syncOverNetwork = true)
        {
            Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 0.7f, 1.4f);

            if (Game.LocalMultiplayer)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // Each player is paid 50, except null players and players whose character is
                    // hidden. A player with no character is still paid.
                    if (Game.Players[i] == null || (Game.Players[i].Character != null && !Game.Players[i].Character.Visible))
                        continue;

                    Game.Players[i].MoneyInc(50, true);

                    if (Game.HUD != null)
                        Game.HUD.UpdatePlayersMoney(i);
                }
            }
            else if (Game.Player.Character.Visible)
            {
                Game.Player.MoneyInc(50, true);

                if (Game.HUD != null)
                    Game.HUD.SetMoney(Game.Player.Money);
            }

            RemoveNextFrame = true;

            // When this call comes from a received network event, syncOverNetwork is false, so the
            // event is not sent back out.
            if (syncOverNetwork)
                NetworkObjectEvent((int)Network.NetworkObjectEvent.RabbitCaught);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            buffer.Write((byte)BodyColourID);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            int colourID = buffer.ReadByte();
            // An ID that is outside the table is ignored, and the rabbit keeps its locally chosen
            // colour.
            if (colourID < PossibleColours.Length)
            {
                BodyColourID = colourID;
                BodyColour = PossibleColours[BodyColourID];
            }
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            if (eventID == (int)Network.NetworkObjectEvent.RabbitCaught)
                Caught(false);
        }
    }
}
