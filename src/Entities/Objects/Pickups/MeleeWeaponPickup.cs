/*
 * Lets Rupert swap melee weapons with a pickup, trading types both ways so the pickup then holds
 * the weapon he drops. Activate uses the same test as CanBeUsed, and a quarter-second
 * ReinteractTime blocks an instant swap back.
 */
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.Objects.Pickups
{
	// Melee weapon pickup
	internal class MeleeWeaponPickup : WeaponPickup
	{
		// Constructor
		public MeleeWeaponPickup(Game Game) : base(Game, "object/meleeWeapons") 
		{
			SpawnType = ObjectSpawnType.Pickup_MeleeWeapon;
		}
		public MeleeWeaponPickup(Game Game, int type) : base(Game, "object/meleeWeapons", type)
		{
			SpawnType = ObjectSpawnType.Pickup_MeleeWeapon;
		}

		// Initialize object
		public override void Init()
		{
			base.Init();

			ControlPromptOffset.Y = -125f;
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
				if ((obj as Rupert).Weapon_MeleeID != Type && ((obj as Rupert).Weapon_MeleeID != 9 || (obj as Rupert).BackupWeaponID != Type))
				{
					// is Shovel
					if (Type == 9)
					{
						(obj as Rupert).UseShovel(true);
						// Type 9 is not traded: after UseShovel(true), the base activation handles
						// the pickup instead of SetType.
						base.Activate((object)obj);
					}
					else
					{
						// Check for backup
						if ((obj as Rupert).Weapon_MeleeID == 9)
						{
							// While Rupert holds type 9, the trade goes through his backup slot,
							// so the pickup takes BackupWeaponID and his held weapon stays.
							int t = Type;
							SetType((obj as Rupert).BackupWeaponID, true);
							(obj as Rupert).ChangeMeleeWeaponBackup(t, true);
						}
						else
						{
							// Type is saved first because SetType overwrites it; for example,
							// pickup 3 and Rupert holding 5 leaves the pickup as 5 and Rupert with
							// 3.
							int t = Type;
							SetType((obj as Rupert).Weapon_MeleeID, true);
							(obj as Rupert).ChangeMeleeWeapon(t, true);
						}
						ReinteractTime = .25f;
					}
				}
			}
		}
		public override bool CanBeUsed(Rupert obj) { return (obj.Weapon_MeleeID != Type && (obj.Weapon_MeleeID != 9 || obj.BackupWeaponID != Type)); }
	}
}
