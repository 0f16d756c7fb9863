/*
 * Swaps Rupert's sidearm with the pickup's, so the pickup then shows the weapon he held. No swap
 * happens while his sidearm ID is 6 or equals the pickup's. SetType adds a step for type 5,
 * stopping the "wire" child node on frame 1 when that node exists.
 */
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects.Pickups
{
	// Sidearm pickup
	internal class SidearmPickup : WeaponPickup
	{
		// Constructor
		public SidearmPickup(Game Game) : base(Game, "object/secondaryWeapons") 
		{
			SpawnType = ObjectSpawnType.Pickup_Sidearm;
		}
		public SidearmPickup(Game Game, int type) : base(Game, "object/secondaryWeapons", type)
		{
			SpawnType = ObjectSpawnType.Pickup_Sidearm;
		}

		// On activation
		public override void Activate(dynamic obj = null) 
		{
			if (ReinteractTime > 0) return;

			if (obj == null) base.Activate();
			else
			{
				// Check if it's Rupert
				if (!(obj is Rupert)) return;
				
				// Not same type
				if ((obj as Rupert).Weapon_SidearmID != Type && (obj as Rupert).Weapon_SidearmID != 6)
				{
					// For example, pickup 2 and Rupert holding 4 leaves the pickup as 4 and Rupert
					// with 2.
					int t = Type;
					SetType((obj as Rupert).Weapon_SidearmID, true);
					(obj as Rupert).ChangeSidearm(t, true);
					ReinteractTime = .25f;
				}
			}
		}

		// Set type
		public override void SetType(int type, bool sendNetworkEvent = false)
		{
			base.SetType(type, sendNetworkEvent);

			if (type == 5)
			{
				object c = Obj.GetNode("wire", false, 10, false);
				if (c == null) return;

				((dynamic)c).GotoAndStop(1);
			}
		}

		public override bool CanBeUsed(Rupert obj) { return (obj.Weapon_SidearmID != Type && obj.Weapon_SidearmID != 6); }
	}
}
