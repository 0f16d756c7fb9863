/*
 * Stores player character data as encrypted XML in Steam Remote Storage, loads it back into an
 * in-memory list, and packs part of it for network transfer. LoadGames reads every cloud file
 * under the Saves prefix in numeric order and then moves any local .sav files into the cloud.
 * LoadGame appends each result to Saves and then normalizes that entry. SaveGames and SaveGame
 * copy live overworld state into a player's SaveData, check achievements and pass the data to
 * SaveGameToFile, which picks a file name and writes it. List position and SaveData.ID are kept
 * equal by LoadGame, NewGame and DeleteSave, and the two net message methods must write and read
 * fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;

using Steamworks;
using TALBETRA.Levels;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Entities.Characters;
using System.Text.RegularExpressions;

namespace TALBETRA
{
    class Save
    {
        /// <summary>
        /// Gives every save path the server flag, the player list, the current and overworld
        /// levels, the Steam flag and the saving indicator.
        /// </summary>
        protected Game Game;

        /// <summary>
        /// The save picked by SelectSave; it stays null until a valid index is selected, and
        /// DeleteSave leaves it unchanged.
        /// </summary>
        public SaveData Data;

        /// <summary>
        /// -1 until SelectSave succeeds, then the index last passed to it; DeleteSave does not
        /// change it.
        /// </summary>
        public int CurrentSaveID = -1;

        /// <summary>
        /// Every save that was loaded or created, in the order it was added; each entry's ID equals
        /// its index because LoadGame, NewGame and DeleteSave set it that way.
        /// </summary>
        public List<SaveData> Saves = new List<SaveData>();

        public Save(Game Game)
        {
            this.Game = Game;
        }

        /// <summary>
        /// An index past the end, or any index on an empty list, is ignored and the previous
        /// selection stays; with 3 saves, SelectSave(3) does nothing and SelectSave(2) selects the
        /// last one.
        /// </summary>
        public void SelectSave( int i )
        {
            // skip if no save at index
            if( Saves.Count == 0 || i >= Saves.Count ) { return; }

            // set
            Data = Saves[i];

            // set ID
            CurrentSaveID = i;
        }

        /// <summary>
        /// Refreshes one player's SaveData from live game state when update is true, then checks
        /// Steam achievements, then writes the file. Players with no SaveData, or whose SaveData is
        /// not Owned, are skipped entirely, so nothing is written for them. The async flag passes
        /// straight to SaveGameToFile.
        /// </summary>
        public void SaveGame( Entities.Player player, bool update = true, bool async = true )
        {
            // skip if save data does not contain a character
            if (player.SaveData == null || player.SaveData.Owned == false)
                return;

            // update save - save data will also update with achivements
            if (update == true)
            {
                // The flag passed is true unless a level is loaded and its mode is Mayhem, so
                // having no level at all counts the same as a non-Mayhem level.
                player.UpdateSave(Game.Level == null || Game.Level.Mode != GameMode.Mayhem);

                // check if save data contains character
                if (player.OverMapCharacter != null)
                {
                    // server - save orientation and position
                    if (Game.IsServer == true && Game.Player == player)
                    {
                        // Only the host's own player records the overworld position and
                        // orientation; X and Y are truncated to ints, so 12.9 is stored as 12.
                        player.SaveData.MapPosX = (int)player.OverMapCharacter.X;
                        player.SaveData.MapPosY = (int)player.OverMapCharacter.Y;
                        player.SaveData.MapOrien = ( player.OverMapCharacter as MapRupert).Orientation;
                    }

                    // save distance until next battle
                    player.SaveData.EncDist = (Game.OverworldLevel as OverMap).GetDistanceTillNextEncounter();
                }

                // server - save minigame placements for other users
                if (Game.IsServer == true && Game.OverworldLevel != null )
                {
                    // Clearing first means repeated saves replace the list instead of adding
                    // duplicates; each minigame icon is stored by its Icon value and truncated
                    // position.
                    player.SaveData.MiniGamePlacements.Clear();
                    for (int i = 0; i < (Game.OverworldLevel as OverMap).MiniGameIcons.Count; i++)
                        player.SaveData.MiniGamePlacements.Add( new MiniGamePlacement()
                        {
                            Type = (Game.OverworldLevel as OverMap).MiniGameIcons[i].Icon,
                            X = (int)(Game.OverworldLevel as OverMap).MiniGameIcons[i].X,
                            Y = (int)(Game.OverworldLevel as OverMap).MiniGameIcons[i].Y,
                        } );

                    // The gravestone, when present, goes into the same list after all the icons
                    // with a fixed Type of 10, so only that Type value sets it apart from the icon
                    // entries.
                    if ((Game.OverworldLevel as OverMap).GravestoneIcon != null )
                        player.SaveData.MiniGamePlacements.Add(new MiniGamePlacement()
                        {
                            Type = 10,
                            X = (int)(Game.OverworldLevel as OverMap).GravestoneIcon.X,
                            Y = (int)(Game.OverworldLevel as OverMap).GravestoneIcon.Y,
                        });

                    // carriage save / load
                    if ( (Game.OverworldLevel as OverMap).Carriage != null )
                    {
                        // Carriage fields are copied one by one into the existing
                        // TravelingMerchantInfo object rather than a new one; NewGame creates that
                        // object for fresh saves.
                        player.SaveData.TravelingMerchantInfo.State = (int)(Game.OverworldLevel as OverMap).Carriage.State;
                        player.SaveData.TravelingMerchantInfo.X = (int)(Game.OverworldLevel as OverMap).Carriage.X;
                        player.SaveData.TravelingMerchantInfo.Y = (int)(Game.OverworldLevel as OverMap).Carriage.Y;
                        player.SaveData.TravelingMerchantInfo.CurrentPath = (Game.OverworldLevel as OverMap).Carriage.CurrentPath;
                        player.SaveData.TravelingMerchantInfo.CurrentPathProgress = (Game.OverworldLevel as OverMap).Carriage.CurrentPathProgress;
                        player.SaveData.TravelingMerchantInfo.CurrentPathReverse = (Game.OverworldLevel as OverMap).Carriage.CurrentPathReverse;
                        // Rounded up rather than truncated, so the stored value is never below the
                        // live one; 3.2 steps is saved as 4.
                        player.SaveData.TravelingMerchantInfo.StepsUntilSpawn = (int)Math.Ceiling((Game.OverworldLevel as OverMap).Carriage.StepsUntilSpawn);
                        // New lists are built from the carriage's lists, so later changes to the
                        // carriage's shop do not change what is held in the save.
                        player.SaveData.TravelingMerchantInfo.ShopItemTypes = new List<byte>( (Game.OverworldLevel as OverMap).Carriage.ShopItemTypes );
                        player.SaveData.TravelingMerchantInfo.ShopItemIDs = new List<byte>((Game.OverworldLevel as OverMap).Carriage.ShopItemIDs);
                    }
                }
            }

            // steam achievements and stats
            if (Game.SteamworksEnabled == true && (Game.Multiplayer == false || (player.Character != null && player.Character.IsPlayer() == true )) )
            {
                // steam ACH - check if ran out of guns
                try
                {
                    // set by game - skip repeat
                    SteamUserStats.GetAchievement("COMPLETED_WEAPON_RACK", out var ach_gun_rack);
                    // The unlock lists are scanned only while the achievement is still unset; the
                    // flag starts true and the first locked weapon found clears it.
                    if (ach_gun_rack == false)
                    {
                        // check again on player data
                        bool ach_want_gun_rack = true;
                        for (int i = 0; i < player.SaveData.WeaponUnlocks_Primary.Count - 1; i++)
                            if (player.SaveData.WeaponUnlocks_Primary[i] == false)
                            {
                                // found not own
                                ach_want_gun_rack = false;
                                break;
                            }

                        // Each later list is scanned only if nothing locked has been found yet, so
                        // one locked entry ends all the remaining checks.
                        if (ach_want_gun_rack == true)
                            for (int i = 0; i < player.SaveData.WeaponUnlocks_Sidearm.Count; i++)
                                if (player.SaveData.WeaponUnlocks_Sidearm[i] == false)
                                {
                                    // found not own
                                    ach_want_gun_rack = false;
                                    break;
                                }

                        if ( ach_want_gun_rack == true )
                            for (int i = 0; i < player.SaveData.WeaponUnlocks_Melee.Count; i++)
                                if (player.SaveData.WeaponUnlocks_Melee[i] == false)
                                {
                                    // found not own
                                    ach_want_gun_rack = false;
                                    break;
                                }

                        // SetAchievement only marks the achievement locally; the StoreStats call
                        // below sends it.
                        if (ach_want_gun_rack == true) SteamUserStats.SetAchievement("COMPLETED_WEAPON_RACK");
                    }



                    // The hat check runs inside the same try block, so an exception from any Steam
                    // call here is swallowed and the file write below still happens.
                    CheckAllHatsAchiev(player.SaveData);

                    SteamUserStats.StoreStats();
                }
                catch (Exception)
                {
                }
            }

            // save to file
            SaveGameToFile( player.SaveData, async );
        }
        /// <summary>
        /// Rebuilds the defence base record at baseID in the first player's SaveData from the given
        /// entities, wave list, wave number and time. It runs only on the server with a non-empty
        /// object list. With updateOnly true the data changes in memory only: no indicator, no file
        /// write and no stat store. Bases is padded with empty BaseSave entries until baseID is a
        /// valid index, so baseID 2 on an empty list adds three entries.
        /// </summary>
        public void SaveGame_Base( int baseID, List <Entities.Entity> objects
            , List<int> waveInfo, uint wave, float time
            , bool updateOnly = false )
        {
            // check if allowed
            if (Game.IsServer == false || Game.Players.Count == 0 || Game.Players[0]?.SaveData == null || objects == null || objects.Count == 0 )
                return;

            // show indicator
            if ( updateOnly == false ) Game.SavingIndicator.Show();

            // extend list
            while (Game.Players[0].SaveData.Bases.Count <= baseID)
                Game.Players[0].SaveData.Bases.Add(new BaseSave());

            // set base objects
            Game.Players[0].SaveData.Bases[baseID].Objects = new List<BaseSaveObject>();

            // set wave
            Game.Players[0].SaveData.Bases[baseID].Wave = wave;

            // set time
            Game.Players[0].SaveData.Bases[baseID].Time = time;

            // cycle through entities
            for (int i = 0; i < objects.Count; i++)
            {
                // skip if no entity
                if (objects[i] == null)
                    continue;

                // skip non defender objects
                if ((int)objects[i].SpawnType < (int)SpawnType.Base_BeginDefenders)
                    continue;

                // create save object
                int objHit = (int)(objects[i] as BaseObject).Health;
                // Every object at or above Base_BeginDefenders is treated as a BaseObject; for a
                // BaseDummy the saved health comes from its Dummy rather than from the object
                // itself.
                if (objects[i] is BaseDummy) // dummy cores
                    objHit = (int)(objects[i] as BaseDummy).Dummy.Health;
                // Health is truncated to int, so 7.8 is saved as 7, and the frame is narrowed to a
                // byte along with the grid position.
                BaseSaveObject saveObj = new BaseSaveObject(objects[i].SpawnType, (objects[i] as BaseObject).GridPos.X, (objects[i] as BaseObject).GridPos.Y,
                    objHit, (byte)(objects[i] as BaseObject).Frame);

                // save statue info
                if (objects[i] is BaseSurvivorSpawn)
                    saveObj.SurvivorInfo = (objects[i] as BaseSurvivorSpawn).GetInfo();

                // save ammo value
                int saveValue = (objects[i] as BaseObject).GetSaveValue();
                // A return of -1 is taken to mean no value, and Value is then left as the
                // BaseSaveObject constructor set it.
                if (saveValue != -1) saveObj.Value = saveValue;

                // insert into base save
                Game.Players[0].SaveData.Bases[baseID].Objects.Add(saveObj);
            }


            // save wave info
            Game.Players[0].SaveData.Bases[baseID].WaveInfo = new List<int>(waveInfo);

            // A full save writes the first player's data using the default async upload, stores
            // Steam stats if Steam is enabled, and hides the indicator shown above.
            if ( updateOnly == false )
            {
                SaveGameToFile(Game.Players[0].SaveData);

                if (Game.SteamworksEnabled == true) SteamUserStats.StoreStats();

                Game.SavingIndicator.Hide();
            }
        }
        /// <summary>
        /// Serializes the SaveData to XML through a DES encrypting stream into memory, then writes
        /// the bytes to Steam Remote Storage. A save that already has a FileName overwrites that
        /// file. Otherwise a free Saves\saveN.sav name is chosen and written back into FileName, so
        /// the next save of the same data reuses it.
        /// </summary>
        public void SaveGameToFile(SaveData saveData, bool async = true )
        {
            // init encryption values
            DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
            // LoadGame uses the same key and IV; the two must match or saved files cannot be
            // decrypted.
            cryptic.Key = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
            cryptic.IV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 };

            // set save path
            string FilePath = "";

            // overwrite existing save - use save name
           if( saveData.FileName != null && saveData.FileName != "" ) FilePath = saveData.FileName;

            // unnamed -> new save - find
            else
            {
                // loop through slot IDs
                int i = saveData.ID;
                // Probing starts at the save's ID and counts up until a name is found that is not
                // already in remote storage; ID 2 with save2 and save3 taken ends at save4. A
                // do-while always runs once, so FilePath is always set here.
                do
                {
                    // set save path
                   FilePath = "Saves\\save" + i + ".sav";

                    // increase path
                    i++;

                } while (SteamRemoteStorage.FileExists(FilePath)); // check if exists
            }

            // write dle stream
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream is disposed before ms.ToArray so its final padded block is
                // flushed into ms; ToArray still works after that disposal closes the
                // MemoryStream.
                using (CryptoStream crStream = new CryptoStream(ms, cryptic.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    XmlSerializer xmlSer = new XmlSerializer(typeof(SaveData));
                    xmlSer.Serialize(crStream, saveData);
                }

                // upload save as steam cloud save
                byte[] fileBytes = ms.ToArray();

                // write
                if (async == true)
                    SteamRemoteStorage.FileWriteAsync(FilePath, fileBytes, (uint)fileBytes.Length);
                else
                    SteamRemoteStorage.FileWrite(FilePath, fileBytes, fileBytes.Length);
            }

            // store save name - new save took new name
            if (saveData.FileName == null || saveData.FileName == "") saveData.FileName = FilePath;
        }
        /// <summary>
        /// Shows the indicator and, on the server, can let the defence level save itself first.
        /// Then it saves every player whose SaveID is not -1 and stores Steam stats once for the
        /// whole batch.
        /// </summary>
        public void SaveGames(bool update = true, bool saveBaseDefenceLevel = false, bool async = true )
        {
            // invoke save on level to save defence mode mode
            Game.SavingIndicator.Show();

            if ( Game.IsServer == true && saveBaseDefenceLevel == true && Game.Level is BaseDefenceLevel)
                (Game.Level as BaseDefenceLevel).SaveLevel(true);
    
            // save players
            for (int i = 0; i < Game.Players.Count; i++)
            {
                // check if allowed
                if (Game.Players[i] == null || Game.Players[i].SaveID == -1) continue;

                // save game
                SaveGame( Game.Players[i], update, async );
            }

            // save at steam - listen server non hosted gets no steam info
            if (Game.SteamworksEnabled == true) SteamUserStats.StoreStats();
            // Hidden once all writes have been issued; with async true the uploads may still be
            // pending at this point.
            Game.SavingIndicator.Hide();
        }

        /// <summary>
        /// Decrypts and deserializes one save, either from a local file path or from Steam remote
        /// storage (local false, read using fileSize). It appends the save to Saves and normalizes
        /// that entry. It returns null on a missing file or on any read or parse failure, and then
        /// adds nothing. On success the returned object is the same instance that is stored in
        /// Saves.
        /// </summary>
        public SaveData LoadGame( string fileName, int fileSize = 0, bool local = true )
        {
            // init encryption values
            DESCryptoServiceProvider cryptic = new DESCryptoServiceProvider();
            cryptic.Key = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
            cryptic.IV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 };

            // loading from local dev dir
            if ( local == true )
            {
                // check if file exists
                if (File.Exists(fileName) == false)
                {
                    // error loading - show error
                    Console.WriteLine( fileName + " does not exist");
                    // A missing local file only writes a console line and returns null, with no
                    // exception.
                    return null;
                }

                // load save file from file
                try
                {
                    // The file is opened read-only; the decryptor removes the DES layer and the
                    // serializer reads XML directly from the decrypted stream.
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {

                        using (CryptoStream crStream = new CryptoStream(fs, cryptic.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            XmlSerializer xmlSer = new XmlSerializer(typeof(SaveData));
                            // Saves is never cleared here, so each successful load adds one more
                            // entry after the existing ones.
                            Saves.Add((SaveData)xmlSer.Deserialize(crStream));
                        }

                    }
                }
                catch (Exception)
                {
                    // Any failure, including a wrong key or malformed XML, returns null before Add
                    // runs, so the Saves[Count - 1] step below only ever sees the save just
                    // loaded.
                    return null;
                }
            }

            // loading from steam
            else
            {
                // set array
                byte[] loadedFileContents = new byte[fileSize];

                // read from file to array
                SteamRemoteStorage.FileRead(fileName, loadedFileContents, fileSize);

                   // load save file from data
                   try
                {
                    // The whole remote file is first read into a buffer of fileSize bytes;
                    // LoadGames takes that size from GetFileSize.
                    using (MemoryStream ms = new MemoryStream(loadedFileContents))
                    {
                        using (CryptoStream crStream = new CryptoStream(ms, cryptic.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            // Read the stream to a byte array
                            byte[] array = new byte[loadedFileContents.Length];
                            // Decrypted output is shorter than the ciphertext because block
                            // padding is removed, so count, not the buffer length, marks where the
                            // XML ends; 1024 encrypted bytes might decrypt to 1017.
                            int count = crStream.Read(array, 0, array.Length);
                            
                            // truncate null ending bytes
                            byte[] array2 = new byte[count];
                            Array.Copy(array, array2, count);

                            XmlSerializer xmlSer = new XmlSerializer(typeof(SaveData));
                            Saves.Add((SaveData)xmlSer.Deserialize(new MemoryStream(array2)));
                        }
                    }
                }
                catch (Exception)
                {
                    // As in the local branch, a failure returns null before anything is added to
                    // Saves.
                    return null;
                }
            }

            // get last saved file and update save name
            SaveData s = Saves[Saves.Count - 1];
            // Storing the source name makes later saves overwrite this file, and setting ID to the
            // list index keeps ID and position in step.
            s.FileName = fileName;
            s.ID = (byte)(Saves.Count - 1);

            // A font of -1 counts as unset, so the best-fitting font is computed from the
            // character name.
            if (s.CharacterNameFont == -1)
                s.CharacterNameFont = Fonts.GetBestFitFontNo(s.CharacterName);

            // Female saves with a Body of 20 or below are moved up by 15, so a Body of 3 becomes
            // 18.
            if (s.Female == true && s.Body <= 20) s.Body += 15;

            // version fix - update hat storages
            if (s.HatUnlocks.Count == 0) s.HatUnlocks = new List<bool>(new bool[36]);
            else if (s.HatUnlocks.Count < 36)
            {
                // Unlock lists shorter than the sizes NewGame uses are brought up to 36 hats, 31
                // facewear, 2 body and 2 special entries. An empty list is replaced, and a short
                // one is padded with false at the end, so existing unlocks keep their indices.
                while (s.HatUnlocks.Count < 36)
                    s.HatUnlocks.Add(false);
            }

            if (s.FacewearUnlocks.Count == 0) s.FacewearUnlocks = new List<bool>(new bool[31]);
            else if (s.FacewearUnlocks.Count < 31)
            {
                while (s.FacewearUnlocks.Count < 31)
                    s.FacewearUnlocks.Add(false);
            }

            if (s.BodyUnlocks.Count == 0) s.BodyUnlocks = new List<bool>(new bool[2]);
            else if (s.BodyUnlocks.Count < 2)
            {
                while (s.BodyUnlocks.Count < 2)
                    s.BodyUnlocks.Add(false);
            }

            if (s.SpecialUnlocks.Count == 0) s.SpecialUnlocks = new List<bool>(new bool[2]);
            else if (s.SpecialUnlocks.Count < 2)
            {
                while (s.SpecialUnlocks.Count < 2)
                    s.SpecialUnlocks.Add(false);
            }

            // check if buff still viable
            if (s.HatBuff == 0 || (s.HatBuff != s.Hat && s.Perks.p2_2_3 == false) || s.HatUnlocks[s.HatBuff - 1] == false )
                s.HatBuff = s.Hat;

            // A buff is reset to the worn item when it is 0, when it differs from the worn item
            // and perk p2_2_3 is not owned, or when its item is locked. Buff values index the
            // unlock list from 1, so HatBuff 5 checks HatUnlocks[4]; the 0 test comes first, so a
            // zero buff never reaches the index.
            if (s.FacewearBuff == 0 || (s.FacewearBuff != s.Facewear && s.Perks.p2_2_3 == false) || s.FacewearUnlocks[s.FacewearBuff - 1] == false  )
                s.FacewearBuff = s.Facewear;

            // version fix - update weapon storages - melee
            if (s.WeaponUnlocks_Melee.Count < 13)
            {
                // Weapon lists are padded with false up to 13 melee, 5 sidearm and 10 primary
                // entries; the net message writer indexes exactly that many, so shorter lists
                // would throw there.
                while (s.WeaponUnlocks_Melee.Count < 13)
                    s.WeaponUnlocks_Melee.Add(false);
            }

            // version fix - update weapon storages - sidearm
            if (s.WeaponUnlocks_Sidearm.Count < 5)
            {
                while (s.WeaponUnlocks_Sidearm.Count < 5)
                    s.WeaponUnlocks_Sidearm.Add(false);
            }

            // version fix - sidearm revolver change to M712
            if (s.Weapon_SidearmID == (int)WeaponIndex.Six_Shooter || s.Weapon_SidearmID == (int)WeaponIndex.Trejon_Revolver)
                s.Weapon_SidearmID = (int)WeaponIndex.M712;

            // version fix - update weapon storages - primaries
            if (s.WeaponUnlocks_Primary.Count < 10)
            {
                while (s.WeaponUnlocks_Primary.Count < 10)
                    s.WeaponUnlocks_Primary.Add(false);
            }

            // version fix - money spent
            if (s.Progress.SpentMoney == false && s.Perks.SpentPerkCount() > 0 )
                s.Progress.SpentMoney = true;

            // version fix - set tutorial encounters
            if (s.Progress.Tutorial_Encounters <= 0 && ( s.Progress.CutVines == true || s.Progress.KilledMacheteSlingerAtDiff != -5 ) )
                s.Progress.Tutorial_Encounters = (int)TutorialEncounter.Completed;

            // version fix - set special enemies seen
            if (s.Progress.SeenAllSpecialEnemies == false && s.Progress.RepairedBridge == true)
            {
                // Once the bridge is repaired, all four individual Seen flags are set together
                // with the summary flag.
                s.Progress.SeenAllSpecialEnemies = true;
                s.Progress.SeenHugger = true;
                s.Progress.SeenCrusher = true;
                s.Progress.SeenShroom = true;
                s.Progress.SeenSpitter = true;
            }

            // check for 100 wave bd save - missed rifle unlock
            if (s.Bases != null && s.Bases.Count > 0 && s.Bases[0].Wave >= 101 && s.WeaponUnlocks_Primary[9] == false )
                s.WeaponUnlocks_Primary[9] = true;


            // steam achievements
            if ( Game.SteamworksEnabled == true )
            {
                // loosely imply achievements into data
                SteamUserStats.GetAchievement("ALL_PERKS", out var ach);

                // ach - all perks
                if (ach == false && s.Perks.OwnAllPerks() == true)
                {
                    // give achievement
                    SteamUserStats.SetAchievement("ALL_PERKS");
                    // Each achievement newly granted here is stored at once rather than in one
                    // store at the end.
                    SteamUserStats.StoreStats();
                }

                // ach - all stat buffs
                ach = false;
                SteamUserStats.GetAchievement("ALL_STAT_BUFFS", out ach);

                // The stat buff achievement follows the same rule as the perk achievement: it is
                // set only if not yet earned and MaxedOutStats reports true.
                if (ach == false && s.Perks.MaxedOutStats() == true)
                {
                    // give achievement
                    SteamUserStats.SetAchievement("ALL_STAT_BUFFS");
                    SteamUserStats.StoreStats();
                }

                // all unlocks, for gun rack
                GiveAchievementUnlocks(s);

                // check for bulid fill
                SteamUserStats.GetAchievement("BD_UNLOCK_BUILD_TREE", out ach);
                // Upgrade trees 0 and 1 map to the two base defence achievements; no StoreStats
                // follows these, so they go out with the next stats store.
                if (!ach && s.BuildUpgrades.OwnAll(0))
                    SteamUserStats.SetAchievement("BD_UNLOCK_BUILD_TREE");
                SteamUserStats.GetAchievement("BD_UNLOCK_SURVIVOR_TREE", out ach);
                if (!ach && s.BuildUpgrades.OwnAll(1))
                    SteamUserStats.SetAchievement("BD_UNLOCK_SURVIVOR_TREE");
            }

            // Null comes only from the early exits above; a save returned here has already been
            // added to Saves and normalized.
            return s;
        }
        /// <summary>
        /// Loads every cloud file whose name begins with Saves, ordered by the first number in the
        /// name so save2 comes before save10. It then moves local .sav files from the executable's
        /// Saves folder into the cloud. That local step is skipped when the base directory path
        /// contains the text checked below. Cloud saves keep their remote names as FileName.
        /// </summary>
        public void LoadGames()
        {
            // get local save data
            var localSavePath = AppDomain.CurrentDomain.BaseDirectory + "Saves\\";

            // fetch save files from cloud
            int count = SteamRemoteStorage.GetFileCount();
            // Collects only names that start with Saves; fileSize from the listing is not used,
            // and the size is fetched again per file when loading.
            List<string> steamFileNames = new List<string>();

            // cycle through
            for ( int i = 0; i < count; i++ )
            {
                // get file name
                string fileName = SteamRemoteStorage.GetFileNameAndSize(i, out var fileSize);

                // check - must be save folder
                if (fileName.IndexOf("Saves") == 0)
                    steamFileNames.Add(fileName);
            }

            // sort by save order
            steamFileNames.Sort((string x, string y) => GetNumberFromString(x).CompareTo(GetNumberFromString(y)));

            // save data from steam - cannot be stored
            for (int i = 0; i < steamFileNames.Count; i++)
                LoadGame(steamFileNames[i], SteamRemoteStorage.GetFileSize(steamFileNames[i]), false );

            // get local saves - visual studio would be local, load save files
            if ( Directory.Exists( localSavePath ) && AppDomain.CurrentDomain.BaseDirectory.IndexOf( "Visual Studio" ) == -1)
            {
                // fetch save files
                string[] localFileNames = Directory.GetFiles( localSavePath, "*.sav");

                // save data - deleting only means successful upload since steam save is sorted in order
                int deleteSum = 0;
                // Each local file is loaded into Saves like a cloud file, then its FileName is
                // cleared so SaveGameToFile looks for a free cloud name starting at its ID instead
                // of reusing the local path.
                for (int i = 0; i < localFileNames.Length; i++)
                {
                    // hardcode filename - to be resolved when save saved
                    var s = LoadGame(localFileNames[i], 0, true );
                    // Files that fail to load are skipped and stay on disk, which also keeps
                    // deleteSum below the file count so the folder is not removed.
                    if (s == null) continue;
                    s.FileName = "";

                    // delete local save
                    if (File.Exists(localFileNames[i] ))
                    {
                        // Each deletion is counted, and the folder is removed only when every
                        // listed file was deleted.
                        File.Delete( localFileNames[i] );
                        deleteSum++;
                    }

                    // upload save to cloud
                    SaveGameToFile(s);
                }

                // bit of a garnish tbh - clean dir if sum is equal
                if (deleteSum == localFileNames.Length) Directory.Delete(localSavePath);
            }
        }
        /// <summary>
        /// Returns the first run of digits as an int, so Saves\save12.sav gives 12. A name with no
        /// digits gives 0 because a failed match has an empty Value that TryParse rejects, and a
        /// digit run too large for int also gives 0.
        /// </summary>
        private static int GetNumberFromString(string str)
        {
            var match = Regex.Match(str, @"(\d+)");
            if (match == null)
                return 0;

            if (int.TryParse(match.Value, out var res) == false)
                return 0;

            return res;
        }
        /// <summary>
        /// Copies Steam achievements and the current event into the save's unlock lists, and only
        /// ever sets entries to true. It indexes the lists directly, so it relies on the padding
        /// LoadGame applies first; HatUnlocks[35] needs 36 entries.
        /// </summary>
        public void GiveAchievementUnlocks(SaveData save)
        {
            // ignore in other versions
            if (Game.SteamworksEnabled == false)
                return;

            // give hats

            // easter hat
            if (Game.CurrentSpecialEvent == Game.SpecialEvent.Easter && Game.CurrentSpecialEventForced == false)
                save.SpecialUnlocks[1] = true;

            // equality
            if ( save.HatUnlocks[29] == true && save.BodyUnlocks[1] == false)
                save.BodyUnlocks[1] = true;

            // check for melee unlocks
            if (save.Progress.RepairedBridge == true)
            {
                // Melee rewards are checked only after the bridge repair, and each still-locked
                // entry is checked against its own achievement.
                if ( save.WeaponUnlocks_Melee[9] == false )
                {
                    // get ach
                    SteamUserStats.GetAchievement("BATTER_UP", out var ach);
                    if (ach == true) save.WeaponUnlocks_Melee[9] = true;
                }

                if (save.WeaponUnlocks_Melee[10] == false)
                {
                    SteamUserStats.GetAchievement("LUMBER_JACK", out var ach);
                    if (ach == true) save.WeaponUnlocks_Melee[10] = true;
                }

                if (save.WeaponUnlocks_Melee[12] == false)
                {
                    SteamUserStats.GetAchievement("BEAT_HARD", out var ach);
                    if (ach == true) save.WeaponUnlocks_Melee[12] = true;
                }
            }

            // Each listed index has a matching case in its switch below; an index without a case
            // would leave ach false and would never unlock.
            int[] unlockHatsIndices   = new int[] { 4, 6, 7, 9, 12, 15, 16, 17, 23, 24, 25, 35};
            int[] unlockFaceIndices   = new int[] { 1, 3, 5, 7, 10,  12, 15, 17, 19, 21, 28, 30 };

            for (int i = 0; i < unlockHatsIndices.Length; i++)
            {
                // get hat
                int hatIndex = unlockHatsIndices[i];
                // Hats already owned skip the Steam query entirely.
                if (save.HatUnlocks[hatIndex] == true)
                    continue;

                // get achievement to unlock
                bool ach = false;
                switch (hatIndex)
                {
                    case 4: SteamUserStats.GetAchievement("UNLOCK_CUSTOMCAP", out ach); break;
                    case 6: SteamUserStats.GetAchievement("UNLOCK_TALLTOPHAT", out ach); break;
                    case 7: SteamUserStats.GetAchievement("UNLOCK_TALLERTOPHAT", out ach); break;
                    case 9: SteamUserStats.GetAchievement("UNLOCK_BLACKCOWBOYHAT", out ach); break;
                    case 12: SteamUserStats.GetAchievement("UNLOCK_PITHHELMET", out ach); break;
                    case 15: SteamUserStats.GetAchievement("UNLOCK_ARMYHAT", out ach); break;
                    case 16: SteamUserStats.GetAchievement("EXPLOSIVE", out ach); break;
                    case 17: SteamUserStats.GetAchievement("FISH_NINJA", out ach); break;
                    case 23: SteamUserStats.GetAchievement("HALLOWEEN_CANDY", out ach); break;
                    case 24: SteamUserStats.GetAchievement("XMAS_ANTLERS", out ach); break;
                    case 25: SteamUserStats.GetAchievement("XMAS_SANTA_HAT", out ach); break;
                    case 35: SteamUserStats.GetAchievement("BD_ROCKET_JUMP", out ach); break;
                }

                // check if needs unlock
                if (ach == true)
                {
                    // Two hats also grant a facewear: hat 17 adds facewear 13 and hat 23 adds
                    // facewear 18, and neither of those facewear indices is in the face list
                    // below.
                    save.HatUnlocks[hatIndex] = true;

                    // give face - nyan, spooky pumpkin
                    if (hatIndex == 17) save.FacewearUnlocks[13] = true;
                    else if (hatIndex == 23) save.FacewearUnlocks[18] = true;
                }
            }

            // give faces
            for (int i = 0; i < unlockFaceIndices.Length; i++)
            {
                // get face
                int faceIndex = unlockFaceIndices[i];
                if (save.FacewearUnlocks[faceIndex] == true)
                    continue;

                // get achievement to unlock
                bool ach = false;
                switch (faceIndex)
                {
                    case 1: SteamUserStats.GetAchievement("UNLOCK_DARKAVIATOR", out ach); break;
                    case 3: SteamUserStats.GetAchievement("UNLOCK_BLOODYMETALMASK", out ach); break;
                    case 5: SteamUserStats.GetAchievement("UNLOCK_DARKSTEAMPUNK", out ach); break;
                    case 7: SteamUserStats.GetAchievement("UNLOCK_CUSTOMBANDITMASK", out ach); break;
                    case 10: SteamUserStats.GetAchievement("UNLOCK_PLAGUEMASK", out ach); break;
                    case 12: SteamUserStats.GetAchievement("UNLOCK_BLACKGASMASK", out ach); break;
                    case 15: SteamUserStats.GetAchievement("DARK_CRUSHER_MASK", out ach); break;
                    case 17: SteamUserStats.GetAchievement("HALLOWEEN_PUMPKIN", out ach); break;
                    case 19: SteamUserStats.GetAchievement("BOSS_WIZARD_WON", out ach); break;
                    case 21: SteamUserStats.GetAchievement("BEAT_HARDCORE", out ach); break;
                    case 28: SteamUserStats.GetAchievement("COPY_CAT", out ach); break;
                    case 30: SteamUserStats.GetAchievement("XMAS_SNOWMAN", out ach); break;
                }

                // check if needs unlock
                if (ach == true)
                {
                    // Facewear 28 also unlocks facewear 29.
                    save.FacewearUnlocks[faceIndex] = true;

                    // give neck, screem
                    if ( faceIndex == 28 ) save.FacewearUnlocks[29] = true;
                }
            }
        }
        /// <summary>
        /// Builds a new save with default looks, three hearts, the starting weapons and unlock
        /// lists sized the way LoadGame pads them, adds it to Saves and returns it. ID is set to
        /// the index the save is about to take. FileName is not set here, so the first
        /// SaveGameToFile picks a new remote name.
        /// </summary>
        public SaveData NewGame(string name = "" )
        {
            SaveData s = new SaveData();
            s.ID = (byte)Saves.Count;

            s.CharacterName = name;
            s.Money = 0;
            s.Materials = 0;
            s.Female = false;
            s.Hat = 0;
            s.Facewear = 0;
            s.HatBuff = 0;
            s.FacewearBuff = 0;
            s.Head = 1;
            s.Hair = 1;
            s.Body = 1;
            s.BodyR = 255;
            s.BodyG = 255;
            s.BodyB = 255;
            s.CustomHatColour = false;
            s.HatR = 255;
            s.HatG = 255;
            s.HatB = 255;
            s.CustomFacewearColour = false;
            s.FacewearR = 255;
            s.FacewearG = 255;
            s.FacewearB = 255;
            s.HeartColour = 0;
            s.Hearts = 3;
            s.CurrentHealth = -1;
            s.Perks = new Perks();
            s.Progress = new Progress();
            s.Inventory = new Inventory();
            s.WeaponUnlocks_Primary = new List<bool>() { false, false, false, false, false, false, false, false, false, false };
            // Melee entries 0 and 8 and sidearm entry 0 start unlocked; the lengths 10, 13 and 5
            // are what the net message code writes and reads.
            s.WeaponUnlocks_Melee = new List<bool>() { true, false, false, false, false, false, false, false, true, false, false, false, false };
            s.WeaponUnlocks_Sidearm = new List<bool>() { true, false, false, false, false };
            s.HatUnlocks = new List<bool>(new bool[36]);
            s.FacewearUnlocks = new List<bool>(new bool[31]);
            s.BodyUnlocks = new List<bool>(new bool[2]);
            s.SpecialUnlocks = new List<bool>(new bool[2]);
            s.BuildUpgrades = new BuildUpgrades();
            s.Bases = new List<BaseSave>();
            s.Difficulty = (byte)Difficulty.Normal;
            s.DifficultyLowestSet = 1;
            s.MapPosX = 0;
            s.MapPosY = 0;
            s.EncDist = 0;
            s.MapOrien = 1;
            s.LastLevel = 1;
            s.MiniGamePlacements = new List<MiniGamePlacement>();
            s.TravelingMerchantInfo = new TravelingMerchantInfo();
            s.Weapon_MeleeID = (int)WeaponIndex.Machete;
            s.Weapon_SidearmID = (int)WeaponIndex.M712;
            s.Weapon_SpecialID = (int)WeaponIndex.Pipe_Bomb;
            s.DynamiteAmmo = 0;

            Saves.Add(s);
            return s;
        }
        /// <summary>
        /// Deletes the remote file for save i, using its FileName or, when that is empty, the name
        /// built from its ID. It then removes the entry from Saves and renumbers each remaining ID
        /// to its new index, so deleting index 1 of three turns old ID 2 into 1. Remote files are
        /// not renamed, so only FileName links later saves to their files.
        /// </summary>
        public void DeleteSave( int i )
        {
            string FilePath = "";
            if (Saves[i].FileName != null && Saves[i].FileName != "")
                FilePath = Saves[i].FileName;
            else
                FilePath = "Saves\\save" + Saves[i].ID + ".sav";

            // delete from steam cloud
            if (SteamRemoteStorage.FileExists(FilePath) == true) SteamRemoteStorage.FileDelete(FilePath);

            // remove
            Saves.RemoveAt(i);

            // fix record IDs
            for (byte s = 0; s < Saves.Count; s++)
                Saves[s].ID = s;
        }

        /// <summary>
        /// Writes a fixed-order subset of the save, and GetSaveDataFromNetMessage reads the same
        /// fields in the same order and widths, so any change must be made in both. Several int
        /// fields are cast to byte, so a Hat of 260 is sent as 4. Hat, facewear, body and special
        /// unlocks, difficulty and bases are not sent.
        /// </summary>
        public Lidgren.Network.NetBuffer AddSaveDataToNetMessage(SaveData data, Lidgren.Network.NetBuffer msg)
        {
            msg.Write(data.ID);
            msg.Write(data.CharacterName);
            msg.Write((byte)data.CharacterNameFont);
            msg.Write(data.Money);
            msg.Write(data.Materials);
            msg.Write(data.Female);
            msg.Write((byte)data.Hat);
            msg.Write((byte)data.Facewear);
            msg.Write((byte)data.Head);
            msg.Write((byte)data.Hair);
            msg.Write((byte)data.Body);
            msg.Write(data.BodyR);
            msg.Write(data.BodyG);
            msg.Write(data.BodyB);
            msg.Write((byte)data.Hearts);
            // CurrentHealth, map position, encounter distance, money and materials are read back
            // on the other side as full Int32 values, not bytes.
            msg.Write(data.CurrentHealth);
            msg.Write(data.CustomHatColour);
            msg.Write(data.HatR);
            msg.Write(data.HatG);
            msg.Write(data.HatB);
            msg.Write(data.CustomFacewearColour);
            msg.Write(data.FacewearR);
            msg.Write(data.FacewearG);
            msg.Write(data.FacewearB);
            msg.Write(data.HeartColour);
            msg.Write(data.MapPosX);
            msg.Write(data.MapPosY);
            msg.Write(data.EncDist);
            msg.Write((byte)data.MapOrien);
            msg.Write((byte)data.LastLevel);
            msg.Write((byte)data.Weapon_SidearmID);
            msg.Write((byte)data.Weapon_SpecialID);
            msg.Write((byte)data.Weapon_MeleeID);
            msg.Write((byte)data.DynamiteAmmo);
            msg.Write((byte)data.HatBuff);
            msg.Write((byte)data.FacewearBuff);

            // Nested objects write themselves here, and the reader calls Unpack in this exact
            // order.
            data.Perks.Pack(msg);
            data.BuildUpgrades.Pack(msg);
            data.Progress.Pack(msg);
            data.Inventory.Pack(msg);
            
            // Exactly 10, 13 and 5 entries are sent whatever each list's length, so each list must
            // hold at least that many.
            for (int i = 0; i < 10; i++) msg.Write(data.WeaponUnlocks_Primary[i]);
            for (int i = 0; i < 13; i++) msg.Write(data.WeaponUnlocks_Melee[i]);
            for (int i = 0; i < 5; i++) msg.Write(data.WeaponUnlocks_Sidearm[i]);

            return msg;
        }
        /// <summary>
        /// Rebuilds a SaveData from a message made by AddSaveDataToNetMessage. The unlock lists are
        /// created at their default sizes first so the weapon loops at the end can assign by index.
        /// Hat, facewear, body and special unlocks stay all false because the message carries none,
        /// and FileName is not set.
        /// </summary>
        public SaveData GetSaveDataFromNetMessage(Lidgren.Network.NetBuffer msg)
        {
            // packing data
            SaveData s = new SaveData();
            s.WeaponUnlocks_Primary = new List<bool>() { false, false, false, false, false, false, false, false, false, false };
            s.WeaponUnlocks_Melee = new List<bool>() { true, false, false, false, false, false, false, false, true, false, false, false, false };
            s.WeaponUnlocks_Sidearm = new List<bool>() { true, false, false, false, false };
            s.HatUnlocks = new List<bool>(new bool[36]);
            s.FacewearUnlocks = new List<bool>(new bool[31]);
            s.BodyUnlocks = new List<bool>(new bool[2]);
            s.SpecialUnlocks = new List<bool>(new bool[2]);
            // Reads must follow the writer's order exactly; one mismatch shifts every field read
            // after it.
            s.ID = msg.ReadByte();
            s.CharacterName = msg.ReadString();
            s.CharacterNameFont = msg.ReadByte();
            s.Money = msg.ReadInt32();
            s.Materials = msg.ReadInt32();
            s.Female = msg.ReadBoolean();
            s.Hat = msg.ReadByte();
            s.Facewear = msg.ReadByte();
            s.Head = msg.ReadByte();
            s.Hair = msg.ReadByte();
            s.Body = msg.ReadByte();
            s.BodyR = msg.ReadByte();
            s.BodyG = msg.ReadByte();
            s.BodyB = msg.ReadByte();
            s.Hearts = msg.ReadByte();
            s.CurrentHealth = msg.ReadInt32();
            s.CustomHatColour = msg.ReadBoolean();
            s.HatR = msg.ReadByte();
            s.HatG = msg.ReadByte();
            s.HatB = msg.ReadByte();
            s.CustomFacewearColour = msg.ReadBoolean();
            s.FacewearR = msg.ReadByte();
            s.FacewearG = msg.ReadByte();
            s.FacewearB = msg.ReadByte();
            s.HeartColour = msg.ReadByte();
            s.MapPosX = msg.ReadInt32();
            s.MapPosY = msg.ReadInt32();
            s.EncDist = msg.ReadInt32();
            s.MapOrien = msg.ReadByte();
            s.LastLevel = msg.ReadByte();
            s.Weapon_SidearmID = msg.ReadByte();
            s.Weapon_SpecialID = msg.ReadByte();
            s.Weapon_MeleeID = msg.ReadByte();
            s.DynamiteAmmo = msg.ReadByte();
            s.HatBuff = msg.ReadByte();
            s.FacewearBuff = msg.ReadByte();
        

            s.Perks.Unpack(msg);
            s.BuildUpgrades.Unpack(msg);
            s.Progress.Unpack(msg);
            s.Inventory.Unpack(msg);

            // The loop counts match the writer's: 10 primary, 13 melee and 5 sidearm values,
            // overwriting the defaults set above.
            for (int i = 0; i < 10; i++) s.WeaponUnlocks_Primary[i] = msg.ReadBoolean();
            for (int i = 0; i < 13; i++) s.WeaponUnlocks_Melee[i] = msg.ReadBoolean();
            for (int i = 0; i < 5; i++) s.WeaponUnlocks_Sidearm[i] = msg.ReadBoolean();

            return s;
        }
        /// <summary>
        /// Sets ALL_HATS only when every hat and facewear outside the skipped event indices is
        /// unlocked; the first locked one returns without setting anything. It runs over the lists'
        /// actual lengths, so entries past the padded sizes are checked too.
        /// </summary>
        public static void CheckAllHatsAchiev(SaveData saveData)
        {
            // ignore in other versions
            if (Game.SteamworksEnabled == false)
                return;

            // check if added
            SteamUserStats.GetAchievement("ALL_HATS", out var ach );
            // An achievement that is already granted skips the scan and the store.
            if (ach == true)
                return;

            // check platinum hats
            for (int i = 0; i < saveData.HatUnlocks.Count; i++)
            {
                // skip event hats
                if (i == 23 || i == 24 || i == 25 || i == 29 || i == 34)
                    continue;


                // found not owned
                if (saveData.HatUnlocks[i] == false)
                    return;
            }
                
            // Facewear is scanned only after every non-event hat has been found owned.
            for (int i = 0; i < saveData.FacewearUnlocks.Count; i++)
            {
                // skip event facewear
                if (i == 17 || i == 18 || i == 21 || i == 28 || i == 29 || i == 30)
                    continue;


                // found not owned
                if (saveData.FacewearUnlocks[i] == false)
                    return;
            }

            // add ach
            SteamUserStats.SetAchievement("ALL_HATS");
            // The new achievement is stored at once, separately from any store the caller does
            // afterwards.
            SteamUserStats.StoreStats();
        }
    }
}
