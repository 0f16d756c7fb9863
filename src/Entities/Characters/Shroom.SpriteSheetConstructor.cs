/*
 * Sets up a Shroom character in its constructor, after the Character base constructor has run: it
 * rolls a random top speed and derives acceleration and friction from it, cuts animations from one
 * sprite sheet, fills the body-part tables with slot values, health, colours and radii, and sets
 * collision, melee and bonus health values.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Particles;

namespace TALBETRA.Entities.Characters
{
    partial class Shroom : Character
    {
        public Shroom(Game Game) : base(Game)
        {
            SpawnType = ObjectSpawnType.Character_Shroom;

            // Old body system
            SpeedMax = Utils.RandomInt(400, 1700) / 10f;
            // Acceleration and friction scale with the rolled speed: a roll of 1000 gives SpeedMax
            // 100, Acc 2500 and Friction 10000.
            Acc = SpeedMax * 25;
            Friction = Acc * 4.0f;

            // Animations
            ImageSpriteSheet = Assets.Texture_Character_Shroom;
            // Each animation is read from the top row of the sheet in 128-pixel frames, starting
            // at the given x offset; idle and walk are also stored in _Anim_Idle and _Anim_Walk.
            _Anim_Idle = Anim_Shroom_Idle = CreateAnimation(ImageSpriteSheet, 0, 0, 128, 128, 1, true);
            _Anim_Walk = Anim_Shroom_Walk = CreateAnimation(ImageSpriteSheet, 128, 0, 128, 128, 8);
            Anim_Shroom_Attack1 = CreateAnimation(ImageSpriteSheet, 8 * 128, 0, 128, 128, 6);
            // Anim_Attack gets the same animation as Anim_Shroom_Attack1.
            Anim_Attack = Anim_Shroom_Attack1;
            // The offset works out to 768 pixels, the seventh frame column.
            Anim_Shroom_TakeDamage = CreateAnimation(ImageSpriteSheet, 4 * 128 + 2 * 128, 0, 128, 128, 2);
            Anim_Shroom_Die = CreateAnimation(ImageSpriteSheet, 7 * 128, 0, 128, 128, 8);
            Anim_Shroom_Gib = CreateAnimation(ImageSpriteSheet, 4 * 128, 0, 128, 128, 5);

            Bleed_AnimScale = 0.5f;

            // Body
            GibSound[1] = Game.Assets.Sound_Gib_Metal;
            Body.Resize(new Vector2f(64, 128));
            // nc goes to colour index 1 and sc to index 0 for most parts, while the weapon hand
            // uses nc for both.
            Color nc = new Color(243, 232, 203);
            Color sc = new Color(186, 239, 213);
            BodyParts[0] = 0;
            BodyParts[1] = 0;
            BodyParts[2] = 0;
            BodyParts[3] = 2;
            BodyParts[4] = 0;
            BodyParts[5] = 0;
            BodyParts[6] = 0;
            BodyParts[7] = 0;
            BodyParts_Health[0] = 12000;
            BodyParts_Health[3] = 3000;
            BodyPartsC[BodyPart.SQUARE_HEAD, 1] = nc;
            BodyPartsC[BodyPart.SQUARE_HEAD, 0] = sc;
            BodyPartsC[BodyPart.SQUARE_BODY, 1] = nc;
            BodyPartsC[BodyPart.SQUARE_BODY, 0] = sc;
            BodyPartsC[BodyPart.SQUARE_LEFT_ARM, 1] = nc;
            BodyPartsC[BodyPart.SQUARE_LEFT_ARM, 0] = sc;
            BodyPartsC[BodyPart.SQUARE_RIGHT_ARM, 1] = nc;
            BodyPartsC[BodyPart.SQUARE_RIGHT_ARM, 0] = sc;
            BodyPartsC[BodyPart.SQUARE_LEFT_LEG, 1] = nc;
            BodyPartsC[BodyPart.SQUARE_LEFT_LEG, 0] = sc;
            BodyPartsC[BodyPart.SQUARE_RIGHT_LEG, 1] = nc;
            BodyPartsC[BodyPart.SQUARE_RIGHT_LEG, 0] = sc;
            BodyPartsC[BodyPart.SQUARE_SHIELD, 0] = sc;
            BodyPartsC[BodyPart.SQUARE_SHIELD, 1] = nc;
            BodyPartsC[BodyPart.SQUARE_WEAPON_HAND, 0] = nc;
            BodyPartsC[BodyPart.SQUARE_WEAPON_HAND, 1] = nc;
            BodyPartRadius[BodyPart.SQUARE_HEAD] = 16;
            BodyPartRadius[BodyPart.SQUARE_BODY] = 18;
            BodyPartRadius[BodyPart.SQUARE_LEFT_ARM] = 8;
            BodyPartRadius[BodyPart.SQUARE_RIGHT_ARM] = 8;
            BodyPartRadius[BodyPart.SQUARE_LEFT_LEG] = 6;
            BodyPartRadius[BodyPart.SQUARE_RIGHT_LEG] = 6;
            BodyPartRadius[BodyPart.SQUARE_SHIELD] = 5;
            BodyPartRadius[BodyPart.SQUARE_WEAPON_HAND] = 4;
            // This overrides the 0 set above, so slot 2 ends up as 3.
            BodyParts[2] = 3;
            SetCollisionRadiusRel(.25f);

            // Set melee
            Melee.Reach = 100;
            Melee.Damage = 1000;
            Melee.HitMax = new MinMax(2);

            // Balance
            HP_Bonus = 5000;
        }
    }
}
