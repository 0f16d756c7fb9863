/*
 * A wagon object for the hub with a travelling merchant and seated zombies on it, which opens a
 * shop when Rupert activates it. OnAdded reads FaceLeft and the position to add mirrored collision
 * polygons to the level. It also places the merchant sprite and builds the zombies as children of
 * the wagon model. Update flips the merchant's straw animation at random intervals. Position,
 * facing and shop stock travel in the spawn packet, and UnpackUpdateSpawn restores them before the
 * object is added.
 */
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using Lidgren.Network;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects
{
    class Carriage : Interactable
    {
        /// <summary>
        /// Stays null until OnAdded creates it, and Update skips the straw animation while it is
        /// null.
        /// </summary>
        AnimatedSprite Merchant;

        /// <summary>
        /// Seconds left before the straw flips direction, set to RandomInt(150, 1200) / 100f, so a
        /// draw of 150 gives 1.5 seconds.
        /// </summary>
        float StrawAnimTimer = 0;
        bool StrawAnimReverse = false;

        public bool FaceLeft = false;

        /// <summary>
        /// Paired with ShopItemIDs by index, so entry i of both lists is one shop item and the two
        /// lists must stay the same length.
        /// </summary>
        public List<byte> ShopItemTypes = new List<byte>();
        public List<byte> ShopItemIDs = new List<byte>();

        public Carriage(Game game)
            : base(game, Graphics.GetAnimatedSpriteData("object/wagon/wagon.xml"))
        { 
            this.SpawnType = ObjectSpawnType.Object_Carriage;
        }

        public override void Init()
        {
            base.Init();

            SyncOverNetwork(-1, true, false, false);
        }

        public override void OnAdded()
        {
            base.OnAdded();

            Vector2i p = new Vector2i((int)this.X, (int)this.Y);
            // The left-facing vertices are the right-facing ones mirrored on x: the right body
            // spans -177 to 210, and the left body spans -210 to 177.
            if (FaceLeft)
            {
                this.Model.ScaleX = -1;

                // Each group is a vertex count followed by four x,y pairs, offset from the wagon
                // position truncated to whole pixels.
                this.Game.Level.AddConvexShapes(
                    4, p.X + -210, p.Y + -65, p.X + 177, p.Y + -65, p.X + 177, p.Y + 52, p.X + -134, p.Y + 52, //body
                    4, p.X + -30, p.Y + 41, p.X + 117, p.Y + 41, p.X + 117, p.Y + 69, p.X + -30, p.Y + 69, //back
                    4, p.X + -360, p.Y + -28, p.X + -110, p.Y + -28, p.X + -110, p.Y + 34, p.X + -360, p.Y + 34, //wheel
                    4, p.X + -88, p.Y + 38, p.X + -21, p.Y + 38, p.X + -21, p.Y + 83, p.X + -88, p.Y + 83  //front
                );
            }
            else
            {
                this.Game.Level.AddConvexShapes(
                    4, p.X + -177, p.Y + -65, p.X + 210, p.Y + -65, p.X + 134, p.Y + 52, p.X + -177, p.Y + 52, //body
                    4, p.X + -117, p.Y + 41, p.X + 30, p.Y + 41, p.X + 30, p.Y + 69, p.X + -117, p.Y + 69, //back
                    4, p.X + 110, p.Y + -28, p.X + 360, p.Y + -28, p.X + 360, p.Y + 34, p.X + 110, p.Y + 34, //wheel
                    4, p.X + 21, p.Y + 38, p.X + 88, p.Y + 38, p.X + 88, p.Y + 83, p.X + 21, p.Y + 83  //front
                ); 
            }

            this.Collision_Base = new RectangleShape(new Vector2f(170, 90));
            // The 170 by 90 base box sits at x -133 when facing left and -23 otherwise, always 42
            // below the origin.
            this.Collision_Base.Position = new Vector2f(this.FaceLeft ? -133 : -23, 42);
            this.IgnoreAllCollision = true;
            this.IgnoreEntityCollision = true;

            //zombies
            AddZombie(new Vector2f(234, -14), 1);
            // These positions are relative to the wagon model, because each zombie is inserted as
            // one of its children, and the second argument picks a preset look.
            AddZombie(new Vector2f(330, -14), 2);
            AddZombie(new Vector2f(205, 24), 3);
            AddZombie(new Vector2f(302, 24), 4);

            this.Merchant = Graphics.GetAnimatedSprite(this.Game, "character/travelingMerchant/travelingMerchant.xml", true, true);
            // The merchant is added to the object layer and not to the wagon model, so its offset
            // and its ScaleX flip must follow FaceLeft by hand.
            this.Merchant.Position = new Vector2f(this.X + (FaceLeft ? -55 : 55), this.Y + 74);
            if (FaceLeft) this.Merchant.ScaleX = -1;
            this.Game.Layer_Objects.AddChild(this.Merchant, true, true);

            // Holding the straw at frame 1 without looping lets Update later run it forward or
            // backward from wherever it stopped.
            this.Merchant.Anim.GetNode("head", false, 10, false).GetNode("straw").GotoAndStop(1);
            this.Merchant.Anim.GetNode("head", false, 10, false).GetNode("straw").Looping = false;
            StrawAnimTimer = Utils.RandomInt(150, 1200) / 100f;

            // The prompt uses the merchant's 55 pixel side offset, so it appears above the
            // merchant.
            this.ControlPromptOffset = new Vector2f(FaceLeft ? -55 : 55, -92);

            this.Game.Level?.LightUpExits();
        }

        /// <summary>
        /// Copies the lists, so later changes to the caller's lists do not alter this shop's stock.
        /// </summary>
        public void SetShopInventory(List<byte> types, List<byte> ids)
        {
            this.ShopItemTypes = new List<byte>(types);
            this.ShopItemIDs = new List<byte>(ids);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (this.Merchant != null)
            {
                this.StrawAnimTimer -= dt;
                // Resetting the timer and toggling the direction, then playing from the current
                // frame, makes the straw reverse in place without jumping.
                if (this.StrawAnimTimer <= 0)
                {
                    this.StrawAnimTimer = Utils.RandomInt(150, 1200) / 100f;
                    this.StrawAnimReverse = !this.StrawAnimReverse;

                    AnimatedSprite t = this.Merchant.Anim.GetNode("head", false, 10, false).GetNode("straw");
                    t.PlayInReverse = this.StrawAnimReverse;
                    t.GotoAndPlay(t.CurrentFrame);
                }
            }
        }

        public override void Activate(object obj = null)
        {
            base.Activate(obj);

            // The cast to dynamic makes the call bind to OpenShop(Entity) at run time, using the
            // argument's actual type.
            this.OpenShop((dynamic)obj);
        }

        /// <summary>
        /// A look outside 1 to 4 skips the switch, which leaves shirt colour 1, no hair setup and
        /// armour frame 1.
        /// </summary>
        private void AddZombie(Vector2f pos, int look = 0)
        {
            int armour = 1;
            Zombie z = new Zombie(this.Game, true);
            z.NetworkSyncEachFrame = false;
            z.InterpolateNetworkPos = false;
            z.IgnoreAllCollision = true;
            z.IgnoreProjectileCollision = true;
            z.CanTakeDamage = false;
            z.CurrentHat = 0;
            z.CurrentFacewear = 0x19;
            z.Armour = 3;
            z.Position = pos;
            int shirtColour = 1;
            switch (look)
            {
                case 1: //bearded zombie
                    z.BodyParts[0] = 0x13;
                    z.HairColour = 8;
                    z.HeadExtraVisible = true;
                    shirtColour = 1;
                    z.LegTint = 140;
                    // The local armour value is the model frame chosen later, which is 2 on the
                    // listed levels and 1 everywhere else.
                    if (this.Game.CurrentLevel == Game.LEVEL.CHURCH_YARD || this.Game.CurrentLevel == Game.LEVEL.BEACH) armour = 2;
                    break;
                case 2: //ginger zombie
                    z.BodyParts[0] = 0x14;
                    z.HairColour = 4;
                    z.HeadExtraVisible = true;
                    shirtColour = 8;
                    z.LegTint = 160;
                    if (this.Game.CurrentLevel == Game.LEVEL.PUB_OUTSIDE || this.Game.CurrentLevel == Game.LEVEL.GRASSY_HILLS) armour = 2;
                    break;
                case 3: //blonde zombie
                    z.BodyParts[0] = 0x16;
                    z.HairColour = 3;
                    z.HeadExtraVisible = true;
                    shirtColour = 4;
                    z.LegTint = 180;
                    if (this.Game.CurrentLevel == Game.LEVEL.FOREST) armour = 2;
                    break;
                case 4: //brown hair zombie
                    z.BodyParts[0] = 0x10;
                    z.HairColour = 2;
                    shirtColour = 3;
                    z.LegTint = 210;
                    break;
            }
            z.BodyParts[1] = shirtColour;
            z.BodyParts[3] = shirtColour;
            z.BodyParts[4] = shirtColour;
            z.LegColor = new Color(z.LegTint, z.LegTint, z.LegTint);
            z.HandFront = Utils.RandomInt(1, 3);
            z.HandBack = Utils.RandomInt(1, 3);

            // Inserting three below the top keeps the last three model children drawn over the
            // zombie.
            this.Model.AddChildAt(z, this.Model.NumChildren - 3);

            z.Model.GotoAndStop(armour);
            z.Model.Anim.GotoAndPlay(Utils.RandomInt(1, z.Model.Anim.TotalFrames - 1));
            z.Model.Anim.GetNode("body").GetNode("armour").Show();
            z.UpdateBodyParts();
            // With graphic pack 1 both the scale and the offset double, so (234, -14) becomes
            // (468, -28).
            if (this.Game.Config.GraphicPack == 1)
            {
                z.SetScale(2);
                z.Position = pos * 2;
            }
        }

        public void OpenShop(Entity obj)
        {
            // The shop opens only for Rupert, only when no hub shop is already open, and only
            // while that player can move.
            if (!(obj is Rupert)) return;
            if(this.Game.HubShop == null && (obj as Rupert).CanMove)
            {
                this.Game.HubShop = new UI.HubShop(this.Game, (obj as Rupert).PlayerNo, (byte)7, Language.DIALOG_TRAVELLINGMERCHANT, 11, this.ShopItemTypes, this.ShopItemIDs);
                this.Game.Layer_GUI.AddChild(this.Game.HubShop, true, true);
                this.Game.HUD.UnselectInventory();
            }
        }

        /// <summary>
        /// The layout after the base data is X and Y as shorts, the facing flag, a count byte, then
        /// a type and ID byte per item, and UnpackUpdateSpawn must read it in that order.
        /// </summary>
        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            //current pos
            buffer.Write((short)this.Position.X);
            buffer.Write((short)this.Position.Y);

            buffer.Write(this.FaceLeft);

            //shop items
            buffer.Write((byte)this.ShopItemTypes.Count);
            // Iterates by ShopItemTypes.Count and indexes ShopItemIDs with the same i.
            for (int i = 0; i < this.ShopItemTypes.Count; i++)
            {
                buffer.Write(this.ShopItemTypes[i]);
                buffer.Write(this.ShopItemIDs[i]);
            }
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            //current pos
            this.SetPosition((float)buffer.ReadInt16(), (float)buffer.ReadInt16());

            this.FaceLeft = buffer.ReadBoolean();

            // Read items are appended to the existing lists rather than replacing them.
            int num = buffer.ReadByte();
            for (int i = 0; i < num; i++)
            {
                this.ShopItemTypes.Add(buffer.ReadByte());
                this.ShopItemIDs.Add(buffer.ReadByte());
            }
        }
    }
}
