/*
 * A purely visual companion bot spawned by the shop. It has no grid collision, takes no damage and
 * ignores all collision, and it passes move-mode changes on to its connected object.
 */
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.UI;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Objects.Base
{
    class BaseShopBot : BaseObject
    {
        public BaseShopBot(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/building/shopBot.xml"))
        {
            Model.GotoAndStop(1);
            GridCollision = false;
            CanTakeDamage = false;
            IgnoreAllCollision = true;
            HealthMax = 800000;
            Health = HealthMax;
        }
        public override void Init()
        {
            // Disable Network Ignore Add
            BaseObjNetworkSync = false;
            base.Init();
        }
        public override void SetMoving(bool moving)
        {
            // The bot skips the base call and never enters move mode itself.
            if (ConnectedObject != null)
                ConnectedObject.SetMoving(moving);
        }
    }
}
