/*
 * Gives Rupert a special weapon when his slot is empty (ID 0) or holds an ID of 8 or above. With 8
 * or above the pickup takes his weapon and waits a quarter second; with an empty slot the base
 * activation runs.
 */
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects.Pickups
{
	// Special weapon pickup
	internal class PrimaryWeaponPickup : WeaponPickup
	{
		// Constructor
		public PrimaryWeaponPickup(Game Game) : base(Game, "object/primaryWeapons") 
		{
			SpawnType = ObjectSpawnType.Pickup_PrimaryWeapon;
		}
		public PrimaryWeaponPickup(Game Game, int type) : base(Game, "object/primaryWeapons", type)
		{
			SpawnType = ObjectSpawnType.Pickup_PrimaryWeapon;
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
				if ((obj as Rupert).Weapon_SpecialID != Type && ((obj as Rupert).Weapon_SpecialID == 0 || (obj as Rupert).Weapon_SpecialID >= 8))
				{
					// t keeps the pickup's type, since SetType below may replace it with Rupert's
					// ID before ChangeSpecialWeapon receives it.
					int t = Type;
					if ((obj as Rupert).Weapon_SpecialID >= 8)
					{
						SetType((obj as Rupert).Weapon_SpecialID, true);
						ReinteractTime = .25f;
					}
					else base.Activate((object)obj);
					(obj as Rupert).ChangeSpecialWeapon(t, true, true);
				}
			}
		}
		public override bool CanBeUsed(Rupert obj) { return (obj.Weapon_SpecialID != Type && (obj.Weapon_SpecialID == 0 || obj.Weapon_SpecialID >= 8)); }
	}
}
