/*
 * Defines two pickups. The zombie repellent pickup, on the server only, slides toward the nearest
 * living player once that player is within PullRange. When a player-controlled character activates
 * it, it adds a random amount of repellent to that player's inventory and refreshes the HUD. The
 * facewear pickup is a HatPickup built with its flag set to true and its own spawn type.
 */
using TALBETRA.Display;
using TALBETRA;

namespace TALBETRA.Entities.Objects.Pickups
{
    class ZombieRepellentPickup : Pickup
    {
        /// <summary>
        /// Used as a speed: each server update moves the pickup PullAcc * dt units, so 200 at a dt
        /// of 0.016 moves it 3.2 units.
        /// </summary>
        public float PullAcc = 200;
        public float PullRange = 100;

        public ZombieRepellentPickup(Game game)
            : base(game, Graphics.GetAnimatedSpriteData("object/pickup/zombieRepellent.xml"))
        {
            SpawnType = ObjectSpawnType.Pickup_ZombieRepellent;
            Model.GotoAndStop(1);
        }

        public override void OnAdded()
        {
            base.OnAdded();

            AddShadow(Game.Layer_Other);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (!Game.IsServer)
                return;

            if (Parent is Effects.Particles.Particle)
                return;

            Characters.Character closest = null;
            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i] == null)
                    continue;
                if (Game.Players[i].Character.IsDead())
                    continue;

                // The strict comparison keeps the earlier player when two are at equal distance,
                // and players whose slot is null or whose character is dead are never chosen.
                if (closest == null || Utils.Distance(Position, closest.Position) > Utils.Distance(Position, Game.Players[i].Character.Position))
                {
                    closest = Game.Players[i].Character;
                }
            }
            
            if (closest != null && Utils.Distance(Position, closest.Position) <= PullRange)
                Position = Utils.GetPointInDirection(Position, (float)Utils.GetAngle(Position, closest.Position, true), PullAcc * dt);
        }

        public override void Activate(dynamic obj = null)
        {
            // Activation with no object still runs the base behaviour but grants nothing.
            if (obj == null)
            {
                base.Activate((object)obj);
            }

            else if(obj is Characters.Character && (obj as Characters.Character).PlayerNo != -1)
            {
                base.Activate((object)obj);

                int add =  Utils.RandomInt(400, 1000);
                Game.Players[obj.PlayerNo].Inventory.Zombie_Repellent += add;
                Game.Players[obj.PlayerNo].UpdateInventory(0);

                Game.HUD.UpdateInventory(true);
                Game.HUD.ShowItemTutorial();
            }
        }
    }


    class FacewearPickup : HatPickup
    {
        public FacewearPickup(Game Game)
            : base(Game, true)
        {
            SpawnType = ObjectSpawnType.Pickup_Facewear;
        }
    }
}
