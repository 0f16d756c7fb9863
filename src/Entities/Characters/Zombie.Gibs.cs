/*
 * Breaks one zombie body part into flying particles when it is gibbed. GibBodyPart finds the
 * part's sprite, takes its world-space centre, and spawns particles from that point: the head as
 * one dressed piece, an arm or a spray of bone and meat for a hand, and feet or legs plus optional
 * pelvis, spine, bone and meat for the leg. When passParticleInfo is false it rolls its own random
 * piece counts and returns them as an int array, so a caller can pass them back with
 * passParticleInfo set to get the same mix of pieces. Horizontal throw ranges are chosen so pieces
 * fly away from OriginPosition.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters;

internal partial class Zombie : Character
{
    /// <summary>
    /// Returns the head Particle for bodypart 0 in either mode, {rnd, rnd_slices} for an exploding
    /// hand, an empty array for an intact hand, and {rnd, rnd_bones, rnd_slices, rnd_pelvis,
    /// rnd_spine} for a leg. With passParticleInfo true, every case except the head returns null
    /// and the rnd parameters are read instead of rolled. Their -1 defaults make the count loops
    /// spawn nothing and fail every equality check.
    /// </summary>
    protected virtual object GibBodyPart(int bodypart, Vector2f OriginPosition, 
        Boolean passParticleInfo = false, int forceX = 0, int forceY = 0, 
        int groundY = 0, Boolean explode = false, int rnd = -1, 
        int rnd_slices = -1, int rnd_bones = -1, int rnd_pelvis = -1, 
        int rnd_spine = -1)
    {
        AnimatedSprite partsprite = GetBodyPart(bodypart);
        // A part with no sprite spawns nothing and gives null, whatever the mode.
        if (partsprite == null) return null;
        Vector2f spriteCenter = new(0, 0);
        // Pushes the local origin through the sprite's full transform to get its world position,
        // and every particle in this method starts there.
        spriteCenter = partsprite.FullTransform().TransformPoint(spriteCenter);
        
        switch (bodypart)
        {
            case 0: // head
                Vector2f Gibcenter = 
                    new(spriteCenter.X, spriteCenter.Y);
                    // In passParticleInfo mode the head uses the caller's groundY, forceX and
                    // forceY with zero spread (MinMax(0)); otherwise it gets random ranges and the
                    // zombie's own Y. For example, with OriginPosition.X = 500 and X = 300 the
                    // origin is to the right, so -800..-200 is picked and the head flies left. The
                    // Mayhem/BaseDefence check passes Game.Layer_Other in those modes and null
                    // otherwise.
                    Particle Gib = Particle.SpawnParticle(Gibcenter, Game.Layer_Objects,
                    Game, (object)ObjectSpawnType.Character_Zombie_Head,
                    passParticleInfo ? groundY : Position.Y, 
                    passParticleInfo ? new MinMax(0) : new MinMax(-40, 40),
                    passParticleInfo ? new MinMax(forceY) : new MinMax(-1500, -500), 
                    passParticleInfo ? new MinMax(forceX) 
                        : OriginPosition.X > X
                            ? new MinMax(-800, -200)
                            : new MinMax(200, 800), 
                    500f, true, true, BodyParts[0] + 1, false, false,
                    ObjectSpawnType.Invalid, Game.Config.GibShadows,
                    Utils.RandomInt(-15, 15), -1, -1f, 100f, (byte)255, 1f, true,
                    ScaleX == -1f,
                    Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.BaseDefence
                        ? Game.Layer_Other : null,
                    null, false, default(Vector2f), 0f);

                // Fix Zombie hats and mouths
                var head = Gib.Model.GetNode("head", true, 25);
                // The head node's frame follows HairColour so the gib matches the living zombie.
                if (head is not null) head.GotoAndStop(HairColour);

                AnimatedSprite mouth = Gib.Model.GetNode("mouth", true);
                if (mouth is not null) mouth.GotoAndStop(Mouth);

                // The extra node either takes the same HairColour frame or is hidden, depending on
                // HeadExtraVisible.
                AnimatedSprite head_extra = Gib.Model.GetNode("extra", true);
                if (head_extra is not null)
                {
                    if (HeadExtraVisible) head_extra.GotoAndStop(HairColour);
                    else head_extra.Hide();
                }

                // The hat is hidden on the gib whenever the model has a hat node.
                if (Gib.Model?.GetNode("hat") != null)
                {
                    Gib.Model.GetNode("hat").Hide();
                }

                // Facewear is hidden when DropFacewearOnDeath is set; otherwise it keeps the
                // zombie's CurrentFacewear frame.
                if (Gib.Model?.GetNode("facewear") != null)
                {
                    if (DropFacewearOnDeath) Gib.Model.GetNode("facewear").Hide();
                    else Gib.Model.GetNode("facewear").GotoAndStop(CurrentFacewear);
                }

                Gib.ShadowSize = new Vector2f(40, 25);
                return Gib;// end case 0  ////////////////////////////////////////////////////////////

            // Front and back hands share one path, and explode decides between a spray of bone and
            // meat and one intact arm piece.
            case 3: // hand front
            case 4: // hand back
                if (explode)
                {
                    // The bone count is only rolled when not replaying, and LessZombieGibs narrows
                    // the range.
                    if (!passParticleInfo)
                        rnd = Game.Config.LessZombieGibs 
                            ? Utils.RandomInt(0, 1) : Utils.RandomInt(0, 2);

                    for (int i = 0; i < rnd; i++)
                        Particle.SpawnParticle(spriteCenter, Game.Layer_Objects,
                            Game, (object)ObjectSpawnType.Character_Zombie_Gore,
                        Position.Y,  
                            new MinMax(-40, 40),
                            new MinMax(-1500, -500),
                            OriginPosition.X > X 
                                ? new MinMax(-800, -200)
                                : new MinMax(200, 800), 500f, true, true, 
                                GIB_BONE.Random(1), false, false, 
                                ObjectSpawnType.Invalid, Game.Config.GibShadows,
                                0f, -1, -1f, (byte)Utils.RandomInt(80, 100), (byte)255, 1f, true,
                                false,
                                Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.BaseDefence
                                    ? Game.Layer_Other : null,
                                null, false, default(Vector2f), 0f);
                    
                    if (!passParticleInfo)
                    {
                        // Fewer bones raise the minimum number of meat slices. Under
                        // LessZombieGibs, rnd = 0 gives RandomInt(1, 2) slices and rnd = 1 gives
                        // RandomInt(0, 1). Without it the ranges are (2, 4) and (0, 2).
                        if (Game.Config.LessZombieGibs)
                            rnd_slices = Utils.RandomInt(rnd == 0 ? 1 : 0, 
                                rnd == 0 ? 2 : 1);
                        else
                            rnd_slices = Utils.RandomInt(rnd == 0 ? 2 : 0, 
                                rnd == 0 ? 4 : 2);
                    }
                    
                    for (int i = 0; i < rnd_slices; i++)
                        Particle.SpawnParticle(spriteCenter, Game.Layer_Objects, Game,
                            (object)ObjectSpawnType.Character_Zombie_Gore,
                            Position.Y, 
                            new MinMax(-40, 40), 
                            new MinMax(-1500, -500),
                            OriginPosition.X > X 
                                ? new MinMax(-800, -200)
                                : new MinMax(200, 800),
                            500f, true, true, 
                            GIB_MEAT.Random(1), false, false,
                            ObjectSpawnType.Invalid, Game.Config.GibShadows, 
                            0f, -1, -1f, (byte)Utils.RandomInt(60, 100), (byte)255, 1f, true,
                            false,
                            Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.BaseDefence
                                ? Game.Layer_Other : null,
                            null, false, default(Vector2f), 0f);

                    // Counts are returned only when they were rolled here. A replay falls through
                    // to the break and then returns null.
                    if (!passParticleInfo) return new Int32[] { rnd, rnd_slices };
                }
                else
                {
                    // The intact arm's spawn type comes from bodypart (3 front, 4 back), and its
                    // frame from BodyParts[bodypart] + 1.
                    Particle GibPart = Particle.SpawnParticle(spriteCenter, Game.Layer_Objects,
                        Game, (object)(bodypart == 3 ? ObjectSpawnType.Character_Zombie_ArmFront : ObjectSpawnType.Character_Zombie_ArmBack),
                        Position.Y, 
                        new MinMax(-40, 40),
                        new MinMax(-1500, -500), 
                        OriginPosition.X > X 
                            ? new MinMax(-800, -200)
                            : new MinMax(200, 800), 
                        500f, true, true, BodyParts[bodypart] + 1, false, false,
                        ObjectSpawnType.Invalid, Game.Config.GibShadows,
                        0f, -1, -1f, 100f, (byte)255, 1f, true,
                        ScaleX == -1f,
                        Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.BaseDefence
                            ? Game.Layer_Other : null,
                        null, false, default(Vector2f), 0f);
                    
                    // The arm is tinted with ShirtColor only when BodyParts[1] is 11 or more and
                    // the colour is not white.
                    if (BodyParts[1] >= 11)
                        if (ShirtColor != Color.White)
                            GibPart.Model.SetBaseColor(ShirtColor, false);

                    // The arm node's frame is set to HandFront or HandBack, matching the part
                    // thrown.
                    GibPart.Model.GetNode("arm")
                        .GotoAndStop(bodypart == 3 
                            ? HandFront 
                            : HandBack);

                    // An empty array tells the caller there are no counts to replay for an intact
                    // arm.
                    if (!passParticleInfo) return new Int32[] { };
                }
                break; // end case 3 and 4 ////////////////////////////////////////////////////////

            case 2: // leg
                // Bones and slices start at zero before the steps below add to them. In replay
                // they keep the caller's totals, which already include those additions.
                if (!passParticleInfo) // passed on for GibParticles
                {
                    rnd = Utils.RandomInt(0, 2);
                    rnd_bones = 0;
                    rnd_slices = 0;
                }

                // rnd 0 throws two foot pieces; any other value throws two leg pieces tinted with
                // LegTint.
                if (rnd == 0) // feet
                {
                    for (int i = 0; i < 2; i++)
                        Particle.SpawnParticle(spriteCenter, Game.Layer_Objects, Game,
                            (object)ObjectSpawnType.Character_Zombie_Gore,
                            Position.Y, 
                            new MinMax(-40, 40),
                            new MinMax(-1500, -500), 
                            OriginPosition.X > X 
                                ? new MinMax(-800, -200)
                                : new MinMax(200, 800), 
                            500f, true, true, GIB_FEET.Random(1), false, false,
                            ObjectSpawnType.Invalid, Game.Config.GibShadows,
                            0f, -1, -1f, 100f, (byte)255, 1f, true,
                            false,
                            Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.BaseDefence
                                ? Game.Layer_Other : null,
                            null, false, default(Vector2f), 0f);
                    
                    // Extra bones and slices are added only in the feet branch. Under
                    // LessZombieGibs, one bone allows RandomInt(0, 1) slices and zero bones allow
                    // RandomInt(0, 2). Without it, one or two bones are added and slices go up to
                    // 2 or 4.
                    if (!passParticleInfo)
                    {
                        if (Game.Config.LessZombieGibs)
                        {
                            rnd_bones += Utils.RandomInt(0, 1);
                            rnd_slices += Utils.RandomInt(0, 
                                rnd_bones == 1 ? 1 : 2);
                        }
                        else
                        {
                            rnd_bones += Utils.RandomInt(1, 2);
                            rnd_slices += Utils.RandomInt(0, 
                                rnd_bones == 1 ? 2 : 4);
                        }
                    }
                }
                else // legs
                {
                    for (int i = 0; i < 2; i++)
                        Particle.SpawnParticle(spriteCenter, Game.Layer_Objects, Game,
                            (object)ObjectSpawnType.Character_Zombie_Gore, 
                            Position.Y, 
                            new MinMax(-40, 40), 
                            new MinMax(-1500, -500),
                            OriginPosition.X > X 
                                ? new MinMax(-800, -200)
                                : new MinMax(200, 800), 
                            500f, true, true, GIB_LEG.Random(1), false, false,
                            ObjectSpawnType.Invalid, Game.Config.GibShadows,
                            0f, -1, -1f, 100f, LegTint, 1f, true,
                            ScaleX == -1f,
                            Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.BaseDefence
                                ? Game.Layer_Other : null,
                            null, false, default(Vector2f), 0f);
                }

                // The pelvis roll is kept only in rolling mode; in replay the caller's rnd_pelvis
                // decides.
                if (!passParticleInfo)
                    rnd_pelvis = Utils.RandomInt(0, 2);
                
                // Only a value of 1 throws a pelvis piece; a missed pelvis is made up for with
                // extra meat.
                if (rnd_pelvis == 1) // pelvis
                {
                    Particle.SpawnParticle(spriteCenter, Game.Layer_Objects,
                        Game, (object)ObjectSpawnType.Character_Zombie_Gore, 
                        Position.Y, 
                        new MinMax(-40, 40), new MinMax(-1500, -500),
                        OriginPosition.X > X 
                            ? new MinMax(-800, -200)
                            : new MinMax(200, 800), 
                        500f, true, true, GIB_PELVIS.Random(1), false, false,
                        ObjectSpawnType.Invalid, Game.Config.GibShadows,
                        0f, -1, -1f, 100f, (byte)255, 1f, true,
                        ScaleX == -1f,
                        Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.BaseDefence
                            ? Game.Layer_Other : null,
                        null, false, default(Vector2f), 0f);
                }
                else if (!passParticleInfo) // already done in GibParticles
                {
                    // The extra slices are added only in rolling mode, because in replay the
                    // passed rnd_slices already counts them.
                    if (Game.Config.LessZombieGibs)
                        rnd_slices += Utils.RandomInt(0, 1);
                    else
                        rnd_slices += Utils.RandomInt(0, 2);
                }
                
                if (!passParticleInfo)
                    rnd_spine = Utils.RandomInt(0, 2);
                
                // The spine works like the pelvis: a 1 throws it, and otherwise another bone and
                // more slices may be added.
                if (rnd_spine == 1) // spine
                {
                    Particle.SpawnParticle(spriteCenter, Game.Layer_Objects, Game,
                        (object)ObjectSpawnType.Character_Zombie_Gore, 
                        Position.Y,
                        new MinMax(-40, 40), 
                        new MinMax(-1500, -500), 
                        OriginPosition.X > X 
                            ? new MinMax(-800, -200)
                            : new MinMax(200, 800), 
                        500f, true, true, GIB_SPINE.Random(1), false, false,
                        ObjectSpawnType.Invalid, Game.Config.GibShadows, 
                        0f, -1, -1f, 100f, (byte)255, 1f, true,
                        ScaleX == -1f,
                        Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.BaseDefence
                            ? Game.Layer_Other : null,
                        null, false, default(Vector2f), 0f);
                }
                else if (!passParticleInfo)
                {
                    // Example: without LessZombieGibs, a missed spine adds 0 or 1 bone and
                    // RandomInt(0, 2) slices to the running totals.
                    rnd_bones += Utils.RandomInt(0, 1);
                    rnd_slices += Game.Config.LessZombieGibs 
                        ? Utils.RandomInt(0, 1) : Utils.RandomInt(0, 2);
                }

                // The bone and meat loops run last so they use the totals built up from the feet,
                // pelvis and spine steps. In these two loops only BaseDefence passes
                // Game.Layer_Other.
                for (int i = 0; i < rnd_bones; i++)
                    Particle.SpawnParticle(spriteCenter, Game.Layer_Objects,
                        Game, (object)ObjectSpawnType.Character_Zombie_Gore, 
                        Position.Y, 
                        new MinMax(-40, 40), 
                        new MinMax(-1500, -500),
                        OriginPosition.X > X 
                            ? new MinMax(-800, -200)
                            : new MinMax(200, 800), 
                        500f, true, true, GIB_BONE.Random(1), false, false,
                        ObjectSpawnType.Invalid, Game.Config.GibShadows,
                        0f, -1, -1f, (byte)Utils.RandomInt(80, 100), (byte)255, 1f, true,
                        false,
                        Game.Level.Mode == GameMode.BaseDefence ? Game.Layer_Other : null,
                        null, false, default(Vector2f), 0f);

                for (int i = 0; i < rnd_slices; i++)
                    Particle.SpawnParticle(spriteCenter, Game.Layer_Objects, Game,
                        (object)ObjectSpawnType.Character_Zombie_Gore,
                        Position.Y, 
                        new MinMax(-40, 40), 
                        new MinMax(-1500, -500),
                        OriginPosition.X > X 
                            ? new MinMax(-800, -200)
                            : new MinMax(200, 800), 
                        500f, true, true, GIB_MEAT.Random(1), false, false,
                        ObjectSpawnType.Invalid, Game.Config.GibShadows, 
                        0f, -1, -1f, (byte)Utils.RandomInt(60, 100), (byte)255, 1f, true,
                        false,
                        Game.Level.Mode == GameMode.BaseDefence ? Game.Layer_Other : null,
                        null, false, default(Vector2f), 0f);
                    
                // The order of the returned counts matches the parameters rnd, rnd_bones,
                // rnd_slices, rnd_pelvis and rnd_spine. The caller must feed them back in that
                // order to reproduce the same leg.
                if (!passParticleInfo) return new Int32[] { rnd, rnd_bones, 
                    rnd_slices, rnd_pelvis, rnd_spine };
                break; // end case 2 ///////////////////////////////////////////////////////////////
        }
        
        // Reached when hands or legs are replayed, and for any bodypart number the switch does not
        // handle.
        return null;
    }
}
