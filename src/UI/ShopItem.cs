/*
 * Builds and runs one row of an in-game shop: a name panel with a category icon and a separate
 * price panel, both made in the constructor and parked off opposite screen edges. Buy is the
 * purchase path. It checks the player's money and the Enabled flag, applies the effect for the
 * item kind, then either charges through the owning shop and refreshes the HUD or restores the
 * highlight state of the shop's rows. Select, Unselect and the Enabled setter each restyle the
 * same text and sprite children. Close and the constructor share the off-screen position formula,
 * and OnBossRevive syncs a boss revival to the overworld, network peers, Steam stats and save
 * data.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using Steamworks;
using System;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.Network;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	/// <summary>
	/// One purchasable entry for one player. Buy reads and writes that player's save data, and
	/// several branches cast the owning shop to HubShop or call it through dynamic.
	/// </summary>
	internal class ShopItem : DisplayObject
	{
		private Game Game;
		private int PlayerNo;
		private UserInterface Shop;
		public HubShop.Item ItemID;
		public int IconNo = 0;
		public string Description;
		public string SubDescription;
		public int Price;
		/// <summary>
		/// Backing field for Enabled. Writing it directly skips the restyling that the Enabled
		/// setter performs.
		/// </summary>
		public bool _Enabled;
		private AnimatedSprite Icon;
		public AnimatedSprite Back;
		public AnimatedSprite PriceBack;
		private TextOutlined TextName;
		private TextOutlined TextPrice;
		/// <summary>
		/// The constructor sets these to the panels' resting X before pushing the panels off
		/// screen, and Close overwrites them with the off-screen values.
		/// </summary>
		public float BackTargetX;
		public float PriceTargetX;
		public Button Button;
		/// <summary>
		/// Raised only in survivor mode, when a hat, facewear or weapon that is already available
		/// is picked. Args carries the chosen icon number, or the icon number plus 7 for primary
		/// weapons.
		/// </summary>
		public EventHandler<ButtonEventArgs> Bought;
		/// <summary>
		/// Switches Buy from unlocking or equipping items to reporting a pick through Bought.
		/// </summary>
		private bool BuyingForSurvivor = false;

		/// <summary>
		/// Every child must be created here before Enabled, Select or Unselect run, because those
		/// members restyle TextName, TextPrice, Back and PriceBack without null checks.
		/// </summary>
		public ShopItem(Game game, int playerNo, UserInterface shop, HubShop.Item id = HubShop.Item.None, string name = "", string description = "", int price = 0, int icon = 0, float animOffset = 0.0f, string subDescription = "", bool buyingForSurvivor = false)
		{
			Game = game;
			PlayerNo = playerNo;
			ItemID = id;
			IconNo = icon;
			Shop = shop;
			Name = name;
			Description = description;
			Price = price;
			SubDescription = subDescription;
			BuyingForSurvivor = buyingForSurvivor;
			Back = Graphics.GetAnimatedSprite(Game, "gui/menu/hubShop/item.xml", addToUpdateList: true, setFrame: true);
			AddChild(Back, true, true);
			PriceBack = Graphics.GetAnimatedSprite(Game, "gui/menu/hubShop/itemPrice.xml", addToUpdateList: true, setFrame: true);
			PriceBack.Position = new Vector2f(490.0f, 0.0f);
			AddChild(PriceBack, true, true);
			// Frame 1 is the unselected look. Select switches both panels to frame 2 and Unselect
			// switches them back.
			Back.GotoAndStop(1);
			PriceBack.GotoAndStop(1);

			// The icon sheet is chosen by item category, and IconNo then picks the frame within
			// that sheet.
			switch (id)
			{
				case HubShop.Item.Hat:
					Icon = Graphics.GetAnimatedSprite(Game, "gui/icon/hat.xml");
				break;
				case HubShop.Item.Facewear:
					Icon = Graphics.GetAnimatedSprite(Game, "gui/icon/facewear.xml");
				break;
				case HubShop.Item.Weapon_Primary:
					Icon = Graphics.GetAnimatedSprite(Game, "gui/icon/primaryWeapons.xml");
				break;
				case HubShop.Item.Weapon_Sidearm:
					Icon = Graphics.GetAnimatedSprite(Game, "gui/icon/sidearmWeapons.xml");
				break;
				case HubShop.Item.Weapon_Melee:
					Icon = Graphics.GetAnimatedSprite(Game, "gui/icon/meleeWeapons.xml");
				break;
				default:
					Icon = Graphics.GetAnimatedSprite(Game, "gui/icon/general.xml");
				break;
			}
			
			Icon.GotoAndStop(IconNo);

			// An icon number of 0 means the item has no icon, for example the "nothing" hat or
			// facewear, so the sprite is hidden rather than removed.
			if (IconNo == 0)
				Icon.Visible = false;

			Back.AddChild(Icon, true, true);
			TextName = new TextOutlined(name, Fonts.Default, 24, 1.5f, new Vector2f(0, 2.5f));
			FloatRect bounds = TextName.Text.GetGlobalBounds();
			// Centres the name inside a 480x48 panel. For example, text 200 wide and 20 high lands
			// at x=(480-200)/2=140 and y=(48-20)/2-2=12.
			TextName.Position = new Vector2f((480 - bounds.Width) / 2, (48 - bounds.Height) / 2 - 2);
			Back.AddChild(TextName, true, true);
			TextPrice = new TextOutlined(price.ToString(), Fonts.ComicBook, 24, 1.5f, new Vector2f(0, 2.5f));
			bounds = TextPrice.Text.GetGlobalBounds();
			// Right-aligns the price at x=120 in its panel. A price 40 wide is placed at x=80.
			// UpdatePriceText repeats this formula whenever the price changes.
			TextPrice.Position = new Vector2f(120 - bounds.Width, (48 - bounds.Height) / 2 - 4);
			PriceBack.AddChild(TextPrice, true, true);
			// The resting positions have to be captured before the next two lines move the panels.
			BackTargetX = Back.X;
			PriceTargetX = PriceBack.X;
			// The panels are children of this row, so an absolute X of X+Back.X equals
			// -500-animOffset, which is off the left edge. The price panel lands at
			// Game.Size.X+10+animOffset, past the right edge. With animOffset 30, they start at
			// -530 and at the width plus 40.
			Back.X = (-X) - 500 - animOffset;
			PriceBack.X = (Game.Size.X - X) + 10 + animOffset;
		}

		/// <summary>
		/// Each case either applies an effect and leaves bought true, so the shop charges Price
		/// below, or sets bought false so nothing is charged and only highlight states are
		/// refreshed.
		/// </summary>
		public void Buy()
		{
			// A disabled or unaffordable item only plays the negative sound and changes no state.
			if (!Enabled || Game.Players[PlayerNo].Money < Price)
			{
				Audio.PlaySound("gui/SFX_MenuNegative.ogg", 2, 1, 0.08f, 1);
				return;
			}

			bool bought = true;

			switch (ItemID)
			{
				// Consumables add 1000 to the inventory count per purchase. Each Steam stat is
				// incremented only when it could be read first.
				case HubShop.Item.Zombie_Repellent:
					Game.Players[PlayerNo].Inventory.Zombie_Repellent += 1000;
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_repel", out stat))
							SteamUserStats.SetStat("bought_repel", ++stat);
					}
				break;
				case HubShop.Item.Gatling_Defence_Finder:
					Game.Players[PlayerNo].Inventory.Gatling_Defence_Finder += 1000;
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_defence", out stat))
							SteamUserStats.SetStat("bought_defence", ++stat);
					}
				break;
				case HubShop.Item.Zombie_Surfing_Finder:
					Game.Players[PlayerNo].Inventory.Zombie_Surfing_Finder += 1000;
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_surfing", out stat))
							SteamUserStats.SetStat("bought_surfing", ++stat);
					}
				break;
				case HubShop.Item.Treasure_Hunt_Finder:
					Game.Players[PlayerNo].Inventory.Treasure_Hunt_Finder += 1000;
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_treasure", out stat))
							SteamUserStats.SetStat("bought_treasure", ++stat);
					}
				break;
				case HubShop.Item.Mayhem_Finder:
					Game.Players[PlayerNo].Inventory.Mayhem_Finder += 1000;
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_mayhem", out stat))
							SteamUserStats.SetStat("bought_mayhem", ++stat);
					}
				break;
				case HubShop.Item.Hay_Bale:
					// Boss-revival items clear the kill flag on Game.Player, disable themselves so
					// they can't be bought twice, and pass a boss index from 0 to 4 to
					// OnBossRevive.
					Game.Player.Progress.KilledMacheteSlinger = false;
					Enabled = false;
					OnBossRevive(0);
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_hay_bale", out stat))
							SteamUserStats.SetStat("bought_hay_bale", ++stat);
					}
				break;
				case HubShop.Item.Chicken_Leg:
					Game.Player.Progress.KilledFatBoss = false;
					Enabled = false;
					OnBossRevive(1);
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_chicken_leg", out stat))
							SteamUserStats.SetStat("bought_chicken_leg", ++stat);
					}
				break;
				case HubShop.Item.Rotten_Fish:
					Game.Player.Progress.KilledFisherman = false;
					Enabled = false;
					OnBossRevive(2);
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_rotten_fish", out stat))
							SteamUserStats.SetStat("bought_rotten_fish", ++stat);
					}
				break;
				case HubShop.Item.Mystery_Meat:
					Game.Player.Progress.KilledGoliath = false;
					Enabled = false;
					OnBossRevive(3);
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_mystery_meat", out stat))
							SteamUserStats.SetStat("bought_mystery_meat", ++stat);
					}
				break;
				case HubShop.Item.Blood_Bag:
					Game.Player.Progress.KilledSurgeon = false;
					Enabled = false;
					OnBossRevive(4);
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_blood_bag", out stat))
							SteamUserStats.SetStat("bought_blood_bag", ++stat);
					}
				break;
				// Resets the cleared flag and disables the item like the revival items, but calls
				// no OnBossRevive.
				case HubShop.Item.BunchOfJunk:
					Game.Player.Progress.ClearedTowerBridge = false;
					Enabled = false;
					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_bunch_of_junk", out stat))
							SteamUserStats.SetStat("bought_bunch_of_junk", ++stat);
					}
				break;
				case HubShop.Item.Pub_Bed:
					Game.Player.Progress.UnlockedPubBed = true;
					Enabled = false;
				break;
				case HubShop.Item.Dynamite:
					// When dynamite is already at its maximum, nothing is granted or charged. The
					// break leaves the switch at this point.
					if (((Rupert)Game.Players[PlayerNo].Character).Weapon_Dynamite.Ammo >= ((Rupert)Game.Players[PlayerNo].Character).Weapon_Dynamite.AmmoMax)
					{
						bought = false;
						break;
					}

					((Rupert)Game.Players[PlayerNo].Character).Weapon_Dynamite.IncAmmo(1, ((Rupert)Game.Players[PlayerNo].Character).CurrentWeapon == 3);
				
					// The dynamite control tutorial is shown once. In local multiplayer, the flag
					// is set for every local player so it doesn't appear again for the others.
					if (!Game.Players[PlayerNo].Progress.Tutorial_Dynamite)
					{
						ControlTutorial tutorial = Game.ControlTutorials.AddTutorial(Game.Config.PlayerControls[0].Control_Select_Throwable, Language.UI_TUT_DYNAMITE, new Vector2f(100, Game.Size.Y - 100));
						
						tutorial.Position = new Vector2f(Game.Size.X / 2f, Game.Size.Y - 100);
						
						Game.ControlTutorials.RemoveTutorialMessagesIn(TutorialID.Equipment_DynamiteHelp);
						
						if (Game.LocalMultiplayer)
						{
							for (int t = 0; t < Game.Players.Count; t++)
								Game.Players[t].SaveData.Progress.Tutorial_Dynamite = true;
						}
						else
							Game.Player.SaveData.Progress.Tutorial_Dynamite = true;
					}

					{
						int stat;

						if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_dynamite", out stat))
							SteamUserStats.SetStat("bought_dynamite", ++stat);
					}
				break;
				case HubShop.Item.Shirt:
					((HubShop)Shop).OpenShirtChanger(Price);
					bought = false;
				break;
				case HubShop.Item.Character_Customiser:
					((HubShop)Shop).OpenCharacterCustomiser(Price);
					bought = false;
				break;
				case HubShop.Item.Dynamite_Expander:
					// The first purchase raises dynamite capacity to 9, or to 12 when HatBuff is
					// 17, and grants 3 sticks. The item is disabled whether or not it was already
					// unlocked.
					if (!Game.Players[PlayerNo].SaveData.Progress.UnlockedDynamiteExpander)
					{
						Game.Players[PlayerNo].SaveData.Progress.UnlockedDynamiteExpander = true;
						bought = true;
						int amount = 9;

						if (Game.Players[PlayerNo].SaveData.HatBuff == 17)
							amount += 3;
						
						((Rupert)Game.Players[PlayerNo].Character).Weapon_DynamiteAmmoExpanded = true;
						((Rupert)Game.Players[PlayerNo].Character).Weapon_Dynamite.AmmoMax = amount;
						((Rupert)Game.Players[PlayerNo].Character).Weapon_Dynamite.IncAmmo(3, ((Rupert)Game.Players[PlayerNo].Character).CurrentWeapon == 3);
					}

					Enabled = false;
				break;
				case HubShop.Item.Materials:
					// A Price of 250 buys 100 materials, and any other price buys 10. The shop HUD
					// and, if present, the game HUD are both refreshed.
					Game.Players[PlayerNo].MaterialsInc(Price == 250 ? 100 : 10);
					((HubShop)Shop).PlayerHUD.SetMaterials(Game.Players[PlayerNo].Materials);

					if (Game.HUD != null)
						Game.HUD.UpdatePlayersMaterials(PlayerNo);
					break;
				case HubShop.Item.Hat:
					// Colourable hats open a customiser instead and are not charged here.
					// Customiser_Bought only relabels this row after the customiser reports a
					// purchase.
					if (Rupert.HatIsColourable(IconNo))
					{
						HatCustomiser custom = ((dynamic)Shop).OpenHatCustomiser(IconNo, Price);
						custom.Bought += Customiser_Bought;
						bought = false;
					}
					else if (!BuyingForSurvivor)
					{
						// At the home shop, the first purchase of a locked hat relabels the row as
						// unlocked and sets its Price to 25.
						if (((HubShop)Shop).ShopNo == (int)HubShop.ShopLocations.Home && IconNo > 0 && !Game.Players[PlayerNo].SaveData.HatUnlocks[IconNo - 1])
						{
							SubDescription = "\n^2" + Language.UI_SHOP_UNLOCKED;
							Price = 25;
							UpdatePriceText();
						}

						((Rupert)Game.Players[PlayerNo].Character).ChangeHat(IconNo, true);
						((HubShop)Shop).PlayerHUD.SetHat(IconNo, new Color(Game.Players[PlayerNo].SaveData.HatR, Game.Players[PlayerNo].SaveData.HatG, Game.Players[PlayerNo].SaveData.HatB));

						{
							int stat;

							if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_hat", out stat))
								SteamUserStats.SetStat("bought_hat", ++stat);
						}

						// The hat the character now wears is copied into save data after ChangeHat
						// has applied it.
						Game.Players[PlayerNo].SaveData.Hat = Game.Players[PlayerNo].Hat;
					}
					else if (IconNo == 0 || Game.Players[PlayerNo].SaveData.HatUnlocks[IconNo - 1])
						Bought?.Invoke(this, new ButtonEventArgs() { ID = (int)ItemID, Args = new object[] { IconNo } });
					break;
				case HubShop.Item.Facewear:
					if (Rupert.FacewearIsColourable(IconNo))
					{
						// The facewear customiser is not opened when the facewear replaces the
						// head while hat 28 is worn. Either way, nothing is charged here.
						if ((!Rupert.FacewearReplacesHead(IconNo) || Game.Players[PlayerNo].Hat != 28))
						{
							HatCustomiser custom = ((dynamic)Shop).OpenFacewearCustomiser(IconNo, Price);
							custom.Bought += Customiser_Bought;
						}

						bought = false;
					}
					else if (!BuyingForSurvivor)
					{
						if (Shop != null && ((HubShop)Shop).ShopNo == (int)HubShop.ShopLocations.Home && IconNo > 0 && !Game.Players[PlayerNo].SaveData.FacewearUnlocks[IconNo - 1])
						{
							SubDescription = "\n^2" + Language.UI_SHOP_UNLOCKED;
							Price = 25;
							UpdatePriceText();
						}

						((Rupert)Game.Players[PlayerNo].Character).ChangeFacewear(IconNo, true);
						((HubShop)Shop).PlayerHUD.SetFacewear(IconNo, ((Rupert)Game.Players[PlayerNo].Character).FaceWearColour);

						{
							int stat;

							if (Game.SteamworksEnabled && SteamUserStats.GetStat("bought_facewear", out stat))
								SteamUserStats.SetStat("bought_facewear", ++stat);
						}

						Game.Players[PlayerNo].SaveData.Facewear = Game.Players[PlayerNo].Facewear;
					}
					else if (IconNo == 0 || Game.Players[PlayerNo].SaveData.FacewearUnlocks[IconNo - 1])
						Bought?.Invoke(this, new ButtonEventArgs() { ID = (int)ItemID, Args = new object[] { IconNo } });
					break;
				case HubShop.Item.Weapon_Primary:
					// Weapon unlock arrays are indexed by IconNo-1, so icon 1 uses slot 0. Primary
					// weapons are equipped as special weapon IconNo+7, so icon 2 becomes weapon 9.
					if (!Game.Players[PlayerNo].SaveData.WeaponUnlocks_Primary[IconNo - 1])
					{
						Game.Players[PlayerNo].SaveData.WeaponUnlocks_Primary[IconNo - 1] = true;
						((Rupert)Game.Players[PlayerNo].Character).ChangeSpecialWeapon(IconNo + 7, true, true);

						// At the home shop, an unlocked weapon stays listed but is disabled.
						if (Shop is HubShop && ((HubShop)Shop).ShopNo == (int)HubShop.ShopLocations.Home)
						{
							SubDescription = "\n^2" + Language.UI_SHOP_UNLOCKED;
							Enabled = false;
						}
					}
					else if (BuyingForSurvivor)
						Bought?.Invoke(this, new ButtonEventArgs() { ID = (int)ItemID, Args = new object[] { IconNo + 7 } });
					else
						bought = false;
				break;
				case HubShop.Item.Weapon_Sidearm:
					if (!Game.Players[PlayerNo].SaveData.WeaponUnlocks_Sidearm[IconNo - 1])
					{
						Game.Players[PlayerNo].SaveData.WeaponUnlocks_Sidearm[IconNo - 1] = true;
						((Rupert)Game.Players[PlayerNo].Character).ChangeSidearm(IconNo, true);

						if (Shop is HubShop && ((HubShop)Shop).ShopNo == (int)HubShop.ShopLocations.Home)
						{
							SubDescription = "\n^2" + Language.UI_SHOP_UNLOCKED;
							Enabled = false;
						}
					}
					else if (BuyingForSurvivor)
						Bought?.Invoke(this, new ButtonEventArgs() { ID = (int)ItemID, Args = new object[] { IconNo } });
					else
						bought = false;
				break;
				case HubShop.Item.Weapon_Melee:
					if (!Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee[IconNo - 1])
					{
						Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee[IconNo - 1] = true;
						((Rupert)Game.Players[PlayerNo].Character).ChangeMeleeWeapon(IconNo, true);

						if (Shop is HubShop && ((HubShop)Shop).ShopNo == (int)HubShop.ShopLocations.Home)
						{
							SubDescription = "\n^2" + Language.UI_SHOP_UNLOCKED;
							Enabled = false;
						}
					}
					else if (BuyingForSurvivor)
						Bought?.Invoke(this, new ButtonEventArgs() { ID = (int)ItemID, Args = new object[] { IconNo } });
					else
						bought = false;
				break;
			}

			if (bought)
			{
				((dynamic)Shop)?.TakeMoney(Price);

				// The inventory slot index passed here is the item's enum value minus one.
				Game.Players[PlayerNo].UpdateInventory(((int)ItemID) - 1, true);
				Game.HUD.UpdateInventory();
				// The items come first in the list: repellent and the four finders
				if (ItemID <= HubShop.Item.Mayhem_Finder)
					Game.HUD.ShowItemTutorial();
				// Re-selecting applies the colours again, so the price tint reflects the money
				// left after the charge.
				Select();
			}
			else if (Shop is HubShop)
			{
				// With nothing bought, each enabled row is restyled to match its button's
				// selection. This undoes any look changed while a sub-screen was opened.
				foreach (ShopItem i in ((HubShop)Shop).ShopItems)
				{
					if (i.Enabled)
					{
						if (i.Button.Selected)
							i.Select();
						else
							i.Unselect();
					}
				}
			}
		}

		/// <summary>
		/// Subscribed to a hat or facewear customiser's Bought event. It marks this row as unlocked
		/// and re-prices it to 25.
		/// </summary>
		private void Customiser_Bought(object sender, EventArgs e)
		{
			SubDescription = "\n^2" + Language.UI_SHOP_UNLOCKED;
			Price = 25;
			UpdatePriceText();
		}

		/// <summary>
		/// Boss indices 0 to 4 map to the farmhouse, saw mill, fisherman, Goliath and hospital
		/// overworld visuals. The overworld is only touched when it exists.
		/// </summary>
		private void OnBossRevive(int boss)
		{
			if (Game.OverworldLevel != null)
			{
				switch (boss)
				{
					case 0:
						((OverMap)Game.OverworldLevel).Farmhouse.GotoAndStop(1);
					break;
					case 1:
						((OverMap)Game.OverworldLevel).SawMillDeadBoss.Visible = false;
					break;
					case 2:
						((OverMap)Game.OverworldLevel).Fisherman.GotoAndStop(1);
					break;
					case 3:
						if (((OverMap)Game.OverworldLevel).Goliath != null)
							((OverMap)Game.OverworldLevel).Goliath.Revive();
					break;
					case 4:
						((OverMap)Game.OverworldLevel).Hospital.GotoAndStop(1);
					break;
				}
			}	

			if (Game.Multiplayer)
			{
				// Peers receive the MiscEvent type, then the ReviveBoss byte, then the boss index
				// as an int, on the reliable event channel.
				NetBuffer buffer = Game.Conn.CreateMessage(DataMessageType.MiscEvent);
				buffer.Write((byte)MiscEventMessage.ReviveBoss);
				buffer.Write(boss);
				Game.Conn.SendMessage(buffer, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
			}

			if (Game.SteamworksEnabled)
			{
				int stat;

				if (SteamUserStats.GetStat("boss_revives", out stat))
					SteamUserStats.SetStat("boss_revives", (stat + 1));
			}

			Game.Players[PlayerNo].SaveData.Stats.BossRevives++;

			// From the fifth revive onward, the army hat unlock is set on every call. In local
			// multiplayer, it is also set for every local player that has save data.
			if (Game.Players[PlayerNo].SaveData.Stats.BossRevives >= 5)
			{
				Game.Players[PlayerNo].SaveData.HatUnlocks[(int)HatUnlocks.ArmyHat] = true;

				if (Game.LocalMultiplayer)
				{
					for (int t = 0; t < Game.Players.Count; t++)
					{
						if (Game.Players[t]?.SaveData != null)
							Game.Players[t].SaveData.HatUnlocks[(int)HatUnlocks.ArmyHat] = true;
					}
				}

				if (Game.SteamworksEnabled)
				{
					// The achievement is set and stats are stored only if Steam reports it as not
					// yet achieved.
					SteamUserStats.GetAchievement("UNLOCK_ARMYHAT", out bool _achieved);

					if (!_achieved)
					{
						SteamUserStats.SetAchievement("UNLOCK_ARMYHAT");
						SteamUserStats.StoreStats();
					}

				}
			}

		}

		/// <summary>
		/// Selected rows turn gold, and the price turns orange when unaffordable. Only hats,
		/// facewear and weapons pass their Name as the shop message title.
		/// </summary>
		public void Select()
		{
			Back.SetFrame(2);
			PriceBack.SetFrame(2);
			TextName.Color = new Color(255, 215, 55);
			TextPrice.Color = (Game.Players[PlayerNo].Money >= Price) ? new Color(255, 215, 55) : new Color(255, 153, 0);

			if (Shop is HubShop)
				((HubShop)Shop).SetMessage(Description, (ItemID == HubShop.Item.Hat || ItemID == HubShop.Item.Facewear || ItemID >= HubShop.Item.Weapon_Primary && ItemID <= HubShop.Item.Weapon_Melee) ? Name : "", SubDescription);
		}

		/// <summary>
		/// Enabled rows return to white, or red for unaffordable prices. Disabled rows keep the
		/// translucent text that the Enabled setter also uses.
		/// </summary>
		public void Unselect()
		{
			Back.SetFrame(1);
			PriceBack.SetFrame(1);

			if (Enabled)
			{
				TextName.Color = Color.White;
				TextPrice.Color = (Game.Players[PlayerNo].Money >= Price) ? Color.White : new Color(255, 51, 0);
			}
			else
			{
				TextName.Color = new Color(255, 255, 255, 140);
				TextPrice.Color = TextName.Color;
			}

			if (Shop is HubShop)
				((HubShop)Shop).SetMessage("");
		}

		/// <summary>
		/// Uses the same off-screen offsets as the constructor but without animOffset, so all rows
		/// leave toward the same points.
		/// </summary>
		public void Close()
		{
			BackTargetX = -X - 500;
			PriceTargetX = Game.Size.X - X + 10;
		}

		/// <summary>
		/// The setter restyles text, outlines and panel tint, so it must not be called before the
		/// constructor has built those children. Disabling also forces frame 1, so a disabled row
		/// never stays highlighted.
		/// </summary>
		public bool Enabled
		{
			get 
			{
				return _Enabled;
			}
			set
			{
				_Enabled = value;

				if (Enabled)
				{
					TextName.Color = Color.White;
					TextPrice.Color = (Game.Players[PlayerNo].Money >= Price) ? Color.White : new Color(255, 51, 0);

					TextName.OutlineColour = Color.Black;
					TextPrice.OutlineColour = Color.Black;

					Back.SetColor(Color.White, true);
					PriceBack.SetColor(Color.White, true);
				}
				else
				{
					Back.SetFrame(1);
					PriceBack.SetFrame(1);

					TextName.Color = new Color(255, 255, 255, 140);
					TextPrice.Color = TextName.Color;

					TextName.OutlineColour = new Color(0, 0, 0, 30);
					TextPrice.OutlineColour = TextName.OutlineColour;

					// The two panels fade by different amounts: alpha 120 for the name panel and
					// 180 for the price panel.
					Back.SetColor(new Color(255, 255, 255, 120), true);
					PriceBack.SetColor(new Color(255, 255, 255, 180), true);
				}
			}
		}

		/// <summary>
		/// Refreshes the price label after Price changes and re-applies the constructor's
		/// right-alignment for the new text width.
		/// </summary>
		private void UpdatePriceText()
		{
			TextPrice.DisplayedString = Price.ToString();
			FloatRect bounds = TextPrice.Text.GetGlobalBounds();
			TextPrice.Position = new Vector2f(120 - bounds.Width, (48 - bounds.Height) / 2 - 4);
		}
	}
}
