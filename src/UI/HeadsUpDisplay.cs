/*
 * Drives the in-game heads-up display: the local player's hearts, money, materials, ammo, item bar
 * and kill-streak skulls; rows for other players; and a boss bar, crosshair, score board, shop
 * notices, ping and FPS readouts, chat and build hints. SetupGraphics builds it all once and, with
 * recreated set, only re-anchors edge-bound pieces and calls UpdateUI. Update runs each frame,
 * easing sliding bars, bullets, skulls and the crosshair toward their targets and counting down
 * the treasure timer. Gameplay and network code push new values in through the Set, Show and
 * UpdatePlayers methods.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Network;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI.Components;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Special;
using Steamworks;
using TALBETRA.UI;

namespace TALBETRA.UI
{
	/// <summary>
	/// Most per-player state is kept twice: fields of the main panel for the local player and a
	/// PlayerHUD row in Players for each other player, with the UpdatePlayers methods choosing
	/// which one to change.
	/// </summary>
	internal class HeadsUpDisplay : UserInterface
	{
		/// <summary>
		/// Container for the local player's panel; Update slides it up by 220 px as a whole, and
		/// its X follows UIBounds.Left.
		/// </summary>
		private DisplayObject MainPlayerHUD;

		private AnimatedSprite Back;

		private TextOutlined Money;

		public Layer Ammo;

		/// <summary>
		/// Filled round sprites, one per round; index i matches AmmoBulletsGrey[i], whose position
		/// is the resting slot the filled sprite slides back to.
		/// </summary>
		private List<AnimatedSprite> AmmoBullets;

		private List<AnimatedSprite> AmmoBulletsGrey;

		/// <summary>
		/// Indexes into AmmoBullets of rounds sliding back up after a refill; Update drops each
		/// index once its sprite reaches the grey slot's Y.
		/// </summary>
		private List<int> AnimateBullets;

		private AnimatedSprite AmmoGraphic;

		private RectangleShape AmmoBar;

		private TextOutlined AmmoText;

		private TextOutlined Materials;

		private AnimatedSprite MaterialsBack;

		public HealthHearts Health;

		private DisplayObject BossHUD;

		private HealthHearts HealthBoss;

		private AnimatedSprite BossIcon;

		private TextOutlined BossName;

		/// <summary>
		/// Last boss bar values, kept so the bar can be rebuilt when graphics are set up again;
		/// null when no boss bar is wanted.
		/// </summary>
		private BossInfo CurrentBossInfo;

		public Button PerkShop;

		private ControlTutorial PerkControlPrompt;

		public Layer Inventory;

		public List<ItemButton> Items;

		public ItemButton FirstItem;

		public Button LastUsedItem;

		public DisplayObject KillStreakTracker;

		private DisplayObject KillStreakEffect;

		private List<AnimatedSprite> KillStreakSkulls;

		private DisplayObject Crosshair;

		private DisplayObject CrosshairInner;

		/// <summary>
		/// 0 hides the crosshair; type 1 may also snap it onto the gun's aim line in Update, and
		/// other non-zero types follow the mouse.
		/// </summary>
		private int CrosshairType;

		/// <summary>
		/// One slot per possible player, sized from Config.MaxPlayers in SetupGraphics;
		/// ClearTempStuff detaches and nulls each entry.
		/// </summary>
		public List<BuildMode> BuildMode;

		public List<ObjectSpawnType> BuildPrevSelectedItem;

		private ControlTutorial HelpBuild;

		private ControlTutorial HelpEdit;

		private TextOutlined FPS;

		private Timer FPSUpdateTimer;

		/// <summary>
		/// Seconds summed by Update while DisplayFPS is on; FPSUpdate divides TimesElapsed by it
		/// and then zeroes both.
		/// </summary>
		private float TimeElapsed;

		private TextOutlined Ping;

		private Timer PingUpdateTimer;

		private TextOutlined TimerText;

		public ControlTutorial TutorialHealDance;

		public DisplayObject PlayerScoresLayer;

		private List<PlayerScore> PlayerScores;

		private List<PlayerScore> PlayerScoresRanked;

		private CallResult<LeaderboardScoresDownloaded_t> SteamLeaderboardScoresDownload;

		/// <summary>
		/// Perks each local player has yet to be told about, indexed by player number;
		/// ShowShopNotifications removes entries once announced.
		/// </summary>
		private List<List<PerkInfo>> PlayersNewPerkInfo;

		private List<PerkInfo> NewPerkInfo;

		public Chat Chat;

		private DisplayObject SurfInfo;

		private AnimatedSprite SurfLine;

		private AnimatedSprite SurfIcon;

		public DefenceWaveBar DefenceWaveBar;

		public bool DisplayFPS = false;

		public bool DisplayPing = true;

		private int AmmoType = 0;

		private float AmmoScale = 1f;

		private int AmmoMax = 0;

		/// <summary>
		/// Player number whose HUD is sliding, -1 when none; Update sets it back to -1 only after a
		/// reverse slide completes.
		/// </summary>
		public int MovePlayerHUD = -1;

		public bool MovePlayerHUDReverse = false;

		private Vector2i HEART_START = new Vector2i(50, 55);

		/// <summary>
		/// Objects added through AddTempUI to Game.Layer_GUI; ClearTempStuff removes them from that
		/// layer.
		/// </summary>
		private List<DisplayObject> TempUI = new List<DisplayObject>();

		public DisplayObject ParticleLayer = new DisplayObject();

		/// <summary>
		/// Accumulates dt so the enemy raycast under the crosshair runs every 0.15 s instead of
		/// each frame.
		/// </summary>
		private float CrosshairHitCheckTimer = 0f;

		private bool CrosshairEnemiesInLine = false;

		public int PlayersInBuildMode = 0;

		/// <summary>
		/// Net count of ToggleEditHelp(true) minus ToggleEditHelp(false) calls; the edit hint shows
		/// while it is above zero.
		/// </summary>
		private int HelpEditC = 0;

		private int TimesElapsed = 0;

		/// <summary>
		/// X of the ping text when placed after the item row, stored by UpdateInventory so UpdateUI
		/// can put it back there.
		/// </summary>
		private float PingXInven = 0f;

		/// <summary>
		/// Mayhem record scores read from Steam leaderboards; -1 means not known or already
		/// announced, which stops SetPlayerScore from showing the same record twice.
		/// </summary>
		private int MayhemWorldRecord = -1;

		private int MayhemFriendRecord = -1;

		private int MayhemPersonalRecord = -1;

		/// <summary>
		/// Stage of the leaderboard download chain in OnDownloadLeaderboardScores: 0 global top
		/// entry, 1 friends top entry, 2 the user's own entry.
		/// </summary>
		private int FetchingScore = 0;

		private List<ShopNotification> Notifications = new List<ShopNotification>();

		/// <summary>
		/// X that BossHUD eases toward in Update: the right UI edge while shown, 750 px past it
		/// while leaving.
		/// </summary>
		private float BossHUDTargetX = 0f;

		/// <summary>
		/// Top-left of the first other-player row; rows stack downward PLAYERS_GAP pixels apart, so
		/// the third row sits at Y 240 + 2 * 150 = 540.
		/// </summary>
		private Vector2i PLAYERS_START = new Vector2i(12, 240);

		private int PLAYERS_GAP = 150;

		public List<PlayerHUD> Players = new List<PlayerHUD>();

		public DisplayObject Testing = new DisplayObject();

		/// <summary>
		/// Scale SurfInfo eases toward; setting it to 0 makes Update shrink the bar and then
		/// release it.
		/// </summary>
		private float SurfInfoTargetScale = 1f;

		/// <summary>
		/// Length of the local player's current kill streak; Update lights that many of the 16
		/// skulls.
		/// </summary>
		public int KillStreakCount = 0;

		public HeadsUpDisplay(Game Game) : base(Game)
		{
			ControllerEmulateArrowKeys = false;
			ArrowKeyNavigation = false;

			// Ping text is for online clients only: it is turned off when the config hides it, the
			// game is offline, or this instance is the server.
			if ((DisplayPing) && ((!Game.Config.ShowPingOnHud) || (!Game.Multiplayer) || (Game.IsServer)))
				DisplayPing = false;
		}

		/// <summary>
		/// With recreated set the existing objects are kept and only pieces anchored to the right
		/// UI edge or the screen size move; otherwise the whole HUD is built, which must happen
		/// before the other methods that use these fields.
		/// </summary>
		public override void SetupGraphics(bool recreated)
		{
			// RIGHTX is the right edge of the UI bounds, the anchor for the perk button, FPS text
			// and build hints.
			PLAYERS_START = new Vector2i((int)Game.UIBounds.Left + 12, 240);
			float RIGHTX = Game.UIBounds.Left + Game.UIBounds.Width;

			if (recreated)
			{
				MainPlayerHUD.X = Game.UIBounds.Left;

				if (PerkShop != null)
				{
					PerkShop.Position = new Vector2f(RIGHTX - 100, Game.Size.Y - 40);
					PerkControlPrompt.Position = PerkShop.Position + new Vector2f(-PerkShop.Sprite.Width + 75f, 8f);
				}

				if (FPS != null)
					FPS.Position = new Vector2f(RIGHTX - 75, Game.Size.Y - 40);

				if (DefenceWaveBar != null)
				{
					DefenceWaveBar.Position = new Vector2f(Game.Size.X / 2, 140);

					// A height-to-width ratio of at least 0.75 means a 4:3 or narrower screen:
					// 1024x768 gives 0.75 and halves the wave bar, while 1920x1080 gives 0.5625
					// and keeps its scale.
					if (((float)Game.Size.Y / (float)Game.Size.X) >= 0.75f)
						DefenceWaveBar.ScaleTarget = 0.5f;
				}

				if (HelpBuild != null)
					HelpBuild.Position = new Vector2f(RIGHTX - 40f, 35);

				if (HelpEdit != null)
					HelpEdit.Position = new Vector2f(RIGHTX - 40f, 90);

				if (SurfInfo != null)
					SurfInfo.Position = new Vector2f(RIGHTX / 2, 200);

				UpdateUI();
			}
			else
			{
				Game.Layer_OtherAbove.AddChild(Testing, true);

				MainPlayerHUD = new DisplayObject();
				MainPlayerHUD.X = Game.UIBounds.Left;
				AddChild(MainPlayerHUD);

				Back = Graphics.GetAnimatedSprite(Game, "gui/hud/hud.xml");
				Back.Position = new Vector2f(12, 95);
				MainPlayerHUD.AddChild(Back);

				// Heart colour comes from save data, falling back to 0 when the player has no
				// save.
				Health = new HealthHearts(Game, Game.Player.SaveData == null ? 0 : Game.Player.SaveData.HeartColour);
				Health.SetPosition(HEART_START);
				SetHealthMax(Game.Player.Character.HealthMax);
				SetHealth(Game.Player.Character.Health);
				// The heal-perk effect shows only for a Rupert with HealOnMoveDirChange, and not
				// in local multiplayer where the main hearts are hidden.
				if (!Game.LocalMultiplayer && Game.Player.Character is Rupert && (Game.Player.Character as Rupert).HealOnMoveDirChange)
					Health.ShowHealPerk();
				MainPlayerHUD.AddChild(Health);

				// The placeholder string only sizes the text until SetMoney below replaces it.
				Money = new TextOutlined("100,000", Fonts.ComicBook, (uint)38, 3, new Vector2f() { X = 0, Y = 3 });
				Money.OutlineColour = new Color((byte)(25), (byte)(21), (byte)(5));
				SetMoney(Game.Player.Money);
				MainPlayerHUD.AddChild(Money);

				MaterialsBack = Graphics.GetAnimatedSprite(Game, "gui/hud/mats.xml");
				MaterialsBack.Position = new Vector2f(0, 72);
				Back.AddChild(MaterialsBack);

				Materials = new TextOutlined("10,000", Fonts.ComicBook, (uint)38, 3, new Vector2f() { X = 0, Y = 3 });
				Materials.OutlineColour = new Color((byte)(25), (byte)(21), (byte)(5));
				SetMaterials(Game.Player.Materials);
				MainPlayerHUD.AddChild(Materials);
				// Materials are shown only in BaseDefence levels.
				SetMaterialsVisible(Game.Level != null && Game.Level.Mode == GameMode.BaseDefence);

				AmmoBullets = new List<AnimatedSprite>();
				AmmoBulletsGrey = new List<AnimatedSprite>();
				AnimateBullets = new List<int>();

				Ammo = new Layer();
				MainPlayerHUD.AddChild(Ammo);

				// The ammo readout is built only when a single local Rupert holds a weapon;
				// otherwise the Ammo layer stays empty.
				if (Game.Player != null && Game.Player.Character is Rupert && !Game.LocalMultiplayer && (Game.Player.Character as Rupert).Weapon != null)
					SetAmmoMax((Game.Player.Character as Rupert).Weapon.AmmoMax, (Game.Player.Character as Rupert).Weapon.Ammo, (Game.Player.Character as Rupert).Weapon.AmmoType, (Game.Player.Character as Rupert).Weapon.AmmoReserve);

				string PerkShopPath = "gui/button/perks.xml";
				// Some languages use their own perk button art; the chinese check runs after the
				// others, so it would override them.
				if (Game.Config.Language == "japanese")
					PerkShopPath = "gui/button/perks-japanese.xml";
				else if (Game.Config.Language == "russian")
					PerkShopPath = "gui/button/perks-russian.xml";
				if (Game.Config.Language == "chinese_simplified" || Game.Config.Language == "chinese_traditional")
					PerkShopPath = "gui/button/perks-chinese.xml";
				PerkShop = AddButton(PerkShopPath, 1);
				PerkShop.Position = new Vector2f(RIGHTX - 100, Game.Size.Y - 40);
				// The perk button is usable on the overmap, or in the church or pub once the start
				// tutorial is done.
				PerkShop.Visible = (Game.CurrentLevel == Game.LEVEL.OVERMAP || ((Game.CurrentLevel == Game.LEVEL.CHURCH || Game.CurrentLevel == Game.LEVEL.PUB) && Game.Player.SaveData.Progress.Tutorial_Start));
				PerkShop.Enabled = PerkShop.Visible;
				var PerkShopBounds = (PerkShop.Sprite as AnimatedSprite).GetBounds();
				// The click area is 50 px wider than the sprite and centred on it: a 200x60 sprite
				// gets a 250x60 rect starting at (-125, -30).
				PerkShop.HitRect = new FloatRect(-(PerkShopBounds.Width + 50) / 2, -PerkShopBounds.Height / 2, PerkShopBounds.Width + 50, PerkShopBounds.Height);

				PerkControlPrompt = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[0].Control_PerkShop, new Vector2f(), this, true, true, false, -1, true, "", "");
				PerkControlPrompt.Position = PerkShop.Position + new Vector2f(-PerkShop.Sprite.Width + 75f, 8f);
				PerkControlPrompt.RemoveOnLevelChange = false;
				AddChild(PerkControlPrompt);

				// Pending-perk lists are loaded before ShowShopNotifications, which reads them;
				// local multiplayer keeps one list per player slot, with null for empty slots.
				if (Game.LocalMultiplayer)
				{
					PlayersNewPerkInfo = new List<List<PerkInfo>>();

					for (int p = 0; p < Game.Players.Count; p++)
					{
						if (Game.Players[p] != null)
							PlayersNewPerkInfo.Add(TALBETRA.UI.PerkShop.GetListOfNextPerks(Game.Players[p].SaveData));
						else
							PlayersNewPerkInfo.Add(null);
					}
				}
				else
				{
					NewPerkInfo = TALBETRA.UI.PerkShop.GetListOfNextPerks(Game.Player.SaveData);
				}

				ShowShopNotifications();

				KillStreakTracker = new DisplayObject();
				KillStreakEffect = new DisplayObject();
				KillStreakSkulls = new List<AnimatedSprite>();
				// 16 skulls are laid out in two rows of eight, 25 px apart; each position gets a
				// faint base skull and a zero-scale overlay, kept in KillStreakSkulls, that Update
				// grows as kills are counted.
				int cX = 0, cY = 0;
				for (int i = 0; i < 16; i++)
				{
					AnimatedSprite skull = Graphics.GetAnimatedSprite(Game, "gui/hud/skull.xml");
					skull.Position = new Vector2f(cX * 25, cY * 25);
					skull.SetColor(new Color(255, 255, 255, 40));
					KillStreakTracker.AddChild(skull);

					AnimatedSprite skull2 = Graphics.GetAnimatedSprite(Game, "gui/hud/skull.xml");
					skull2.Position = new Vector2f(cX * 25, cY * 25);
					skull2.SetScale(0);
					KillStreakTracker.AddChild(skull2);
					KillStreakSkulls.Add(skull2);

					++cX;
					if (cX >= 8)
					{
						cX = 0;
						++cY;
					}
				}
				// With the materials box shown the tracker sits to its right; otherwise it sits
				// further left and slightly higher.
				KillStreakTracker.Position = MaterialsBack.Visible ? new Vector2f(this.Back.X + 300f, this.Back.Y + 102f) : new Vector2f(this.Back.X + 50f, this.Back.Y + 90);
				KillStreakEffect.Position = KillStreakTracker.Position;
				MainPlayerHUD.AddChild(KillStreakEffect);
				MainPlayerHUD.AddChild(KillStreakTracker);
				KillStreakTracker.Visible = Game.CurrentLevel != Game.LEVEL.OVERMAP && Game.Player.Character is Rupert && (Game.Player.Character as Rupert).KillStreakEnabled && !Game.LocalMultiplayer;

				Inventory = new Layer();
				Inventory.Position = Back.Position + new Vector2f(0, 80);
				// Added at index 0 so the item row draws beneath the rest of the panel.
				MainPlayerHUD.AddChildAt(Inventory, 0);
				int InventoryWidth = 0;
				// The main item bar exists only for a single local player or online play; its five
				// slots map to HubShop.Item values 1 to 5.
				if (Game.Players.Count == 1 || Game.Multiplayer)
				{
					Items = new List<ItemButton>();
					for (int i = 0; i < 5; i++)
						Items.Add(null);

					InventoryWidth = UpdateInventory();
				}

				SetupCrosshair();

				if (DisplayFPS)
				{
					FPS = new TextOutlined("00.0", Fonts.ComicBook, (uint)38, 0, new Vector2f());
					FPS.Position = new Vector2f(RIGHTX - 75, Game.Size.Y - 40);
					FPS.Color = Color.White;
					AddChild(FPS);

					FPSUpdateTimer = new Timer(1000);
					FPSUpdateTimer.Elapsed += new ElapsedEventHandler(FPSUpdate);
					FPSUpdateTimer.Start();
				}

				if ((DisplayPing) && ((!Game.Config.ShowPingOnHud) || (!Game.Multiplayer) || (Game.IsServer)))
					DisplayPing = false;
				if (DisplayPing)
				{
					Ping = new TextOutlined("000ms", Fonts.ComicBook, (uint)20, 2, new Vector2f { X = 0, Y = 2 });
					// Ping sits 15 px right of the item row, or next to the panel background when
					// the row is empty.
					Ping.Position = new Vector2f(InventoryWidth == 0 ? Back.X + 80f + Ping.GetLocalBounds().Width / 2 : Inventory.X + InventoryWidth + 15, 190);
					PingXInven = Ping.X;
					Ping.Color = new Color(255, 255, 255, 180);
					Ping.OutlineColour = new Color(0, 0, 0, 100);
					AddChild(Ping);

					// Call PingUpdate to update ping once
					PingUpdate();
				}

				// The ping timer runs in any online game, even without the HUD readout, because
				// PingUpdate also refreshes the pause menu's ping.
				if (Game.Multiplayer)
				{
					PingUpdateTimer = new Timer(4000);
					PingUpdateTimer.Elapsed += new ElapsedEventHandler(PingUpdate);
					PingUpdateTimer.Start();
				}

				AddChild(ParticleLayer);

				Chat = new Chat(Game);
				AddChild(Chat);

				SetupPlayerHUD();

				BuildMode = new List<BuildMode>();
				BuildPrevSelectedItem = new List<ObjectSpawnType>();
				// Build-mode slots start empty, and each remembers Base_Block1x2 as its previously
				// chosen piece.
				for (int i = 0; i < Game.Config.MaxPlayers; ++i)
				{
					BuildMode.Add(null);
					BuildPrevSelectedItem.Add(ObjectSpawnType.Base_Block1x2);
				}

				// If boss values survive from before, the boss bar is rebuilt, along with its name
				// and icon when it belongs to a player.
				if (CurrentBossInfo != null)
				{
					AddBossHealth(CurrentBossInfo.Health, CurrentBossInfo.HealthMax, CurrentBossInfo.Icon);
					if (CurrentBossInfo.PlayerNo != -1)
					{
						SetBossName(CurrentBossInfo.Name, CurrentBossInfo.PlayerNo);
						SetBossIcon(CurrentBossInfo.Icon, CurrentBossInfo.Head, CurrentBossInfo.Hair);
					}
				}

				if (recreated)
					UpdateUI();
			}
		}

		/// <summary>
		/// Stops and disposes both timers so their Elapsed handlers no longer call into this HUD
		/// after teardown, then clears control prompts.
		/// </summary>
		public override void Deinit()
		{
			base.Deinit();

			if (FPSUpdateTimer != null)
			{
				FPSUpdateTimer.Stop();
				FPSUpdateTimer.Dispose();
				FPSUpdateTimer = null;
			}

			if (PingUpdateTimer != null)
			{
				PingUpdateTimer.Stop();
				PingUpdateTimer.Dispose();
				PingUpdateTimer = null;
			}

			Game.ControlTutorials.ClearAll(false);
		}

		/// <summary>
		/// Per-frame pass that eases each animated HUD element toward its target and, in treasure
		/// mode, also counts down the level's timer.
		/// </summary>
		public override void Update(float dt)
		{
			if (Health != null)
			{
				if (Health.Visible)
					Health.Update(dt);
			}

			if (HealthBoss != null)
				HealthBoss.Update(dt);

			if ((Game.Running) && (CrosshairType != 0) && (Game.Player?.Character != null && !Game.Player.Character.IsDead()))
			{
				// Type 1 snaps to the aim line only while a visible Rupert holds a visible,
				// aimable weapon other than slot 3, the mounted gun or a flamethrower; every other
				// case follows the mouse.
				if (CrosshairType == 1 && Game.Player.Character is Rupert && Game.Player.Character.Visible && (Game.Player.Character as Rupert).WeaponVisible() && (Game.Player.Character as Rupert).CurrentWeapon != 3 && (Game.Player.Character as Rupert).Weapon != null && !(Game.Player.Character as Rupert).UsingMountedGun && !((Game.Player.Character as Rupert).Weapon is Flamethrower))
				{
					Vector2f? LineFrom = null;
					// The line starts in the front arm's gun node, using the special node on arm
					// frame 2 and the sidearm node otherwise, at point (-100, spawn Y) in that
					// node's space.
					if ((Game.Player.Character as Rupert).CurrentWeapon <= 2 && (Game.Player.Character as Rupert).CanAimWeapon && (Game.Player.Character as Rupert).Model.Anim.NodeExists("armfront"))
					{
						string gunNode = (Game.Player.Character as Rupert).Model.Anim.GetNode("armfront").CurrentFrame == 2 ? "special" : "sidearm";
						NodePoint projSpawnPos = (Game.Player.Character as Rupert).Model.Anim.GetNode("armfront")?.GetNode(gunNode)?.GetNode("projSpawnPos");
						if (projSpawnPos != null)
							LineFrom = (Game.Player.Character as Rupert).Model.Anim.GetNode("armfront").GetNode(gunNode).LocalToGlobal(new Vector2f(-100f, projSpawnPos.Y));
					}

					// The crosshair is placed along the aim angle at the mouse's distance from
					// that start, so it follows the weapon's direction rather than the raw cursor.
					if (LineFrom.HasValue)
						Crosshair.Position = Utils.GetPointInDirection(LineFrom, (Game.Player.Character as Rupert).AimAngle, Utils.Distance(LineFrom, Game.MousePos));
					else
						Crosshair.Position = new Vector2f(Game.MousePos.X, Game.MousePos.Y);
				}
				else
					Crosshair.Position = new Vector2f(Game.MousePos.X, Game.MousePos.Y);

				// Outside the overmap the crosshair turns to face a point 70 px above the
				// character's origin.
				if (Game.CurrentLevel != Game.LEVEL.OVERMAP)
					Crosshair.Rotation = (float)(Utils.GetAngle(Crosshair.Position, new Vector2f(Game.Player.Character.X, Game.Player.Character.Y - 70), true));
				else if (Crosshair.Rotation != 0)
					Crosshair.Rotation = 0;

				if (Game.Config.CrosshairCheckEnemies)
				{
					CrosshairHitCheckTimer += dt;

					// Subtracting rather than zeroing keeps leftover time: dt steps of 0.1 reach
					// 0.2, fire, and leave 0.05.
					if (CrosshairHitCheckTimer >= 0.15f)
					{
						CrosshairHitCheckTimer -= 0.15f;

						// Resets to the black, unscaled look before testing; a hit below turns the
						// centre red and grows the crosshair to 1.25.
						CrosshairInner.SetColor(new Color(0, 0, 0, 180));
						CrosshairEnemiesInLine = false;
						Crosshair.SetScale(1.0f);

						if (Game.CurrentLevel != Game.LEVEL.OVERMAP && Game.Player.Character != null && !Game.Player.Character.IsDead() && Game.Player.Character.Visible && Game.Player.Character is Rupert && (Game.Player.Character as Rupert).WeaponVisible() && (Game.Player.Character as Rupert).CurrentWeapon != 3)
						{
							// Both ends of the ray are made camera-relative by subtracting
							// Game.Camera.Position; a missing node gives null and skips the test.
							Vector2f? LineFrom = (Game.Player.Character as Rupert).CurrentWeapon <= 2 ? Game.Player.Character.Model.Anim.GetNode("armfront")?.GetNode(Game.Player.Character.Model.Anim.GetNode("armfront").CurrentFrame == 2 ? "special" : "sidearm")?.GetNode("projSpawnPos")?.GlobalPosition() - Game.Camera.Position : null;

							if (LineFrom.HasValue)
							{
								for (int i = 0; i < Game.Level.CollisionList.Count; ++i)
								{
									// Only living non-Rupert characters with a collision body are
									// tested, and the first hit ends the search.
									if (!(Game.Level.CollisionList[i] is Character) || (Game.Level.CollisionList[i] as Character).IsDead() || Game.Level.CollisionList[i] is Rupert || Game.Level.CollisionList[i].Collision_Body == null)
										continue;

									if ((Game.Level.CollisionList[i] as Character).RaycastAgainstBody(LineFrom.Value, new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Game.Camera.Position, false) is Vector2f)
									{
										CrosshairEnemiesInLine = true;
										CrosshairInner.SetColor(new Color(255, 0, 0, 180));
										Crosshair.SetScale(1.25f);
										break;
									}
								}
							}
						}
					}
				}
			}

			// SetAmmo pushed refilled rounds 30 * AmmoScale px down; each eases back to its grey
			// slot at 10 * dt, and its index is dropped on arrival, with --i keeping the loop on
			// the next entry.
			if (AnimateBullets != null && AnimateBullets.Count != 0)
			{
				for (int i = 0; i < AnimateBullets.Count; ++i)
				{
					var _bi = AnimateBullets[i];
					AmmoBullets[_bi].Y = Utils.LinearInterpolate(AmmoBullets[_bi].Y, AmmoBulletsGrey[_bi].Y, 10 * dt, true, 1f);
					if (AmmoBullets[_bi].Y == AmmoBulletsGrey[_bi].Y)
					{
						AnimateBullets.RemoveAt(i);
						--i;
					}
				}
			}

			try
			{
				// Exceptions from any row's Update are caught and dropped, so the rest of this
				// frame's HUD work still runs.
				foreach (PlayerHUD p in Players)
				{
					if (p != null)
						p.Update(dt);
				}
			}
			catch (Exception)
			{
			}

			if (KillStreakSkulls != null)
			{
				// Skull i is lit while the streak exceeds i; deathTime maps the newest kill to
				// skull count - 1 and looks up its timer in the character's KillStreakTracker.
				for (int i = 0; i < KillStreakSkulls.Count; ++i)
				{
					if (KillStreakCount > i)
					{
						int deathTime = KillStreakCount - 1 - i;
						float deathFactor = 1f;
						// Timers of 2 or less scale and fade the skull: a timer of 1 gives factor
						// 0.5, a scale target of 0.5 and alpha 127; the scale target never drops
						// below 0.1.
						if (deathTime >= 0 && deathTime < (Game.Player.Character as Rupert).KillStreakTracker.Count && (Game.Player.Character as Rupert).KillStreakTracker[deathTime] <= 2f)
							deathFactor = (Game.Player.Character as Rupert).KillStreakTracker[deathTime] / 2f;
						KillStreakSkulls[i].SetScale(Utils.LinearInterpolate(KillStreakSkulls[i].ScaleX, Math.Max(deathFactor, 0.1f), 20 * dt, true, 0.005f));
						KillStreakSkulls[i].SetAlpha((byte)(255f * deathFactor));
					}
					else
					{
						KillStreakSkulls[i].SetScale(Utils.LinearInterpolate(KillStreakSkulls[i].ScaleX, 0, 12 * dt, true, 0.005f));
					}
				}
			}

			// Slides either the local main panel or another player's row; once a reverse slide
			// finishes MovePlayerHUD returns to -1, while a forward slide leaves it set so that
			// HUD stays off-screen.
			if (MovePlayerHUD != -1)
			{
				// The main panel moves up to Y -220 or back to 0, and the other rows are laid out
				// again with that offset so they move with it.
				if (MovePlayerHUD == Game.Player.Character.PlayerNo && (Game.Multiplayer || Game.Players.Count == 1))
				{
					if ((!MovePlayerHUDReverse && MainPlayerHUD.Y != -220) || (MovePlayerHUDReverse && MainPlayerHUD.Y != 0))
					{
						MainPlayerHUD.Y = Utils.LinearInterpolate(MainPlayerHUD.Y, MovePlayerHUDReverse ? 000 : -220, 10 * dt, true, 1.0f);
						int c = 0;
						for (int i = 0; i < Players.Count; ++i)
						{
							if (Players[i] == null)
								continue;

							Players[i].SetPosition(new Vector2f(PLAYERS_START.X, PLAYERS_START.Y + MainPlayerHUD.Y + (c * PLAYERS_GAP)));
							++c;
						}
					}
					else if (MovePlayerHUDReverse)
					{
						MovePlayerHUD = -1;
						MovePlayerHUDReverse = false;
					}
				}
				else if (Players.Count > 0 && (Players[MovePlayerHUD] != null))
				{
					// Another player's row slides to X -800 or back to PLAYERS_START.X while the
					// remaining rows close or reopen the gap; during a forward slide the moving
					// row is left out of the stacking count.
					if ((!MovePlayerHUDReverse && Players[MovePlayerHUD].X > -800) || (MovePlayerHUDReverse && Players[MovePlayerHUD].X < PLAYERS_START.X))
					{
						Players[MovePlayerHUD].X = Utils.LinearInterpolate(Players[MovePlayerHUD].X, MovePlayerHUDReverse ? PLAYERS_START.X : -800, 10 * dt, true, 1.0f);
						int c = 0;
						for (int i = 0; i < Players.Count; ++i)
						{
							if (Players[i] == null || (!MovePlayerHUDReverse && i == MovePlayerHUD))
								continue;

							Players[i].Y = Utils.LinearInterpolate(Players[i].Y, PLAYERS_START.Y + (c * PLAYERS_GAP), 10 * dt, true, 1.0f);
							++c;
						}
					}
					else if (MovePlayerHUDReverse)
					{
						MovePlayerHUD = -1;
						MovePlayerHUDReverse = false;
					}
				}
			}

			// Once a leaving boss bar reaches its off-screen target, RemoveBossHealth(false)
			// detaches it.
			if (BossHUD != null && BossHUD.X != BossHUDTargetX)
			{
				BossHUD.X = Utils.LinearInterpolate(BossHUD.X, BossHUDTargetX, (BossHUDTargetX == 0 ? 8 : 4) * dt, true, 1.0f);

				if (BossHUD.X == BossHUDTargetX && BossHUDTargetX > Game.Size.X)
					RemoveBossHealth(false);
			}

			// Each frame adds one to the count and dt to the time for the next FPS sample.
			if (DisplayFPS)
			{
				TimeElapsed += dt;
				TimesElapsed++;
			}

			// Eases the surfing bar's scale toward SurfInfoTargetScale, faster when hiding (8 *
			// dt) than when showing (4 * dt).
			if (SurfInfo != null && SurfInfo.ScaleX != SurfInfoTargetScale)
			{
				SurfInfo.SetScale(Utils.LinearInterpolate(SurfInfo.ScaleX, SurfInfoTargetScale, (SurfInfoTargetScale == 0 ? 8 : 4) * dt, true, 0.005f));
				if (SurfInfoTargetScale == 0 && SurfInfo.X <= 0)
				{
					RemoveChild(SurfInfo);
					SurfInfo = null;
					SurfLine = null;
					SurfIcon = null;
				}
			}

			// Finished notifications are dropped, with --i keeping the index on the next entry;
			// the count check stops the loop if the list was emptied during an Update call.
			for (int i = 0; i < Notifications.Count; ++i)
			{
				Notifications[i].Update(dt);
				if (Notifications.Count == 0)
					break;
				if (Notifications[i].Finished)
				{
					Notifications.RemoveAt(i);
					--i;
				}
			}

			// In treasure mode the HUD itself counts down Game.Level.MiniGameTreasureTime,
			// clamping it at 0 so it never goes negative.
			if (Game.Level != null && Game.Level.Mode == GameMode.Treasure && Game.Running)
			{
				if (Game.Level.MiniGameTreasureTime != 0)
				{
					if (TimerText == null)
					{
						// Timer text is created once, centred with a 15 px nudge right, at alpha 0
						// so it can fade in.
						TimerText = new TextOutlined("10.00", Fonts.ComicBook, (uint)42, 3, new Vector2f() { X = 0, Y = 3 });
						FloatRect rc = TimerText.GetLocalBounds();
						TimerText.Position = new Vector2f((Game.Size.X - rc.Width) / 2f + 15f, 20f);

						TimerText.SetAlpha(0);
						AddChild(TimerText);
					}

					if (Game.Level.MiniGameTreasureTime <= dt)
						Game.Level.MiniGameTreasureTime = 0;
					else
						Game.Level.MiniGameTreasureTime -= dt;

					TimerText.DisplayedString = Game.Level.MiniGameTreasureTime.ToString("0.00");
					// In the last 30 s the green and blue channels fall with the time left,
					// reddening the text: at 15 s the factor is 0.5, so both are about 127.
					if (Game.Level.MiniGameTreasureTime <= 30f)
					{
						byte c = (byte)(Utils.LinearInterpolate(0, 255f, Game.Level.MiniGameTreasureTime / 30f, true, 1f));
						TimerText.Text.FillColor = new Color(TimerText.Text.FillColor.R, c, c, TimerText.Text.FillColor.A);
					}

					if (TimerText.Text.FillColor.A < 255)
						TimerText.SetAlpha((byte)Utils.LinearInterpolate(TimerText.TintColor.A, 255f, 6f * dt, true, 1.0f, false));

					// Music speeds up over the last 30 s: pitch is 1.5 with 15 s left and 2.0 at
					// 0.
					if (Game.Level.MiniGameTreasureTime <= 30f)
						Audio.Music.Pitch = 1f + (1f - (Game.Level.MiniGameTreasureTime / 30f));
				}
				else
				{
					// With the timer at 0 the text fades out and is removed at alpha 0, and a
					// raised pitch eases back toward 1.
					if (TimerText != null)
					{
						TimerText.SetAlpha((byte)Utils.LinearInterpolate(TimerText.TintColor.A, 0, 15f * dt, true, 1.0f, false));
						if (TimerText.Text.FillColor.A == 0)
						{
							RemoveChild(TimerText);
							TimerText = null;
						}
					}

					if (Audio.Music.Pitch > 1f)
						Audio.Music.Pitch = Utils.LinearInterpolate(Audio.Music.Pitch, 1f, 1.5f * dt, true, 0.0005f);
				}
			}
		}

		/// <summary>
		/// Drops UI scoped to the level: speech bubbles, temporary prompts, TempUI objects,
		/// particles, build-mode panels and base-defence hints; HelpEditC is reset so a new edit
		/// hint starts hidden.
		/// </summary>
		public void ClearTempStuff()
		{
			Chat.RemoveAllSpeechBubbles();
			Game.ControlTutorials.ClearAll(true);

			for (int i = 0; i < TempUI.Count; ++i)
				Game.Layer_GUI.RemoveChild(TempUI[i]);
			TempUI.Clear();

			ParticleLayer.Clear(false);

			for (int i = 0; i < BuildMode.Count; ++i)
			{
				if (BuildMode[i] == null)
					continue;
				BuildMode[i].Parent?.RemoveChild(BuildMode[i]);
				BuildMode[i] = null;
			}

			HelpBuild?.Parent?.RemoveChild(HelpBuild);
			HelpBuild = null;
			HelpEdit?.Parent?.RemoveChild(HelpEdit);
			HelpEdit = null;
			HelpEditC = 0;
		}

		/// <summary>
		/// Objects added here belong to Game.Layer_GUI and are tracked so ClearTempStuff can remove
		/// them.
		/// </summary>
		public void AddTempUI(DisplayObject tempUI)
		{
			Game.Layer_GUI.AddChild(tempUI);
			TempUI.Add(tempUI);
		}

		/// <summary>
		/// Damage flashes the main hearts only for player 0, plus the row for that player number if
		/// there is one.
		/// </summary>
		public void OnDamage(int playerNo)
		{
			if (Health != null && Health.Visible && playerNo == 0)
				Health.OnDamage();
			if (Players != null && Players.Count > playerNo && Players[playerNo] != null)
				Players[playerNo].Health.OnDamage();
		}

		/// <summary>
		/// Healing flashes the main hearts only for this client's player number, plus that player's
		/// row if there is one.
		/// </summary>
		public void OnHeal(int playerNo)
		{
			if (Health != null && Health.Visible && playerNo == Game.ClientNo)
				Health.OnHeal();
			if (Players != null && Players.Count > playerNo && Players[playerNo] != null)
				Players[playerNo].Health.OnHeal();
		}

		/// <summary>
		/// Re-syncs the HUD after a level or mode change: player rows, perk button, item bar,
		/// kill-streak and materials visibility, ping placement and shop notices.
		/// </summary>
		public void UpdateUI()
		{
			UpdatePlayerHUD();

			if (PerkShop != null)
			{
				PerkShop.Visible = (Game.CurrentLevel == Game.LEVEL.OVERMAP || ((Game.CurrentLevel == Game.LEVEL.CHURCH || Game.CurrentLevel == Game.LEVEL.PUB) && (Game.Player?.SaveData?.Progress == null || Game.Player.SaveData.Progress.Tutorial_Start)));
				PerkShop.Enabled = PerkShop.Visible;
				PerkControlPrompt.Visible = PerkShop.Visible;
			}

			UpdateInventory(false);
			if (Game.Players.Count == 1 || Game.Multiplayer)
				KillStreakTracker.Visible = Game.CurrentLevel != Game.LEVEL.OVERMAP && Game.Player.Character is Rupert && (Game.Player.Character as Rupert).KillStreakEnabled;
			if (Game.CurrentLevel == Game.LEVEL.OVERMAP)
				KillStreakEffect.Clear(false);

			SetMaterialsVisible(Game.Level != null && Game.Level.Mode == GameMode.BaseDefence);

			if (Ping != null)
			{
				// Ping goes after the item row when it shows, to the top-left corner when the
				// materials box shows, right of the skulls when they show, and otherwise beside
				// the panel.
				if (Inventory.Visible)
					Ping.Position = new Vector2f(PingXInven, 190);
				else if (MaterialsBack.Visible)
					Ping.Position = new Vector2f(4f, 4f);
				else if (KillStreakTracker.Visible)
					Ping.Position = new Vector2f(KillStreakTracker.X + 205f, 190f);
				else
					Ping.Position = new Vector2f(Back.X + 80f + Ping.GetLocalBounds().Width / 2, 190);
			}

			// Shop notices belong to the overmap and are removed on any other level.
			if (Notifications.Count != 0 && Game.CurrentLevel != Game.LEVEL.OVERMAP)
			{
				for (int i = 0; i < Notifications.Count; ++i)
					Notifications[i].Parent.RemoveChild(Notifications[i]);
				Notifications.Clear();
			}
		}

		/// <summary>
		/// Returns the pixel width of the shown item row, or 0 when hidden or empty. Buttons for
		/// spent items are removed and new ones created, then shown items are packed left to right
		/// and centred in a 274 px span.
		/// </summary>
		public int UpdateInventory(bool playerInventories = true)
		{
			if (playerInventories)
			{
				foreach (PlayerHUD p in Players)
				{
					if (p != null)
						p.UpdateInventory();
				}
			}

			if (Items == null)
				return 0;

			// The row shows only for one local player or online play, and only on the overmap,
			// church or pub.
			Inventory.Visible = ((Game.Players.Count == 1 || Game.Multiplayer) && (Game.CurrentLevel == Game.LEVEL.OVERMAP || Game.CurrentLevel == Game.LEVEL.CHURCH || Game.CurrentLevel == Game.LEVEL.PUB));
			if (Items != null)
			{
				foreach (ItemButton i in Items)
				{
					if (i != null)
						i.Button.Enabled = Inventory.Visible;
				}
			}

			if (!Inventory.Visible)
				return 0;

			// Neighbour links are cleared first so they can be rebuilt from the items still shown.
			for (int i = 0; i < Items.Count; ++i)
			{
				if (Items[i] == null)
					continue;
				Items[i].Button.ComponentLeft = null;
				Items[i].Button.ComponentRight = null;
				if (Game.Player.Inventory.GetItemAmount(i) == 0)
				{
					Inventory.RemoveChild(Items[i]);
					Items[i] = null;
				}
			}

			Inventory.Position = Back.Position + new Vector2f(0, 80);

			int shown = 0, width = 0;
			int _lastItem = -1, _firstItem = -1;
			for (int i = 0; i < Items.Count; ++i)
			{
				if (Items[i] == null)
				{
					int amount = Game.Player.Inventory.GetItemAmount(i);
					if (amount == 0)
						continue;

					// Slot i holds HubShop.Item i + 1, and its button calls OnFunction with id 2
					// and i as its argument.
					Items[i] = new ItemButton(Game, (HubShop.Item)(i + 1), amount, Game.ClientNo);
					Items[i].Position = new Vector2f(52 * shown, 0);
					Inventory.AddChild(Items[i]);

					Items[i].Button = AddButton(Items[i].BackOver, 2, new object[] { i });
					Items[i].Button.HitRect = new FloatRect(0, 0, 48, 48);
				}

				Items[i].Button.Enabled = (Game.CurrentLevel == Game.LEVEL.OVERMAP || Game.CurrentLevel == Game.LEVEL.CHURCH || Game.CurrentLevel == Game.LEVEL.PUB);
				Items[i].Amount = Game.Player.Inventory.GetItemAmount(i);
				Items[i].Position = new Vector2f(52 * shown, 0);
				Items[i].SetInUse(Game.Player.ItemsInUse[i], Game.ClientNo == 0);

				// Each shown item links to the previous shown one for left and right controller
				// navigation.
				if (i != 0 && _lastItem != -1 && Items[_lastItem] != null)
				{
					Items[i].Button.ComponentLeft = Items[_lastItem].Button;
					Items[_lastItem].Button.ComponentRight = Items[i].Button;
				}
				_lastItem = i;

				// Width adds 48 per item plus a 4 px gap after the first: 3 items give 48 * 3 + 4
				// * 2 = 152, so the row shifts right by (274 - 152) / 2 = 61.
				++shown;
				width += 48;
				if (shown != 1)
					width += 4;
				else
				{
					_firstItem = i;
					FirstItem = Items[i];
					LastUsedItem = FirstItem.Button;
				}
			}

			Inventory.X += (274 - width) / 2f;

			// With two or more items the ends are linked, so navigation wraps from last to first.
			if (_lastItem != _firstItem && _lastItem != -1 && _firstItem != -1)
			{
				Items[_lastItem].Button.ComponentRight = Items[_firstItem].Button;
				Items[_firstItem].Button.ComponentLeft = Items[_lastItem].Button;
			}

			if (Ping != null)
			{
				PingXInven = width == 0 ? Back.X + 80f + Ping.GetLocalBounds().Width / 2 : Inventory.X + width + 15;
				Ping.Position = new Vector2f(PingXInven, 190);
			}

			return width;
		}

		/// <summary>
		/// The first item a player gets shows how to select and use items, once.
		/// </summary>
		public void ShowItemTutorial()
		{
			if (Game.Player.Progress.Tutorial_Items)
				return;

			PlayerControlSettings controls = Game.Config.PlayerControls[0];
			List<int> select = new List<int>(controls.Control_ItemLeft);
			select.AddRange(controls.Control_ItemRight);
			// The select prompt merges the left and right item keys and sits 150 px left of
			// centre; the use prompt sits 150 px right of it.
			Game.ControlTutorials.AddTutorial(select, Language.UI_TUT_ITEM_SELECT, new Vector2f(Game.Size.X / 2f - 150, Game.Size.Y - 100));
			Game.ControlTutorials.AddTutorial(controls.Control_ItemUse, Language.UI_TUT_ITEM_USE, new Vector2f(Game.Size.X / 2f + 150, Game.Size.Y - 100));
			Game.ControlTutorials.RemoveTutorialMessagesIn(12);

			// In local multiplayer the flag is set on every player's save, so no local player sees
			// the tutorial again.
			if (Game.LocalMultiplayer)
			{
				for (int i = 0; i < Game.Players.Count; i++)
					Game.Players[i].SaveData.Progress.Tutorial_Items = true;
			}
			else
				Game.Player.SaveData.Progress.Tutorial_Items = true;
		}

		public void UnselectInventory()
		{
			Selection?.Unselect();
		}

		/// <summary>
		/// Own item buttons get the move when the main bar is shown; player rows get it when the
		/// main bar is not shown, and in online play as well.
		/// </summary>
		public void OnMapMove(int moveDistance)
		{
			if (Inventory.Visible && Items != null)
			{
				for (int i = 0; i < Items.Count; ++i)
				{
					if (Items[i] != null)
						Items[i].Update(moveDistance);
				}
			}

			if (!(Inventory.Visible && Items != null) || Game.Multiplayer)
			{
				foreach (PlayerHUD p in Players)
				{
					if (p != null)
						p.OnMapMove(moveDistance);
				}
			}
		}

		/// <summary>
		/// A playerNo of -1 is ignored. For this client outside local multiplayer the main skulls
		/// are driven: reaching all 16 adds a glow per tracker child, two per position since each
		/// has a base and an overlay, and dropping below 16 starts removing those glows.
		/// </summary>
		public void UpdateKillStreakTracker(int playerNo, int count)
		{
			if (playerNo == -1)
				return;
			if (playerNo == Game.ClientNo && !Game.LocalMultiplayer)
			{
				this.KillStreakCount = count;
				if (count >= KillStreakSkulls.Count)
				{
					for (int i = 0; i < KillStreakTracker.NumChildren; ++i)
					{
						TALBETRA.Effects.Bubble disp = new TALBETRA.Effects.Bubble(Game, "gui/hud/yellowGlow.xml", KillStreakTracker.GetChildAt(i).Position, 180, 1.2f, new Vector2f(10.0f, 10.0f));
						KillStreakEffect.AddChild(disp);
					}
				}
				else if (count < KillStreakSkulls.Count && KillStreakEffect.NumChildren > 0)
				{
					for (int i = 0; i < KillStreakEffect.NumChildren; ++i)
						KillStreakEffect.GetChildAt(i).StartRemoval();
				}
			}
			else
			{
				if (playerNo < Players.Count && Players[playerNo] != null)
					Players[playerNo].UpdateKillStreakTracker(count);
			}
		}

		/// <summary>
		/// Builds the score board once, and only for Mayhem or Surfing; each row starts above its
		/// slot, at -30 * (i + 1), with TargetY 30 * i. In Mayhem with Steam on, records are reset
		/// and the global top entry requested, the first step of the chain in
		/// OnDownloadLeaderboardScores.
		/// </summary>
		public void ShowPlayerScores(GameMode mode)
		{
			if (PlayerScoresLayer != null || !(Game.Level.Mode == GameMode.Mayhem || Game.Level.Mode == GameMode.Surfing))
				return;

			PlayerScoresLayer = new DisplayObject();
			AddChild(PlayerScoresLayer);
			PlayerScoresLayer.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width, 10f);

			PlayerScores = new List<PlayerScore>();
			PlayerScoresRanked = new List<PlayerScore>();
			for (int i = 0; i < Game.Players.Count; ++i)
			{
				if (Game.Players[i] == null)
					continue;

				PlayerScore p = new PlayerScore(Game, i, Game.Players[i].Name, mode, Game.Players[i].NameFont);
				PlayerScores.Add(p);
				p.TargetY = 30 * i;
				p.Y = -30 * (i + 1);
				PlayerScoresLayer.AddChild(p);
				PlayerScoresRanked.Add(p);
			}

			if (Game.SteamworksEnabled && mode == GameMode.Mayhem)
			{
				MayhemFriendRecord = -1;
				MayhemPersonalRecord = -1;
				MayhemWorldRecord = -1;
				FetchingScore = 0;

				SteamLeaderboardScoresDownload = CallResult<LeaderboardScoresDownloaded_t>.Create(OnDownloadLeaderboardScores);
				// Co-op games, local or online, use the co-op kills board.
				SteamLeaderboardScoresDownload.Set(SteamUserStats.DownloadLeaderboardEntries((Game.LocalMultiplayer || Game.Multiplayer) ? Game.SteamLeaderboard_MayhemKillsCoop : Game.SteamLeaderboard_MayhemKills, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, 1));
			}
		}

		/// <summary>
		/// Adds a row for a player number not shown yet, placed the same way as in
		/// ShowPlayerScores.
		/// </summary>
		private void AddNewPlayerScore(int playerNo)
		{
			PlayerScore p = new PlayerScore(Game, playerNo, Game.Players[playerNo].Name, Game.Level.Mode, Game.Players[playerNo].NameFont);
			PlayerScores.Add(p);
			p.TargetY = 30 * playerNo;
			p.Y = -30 * (playerNo + 1);
			PlayerScoresLayer.AddChild(p);
			PlayerScoresRanked.Add(p);
		}

		public void RemovePlayerScores()
		{
			if (PlayerScoresLayer == null)
				return;

			PlayerScores.Clear();
			PlayerScoresRanked.Clear();
			PlayerScoresLayer.Clear(false);
			PlayerScoresLayer = null;
		}

		/// <summary>
		/// Rows stay indexed by player number while PlayerScoresRanked is sorted by score, highest
		/// first, and each row's TargetY becomes 30 times its rank: scores 5, 9, 2 give TargetY 30,
		/// 0, 60.
		/// </summary>
		public void SetPlayerScore(int playerNo, float amount, bool syncOverNetwork = true)
		{
			if (PlayerScoresLayer != null && PlayerScores.Count > playerNo && Game.Players[playerNo] != null)
			{
				PlayerScores[playerNo].SetScore(amount);

				if (PlayerScores.Count > 1)
				{
					PlayerScoresRanked.Sort((PlayerScore a, PlayerScore b) => b.Score.CompareTo(a.Score));
					for (int i = 0; i < PlayerScores.Count; ++i)
						PlayerScores[i].TargetY = 30 * PlayerScoresRanked.IndexOf(PlayerScores[i]);
				}

				// Scores go out as network event 50. Fractional scores are rounded up and sent
				// only when that value rises: 3.2 sends 4, then nothing until the score passes 4.
				// Whole scores are sent on every change.
				if (syncOverNetwork && Game.Players[playerNo].Character is Rupert)
				{
					if (PlayerScores[playerNo].ScoreIsFloat)
					{
						int score = (short)Math.Ceiling(PlayerScores[playerNo].Score);
						if (score > PlayerScores[playerNo].LastSyncedScore)
						{
							Game.Players[playerNo].Character.NetworkObjectEvent(50, score);
							PlayerScores[playerNo].LastSyncedScore = score;
						}
					}
					else
						Game.Players[playerNo].Character.NetworkObjectEvent(50, (short)PlayerScores[playerNo].Score);
				}

				// Online play compares the summed team score with the co-op world record. Alone,
				// only the highest record beaten is announced per call, world before friend before
				// personal, and each record is set to -1 after its popup so it shows once.
				if (Game.Level.Mode == GameMode.Mayhem)
				{
					if (Game.Multiplayer)
					{
						if (MayhemWorldRecord != -1 && ScoresTotal() > MayhemWorldRecord)
						{
							GraphicPopup m = new GraphicPopup(Game, "gui/text/recordCoopWorld.xml", 4, true, 1f, 0.9f, 0, 255f, 10f);
							m.Position = new Vector2f(Game.Size.X / 2, 140);
							Game.Layer_GUI.AddChild(m);
							MayhemWorldRecord = -1;

							Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 1.25f, 1.25f);
						}
					}
					else
					{
						if (MayhemWorldRecord != -1 && PlayerScores[playerNo].Score > MayhemWorldRecord)
						{
							GraphicPopup m = new GraphicPopup(Game, "gui/text/recordWorld.xml", 4, true, 1f, 0.9f, 0, 255f, 10f);
							m.Position = new Vector2f(Game.Size.X / 2, 140);
							Game.Layer_GUI.AddChild(m);
							MayhemWorldRecord = -1;

							Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 1.25f, 1.15f);
						}
						else if (MayhemFriendRecord != -1 && PlayerScores[playerNo].Score > MayhemFriendRecord)
						{
							GraphicPopup m = new GraphicPopup(Game, "gui/text/recordFriend.xml", 4, true, 1f, 0.65f, 0, 255f, 10f);
							m.Position = new Vector2f(Game.Size.X / 2, 140);
							Game.Layer_GUI.AddChild(m);
							MayhemFriendRecord = -1;

							Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 0.75f, 1f);
						}
						else if (MayhemPersonalRecord != -1 && PlayerScores[playerNo].Score > MayhemPersonalRecord)
						{
							GraphicPopup m = new GraphicPopup(Game, "gui/text/recordPersonal.xml", 4, true, 1f, 0.65f, 0, 255f, 10f);
							m.Position = new Vector2f(Game.Size.X / 2, 140);
							Game.Layer_GUI.AddChild(m);
							MayhemPersonalRecord = -1;

							Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 0.75f, 1f);
						}
					}
				}
			}
		}

		public void IncPlayerScore(int playerNo, bool syncOverNetwork = true)
		{
			if (PlayerScoresLayer == null || Game.Players[playerNo] == null)
				return;

			while (PlayerScores.Count <= playerNo)
				AddNewPlayerScore(PlayerScores.Count);

			SetPlayerScore(playerNo, PlayerScores[playerNo].Score + 1, syncOverNetwork);
		}

		public void IncPlayerScore(int playerNo, float amount, bool syncOverNetwork = true)
		{
			if (PlayerScoresLayer == null || Game.Players[playerNo] == null)
				return;

			while (PlayerScores.Count <= playerNo)
				AddNewPlayerScore(PlayerScores.Count);

			SetPlayerScore(playerNo, PlayerScores[playerNo].Score + amount, syncOverNetwork);
		}

		/// <summary>
		/// Each score is truncated to int before adding, so 2.7 and 3.9 total 5.
		/// </summary>
		private int ScoresTotal()
		{
			int t = 0;
			for (int i = 0; i < PlayerScores.Count; ++i)
				t += (int)PlayerScores[i].Score;
			return t;
		}

		/// <summary>
		/// Steam callback for every leaderboard request, with FetchingScore telling which one
		/// answered; only entry 0 is read. Stage 0 takes the world record from a real rank-1 entry
		/// and, for a single player, asks for the friends board. Stage 1 takes the top friend's
		/// score if that friend is someone else and scored at least 10, then asks for the user's
		/// own entry; if the top friend is the user, a score over 10 becomes the personal record.
		/// Stage 2 reads the personal record.
		/// </summary>
		private void OnDownloadLeaderboardScores(LeaderboardScoresDownloaded_t callback, bool bIOFailure)
		{
			SteamUserStats.GetDownloadedLeaderboardEntry(callback.m_hSteamLeaderboardEntries, 0, out LeaderboardEntry_t leaderboardEntry, new int[0], 0);
			if (FetchingScore == 0)
			{
				if (leaderboardEntry.m_nGlobalRank == 1 && leaderboardEntry.m_steamIDUser != new CSteamID())
					MayhemWorldRecord = leaderboardEntry.m_nScore;

				if (Game.Players.Count <= 1)
				{
					FetchingScore = 1;
					SteamLeaderboardScoresDownload = CallResult<LeaderboardScoresDownloaded_t>.Create(OnDownloadLeaderboardScores);
					SteamLeaderboardScoresDownload.Set(SteamUserStats.DownloadLeaderboardEntries(Game.SteamLeaderboard_MayhemKills, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 0, 1));
				}
			}
			else if (FetchingScore == 1)
			{
				if (leaderboardEntry.m_steamIDUser == new CSteamID())
					return;

				if (leaderboardEntry.m_steamIDUser != SteamUser.GetSteamID())
				{
					if (leaderboardEntry.m_nScore >= 10)
						MayhemFriendRecord = leaderboardEntry.m_nScore;

					FetchingScore = 2;
					SteamLeaderboardScoresDownload = CallResult<LeaderboardScoresDownloaded_t>.Create(OnDownloadLeaderboardScores);
					SteamLeaderboardScoresDownload.Set(SteamUserStats.DownloadLeaderboardEntries(Game.SteamLeaderboard_MayhemKills, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, 0));
				}
				else if (leaderboardEntry.m_nScore > 10)
					MayhemPersonalRecord = leaderboardEntry.m_nScore;
			}
			else if (FetchingScore == 2)
			{
				if (leaderboardEntry.m_steamIDUser != new CSteamID() && leaderboardEntry.m_steamIDUser == SteamUser.GetSteamID() && leaderboardEntry.m_nScore > 10)
					MayhemPersonalRecord = leaderboardEntry.m_nScore;
			}
		}

		/// <summary>
		/// Button ids: 1 opens the perk shop unless the hub shop is open, creating it if needed and
		/// disabling this HUD's components; 2 toggles a main item button; 3 toggles item args[1] on
		/// player row args[0].
		/// </summary>
		public override void OnFunction(int id, int joystickID = -1, object[] args = null)
		{
			base.OnFunction(id, joystickID, args);

			switch (id)
			{
				case 1: if (Game.HubShop != null) return; if (Game.PerkShop == null) { Game.PerkShop = new PerkShop(Game, Game.Multiplayer ? Game.ClientNo : 0); Game.Layer_GUI2.AddChild(Game.PerkShop); } ComponentsEnabled = false; break;
				case 2: if (args != null) Items[(int)args[0]]?.Toggle(); break;
				case 3: if (args != null) Players[(int)args[0]]?.Items[(int)args[1]]?.Toggle(); break;
			}
		}

		/// <summary>
		/// Reloads the pending-perk lists, so ShowShopNotifications can announce those perks again.
		/// </summary>
		public void RefreshShopNotifier()
		{
			if (Game.LocalMultiplayer)
			{
				for (int i = 0; i < Game.Players.Count; ++i)
				{
					if (Game.Players[i] != null)
						PlayersNewPerkInfo[i] = TALBETRA.UI.PerkShop.GetListOfNextPerks(Game.Players[i].SaveData);
				}
			}
			else
			{
				NewPerkInfo = TALBETRA.UI.PerkShop.GetListOfNextPerks(Game.Player.SaveData);
			}
		}

		/// <summary>
		/// Announces each pending perk the player can now afford and removes it from the pending
		/// list, so each is announced once per refresh. In local multiplayer notices stack upward
		/// above the perk button, starting 34 px up and rising by each notice's height plus 4.
		/// </summary>
		public void ShowShopNotifications()
		{
			if (Game.LocalMultiplayer)
			{
				int YC = -34;
				for (int i = 0; i < Game.Players.Count; ++i)
				{
					if (Game.Players[i] == null || PlayersNewPerkInfo[i].Count == 0)
						continue;

					List<string> names = new List<string>();
					for (int J = 0; J < PlayersNewPerkInfo[i].Count; ++J)
					{
						if (PlayersNewPerkInfo[i][J].Price > Game.Players[i].Money)
							continue;

						names.Add(PlayersNewPerkInfo[i][J].Name);
						PlayersNewPerkInfo[i].RemoveAt(J);
						--J;
					}

					if (names.Count == 0)
						continue;

					ShopNotification sh = new ShopNotification(Game.Players[i].Name, Language.UI_SHOP_NOTIFY2 + " ", names, PerkShop.Position + new Vector2f(50f, YC), TALBETRA.Entities.Player.GetColor(i + 1, 255));
					AddChild(sh);
					Notifications.Add(sh);
					YC -= (sh.Height() + 4);
				}
			}
			else
			{
				if (NewPerkInfo.Count == 0)
					return;

				List<string> names = new List<string>();
				for (int i = 0; i < NewPerkInfo.Count; ++i)
				{
					if (NewPerkInfo[i].Price > Game.Player.Money)
						continue;

					names.Add(NewPerkInfo[i].Name);
					NewPerkInfo.RemoveAt(i);
					--i;
				}

				if (names.Count == 0)
					return;

				ShopNotification sh = new ShopNotification("", Language.UI_SHOP_NOTIFY1 + " ", names, PerkShop.Position - new Vector2f(-50f, 40f));
				AddChild(sh);
				Notifications.Add(sh);
			}
		}

		/// <summary>
		/// Updates the readout SetAmmoMax built for the current AmmoType: types 5 and 8 show a
		/// dynamite icon capped at frame 3, type 4 scales a bar, and the others show one sprite per
		/// round.
		/// </summary>
		public void SetAmmo(int ammo, int ammoReserve = 0, bool animate = true)
		{
			if (AmmoType == 5 || AmmoType == 8)
			{
				AmmoGraphic.GotoAndStop(ammo >= 3 ? 3 : ammo);
				AmmoGraphic.Visible = ammo != 0;

				if (AmmoText == null)
					return;

				// Type 8 text shows the reserve as "+n" when above 0; type 5 text shows the round
				// count when above 1.
				if (AmmoType == 8)
				{
					AmmoText.Visible = ammoReserve > 0;
					AmmoText.DisplayedString = "+" + ammoReserve;
				}
				else
				{
					AmmoText.Visible = ammo > 1;
					AmmoText.DisplayedString = ammo.ToString();
				}
			}
			else if (AmmoType == 4)
			{
				// Bar width follows ammo / AmmoMax: 50 of 200 scales the 580 px bar to 145 px.
				AmmoBar.Scale = new Vector2f((float)ammo / (float)AmmoMax, 1);
			}
			else
			{
				for (int i = 0; i < AmmoBullets.Count; ++i)
				{
					if (animate)
					{
						// Spent rounds that were showing drop away as fading particle copies from
						// the same screen spot before being hidden.
						if (i >= ammo)
						{
							if (AmmoBullets[i].Visible)
							{
								Particle p = new Particle(Game, new AnimatedSprite(Game, AmmoBullets[i].Data, true), Game.Size.Y + 100, Utils.RandomInt(100, 400), i == 0 ? Utils.RandomInt(-300, 300) : Utils.RandomInt(10, 300));
								p.Position = new Vector2f(MainPlayerHUD.X + AmmoBullets[i].X, p.GroundY);
								p.Model.Y = AmmoBullets[i].Y - p.GroundY;
								p.Model.SetScale(AmmoScale);
								p.Fading = true;
								p.FadeSpeed = 1275;
								p.CanBounce = false;
								ParticleLayer.AddChild(p);
							}
							AmmoBullets[i].Visible = false;
						}
						else
						{
							// Rounds that reappear start 30 * AmmoScale px lower and are queued in
							// AnimateBullets for Update to slide back up.
							if (!AmmoBullets[i].Visible)
							{
								AmmoBullets[i].Y += 30 * AmmoScale;
								AnimateBullets.Add(i);
							}
							AmmoBullets[i].Visible = true;
						}
					}
					else
						AmmoBullets[i].Visible = i < ammo;
				}
			}
		}

		/// <summary>
		/// Rebuilds the ammo readout from scratch for a weapon, then draws the current count
		/// without animation; an ammoMax of 0 leaves the readout empty. AmmoMax is stored only for
		/// the bar type 4.
		/// </summary>
		public void SetAmmoMax(int ammoMax, int ammo, int type = 1, int ammoReserve = 0)
		{
			Ammo.Clear(false);
			AmmoBullets.Clear();
			AmmoBulletsGrey.Clear();
			AnimateBullets.Clear();

			if (ammoMax == 0)
				return;

			AmmoType = type;

			if (AmmoType == 5 || AmmoType == 8)
			{
				if (AmmoType == 8)
				{
					AnimatedSprite dynBack = Graphics.GetAnimatedSprite(Game, "gui/icon/dynamite.xml");
					dynBack.Position = Back.Position + new Vector2f(290f, 18f);
					dynBack.GotoAndStop(3);
					dynBack.SetColor(new Color(255, 255, 255, 120));
					Ammo.AddChild(dynBack);
				}

				AmmoGraphic = Graphics.GetAnimatedSprite(Game, "gui/icon/dynamite.xml");
				AmmoGraphic.Position = Back.Position + new Vector2f(290f, 18f);
				Ammo.AddChild(AmmoGraphic);

				AmmoGraphic.GotoAndStop(ammo >= 3 ? 3 : ammo);

				AmmoText = new TextOutlined(ammo.ToString(), Fonts.ComicBook, (uint)(AmmoType == 8 ? 18 : 25), 2, new Vector2f() { X = 0, Y = 2 });
				Ammo.AddChild(AmmoText);
				AmmoText.Position = AmmoGraphic.Position + new Vector2f(22f, AmmoType == 8 ? 4 : 32);
			}
			else if (AmmoType == 4)
			{
				AmmoBar = new RectangleShape(new Vector2f(580f, 40));
				AmmoBar.Position = Back.Position + new Vector2f(300f, 24f);
				AmmoBar.FillColor = new Color(255, 153, 0);
				Ammo.AddChild(AmmoBar);

				AmmoGraphic = Graphics.GetAnimatedSprite(Game, "gui/hud/ammo/ammoFlamer.xml");
				AmmoGraphic.Position = AmmoBar.Position + new Vector2f(-2f, 20f);
				Ammo.AddChild(AmmoGraphic);

				AmmoMax = ammoMax;
			}
			else
			{
				// Rounds are laid out in rows starting at x 300 in the panel, wrapping after the
				// indexes column1 to column3; these stay -1 when unused, so for types other than 7
				// up to 15 rounds share one row.
				float y = 37f;
				Vector2f gap = new Vector2f(24f, 24f);
				int column1 = -1, column2 = -1, column3 = -1;
				int columns = 0;
				bool invert = false;
				AmmoScale = 1f;
				string ai = "ammoRoundPoint", folder = "ammo/";

				if (type == 2)
					ai = "ammoShell";
				else if (type == 3)
					ai = "ammoSharpPoint";
				else if (type == 6)
					ai = "ammoBolt";
				else if (type == 7)
				{
					// Type 7 fills columns instead: three sprites stack down, then a new column
					// starts.
					ai = "ammoBall";
					y = 26f;
					gap = new Vector2f(18f, 18f);
					column1 = (int)(ammoMax / 3f) - 1;
					column2 = (int)((ammoMax / 3f) * 2f) - 1;

					columns = 3;
					invert = true;
				}

				// Bigger magazines use small sprites and more rows: 120 rounds use scale 0.6 and
				// four rows of 30, wrapping after 29, 59 and 89; 90 rounds use three rows of 30;
				// 30 rounds use two rows of 15.
				if (type != 7)
				{
					if (ammoMax >= 100)
					{
						folder = "ammoSmall/";
						AmmoScale = 0.6f;
						y = 24f;
						gap.X /= 2f;
						gap.Y = 12;
						column1 = (int)(ammoMax * 0.25f) - 1;
						column2 = (int)(ammoMax * 0.5f) - 1;
						column3 = (int)(ammoMax * 0.75f) - 1;
						columns = 4;
					}
					else if (ammoMax >= 60)
					{
						folder = "ammoSmall/";
						AmmoScale = 0.8f;
						y = 26f;
						gap.X /= 2f;
						gap.Y = 18f;
						column1 = (int)(ammoMax / 3f) - 1;
						column2 = (int)((ammoMax / 3f) * 2f) - 1;
						columns = 3;
					}
					else if (ammoMax > 15)
					{
						folder = "ammoSmall/";
						gap.X /= 2f;
						y = 30;
						column1 = (int)(ammoMax / 2f) - 1;
						columns = 1;
					}
				}

				int currentx = 0, currenty = 0;
				for (int i = 0; i < ammoMax; ++i)
				{
					AnimatedSprite grey = Graphics.GetAnimatedSprite(Game, "gui/hud/" + folder + ai + "Empty.xml");
					grey.SetScale(AmmoScale);
					// The x step is gap.X scaled by AmmoScale, e.g. 12 * 0.6 = 7.2 px in the
					// 120-round layout, while the row step is gap.Y as set.
					grey.Position = Back.Position + new Vector2f(300f + gap.X * AmmoScale * currentx, y + gap.Y * currenty);
					grey.SetColor(new Color(255, 255, 255, 120));
					AmmoBulletsGrey.Add(grey);
					Ammo.AddChild(grey);

					AnimatedSprite yellow = Graphics.GetAnimatedSprite(Game, "gui/hud/" + folder + ai + ".xml");
					yellow.SetScale(AmmoScale);
					yellow.Position = grey.Position;
					AmmoBullets.Add(yellow);
					Ammo.AddChild(yellow);

					// In the column-first layout every third round starts a new column at the top:
					// rounds 0 to 2 fill column 0 and rounds 3 to 5 fill column 1.
					if (invert && columns > 0)
					{
						if ((i + 1) % columns == 0)
						{
							++currentx;
							currenty = 0;
						}
						else
							++currenty;
					}
					else
					{
						if (i == column1 || i == column2 || i == column3)
						{
							++currenty;
							currentx = 0;
						}
						else
							++currentx;
					}
				}
			}

			SetAmmo(ammo, ammoReserve, false);
		}

		/// <summary>
		/// Builds a plus-shaped crosshair turned 45 degrees, a white outer cross with a darker
		/// inner one, then shows or hides it according to the config type and whether a joystick
		/// was used last.
		/// </summary>
		public void SetupCrosshair(bool redraw = true)
		{
			if (Crosshair != null & redraw)
				Crosshair.Clear(false);
			else
				Crosshair = new DisplayObject();

			CrosshairInner = new DisplayObject();

			DisplayObject CrosshairOutter = new DisplayObject();
			RectangleShape CrosshairOutterL1 = new RectangleShape(new Vector2f(6, 14));
			CrosshairOutterL1.FillColor = new Color(255, 255, 255, 180);
			CrosshairOutterL1.Origin = new Vector2f(3, 7);
			CrosshairOutter.AddChild(CrosshairOutterL1);
			RectangleShape CrosshairOutterL2 = new RectangleShape(new Vector2f(14, 6));
			CrosshairOutterL2.FillColor = new Color(255, 255, 255, 180);
			CrosshairOutterL2.Origin = new Vector2f(7, 3);
			CrosshairOutter.AddChild(CrosshairOutterL2);

			RectangleShape CrosshairInnerL1 = new RectangleShape(new Vector2f(4, 12));
			CrosshairInnerL1.FillColor = new Color(0, 0, 0, 180);
			CrosshairInnerL1.Origin = new Vector2f(2, 6);
			CrosshairInner.AddChild(CrosshairInnerL1);
			RectangleShape CrosshairInnerL2 = new RectangleShape(new Vector2f(12, 4));
			CrosshairInnerL2.FillColor = new Color(0, 0, 0, 180);
			CrosshairInnerL2.Origin = new Vector2f(6, 2);
			CrosshairInner.AddChild(CrosshairInnerL2);
			
			CrosshairOutter.Rotation = 45f;
			CrosshairInner.Rotation = 45f;
			Crosshair.AddChild(CrosshairOutter);
			Crosshair.AddChild(CrosshairInner);
			ToggleCrosshair(Game.Config.Crosshair, !Game.TouchedJoystickLast, redraw);
		}

		/// <summary>
		/// A false value forces type 0, so using a joystick hides the crosshair; nothing changes
		/// when the type is unchanged unless redraw is set.
		/// </summary>
		public void ToggleCrosshair(int type, bool value, bool redraw = false)
		{
			if (!value)
				type = 0;
			if (CrosshairType == type && !redraw)
				return;

			CrosshairType = type;
			if (CrosshairType != 0)
				AddChild(Crosshair);
			else
				RemoveChild(Crosshair, true);
		}

		/// <summary>
		/// Without a crosshair the raw mouse position is returned.
		/// </summary>
		public Vector2f CrosshairPosition()
		{
			return CrosshairType == 0 ? new Vector2f(Game.MousePos.X, Game.MousePos.Y) : Crosshair.Position;
		}

		/// <summary>
		/// Average frames per second over the last timer period: 60 updates over 1.0 s shows
		/// "60.0".
		/// </summary>
		protected virtual void FPSUpdate(Object source = null, ElapsedEventArgs e = null)
		{
			FPS.DisplayedString = (TimesElapsed / TimeElapsed).ToString("00.0");
			TimeElapsed = 0;
			TimesElapsed = 0;
		}

		/// <summary>
		/// Only a connected client pings; the result goes to the HUD text and, when it is open, the
		/// pause menu.
		/// </summary>
		protected virtual void PingUpdate(Object source = null, ElapsedEventArgs e = null)
		{
			if (Game.Multiplayer && Game.Conn != null && !Game.IsServer)
			{
				if (DisplayPing || Game.PauseMenu != null)
				{
					// Ping server
					Game.Conn.PingServer();

					// This will update the ping for any connected ui
					if (DisplayPing)
						Ping.DisplayedString = Game.Conn.Ping.ToString() + "ms";
					if (Game.PauseMenu != null)
						Game.PauseMenu.UpdatePing();
				}
			}
		}

		/// <summary>
		/// When the Steam name differs from the in-game name both are shown; "^" in the language
		/// string is replaced with the name.
		/// </summary>
		public void OnPlayerJoined(Client client)
		{
			if (client.Player == null || client.SteamName == client.Player.Name)
				Chat.WriteMessage("^2" + Language.UI_CONNECTED.Replace("^", client.SteamName), true);
			else
				Chat.WriteMessage("^2" + Language.UI_CONNECTED.Replace("^", client.SteamName + " (" + client.Player.Name + ")"), true);

			UpdatePlayerHUD();
		}

		public void OnPlayerLeft(Client client)
		{
			if (client.Player == null || client.SteamName == client.Player.Name)
				Chat.WriteMessage("^2" + Language.UI_DISCONNECTED.Replace("^", client.SteamName), true);
			else
				Chat.WriteMessage("^2" + Language.UI_DISCONNECTED.Replace("^", client.SteamName + " (" + client.Player.Name + ")"), true);
		}

		/// <summary>
		/// Forced so the rows are rebuilt even when only one player remains.
		/// </summary>
		public void OnPlayerLeftAfter()
		{
			UpdatePlayerHUD(true);
		}

		/// <summary>
		/// Builds rows for the other players, padding Players with nulls up to Config.MaxPlayers so
		/// it is indexed by player number. Local multiplayer hides the main panel and starts rows
		/// at Y 15; online play keeps the panel and skips this client's own character.
		/// </summary>
		private void SetupPlayerHUD()
		{
			if (Game.Players.Count > 1 || Game.Multiplayer)
			{
				if (!Game.Multiplayer)
				{
					PLAYERS_START.Y = 15;
					Health.Visible = false;
					Money.Visible = false;
					Materials.Visible = false;
					Back.Visible = false;
					Inventory.Visible = false;
					KillStreakTracker.Visible = false;
					Ammo.Visible = false;
				}

				int c = 0;
				for (int i = 0; i < Game.Config.MaxPlayers; ++i)
				{
					Players.Add(null);

					if (i >= Game.Players.Count || Game.Players[i] == null || Game.Players[i].Character == null || (Game.Multiplayer && Game.Players[i].Character.BelongsToClient == Game.ClientNo))
						continue;

					Players[i] = new PlayerHUD(Game, Game.Players[i].Name, 10, true, i, Game.Players[i].NameFont);
					Players[i].SetPosition(PLAYERS_START + new Vector2i(0, c * PLAYERS_GAP));
					Game.Players[i].PlayerHUD = Players[i];
					Players[i].SetMoney(Game.Players[i].Money);
					Players[i].SetMaterials(Game.Players[i].Materials);

					if (Game.Players[i].Character != null)
					{
						Players[i].Health.SetHealthMax(Game.Players[i].Character.HealthMax, false);
						Players[i].Health.SetHealth(Game.Players[i].Character.Health);
						if (Game.Players[i].Character is Rupert && (Game.Players[i].Character as Rupert).Weapon != null)
							Players[i].SetAmmoMax((Game.Players[i].Character as Rupert).Weapon.AmmoMax, (Game.Players[i].Character as Rupert).Weapon.Ammo, (Game.Players[i].Character as Rupert).Weapon.AmmoType, (Game.Players[i].Character as Rupert).Weapon.AmmoReserve);
					}

					AddChild(Players[i]);
					++c;
				}
			}
		}

		/// <summary>
		/// Returns to the single-panel layout: the main pieces are shown again and every row is
		/// removed, with Materials following the materials box's visibility.
		/// </summary>
		public void BackToSinglePlayerHUD()
		{
			PLAYERS_START.Y = 12;
			Health.Visible = true;
			Money.Visible = true;
			Materials.Visible = MaterialsBack.Visible;
			Back.Visible = true;
			Inventory.Visible = ((Game.Players.Count == 1 || Game.Multiplayer) && (Game.CurrentLevel == Game.LEVEL.OVERMAP || Game.CurrentLevel == Game.LEVEL.CHURCH || Game.CurrentLevel == Game.LEVEL.PUB));
			KillStreakTracker.Visible = Game.CurrentLevel != Game.LEVEL.OVERMAP && Game.Player.Character is Rupert && (Game.Player.Character as Rupert).KillStreakEnabled && !Game.LocalMultiplayer;
			Ammo.Visible = true;

			for (int i = 0; i < Players.Count; ++i)
				RemoveChild(Players[i]);
			Players.Clear();
		}

		/// <summary>
		/// Unless forced, does nothing with one player or fewer. Otherwise matches Players to
		/// Game.Players, removing rows for absent players and, online, for this client's own
		/// player; rows without save data are left as they are and not counted in the stacking.
		/// </summary>
		public void UpdatePlayerHUD(bool forceUpdate = false)
		{
			if (Game.Players.Count <= 1 && !forceUpdate)
				return;

			if (Players.Count == 0)
				SetupPlayerHUD();

			int c = 0;
			for (int i = 0; i < Game.Config.MaxPlayers; ++i)
			{
				if (i >= Game.Players.Count || Game.Players[i] == null || (Game.Multiplayer && Game.Players[i] == Game.Player))
				{
					if (Players[i] != null)
						RemoveChild(Players[i]);
					Players[i] = null;
					continue;
				}
				if (Game.Players[i].SaveData == null)
					continue;
				if (Players[i] == null)
				{
					Players[i] = new PlayerHUD(Game, Game.Players[i].Name, 10, true, i, Game.Players[i].NameFont);
					AddChild(Players[i]);
					Game.Players[i].PlayerHUD = Players[i];
				}
				else
				{
					Players[i].PlayerName.DisplayedString = Game.Players[i].Name;
					Players[i].PlayerName.Font = Fonts.GetFont(Game.Players[i].NameFont);
				}
				// A row currently sliding under MovePlayerHUD keeps its position.
				if (MovePlayerHUD != i)
					Players[i].SetPosition(PLAYERS_START + new Vector2i(0, c * PLAYERS_GAP));
				if (Players[i].Icon.CurrentFrame == 10)
					Players[i].UpdateProfile(i);
				Players[i].SetMoney(Game.Players[i].Money);
				Players[i].SetMaterials(Game.Players[i].Materials);
				// Ammo shows only for characters this machine controls; rows of remote players are
				// cleared.
				if (Game.Players[i].Character is Rupert && (Game.LocalMultiplayer || Game.Players[i].Character.BelongsToClient == Game.ClientNo))
					Players[i].SetAmmoMax((Game.Players[i].Character as Rupert).Weapon.AmmoMax, (Game.Players[i].Character as Rupert).Weapon.Ammo, (Game.Players[i].Character as Rupert).Weapon.AmmoType, (Game.Players[i].Character as Rupert).Weapon.AmmoReserve);
				else
					Players[i].SetAmmoMax(0, 0, 1);
				if (Game.Players[i].Character != null)
				{
					Players[i].Health.SetHealthMax(Game.Players[i].Character.HealthMax, false);
					Players[i].Health.SetHealth(Game.Players[i].Character.Health);
					if (Game.Players[i].Character is Rupert && (Game.Players[i].Character as Rupert).HealOnMoveDirChange)
						Players[i].Health.ShowHealPerk();
					else
						Players[i].Health.HideBubbles();
				}
				Players[i].UpdateInventory();
				Players[i].KillStreakTracker.Visible = Game.CurrentLevel != Game.LEVEL.OVERMAP && Game.Players[i].Character is Rupert && (Game.Players[i].Character as Rupert).KillStreakEnabled;
				if (Game.CurrentLevel == Game.LEVEL.OVERMAP)
					Players[i].KillStreakEffect.Clear(false);

				Players[i].SetMaterialsVisible(Game.Level != null && Game.Level.Mode == GameMode.BaseDefence);

				++c;
			}
		}

		/// <summary>
		/// Refreshes the hearts on the row whose player's character is the given entity.
		/// </summary>
		public void UpdatePlayersHealth(PhysicalEntity entity)
		{
			for (int i = 0; i < Game.Players.Count; ++i)
			{
				if (Players[i] == null || Game.Players[i] == null || entity == null || Game.Players[i].Character != entity)
					continue;
				Players[i].Health.SetHealth(Game.Players[i].Character.Health);
			}
		}

		/// <summary>
		/// Routes to the main panel outside local multiplayer when offline or when player i owns
		/// the local character; otherwise row i, which must exist, is updated. The next three
		/// methods route the same way.
		/// </summary>
		public void UpdatePlayersMoney(int i)
		{
			if (!Game.LocalMultiplayer && (!Game.Multiplayer || Game.Player.Character.BelongsToClient == i))
			{
				SetMoney(Game.Player.Money);
			}
			else
				Players[i].SetMoney(Game.Players[i].Money);
		}

		public void UpdatePlayersMaterials(int i)
		{
			if (!Game.LocalMultiplayer && (!Game.Multiplayer || Game.Player.Character.BelongsToClient == i))
			{
				SetMaterials(Game.Player.Materials);
			}
			else
				Players[i].SetMaterials(Game.Players[i].Materials);
		}

		public void UpdatePlayersInventory(int i)
		{
			if (!Game.LocalMultiplayer && (!Game.Multiplayer || Game.Player.Character.BelongsToClient == i))
			{
				UpdateInventory();
			}
			else
				Players[i].UpdateInventory();
		}

		public void UpdatePlayersItemInUse(int playerNo, int item, bool inUse)
		{
			if (!Game.LocalMultiplayer && (!Game.Multiplayer || Game.Player.Character.BelongsToClient == playerNo))
			{
				Items[item]?.SetInUse(inUse, false);
			}
			else if (Players[playerNo] != null)
				Players[playerNo].Items[item]?.SetInUse(inUse, false);
		}

		public void RefreshAllPlayersItemsInUse()
		{
			for (int i = 0; i < Players.Count; ++i)
			{
				if (Players[i] == null || Players[i].Items == null)
					continue;
				for (int j = 0; j < Players[i].Items.Count; ++j)
				{
					if (Players[i].Items[j] != null)
						Players[i].Items[j].SetInUse(Game.Players[i].ItemsInUse[j], false);
				}
			}
		}

		/// <summary>
		/// Right-aligns the amount so it ends at x 260: text 120 px wide starts at 140. The n0
		/// format adds digit grouping from the current culture.
		/// </summary>
		public void SetMoney(int money)
		{
			Money.DisplayedString = string.Format("{0:n0}", money);
			Money.Position = new Vector2f(260 - Money.Text.GetGlobalBounds().Width, 124);
		}

		/// <summary>
		/// Skipped while hidden, so the value only refreshes while the box is visible; placed like
		/// money but lower by the box's offset.
		/// </summary>
		public void SetMaterials(int mats)
		{
			if (Materials == null || !Materials.Visible)
				return;
			Materials.DisplayedString = string.Format("{0:n0}", mats);
			Materials.Position = new Vector2f(260 - Materials.Text.GetGlobalBounds().Width, 124 + MaterialsBack.Y);
		}

		/// <summary>
		/// Materials never show in local multiplayer; when visibility changes, the skull tracker
		/// moves beside or below the materials box.
		/// </summary>
		public void SetMaterialsVisible(bool visible)
		{
			if (visible && Game.LocalMultiplayer)
				return;

			if (MaterialsBack.Visible == visible)
				return;

			MaterialsBack.Visible = visible;
			Materials.Visible = visible;
			if (KillStreakTracker == null)
				return;

			KillStreakTracker.Position = MaterialsBack.Visible ? new Vector2f(this.Back.X + 300f, this.Back.Y + 102f) : new Vector2f(this.Back.X + 50f, this.Back.Y + 90);
			KillStreakEffect.Position = KillStreakTracker.Position;
		}

		public void SetHealth(uint health)
		{
			Health.SetHealth(health);
		}

		public void SetHealthMax(uint healthMax)
		{
			Health.SetHealthMax(healthMax, false);
		}

		public void ShowHealPerkEffect()
		{
			Health.ShowHealPerk();
		}

		public void HideHealPerkEffect()
		{
			Health.HideBubbles();
		}

		/// <summary>
		/// Replaces any boss bar at once, records the values in CurrentBossInfo, and builds a bar
		/// that starts 750 px past the right edge and eases in through Update. Build hints are
		/// hidden while it is shown.
		/// </summary>
		public void AddBossHealth(uint health, uint healthmax, int icon = 1)
		{
			if (BossHUD != null)
				RemoveBossHealth(false, false);

			if (CurrentBossInfo == null)
				CurrentBossInfo = new BossInfo();

			CurrentBossInfo.Health = health;
			CurrentBossInfo.HealthMax = healthmax;
			CurrentBossInfo.Icon = icon;

			BossHUD = new DisplayObject();

			BossIcon = Graphics.GetAnimatedSprite(Game, "gui/icon/profile.xml");
			BossIcon.GotoAndStop(icon);
			BossIcon.SetPosition(-BossIcon.Width - 10, 10);
			BossIcon.SetColor(new Color(255, 255, 255, 200));
			BossHUD.AddChild(BossIcon);

			// Boss hearts are half size, ten per row, 40 px apart, with the row ending left of the
			// icon.
			HealthBoss = new HealthHearts(Game, 1);
			HealthBoss.HeartSizeDefault = 0.5f;
			HealthBoss.HeartSizeMax = 0.55f;
			HealthBoss.HeartSizeMin = 0.45f;
			HealthBoss.HeartXGap = 40f;
			HealthBoss.HeartYGap = 40f;
			HealthBoss.HeartsPerLine = 10;
			Health.TintColor.A = 200;
			HealthBoss.SetHealthMax(healthmax);
			HealthBoss.SetHealth(health);
			BossHUD.AddChild(HealthBoss);
			HealthBoss.SetPosition(-HealthBoss.GetWidth() - BossIcon.Width - 15, 30);

			BossHUD.X = Game.UIBounds.Left + Game.UIBounds.Width + 750;
			BossHUDTargetX = Game.UIBounds.Left + Game.UIBounds.Width;
			AddChild(BossHUD);

			if (HelpBuild != null)
			{
				HelpBuild.ToggleShow(false, false);
				HelpEdit?.ToggleShow(false, false);
			}
		}

		/// <summary>
		/// Animated removal only moves the target off-screen and leaves Update to detach the bar;
		/// immediate removal detaches it and shows the build hints again. reset clears
		/// CurrentBossInfo so the bar is not rebuilt.
		/// </summary>
		public void RemoveBossHealth(bool animate = true, bool reset = true)
		{
			if (reset)
				CurrentBossInfo = null;

			if (animate)
			{
				BossHUDTargetX = Game.UIBounds.Left + Game.UIBounds.Width + 750;
			}
			else
			{
				if (BossHUD == null)
					return;
				BossHUD?.Parent?.RemoveChild(BossHUD);
				BossHUD = null;
				BossIcon = null;
				HealthBoss = null;
				BossName = null;

				if (HelpBuild != null)
				{
					HelpBuild.ToggleShow(true, false);
					HelpEdit?.ToggleShow(HelpEditC > 0, false);
				}
			}
		}

		/// <summary>
		/// Ignored without a bar; the value is also kept in CurrentBossInfo for rebuilding.
		/// </summary>
		public void SetBossHealth(uint health)
		{
			if (HealthBoss == null)
				return;

			if (CurrentBossInfo != null)
				CurrentBossInfo.Health = health;

			HealthBoss.SetHealth(health);
		}

		/// <summary>
		/// Needs the CurrentBossInfo and BossIcon set up by AddBossHealth. For profile frames with
		/// a head node, the head and hair frames are set and the hat, hat back and facewear are
		/// hidden.
		/// </summary>
		public void SetBossIcon(int icon, int head = 1, int hair = 1)
		{
			CurrentBossInfo.Icon = icon;
			CurrentBossInfo.Head = head;
			CurrentBossInfo.Hair = hair;

			BossIcon.GotoAndStop(icon);
			if (BossIcon.NodeExists("head"))
			{
				BossIcon.GetNode("head").GotoAndStop(head);

				// set hair, hide hat and facewear
				var hair_node = BossIcon.GetNode("head")?.GetNode("h", true, 20);
				if (hair_node != null)
					hair_node.GotoAndStop(hair);
				BossIcon.GetNode("head")?.GetNode("hat")?.Hide();
				BossIcon.GetNode("head")?.GetNode("hatBack")?.Hide();
				BossIcon.GetNode("head")?.GetNode("facewear")?.Hide();
			}
		}

		/// <summary>
		/// Shrinks the font 2 points at a time until the name fits 104 px, e.g. 28, 26, 24, and
		/// thins the outline at 14 or below; the name is centred 95 px below the icon in the
		/// player's colour.
		/// </summary>
		public void SetBossName(string bossName, int playerNo = 0)
		{
			CurrentBossInfo.Name = bossName;
			CurrentBossInfo.PlayerNo = playerNo;

			BossName = new TextOutlined(bossName, Fonts.GetBestFitFont(bossName), (uint)(28), 2, new Vector2f() { X = 0, Y = 2 });

			FloatRect rc = BossName.GetLocalBounds();
			while (rc.Width > 104f)
			{
				BossName.CharacterSize -= 2;
				rc = BossName.GetLocalBounds();
			}

			if (BossName.CharacterSize <= 14)
				BossName.OutlineThickness = 1;

			BossName.Color = TALBETRA.Entities.Player.GetColor(playerNo + 1, 220);
			BossName.OutlineColour = new Color((byte)(25), (byte)(21), (byte)(5), 200);
			BossName.Position = new Vector2f(BossIcon.X + (104f - rc.Width) / 2f, BossIcon.Y + 95);
			BossHUD.AddChild(BossName);
		}

		/// <summary>
		/// Showing builds a new bar at scale 0 that Update grows to 1; hiding only sets the target
		/// to 0.
		/// </summary>
		public void ShowSurfingProgress(bool value = true)
		{
			if (value)
			{
				SurfInfo = new DisplayObject();
				AddChild(SurfInfo);

				SurfLine = Graphics.GetAnimatedSprite(Game, "gui/hud/surfingProgressBar.xml");
				SurfLine.X = -(SurfLine.Width / 2f);
				SurfInfo.AddChild(SurfLine);

				SurfIcon = Graphics.GetAnimatedSprite(Game, "gui/hud/surfingIcon.xml");
				SurfInfo.AddChild(SurfIcon);
				SurfIcon.X = SurfLine.X + 20f;

				SurfInfo.Position = new Vector2f(Game.Size.X / 2f, 200);
				SurfInfo.SetScale(0);
				SurfInfoTargetScale = 1f;
			}
			else if (SurfInfo != null)
			{
				SurfInfoTargetScale = 0;
			}
		}

		/// <summary>
		/// progress from 0 to 1 moves the icon 630 px along the line, so 0.5 puts it 335 px from
		/// the line's left end.
		/// </summary>
		public void UpdateSurfingProgress(float progress)
		{
			if (SurfInfo == null)
				return;

			SurfIcon.X = SurfLine.X + 20f + (630 * progress);
		}

		/// <summary>
		/// Hiding with animate sets ScaleTarget to 0, and without it detaches the bar at once.
		/// Showing reuses an existing bar, attaches it again if needed and halves it on screens 4:3
		/// or taller.
		/// </summary>
		public void ShowDefenceWaveBar(bool value = true, bool animate = true)
		{
			if (!value)
			{
				if (DefenceWaveBar == null)
					return;

				if (!animate)
				{
					DefenceWaveBar.Parent?.RemoveChild(DefenceWaveBar);
					DefenceWaveBar = null;
				}
				else
					DefenceWaveBar.ScaleTarget = 0;
			}
			else
			{
				if (DefenceWaveBar == null)
					DefenceWaveBar = new DefenceWaveBar(Game);
				if (DefenceWaveBar.Parent == null)
					AddChild(DefenceWaveBar);

				DefenceWaveBar.Position = new Vector2f(Game.Size.X / 2, 140);

				if (((float)Game.Size.Y / (float)Game.Size.X) >= 0.75f)
					DefenceWaveBar.ScaleTarget = 0.5f;
			}
		}

		/// <summary>
		/// Creates the build and edit hints once, and only if a relevant player owns build upgrade
		/// bu01 or bu16; both start at scale 0 and stay hidden while a boss bar is up.
		/// </summary>
		public void ShowBaseDefenceHelp()
		{
			if (HelpBuild != null)
				return;

			bool Show = false;
			if (Game.LocalMultiplayer)
			{
				for (int i = 0; i < Game.Players.Count; ++i)
				{
					if (Game.Players[i]?.SaveData?.BuildUpgrades != null && (Game.Players[i].SaveData.BuildUpgrades.bu01 || Game.Players[i].SaveData.BuildUpgrades.bu16))
					{
						Show = true;
						break;
					}
				}
			}
			else
				Show = Game.Player?.SaveData?.BuildUpgrades != null && (Game.Player.SaveData.BuildUpgrades.bu01 || Game.Player.SaveData.BuildUpgrades.bu16);

			if (!Show)
				return;

			HelpBuild = new ControlTutorial(Game, Game.Config.PlayerControls[0].Control_BuildMode, "", true, true, false, -1, false, Language.UI_HELP_BD_BUILD_MODE, false, 20);
			HelpBuild.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 40f, 35);
			HelpBuild.SetScale(0);
			HelpBuild.ToggleShow(true, false);
			AddChild(HelpBuild);
			Game.ControlTutorials.AddTutorial(HelpBuild);

			HelpEdit = new ControlTutorial(Game, Game.Config.PlayerControls[0].Control_Cancel, "", true, true, false, -1, false, Language.UI_HELP_BD_EDIT, false, 20);
			HelpEdit.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 40f, 90);
			HelpEdit.SetScale(0);
			HelpEdit.ToggleShow(HelpEditC > 0, false);
			AddChild(HelpEdit);
			Game.ControlTutorials.AddTutorial(HelpEdit);

			if (BossHUD != null)
			{
				HelpBuild.ToggleShow(false, false);
				HelpEdit.ToggleShow(false, false);
			}
		}

		/// <summary>
		/// Keeps a count rather than a flag, so two shows and one hide leave the hint visible; the
		/// count changes even when the hint does not exist yet or a boss bar hides it.
		/// </summary>
		public void ToggleEditHelp(bool show)
		{
			HelpEditC += show ? 1 : -1;
			if (BossHUD == null && HelpEdit != null)
			{
				HelpEdit.Controls = Game.Config.PlayerControls[0].Control_Cancel;
				HelpEdit.ToggleShow(HelpEditC > 0, false);
			}
		}
	}
}
