/*
 * Sets up the pub hub level: its floor, walls and collision polygons, a left-edge exit, a bar shop
 * with an animated bartender, a hat dealer's doorway, and groups of tables and stools. The
 * constructor builds all the static geometry. OnAdded places the hat dealer and starts the music,
 * and OnPlayersSpawned may grant achievement-linked melee unlocks and add weapon racks with their
 * collision. The trigger callbacks turn entering, leaving and activating triggers into the level
 * exit and the two shop screens. A timer keeps replaying the bartender's arm animation until
 * OnRemoved stops it.
 */
using System;
using System.Linq;

using SFML.System;
using SFML.Graphics;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Characters;

using System.Timers;

namespace TALBETRA.Levels
{
	class Pub : GeneralLevel
	{
		private HatDealer HatDealer;

		private AnimatedSprite Bartender;
		private int BartenderCleanCount = 0;
		private Timer BartenderAnimTimer;

		public Pub(Game Game) : base(Game)
		{
			ID = (int)Game.LEVEL.PUB;
			CustomMusic = true;

			#region Level Design
			SetFloor("level/Pub/Floor.xml");

			Offset_Background = 0;
			ParallaxVal_Background = 0.55f;
			ParallaxVal_Sky = 0.8f;

			// Background
			AddInlineObject("level/Pub/DoorCover.xml", 0, 916);


			Boundaries = new FloatRect(0, 612, 2227, Game.Size.Y - 612);

			// Each shape is a point count followed by that many x,y pairs; the first is the
			// triangle (0,918), (98,918), (0,1080). The bar block adds one 99 × 48 box under each
			// of the eight tables.
			AddConvexShapes(3, 0, 918, 98, 918, 0, 1080, 4, 0, 597, 282, 597, 189, 759, 0, 759,
				4, 2230, 854, 2230, 1080, 1962, 619, 1962, 403, 4, 267, 595, 786, 595, 706, 737, 180, 737,

				// bar
				4, 1996, 850, 2095, 850, 2095, 898, 1996, 898,
				4, 1699, 849, 1798, 849, 1798, 897, 1699, 897,
				4, 1801, 1000, 1900, 1000, 1900, 1048, 1801, 1048,
				4, 1292, 855, 1391, 855, 1391, 903, 1292, 903,
				4, 1461, 997, 1560, 997, 1560, 1045, 1461, 1045,
				4, 1080, 989, 1179, 989, 1179, 1037, 1080, 1037,
				4, 703, 975, 802, 975, 802, 1023, 703, 1023,
				4, 312, 990, 411, 990, 411, 1038, 312, 1038	
				);

			// A strip 10 pixels wide at the left edge, x 0 to 10 and y 759 to 918, that moves
			// players outside when entered.
			AddTrigger(TALBETRA.Game.TRIGGER.LEVELEXIT, 0, 759, 10, 759, 10, 918, 0, 918);
			LitUpExitLeftExpand = 0;
			LitUpExitLeftWidthBottom = 158;
			LitUpExitLeftWidth = 246;
			LightUpExits();

			// Interaction zone in front of the bar; it is marked ClientSide, so OnTriggerEnter
			// does not skip it for entities that belong to a client.
			Trigger obj = AddInteractableTrigger(Game.TRIGGER.SHOPINTERACTION, new Vector2f(445, 482), 
				198, 700, 700, 700, 700, 748, 198, 748);
			obj.ClientSide = true;

			#region Decor
			// Stools
			AddDecor("stool", 1, new Vector2f(420, 1001), -1);

			// Tables
			AddDecor("table", 1, new Vector2f(360, 1020), 1);
			AddDecor("stool", 1, new Vector2f(281, 1032), 1);
			AddDecor("stool", 1, new Vector2f(389, 1063), 1);

			AddDecor("table", 1, new Vector2f(754, 1007), -1);
			AddDecor("stool", 1, new Vector2f(678, 1023));
			AddDecor("stool", 1, new Vector2f(817, 1023));
			AddDecor("stool", 1, new Vector2f(752, 1062));

			AddDecor("stool", 1, new Vector2f(1071, 1004));
			AddDecor("stool", 1, new Vector2f(1194, 1002), -1);
			AddDecor("table", 1, new Vector2f(1128, 1020));
			AddDecor("stool", 1, new Vector2f(1100, 1059), -1);
			AddDecor("stool", 1, new Vector2f(1175, 1059));

			AddDecor("stool", 1, new Vector2f(1308, 853), -1);
			AddDecor("stool", 1, new Vector2f(1410, 865), -1);
			AddDecor("stool", 1, new Vector2f(1256, 879));
			AddDecor("table", 1, new Vector2f(1344, 882), -1);
			AddDecor("stool", 1, new Vector2f(1292, 919));
			AddDecor("stool", 1, new Vector2f(1388, 918));

			AddDecor("stool", 1, new Vector2f(1676, 867), -1);
			AddDecor("stool", 1, new Vector2f(1799, 860), -1);
			AddDecor("table", 1, new Vector2f(1745, 882));
			AddDecor("stool", 1, new Vector2f(1705, 919), -1);
			AddDecor("stool", 1, new Vector2f(1793, 916));

			AddDecor("stool", 1, new Vector2f(1477, 1001), -1);
			AddDecor("stool", 1, new Vector2f(1557, 1004));
			AddDecor("table", 1, new Vector2f(1512, 1026), -1);
			AddDecor("stool", 1, new Vector2f(1435, 1031), -1);
			AddDecor("stool", 1, new Vector2f(1596, 1034), -1);
			AddDecor("stool", 1, new Vector2f(1478, 1066));
			AddDecor("stool", 1, new Vector2f(1549, 1067));

			AddDecor("stool", 1, new Vector2f(1810, 1005));
			AddDecor("stool", 1, new Vector2f(1881, 1006));
			AddDecor("table", 1, new Vector2f(1848, 1030));
			AddDecor("stool", 1, new Vector2f(1810, 1067), -1);
			AddDecor("stool", 1, new Vector2f(1881, 1068), -1);

			AddDecor("stool", 1, new Vector2f(2015, 855), -1);
			AddDecor("table", 1, new Vector2f(2044, 882));
			AddDecor("stool", 1, new Vector2f(1957, 888));
			AddDecor("stool", 1, new Vector2f(2084, 924));
			#endregion

			PlayerSpawnPos = new Vector2f(400, 824);
			#endregion

			#region Bartender
			Bartender = Graphics.GetAnimatedSprite(Game, "character/bartender/bartender.xml", true, true);
			Bartender.Position = new Vector2f(445, 660);
			Bartender.GotoAndStop(1);

			// The smoke gets alpha 140 out of 255, and doubling its FrameLength halves its
			// animation speed.
			Bartender.Anim.GetNode("head", false).GetNode("smoke").SetColor(new Color(255, 255, 255, 140));

			var smoke = Bartender.Anim.GetNode("head", false).GetNode("smoke");

			smoke.FrameLength *= 2;

			Layer_Other.AddChild(Bartender, true, true);

			// The wiping arm is made non-looping and parked on frame 1, so each GotoAndPlay from
			// the timer plays it once.
			Bartender.Anim.GetNode("armbackhand", false).Looping = false;
			Bartender.Anim.GetNode("armbackhand", false).GotoAndStop(1);

			// The first wipe comes after a random 1 to 6 seconds; after that, the handler sets
			// each interval.
			BartenderAnimTimer = new Timer(Utils.RandomInt(1000, 6000));
			BartenderAnimTimer.Elapsed += BartenderAnimTimerHandler;
			BartenderAnimTimer.Start();

			AddInlineObject("level/Pub/Bar.xml", 200 - 4, 532);

			// The hat dealer is created here but only added to Layer_Objects in OnAdded.
			HatDealer = new HatDealer(Game);
			HatDealer.Position = new Vector2f(600, 1000);
			HatDealer.ScaleX = -1;

			// Doorway zone for the hat dealer: entering it opens the dealer and activating it
			// opens the hat shop. The following shape adds a collision box inside the zone.
			Trigger doorway = AddInteractableTrigger(Game.TRIGGER.LEVELINTERACTION, new Vector2f(600, 823),
				480, 940, 650, 940, 650, 1030, 480, 1030);
			AddConvexShape(562, 984, 632, 984, 632, 1005, 562, 1005);
			#endregion

			SetupDecalLayer();
			Layer_Background.AddChild(Graphics.GetAnimatedSprite(Game, "level/Pub/Walls.xml"), true, true);
			ClearDecalLayer();
		}

		public override void OnAdded()
		{
			base.OnAdded();

			if(HatDealer != null)
				Layer_Objects.AddChild(HatDealer, true, true);

			Audio.PlayMusic(Assets.Music_RoamRandom(), 0, true, true, 0.75f, 0.6f);
		}

		public override void OnPlayersSpawned()
		{
			base.OnPlayersSpawned();
			ShowStartTutorials();

			// Melee unlocks and weapon racks only appear once some player with save data has
			// Perks.p1 set.
			bool anyoneHasEntered = false;
			for(int i = 0; i < Game.Players.Count; i++)
			{
				if(Game.Players[i] != null && Game.Players[i].SaveData != null && Game.Players[i].Perks.p1)
				{
					anyoneHasEntered = true;
					break;
				}
			}

			if(anyoneHasEntered)
			{
				// Achievement-related unlockables
				if(Game.SteamworksEnabled)
				{
					// Each unlock is copied from the matching Steam achievement if it is not
					// already set; only Game.Player's save data is updated, not the other
					// players'.
					if(!Game.Player.SaveData.WeaponUnlocks_Melee[9])
					{
						bool unlocked;
						Steamworks.SteamUserStats.GetAchievement("BATTER_UP", out unlocked);
						if(unlocked)
							Game.Player.SaveData.WeaponUnlocks_Melee[9] = true;
					}

					if(!Game.Player.SaveData.WeaponUnlocks_Melee[10])
					{
						bool unlocked;
						Steamworks.SteamUserStats.GetAchievement("LUMBER_JACK", out unlocked);
						if(unlocked)
							Game.Player.SaveData.WeaponUnlocks_Melee[10] = true;
					}

					if(!Game.Player.SaveData.WeaponUnlocks_Melee[12])
					{
						bool unlocked;
						Steamworks.SteamUserStats.GetAchievement("BEAT_HARD", out unlocked);
						if(unlocked)
							Game.Player.SaveData.WeaponUnlocks_Melee[12] = true;
					}
				}

				// Weapon decor
				WeaponRack.SpawnFullRack(Game, 0, new Vector2f(800 + 20, 600 + 20));
				WeaponRack.SpawnFullRack(Game, 1, new Vector2f(1300 + 20, 600 + 20));
				WeaponRack.SpawnFullRack(Game, 2, new Vector2f(1300 + 20, 720 + 20));
				// Collision boxes matching the positions of the three racks.
				AddConvexShapes(4, 750, 614, 1221, 614, 1201, 648, 750, 648,
					4, 1291, 614, 1862, 614, 1848, 648, 1291, 648,
					4, 1291, 734, 1530, 734, 1530, 768, 1291, 768);
			}
		}

		public override void OnRemoved()
		{
			base.OnRemoved();

			// Stopping the timer and detaching the handler keeps the thread-pool Elapsed callback
			// from touching the bartender after removal; the null check makes a second call do
			// nothing.
			if(BartenderAnimTimer != null)
			{
				BartenderAnimTimer.Stop();
				BartenderAnimTimer.Elapsed -= BartenderAnimTimerHandler;
				BartenderAnimTimer = null;
			}
		}

		private void BartenderAnimTimerHandler(object snder, ElapsedEventArgs e)
		{
			// Short and long gaps alternate: after a long wait comes one quick gap of 0.65 to 1 s,
			// then 1.25 to 6 s, so the arm wipes twice in quick succession.
			if(BartenderCleanCount == 0)
			{
				BartenderAnimTimer.Interval = Utils.RandomInt(650, 1000);
				BartenderCleanCount++;
			}
			else
			{
				BartenderAnimTimer.Interval = Utils.RandomInt(1250, 6000);
				BartenderCleanCount = 0;
			}
			BartenderAnimTimer.Start();
			Bartender.Anim.GetNode("armbackhand", false).GotoAndPlay(1);
		}

		public override void OnTriggerEnter(Entity obj, Trigger trigger)
		{
			base.OnTriggerEnter(obj, trigger);

			// Any entity entering the doorway opens the hat dealer, before the multiplayer filter
			// below is applied.
			if(trigger.Action == Game.TRIGGER.LEVELINTERACTION)
				HatDealer.Open();

			// In multiplayer, entities with a nonzero BelongsToClient are ignored for triggers
			// that are not ClientSide, so only entities with BelongsToClient 0 can use the exit.
			if(!trigger.ClientSide && Game.Multiplayer && obj.BelongsToClient != 0)
				return;

			if(trigger.Action == Game.TRIGGER.LEVELEXIT)
				TransitionToLevel(Game.LEVEL.PUB_OUTSIDE, new Vector2f(2484, 680), true, true);
		}

		public override void OnTriggerExit(Entity obj, Trigger trigger)
		{
			base.OnTriggerExit(obj, trigger);

			if(trigger.Action == Game.TRIGGER.LEVELINTERACTION)
				if(trigger.Entities.Count <= 1)
					HatDealer.Close();
		}

		public override void OnTriggerActivate(Entity obj, Trigger trigger)
		{
			base.OnTriggerActivate(obj, trigger);

			if(!trigger.ClientSideActivation && Game.Multiplayer && obj.BelongsToClient != 0)
				return;

			if(trigger.Action == Game.TRIGGER.SHOPINTERACTION)
			{
				// A shop opens only when none is already open and the activating entity is a
				// Rupert that can move; the inventory selection is cleared while the shop shows.
				if(Game.HubShop == null && obj is Rupert && (obj as Rupert).CanMove)
				{
					Game.HubShop = new UI.HubShop(Game, (obj as Rupert).PlayerNo, (int)Hub.HubLevel.PUB, Language.DIALOG_BARKEEP, 1);
					Game.Layer_GUI.AddChild(Game.HubShop, true, true);
					Game.HUD.UnselectInventory();
				}
			}
			else if(trigger.Action == Game.TRIGGER.LEVELINTERACTION)
			{
				if(Game.HubShop == null && obj is Rupert && (obj as Rupert).CanMove)
				{
					Game.HubShop = new UI.HubShop(Game, (obj as Rupert).PlayerNo, 4, Language.DIALOG_HATDEALER, 10);
					Game.Layer_GUI.AddChild(Game.HubShop, true, true);
					Game.HUD.UnselectInventory();
				}
			}
		}

		/// <summary>
		/// Loads object/decor/&lt;sprite&gt;.xml, holds it on the given frame and scales it to 0.8;
		/// a scaleX of -1 mirrors it horizontally.
		/// </summary>
		private void AddDecor(string sprite, int frame, Vector2f position, float scaleX = 1)
		{
			AnimatedSprite stool = Graphics.GetAnimatedSprite(Game, "object/decor/" + sprite + ".xml", false, true);
			stool.GotoAndStop(frame);
			stool.Position = position;
			stool.SetScale(0.8f * scaleX, 0.8f);
			Layer_Objects.AddChild(stool, true, true);
		}
	}
}
