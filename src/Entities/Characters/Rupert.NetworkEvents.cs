/*
 * Decodes networked events for Rupert on a receiving game. Every event goes to the base handler
 * first. IDs 80 to 89 are then handed to the current weapon, and the rest are matched against the
 * NET_ constants. Each case reads its fields from args in exactly the order the sender wrote them,
 * so a skipped or extra read shifts every later value. Most cases call the same action methods the
 * local side uses, often with a false flag. Others mirror money, health, inventory or looks into
 * Game.Players, the save data and Game.HUD for the player at PlayerNo.
 */
using Lidgren.Network;
using Microsoft.CSharp.RuntimeBinder;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Levels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALBETRA.Entities.Characters;

partial class Rupert : MeleeComboCharacter
{
    
    #region Networking

    public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
    {
        base.OnNetworkObjectEvent(eventID, args);
        // Weapon events still pass through the base handler. The early return keeps them away from
        // the switch below.
        if (eventID >= 80 && eventID < 90)
        {
            //Additional networking events for weapons
            Weapon.OnNetworkObjectEvent(eventID, args);
            return;
        }

        switch (eventID)
        {
            case NET_SHOOT:
            {
                var angle = args.ReadFloat();
                var velocity = new Vector2f(args.ReadFloat(), args.ReadFloat());
                var spawnOffsets = new List<object>();
                // The byte counts single values rather than groups, and each loop pass reads five
                // of them. A count of 10 gives passes at 0 and 5, so 10 entries. A count of 7 also
                // gives two passes and reads 10 entries.
                var spawnOffsetCount = args.ReadByte();
                if (spawnOffsetCount > 0)
                {
                    for (var spawnOffsetIndex = 0; spawnOffsetIndex < spawnOffsetCount; spawnOffsetIndex += 5)
                    {
                        spawnOffsets.Add(args.ReadFloat());
                        spawnOffsets.Add(args.ReadFloat());
                        spawnOffsets.Add(args.ReadFloat());
                        spawnOffsets.Add(args.ReadBoolean());
                        spawnOffsets.Add(args.ReadByte());
                    }
                }
                else
                    spawnOffsets = null;
                var damage = args.ReadInt16();
                // Crit chance travels as a whole percentage byte, so 25 becomes 0.25. A zero stays
                // 0.
                float critChance = args.ReadByte();
                if (critChance > 0)
                    critChance /= 100;

                ShootWeapon(angle, velocity, null, spawnOffsets, damage, critChance);
                break;
            }
            
            case NET_RELEASE_WEAPON:
            {
                ReleaseWeapon();
                break;
            }
            
            case NET_CHARGE_WEAPON:
            {
                if (Weapon.ChargeShots)
                    Weapon.StartCharging();
                break;
            }
            
            case NET_CHANGE_SPECIAL:
            {
                ChangeSpecialWeapon(args.ReadByte(), false, true);
                break;
            }
            
            case NET_RELOAD: 
            {
                Reload(false);
                break;
            }
            
            case NET_LEAP:
            {
                int wepNo = args.ReadByte();
                int leapNo = args.ReadByte();
                bool kick = args.ReadBoolean();
                bool dash = args.ReadBoolean();
                // The weapon number is sent one higher than its index, so a wire value of 1
                // selects weapon 0 and 0 gives -1.
                DoLeap(wepNo - 1, leapNo, kick, dash);
                break;
            }
            
            case NET_LEAP_GETUP:
            {
                // Only a character still leaping and not already in a stand-up frame reacts. The
                // back-leap frames (ANIM_LEAP_BACK, 26, 27 and 36) choose the back stand-up, and
                // any other frame chooses the forward one.
                if (Leaping && Model.CurrentFrame != ANIM_LEAP_BACK_STAND && Model.CurrentFrame != ANIM_LEAP_FORWARD_STAND)
                {
                    if (Model.CurrentFrame == ANIM_LEAP_BACK || Model.CurrentFrame == 27 || Model.CurrentFrame == 26 || Model.CurrentFrame == 36)
                        Model.SetFrame(ANIM_LEAP_BACK_STAND);
                    else
                        Model.SetFrame(ANIM_LEAP_FORWARD_STAND);
                    // Entity collisions resume once the character is getting up.
                    IgnoreEntityCollision = false;
                }

                break;
            }

            case NET_EVADE:
            {
                // Like the leap number, the evade number is sent one-based.
                DoEvade(args.ReadByte() - 1, false);
                break;
            }
            
            case NET_PKNOCKBACK:
            {
                // The received velocity replaces the current one outright before the knockback
                // animation starts.
                Velocity = new Vector2f(args.ReadFloat(), args.ReadFloat());
                KnockBackAnim();
                break;
            }

            case NET_ATTACK_COMBO:
            {
                Attacking = true;
                CurrentAttack = args.ReadByte();
                // The flag maps true to a ScaleX of 1 and false to -1.
                ScaleX = args.ReadBoolean() ? 1 : -1;
                // The frame and sound only change when the attack differs from the shown frame. A
                // repeated event for the same attack therefore doesn't restart it.
                if (Model.CurrentFrame != CurrentAttack)
                {
                    Model.GotoAndStop(CurrentAttack);
                    if (SoundEffects_AttackEnabled && SoundEffects_Attack.Count != 0)
                        Audio.PlaySound(SoundEffects_Attack[Utils.RandomInt(0, SoundEffects_Attack.Count - 1)], 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1f);
                }
                
                // With Bootwings facewear the character keeps moving and only the claws' hit list
                // is cleared. Otherwise, outside frame 7, the attack pushes Velocity.X by 300 in
                // the facing direction, clamped to ±300. For example, 150 with ScaleX 1 becomes
                // 450 and is clamped to 300, while 150 with ScaleX -1 becomes -150.
                if (FacewearBuff == (int)BaseEnums.FacewearTypes.Bootwings)
                {
                    CanMove = true;
                    Weapon_WerewolfClaws?.ClearHitEntities();
                }
                else
                {
                    if (Model.CurrentFrame != 7)
                    {
                        Velocity.X += 300f * ScaleX;
                        if (Velocity.X > 300f)
                            Velocity.X = 300f;
                        if (Velocity.X < -300f)
                            Velocity.X = -300f;
                    }
                }
                Weapon_Melee?.ClearHitEntities();
                break;
            }

            case NET_ATTACK_STOP:
            {
                StopAttacking();
                break;
            }
            
            case NET_DROP_HAT: //Drop hat/facewear
            {
                // The flag is read before the item byte. True means facewear and false means a
                // hat.
                if (args.ReadBoolean())
                    DropFacewear(args.ReadByte()); //DroppingItemType
                else
                    DropHat(args.ReadByte()); //DroppingItemType
                break;
            }

            case NET_CHANGE_HAT:
            {
                if (args.ReadBoolean())
                    ChangeFacewear(args.ReadByte(), false); //Change Facewear
                else
                    ChangeHat(args.ReadByte(), false); //Change Hat
                break;
            }

            case NET_CHANGE_SIDEARM:
            {
                ChangeSidearm(args.ReadByte(), false); //Change Sidearm
                break;
            }

            case NET_CHANGE_MELEE:
            {
                // Unlike the hat events, the melee number comes before the backup flag on the
                // wire.
                var meleeNo = args.ReadByte();
                if (args.ReadBoolean())
                    ChangeMeleeWeaponBackup(meleeNo, false); //Change Backup Melee
                else
                    ChangeMeleeWeapon(meleeNo, false); //Change Main Melee
                break;
            }

            case NET_SURF_JUMP:
            {
                // The surf jump always uses a fixed -700 here.
                SurfJump(-700, false);
                break;
            }

            case NET_DIG:
            {
                DigHole(false);
                break;
            }
            
            case NET_SHOVEL_USE:
            {
                UseShovel(false);
                break;
            }
            
            case NET_SHOVEL_DROP:
            {
                DropShovel(false, args.ReadBoolean());
                break;
            }

            case NET_REVIVE:
            {
                Revive(args.ReadByte(), false);
                break;
            }

            case NET_REVIVE_END:
            {
                ReviveEnd(false);
                break;
            }

            case NET_INC_HEALTH_MAX: //Change max health
            {
                var newHearts = args.ReadByte();
                // Each heart is worth 20000 health, so 5 hearts give 100000. Since hearts come as
                // a byte, the largest is 255 × 20000 = 5,100,000, which fits a uint.
                HealthMax = (uint)(newHearts * 20000);
                // A PlayerNo of -1 skips the player-side copies. Otherwise the over-map character,
                // the save data and the HUD bar each get the new maximum when present.
                if (PlayerNo != -1)
                {
                    if (Game.Players[PlayerNo] != null)
                    {
                        if (Game.Players[PlayerNo].OverMapCharacter != null)
                        {
                            Game.Players[PlayerNo].OverMapCharacter.HealthMax = HealthMax; //Update map max health
                            // Health itself is unchanged by this event. The current value is only
                            // copied across.
                            Game.Players[PlayerNo].OverMapCharacter.Health = Health; //Update map health
                        }

                        if (Game.Players[PlayerNo].SaveData != null)
                            Game.Players[PlayerNo].SaveData.Hearts = newHearts; //Update save
                        if (Game.Players[PlayerNo].PlayerHUD != null)
                            Game.Players[PlayerNo].PlayerHUD.Health.SetHealthMax(HealthMax, false); //Update player hud health bar
                    }
                }

                break;
            }

            case NET_THINK:
            {
                StartThinking = args.ReadBoolean();
                break;
            }

            case NET_MAGGOTS:
            {
                // The new count is applied before the optional removal. The removal amount is read
                // only when its flag is true.
                MaggotCount = args.ReadByte();
                UpdateMaggots();
                var removeMaggots = args.ReadBoolean();
                if (removeMaggots)
                {
                    var removeAmount = args.ReadByte();
                    RemoveMaggots(removeAmount);
                }

                break;
            }

            case NET_UPDATE_MONEY:
            {
                // Money and materials are overwritten with the sent Int32 and then redrawn on the
                // HUD for this PlayerNo.
                Game.Players[PlayerNo].Money = args.ReadInt32();
                Game.HUD.UpdatePlayersMoney(PlayerNo);
                break;
            }

            case NET_SPENT_MONEY:
            {
                if (Game.Players[PlayerNo].SaveData?.Progress != null)
                    Game.Players[PlayerNo].SaveData.Progress.SpentMoney = true;
                break;
            }

            case NET_UPDATE_MATERIALS:
            {
                Game.Players[PlayerNo].Materials = args.ReadInt32();
                Game.HUD.UpdatePlayersMaterials(PlayerNo);
                break;
            }

            case NET_UPDATE_INVENTORY:
            {
                var itemNo = args.ReadByte();
                var amount = args.ReadInt32();
                // The item amount is passed as a float. An amount of zero or less also clears the
                // HUD's in-use mark for that item.
                Game.Players[PlayerNo].UpdateInventory(itemNo, (float)amount, false);
                if (amount <= 0)
                    Game.HUD.UpdatePlayersItemInUse(PlayerNo, itemNo, false);
                Game.HUD.UpdatePlayersInventory(PlayerNo);
                break;
            }

            case NET_USE_INVENTORY_ITEM:
            {
                // C# evaluates arguments left to right, so the item byte is read before the in-use
                // flag.
                Game.HUD.UpdatePlayersItemInUse(PlayerNo, args.ReadByte(), args.ReadBoolean());
                break;
            }

            case NET_CHANGED_BODY:
            {
                CurrentBody = args.ReadByte();
                byte bodyR = args.ReadByte();
                byte bodyG = args.ReadByte();
                byte bodyB = args.ReadByte();
                // The three-byte constructor leaves alpha at 255.
                BodyColour = new Color(bodyR, bodyG, bodyB);

                GetSaveData().BodyR = bodyR;
                GetSaveData().BodyG = bodyG;
                GetSaveData().BodyB = bodyB;
                break;
            }

            // Wire order is body, R, G, B, a name flag, the name only when flagged, then head and
            // hair.
            case NET_RECUSTOMISED_CHAR:
            {
                //Read new info
                CurrentBody = args.ReadByte();
                byte bodyR = args.ReadByte();
                byte bodyG = args.ReadByte();
                byte bodyB = args.ReadByte();

                bool nameIncluded = args.ReadBoolean();
                // When no name is sent, playerName stays empty and the save name is left
                // untouched.
                string playerName = "";
                if (nameIncluded)
                    playerName = args.ReadString();

                byte head = args.ReadByte();
                byte hair = args.ReadByte();

                //Update body
                BodyColour = new Color(bodyR, bodyG, bodyB);
                // The save data is fetched once and reused for the body, name, head and hair
                // updates.
                var saveData = GetSaveData();
                saveData.BodyR = bodyR;
                saveData.BodyG = bodyG;
                saveData.BodyB = bodyB;

                //Update Name
                if (nameIncluded)
                {
                    saveData.CharacterName = playerName;
                    saveData.CharacterNameFont = Fonts.GetBestFitFontNo(playerName);
                    if (PlayerNo != -1)
                        Game.Players[PlayerNo].Name = playerName;
                }

                //Update head/hair
                CurrentHead = head;
                CurrentHair = hair;
                saveData.Head = head;
                saveData.Hair = hair;
                if (PlayerNo != -1)
                {
                    Game.Players[PlayerNo].Head = head;
                    Game.Players[PlayerNo].Hair = hair;
                }

                if (Game.HUD != null && PlayerNo > 0 && PlayerNo < Game.HUD.Players.Count &&
                    Game.HUD.Players[PlayerNo] != null)
                {
                    Game.HUD.Players[PlayerNo].UpdateProfile(PlayerNo);
                    Game.HUD.Players[PlayerNo].PlayerName.DisplayedString = playerName;
                    Game.HUD.Players[PlayerNo].PlayerName.Font = Fonts.GetBestFitFont(playerName);
                }
                break;
            }
            
            case NET_CHANGED_HAT_COLOUR:
            {
                // The flag picks facewear or hat colour. The three colour bytes are read before
                // branching, so both branches use the same payload.
                bool changingFacewear = args.ReadBoolean();
                byte r = args.ReadByte();
                byte g = args.ReadByte();
                byte b = args.ReadByte();
                if (changingFacewear)
                {
                    FaceWearColour = new Color(r, g, b);
                    GetSaveData().FacewearR = r;
                    GetSaveData().FacewearG = g;
                    GetSaveData().FacewearB = b;
                }
                else
                {
                    HatColour = new Color(r, g, b);
                    GetSaveData().HatR = r;
                    GetSaveData().HatG = g;
                    GetSaveData().HatB = b;
                }

                Game.HUD.UpdatePlayerHUD(false); //Update player hud to ensure everyone receives the correct info
                break;
            }

            case NET_PLAY_ANIM:
            {
                int charAnimNo = args.ReadByte();
                PlayCharacterAnimation(charAnimNo, false);
                break;
            }

            case NET_THROW_DYNAMITE:
            {
                // Resetting ThrewDynamite starts a new throw. The arm's anim node plays from frame
                // 2, and ThrowAnimFrame is set to the same frame. The null-conditionals skip the
                // animation when a node is absent.
                ThrowDynamite = true;
                ThrewDynamite = false;
                var arm = Model.Anim.GetNode("armfront");
                var anim = arm?.GetNode("anim");
                anim?.GotoAndPlay(2); 
                ThrowAnimFrame = 2;
                break;
            }

            case NET_WEAPON_STAB:
            {
                // Only weapons 13 and 14 stab. For any other weapon the whole handler returns,
                // which ends it the same way a break would, since nothing follows the switch.
                if (CurrentWeapon != 13 && CurrentWeapon != 14)
                    return;
                WeaponStab = true;
                var arm = Model.Anim.GetNode("armfront");
                var wepAnim = arm?.GetNode("wepAnim");
                wepAnim?.GotoAndPlay(2);
                // The arm inside the stab animation shows the frame for CurrentBody. It is tinted
                // with BodyColour only when that isn't white.
                Model.Anim.GetNode("armfront")?.GetNode("wepAnim")?.GetNode("arm", true).GotoAndStop(CurrentBody);
                if (BodyColour != Color.White)
                {
                    Model.Anim.GetNode("armfront")?.GetNode("wepAnim")?.GetNode("arm", true).SetBaseColor(BodyColour, false);
                }

                WeaponStabAnimFrame = 2;
                break;
            }

            case NET_SET_SCORE:
            {
                // The Int16 score is read only when a HUD exists. Nothing else follows it in this
                // event.
                if (Game.HUD != null)
                    Game.HUD.SetPlayerScore(PlayerNo, args.ReadInt16(), false);
                break;
            }

            case NET_BASE_PLACE_REQUEST: //Place Object
            {
                // Wire order is type, size x/y, rot x/y, angle, flip, offset x/y, z offset,
                // one-based player number, then material cost.
                var objType = (ObjectSpawnType)args.ReadByte();
                Vector2i objSize = new Vector2i(args.ReadByte(), args.ReadByte());
                Vector2i rot = new Vector2i(args.ReadByte(), args.ReadByte());
                var ang = args.ReadByte();
                var flip = args.ReadBoolean();
                var offset = new Vector2f(args.ReadInt16(), args.ReadInt16());
                var zOff = args.ReadInt16();
                // A byte of 1 gives player index 0. A byte of 0 gives -1, which the range check
                // below rejects.
                int spawnFrom = args.ReadByte() - 1;
                int matCost = args.ReadInt16();
              
                //Make sure the placing player exists
                if (spawnFrom < 0 || spawnFrom >= Game.Players.Count() || Game.Players[spawnFrom] == null)
                    break;

                //Make sure we can place
                if (Game.Level is BaseDefenceLevel && ((BaseDefenceLevel)Game.Level).CanPlaceObjectAt(objSize, rot, objType, spawnFrom, false))
                {
                    ((BaseDefenceLevel)Game.Level).PlaceObject(objType, objSize, ang, flip, offset, zOff, spawnFrom);
                    // Materials are taken from the placing player, not from this character, and
                    // only after the level accepted the placement.
                    Game.Players[spawnFrom].MaterialsDec(matCost, true);
                    Game.HUD?.UpdatePlayersMaterials(spawnFrom);
                }

                break;
            }

            case NET_BASE_MOVE_REQUEST: //Move Object
            {
                // objNo indexes Level.NetworkUpdateList. The entry must be a BaseObject before it
                // is moved.
                var objNo = args.ReadInt16();
                Vector2i objSize = new Vector2i(args.ReadByte(), args.ReadByte());
                var flip = args.ReadBoolean();
                var offset = new Vector2f(args.ReadInt16(), args.ReadInt16());
                var zOff = args.ReadInt16();
                //Make sure we can place
                if (objNo >= 0 && objNo < Game.Level.NetworkUpdateList.Count && (Game.Level.NetworkUpdateList[objNo] is BaseObject))
                {
                    var obj = (BaseObject)Game.Level.NetworkUpdateList[objNo];
                    // For a move, the check passes the object's own GridSize,
                    // ObjectSpawnType.Invalid, player 0 and true.
                    if (Game.Level is BaseDefenceLevel && obj != null && ((BaseDefenceLevel)Game.Level).CanPlaceObjectAt(objSize, obj.GridSize, ObjectSpawnType.Invalid, 0, true))
                        obj.GridMove(objSize, flip, offset, zOff, true);
                }

                break;
            }

            case NET_BUILD_MODE_SET: //Character build mode toggle
            {
                // The flag is always read, keeping the stream aligned. It is applied only when
                // IsPlayer() returns false.
                var buildMode = args.ReadBoolean();
                if (!IsPlayer())
                    SetBuildMode(buildMode, false);
                break;
            }
            
            case NET_BUILD_MODE_CHANGE_OBJ: //Character build mode: object type/frame toggle
            {
                // Both bytes are read even when BuildModeAnim is null, in which case they are
                // dropped.
                int onObjNo = args.ReadByte();
                int onObjFrameNo = args.ReadByte();
                if (BuildModeAnim != null)
                {
                    BuildModeAnim.CurrentObj = onObjNo;
                    BuildModeAnim.CurrentObjFrame = onObjFrameNo;
                }
                break;
            }
            
            case NET_BUILD_MODE_PLACING:
            {
                // Without a BuildModeAnim the event does nothing.
                BuildModeAnim?.StartPlacingObject(false);
                
                break;
            }
        }
    }
    #endregion

}
