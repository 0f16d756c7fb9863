/*
 * Serializes a zombie's per-tick and spawn state onto Lidgren buffers, and applies incoming
 * network events that gib limbs, decapitate, cripple, end surfing or kill it. Each Pack method and
 * its Unpack partner must write and read the same fields in the same order after the base class
 * data. The Common flag adds an extra block on both sides, so sender and receiver must agree on it
 * or later reads misalign. Spawn unpacking turns the received shirt index into a colour through
 * SetShirtColour.
 */
using SFML.System;
using SFML.Graphics;
using SFML.Window;
using TALBETRA.Entities.Characters;
using TALBETRA;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {

        private static MinMax GIB_MEAT = new MinMax(1, 4);
        private static MinMax GIB_BONE = new MinMax(5, 9);
        private static MinMax GIB_SPINE = new MinMax(10);
        private static MinMax GIB_LEG = new MinMax(11, 12);
        private static MinMax GIB_FEET = new MinMax(13);
        private static MinMax GIB_PELVIS = new MinMax(14);

        protected void SetShirtColour(int colour)
        {
            // The palette is rebuilt on every call and holds 20 entries, so valid indices run from
            // 0 to 19.
            Color[] list = new Color[]
            {
            new Color(226,215,183),       // Bone
            new Color(95,122,152),     // Blue
            new Color(131,96,55),     // Dark Wood
            new Color(102,80,61),     // Light Wood
            new Color(213,99,74),       // Orange
            new Color(189,189,189),     // Smoke
            new Color(120,119,210),     // Purple
            new Color(255,211,88),      // Stance
            new Color(47,83,152),       // Pilot
            new Color(120,119,141),     // Ghost
            new Color(255,172,88),     // Fools
            new Color(191,201,88),      // Rubix
            new Color(110,201,191),     // Lakitu
            new Color(95,152,98),     // Honey
            new Color(152,220,64),      // Goblin
            new Color(128,99,99), //Maroon
            new Color(128,87,50), // Brown
            new Color(78,46,28),        // Dark Brown
            new Color(149,26,28),   // Red
            new Color(154,23,28),
            };

            // A value of -1 picks a random index via Utils.RandomInt over 0 to Length - 1. Any
            // other out-of-range value returns early and leaves both ShirtColourID and ShirtColor
            // unchanged.
            if (colour == -1)
                ShirtColourID = Utils.RandomInt(0, list.Length - 1);
            else if (colour < 0 || colour >= list.Length)
                return;
            else
                ShirtColourID = colour;


            ShirtColor = list[ShirtColourID];
        }

        public override void PackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            buffer.Write(Attack);
            // The aim angle is sent as a 16-bit value to match the ReadInt16 in UnpackUpdate.
            buffer.Write((short)AimAngleTarget);
        }
        public override bool UnpackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            // If the base data fails to unpack, the zombie fields are not read and false is passed
            // up.
            if (!base.UnpackUpdate(buffer))
                return false;

            Attack = buffer.ReadBoolean();
            AimAngleTarget = buffer.ReadInt16();
            return true;
        }
        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Five body-part bytes come first, then five health values sent as ints. The receiver
            // casts the health values back to uint.
            for (int i = 0; i < 5; i++)
                buffer.Write((byte)BodyParts[i]);

            for (int i = 0; i < 5; i++)
                buffer.Write((int)BodyParts_Health[i]);

            buffer.Write((byte)Mouth);

            buffer.Write((byte)HairColour);
            buffer.Write((byte)CurrentHat);
            buffer.Write((byte)CurrentFacewear);


            if (Common == true)
            {
                buffer.Write(HeadExtraVisible);
                buffer.Write(LegTint);
                // The shirt ID is shifted up by one so that 0 on the wire means "leave the shirt
                // alone". For example, ID 4 is sent as 5, and UnpackUpdateSpawn calls
                // SetShirtColour(5 - 1).
                buffer.Write((byte)(ShirtColourID + 1));

                buffer.Write((byte)HandFront);
                buffer.Write((byte)HandBack);
            }

            buffer.Write(SpeedMax);
            buffer.Write(Acc);
            buffer.Write(Friction);

            buffer.Write(ArmRotateSpeed);
        }
        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            for (int i = 0; i < 5; i++)
                BodyParts[i] = buffer.ReadByte();

            for (int i = 0; i < 5; i++)
                BodyParts_Health[i] = (uint)buffer.ReadInt32();

            Mouth = buffer.ReadByte();

            HairColour = buffer.ReadByte();
            CurrentHat = buffer.ReadByte();
            CurrentFacewear = buffer.ReadByte();


            if (Common == true)
            {
                HeadExtraVisible = buffer.ReadBoolean();

                LegTint = buffer.ReadByte();
                // A tint of 0 is treated as 255. The tint becomes a grey with three equal
                // channels, so 128 gives (128,128,128).
                if (LegTint == 0)
                    LegTint = 255;

                LegColor = new Color(LegTint, LegTint, LegTint);

                int shirt = buffer.ReadByte();
                if (shirt != 0)
                    SetShirtColour(shirt - 1);

                HandFront = buffer.ReadByte();
                HandBack = buffer.ReadByte();
            }

            SpeedMax = buffer.ReadFloat();
            Acc = buffer.ReadFloat();
            Friction = buffer.ReadFloat();

            ArmRotateSpeed = buffer.ReadFloat();
        }
        public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                // In events 20 and 21, C# evaluates the arguments left to right. The reads
                // therefore follow parameter order: the flag, then x and y, then two bytes only
                // when the flag is true. Afterwards the matching BodyParts slot is cleared to 0.
                case 20:
                    if (args.ReadBoolean())
                        GibBodyPart(3, new Vector2f(args.ReadFloat(), args.ReadFloat()), true, 0, 0, 0, true, args.ReadByte(), args.ReadByte(), -1, -1, -1);
                    else
                        GibBodyPart(3, new Vector2f(args.ReadFloat(), args.ReadFloat()), false, 0, 0, 0, false, -1, -1, -1, -1, -1);

                    BodyParts[3] = 0;
                    break;
                case 21:
                    if (args.ReadBoolean())
                        GibBodyPart(4, new Vector2f(args.ReadFloat(), args.ReadFloat()), true, 0, 0, 0, true, args.ReadByte(), args.ReadByte(), -1, -1, -1);
                    else
                        GibBodyPart(4, new Vector2f(args.ReadFloat(), args.ReadFloat()), false, 0, 0, 0, false, -1, -1, -1, -1, -1);

                    BodyParts[4] = 0;
                    break;
                case 22:
                    // The frame byte comes before the flag and is stored in NextFrameDecap even
                    // when no gib is spawned.
                    int frame = args.ReadByte();

                    if (args.ReadBoolean())
                        GibBodyPart(0, new Vector2f(args.ReadFloat(), args.ReadFloat()), true, args.ReadInt16(), args.ReadInt16(), args.ReadInt16());

                    NextFrameDecap = frame;
                    break;
                case NET_CRIPPLED:
                    if (args.ReadBoolean())
                    {
                        // The five bytes are read into locals first because GibBodyPart takes the
                        // third one before the second. Inline reads would consume them in the
                        // wrong order.
                        Vector2f gibPosition = new Vector2f(args.ReadFloat(), args.ReadFloat());
                        byte firstValue = args.ReadByte();
                        int secondValue = args.ReadByte();
                        int thirdValue = args.ReadByte();
                        GibBodyPart(2, gibPosition, true, 0, 0, 0, false, firstValue, thirdValue, secondValue, args.ReadByte(), args.ReadByte());
                    }
                    else
                        GibBodyPart(2, new Vector2f(args.ReadFloat(), args.ReadFloat()));

                    NextFrameCripple = true;
                    break;


                case 24: //Surf End
                    // The target entity is looked up by its 16-bit network ID before the hit
                    // position is read.
                    SurfingHit(Game.GetEntityViaNetworkID(args.ReadInt16()), new Vector2f(args.ReadFloat(), args.ReadFloat()), false);
                    break;
                case 30: //Zombie Death
                    if (!IsDead())
                        Health = 0;

                    // A death frame of 0 leaves the model frame as it is. The frame is also
                    // skipped when the model is already on it.
                    int deathframe = args.ReadByte();

                    if (deathframe > 0 && Model.CurrentFrame != deathframe)
                        Model.GotoAndStop(deathframe);

                    // Jumping the inner animation to its last frame shows the finished death pose.
                    Model.Anim.GotoAndStop(Model.Anim.TotalFrames);

                    UpdateBodyParts();
                    Position = new Vector2f(args.ReadFloat(), args.ReadFloat());

                    // A dead zombie leaves the collision list, stops moving and drops out of
                    // network updates. The Level null check lets this run even when no level is
                    // loaded.
                    Game.Level?.RemoveFromCollisionList(this);
                    InCollisionList = false;

                    Velocity = new Vector2f();

                    RemoveFromNetworkUpdateList();
                    break;
            }
        }
    }
}
