using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TALBETRA.Display;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA
{
    static class Assets
    {
        //STREAM
        public static bool LoadFromDataStream = true;
        /// <summary>
        /// The graphics archive. Extract from these only through AssetStream, which holds
        /// DataStreamLock.
        /// </summary>
        public static Ionic.Zip.ZipFile Data;
        public static Ionic.Zip.ZipFile DataAudio;
        public static Ionic.Zip.ZipFile DataMusic;
        public static Ionic.Zip.ZipFile Data4k;
        private static object DataStreamLock = new object();
        /// <summary>
        /// 1 selects the 4k graphics pack when it is available. Any other value uses the standard
        /// graphics.
        /// </summary>
        public static int GraphicPack = 0;

        //SFX
        public static List<string> Sounds_Splat = new List<string>();
        /// <summary>
        /// A subset of Sounds_Splat, and the entries must match Sounds_Splat names exactly.
        /// </summary>
        public static List<string> Sounds_Splat2 = new List<string>
        {
            "splat/sfx_splat_1.ogg",
            "splat/sfx_splat_4.ogg",
            "splat/sfx_splat_5.ogg"
        };
        public static List<string> Sounds_Woosh = new List<string>();
        public static List<string> Sounds_Woosh2 = new List<string>
        {
            "misc/sfx_woosh_4.wav",
            "misc/sfx_woosh_5.wav"
        };
        public static List<string> Sounds_Hit_Sharp = new List<string>();
        public static List<string> Sounds_Hit_Blunt = new List<string>();
        public static List<string> Sounds_Hit_Blunt2 = new List<string>();
        public static List<string> Sounds_Ricochet = new List<string>();
        public static List<string> Sounds_Blergh = new List<string>
        {
            "voice/zombie/Zombie_Death2.ogg",
            "voice/zombie/Zombie_Death4.ogg",
        };
        public static List<string> Sounds_Explode = new List<string>
        {
            "misc/explode1.ogg",
            "misc/explode2.ogg",
        };
        public static List<string> Sounds_MagicExplosion = new List<string>
        {
            "weapons/magic/magicExplosion1.ogg",
            "weapons/magic/magicExplosion2.ogg",
        };
        public static List<string> Sounds_MagicThrow = new List<string>
        {
            "weapons/magic/magicThrow1.ogg",
            "weapons/magic/magicThrow2.ogg",
        };
        public static List<string> Sounds_FishermanGrunt = new List<string>
        {
            "voice/fisherman/grunt1.ogg",
            "voice/fisherman/grunt2.ogg",
            "voice/fisherman/grunt3.ogg",
        };
        public static List<string> Sounds_FishermanOutOfBreath = new List<string>
        {
            "voice/fisherman/outOfBreath1.ogg",
            "voice/fisherman/outOfBreath2.ogg",
        };
        public static List<string> Sounds_HuggerAttack = new List<string>
        {
            "voice/hugger/attack1.ogg",
            "voice/hugger/attack2.ogg",
            "voice/hugger/attack3.ogg",
            "voice/hugger/attack4.ogg",
        };
        public static List<string> Sounds_HuggerGrunt = new List<string>
        {
            "voice/hugger/grunt3.ogg",
            "voice/hugger/grunt4.ogg",
            "voice/hugger/grunt5.ogg",
        };
        public static List<string> Sounds_ImpactBone = new List<string>
        {
            "impact/bone/ImpactBone01.ogg",
            "impact/bone/ImpactBone02.ogg",
            "impact/bone/ImpactBone03.ogg",
            "impact/bone/ImpactBone04.ogg",
            "impact/bone/ImpactBone05.ogg",
        };
        public static List<string> Sounds_Typing = new List<string>
        {
            "gui/typewriter/typerwiter_1950S_key1.wav",
            "gui/typewriter/typerwiter_1950S_key2.wav",
            "gui/typewriter/typerwiter_1950S_key3.wav",
        };

        //preloading
        public static bool Preloading = false;
        /// <summary>
        /// Set from outside to stop Preload between items. A load already in progress is not
        /// interrupted.
        /// </summary>
        public static bool CancelPreloading = false;
        public static bool Preloaded = false;

        //music
        public static string Music_Title = "Tralier.ogg";
        public static string Music_Roam = "Nomads in the Country.ogg";
        public static string Music_Roam2 = "Morning Dew.ogg";
        public static string Music_Roam3 = "final/REGION LOOP - FINAL BOSS.ogg";
        public static string Music_Surf = "Surf.ogg";
        public static string Music_Battle01 = "Gypsy Zombie Combat.ogg";
        public static string Music_Battle02 = "Witching Hour.ogg";
        public static string Music_Mayhem = "Mayhem 1.ogg";
        public static string Music_Boss = "Goliath March.ogg";
        public static string Music_Boss_FinishHim = "Finish Him.ogg";
        public static string Music_Boss_FinishHimHit = "Finish Him Hit.ogg";
        public static string Music_Glutton = "Glutton.ogg";
        public static string Music_Glutton_FinishHim = "Glutton Finish Him.ogg";
        public static string Music_Fisherman = "Fisherman.ogg";
        public static string Music_Fisherman_FinishHim = "Fisherman Finish Him.ogg";
        public static string Music_Surgeon_Start = "Doctor Frankenstein (First Pass).ogg";
        public static string Music_Surgeon_Loop = "Doctor Frankenstein (LOOP).ogg";
        public static string Music_Surgeon_FinishHim = "Doctor Frankenstein (Finish Him Ending).ogg";
        public static string Music_Bridge = "Bridge Sequence.ogg";
        public static string Music_Goliath = "Goliath Boss.ogg";
        public static string Music_Final_Stage1 = "final/STAGE 1 MUSIC - FINAL BOSS.ogg";
        public static string Music_Final_Stage1Loop = "final/STAGE 1 LOOP - FINAL BOSS.ogg";
        public static string Music_Final_Stage2 = "final/2nd STAGE LOOP - FINAL BOSS.ogg";
        public static string Music_Final_End = "final/2nd STAGE ENDING - FINAL BOSS.ogg";
        public static string Music_Final_Unmask = "final/UNDER THE HOOD STINGER - FINAL BOSS.ogg";

        /// <summary>
        /// Static field initializers run in textual order, so this list captures the values of the
        /// Music_ fields above it. Moving it above them would fill it with nulls. Reassigning a
        /// Music_ field later does not change this list.
        /// </summary>
        public static List<string> Music = new List<string>() {
            Music_Title,
            Music_Roam,
            Music_Roam2,
            Music_Roam3,
            Music_Surf,
            Music_Battle01,
            Music_Battle02,
            Music_Mayhem,
            Music_Boss,
            Music_Boss_FinishHim,
            Music_Boss_FinishHimHit,
            Music_Glutton,
            Music_Glutton_FinishHim,
            Music_Fisherman,
            Music_Fisherman_FinishHim,
            Music_Surgeon_Start,
            Music_Surgeon_Loop,
            Music_Surgeon_FinishHim,
            Music_Bridge,
            Music_Goliath,
            Music_Final_Stage1,
            Music_Final_Stage1Loop,
            Music_Final_Stage2,
            Music_Final_End,
            Music_Final_Unmask,
        };
        /// <summary>
        /// These four levels always use Music_Roam3. Every other level gets one of the two standard
        /// roam tracks.
        /// </summary>
        public static string Music_GetRoam(Game.LEVEL level) {
            switch (level) {
                case Game.LEVEL.TOWER_BRIDGE:
                case Game.LEVEL.PARLIAMENT_COURTYARD:
                case Game.LEVEL.PARLIAMENT_COURTYARD_SURF:
                case Game.LEVEL.PARLIAMENT_BUILDING:
                    return Music_Roam3;
            }
            return Music_RoamRandom();
        }
        /// <summary>
        /// If one of the two roam tracks is already playing, it is returned so the music carries on
        /// instead of switching. Only otherwise is one picked at random.
        /// </summary>
        public static string Music_RoamRandom() {
            if (Audio.Music != null) {
                if(Audio.Music.Name == Music_Roam) {
                    return Music_Roam;
                }
                if(Audio.Music.Name == Music_Roam2) {
                    return Music_Roam2;
                }
            }

            if(Utils.RandomInt(0,1) == 0) {
                return Music_Roam;
            }
            return Music_Roam2;
        }

        //shaders
        public static string Shader_Outline;
        public static string Shader_Tint;

        //constructor
        static Assets()
        {
            //open password protected assets
            Data = Ionic.Zip.ZipFile.Read("gibz_graphics.dat");
            Data.Password = "GRAPHICS_ARCHIVE_PASSWORD";
            DataAudio = Ionic.Zip.ZipFile.Read("gibz_audio.dat");
            DataAudio.Password = "AUDIO_ARCHIVE_PASSWORD";
            DataMusic = Ionic.Zip.ZipFile.Read("gibz_music.dat");
            DataMusic.Password = "MUSIC_ARCHIVE_PASSWORD";

            //4k pack is optional
            if (File.Exists("gibz_graphics_4k.dat")) {
                Data4k = Ionic.Zip.ZipFile.Read("gibz_graphics_4k.dat");
                Data4k.Password = "GRAPHICS_ARCHIVE_PASSWORD";
            }

            //sounds
            Sounds_Splat.Add("splat/sfx_splat_1.ogg");
            Sounds_Splat.Add("splat/sfx_splat_2.ogg");
            Sounds_Splat.Add("splat/sfx_splat_3.ogg");
            Sounds_Splat.Add("splat/sfx_splat_4.ogg");
            Sounds_Splat.Add("splat/sfx_splat_5.ogg");
            Sounds_Splat.Add("splat/sfx_splat_6.ogg");

            Sounds_Woosh.Add("misc/sfx_woosh_4.wav");
            Sounds_Woosh.Add("misc/sfx_woosh_5.wav");
            Sounds_Woosh.Add("misc/sfx_woosh_6.wav");
            Sounds_Woosh.Add("misc/sfx_woosh_7.wav");
            Sounds_Woosh.Add("misc/sfx_woosh_8.wav");

            Sounds_Hit_Sharp.Add("weapons/melee/sfx_sharp_hit_1.ogg");
            Sounds_Hit_Sharp.Add("weapons/melee/sfx_sharp_hit_2.ogg");
            Sounds_Hit_Sharp.Add("weapons/melee/sfx_sharp_hit_3.ogg");
            Sounds_Hit_Sharp.Add("weapons/melee/sfx_sharp_hit_4.ogg");

            Sounds_Hit_Blunt.Add("weapons/melee/sfx_melee_hit_1.ogg");
            Sounds_Hit_Blunt.Add("weapons/melee/sfx_melee_hit_2.ogg");
            Sounds_Hit_Blunt.Add("weapons/melee/sfx_melee_hit_big_1.ogg");
            Sounds_Hit_Blunt.Add("weapons/melee/sfx_melee_hit_big_2.ogg");
            Sounds_Hit_Blunt.Add("weapons/melee/sfx_melee_hit_big_3.ogg");

            // A shorter blunt set that reuses entries from Sounds_Hit_Blunt.
            Sounds_Hit_Blunt2.Add("weapons/melee/sfx_melee_hit_1.ogg");
            Sounds_Hit_Blunt2.Add("weapons/melee/sfx_melee_hit_big_2.ogg");
            Sounds_Hit_Blunt2.Add("weapons/melee/sfx_melee_hit_big_3.ogg");

            Sounds_Ricochet.Add("ricochet/sfx_bullet_rico_1.ogg");
            Sounds_Ricochet.Add("ricochet/sfx_bullet_rico_2.ogg");
            Sounds_Ricochet.Add("ricochet/sfx_bullet_rico_3.ogg");
            Sounds_Ricochet.Add("ricochet/sfx_bullet_rico_4.ogg");
            Sounds_Ricochet.Add("ricochet/sfx_bullet_rico_5.ogg");
            Sounds_Ricochet.Add("ricochet/sfx_bullet_rico_6.ogg");
        }

        //shaders
        public static bool SetupShaders() {
            // Returns false without building the sources, so Shader_Outline and Shader_Tint stay
            // null on hardware without shader support.
            if (!Shader.IsAvailable) {
                return false;
            }

            //outline
            Shader_Outline =
            "#version 120\r\n" +
            "uniform sampler2D texture;\r\n" +
            "uniform float stepSize;\r\n" +
            "uniform vec4 outlineColour;\r\n" +
            "\r\n" +
            "void main()\r\n" +
            "{\r\n" +
            "    // get color of pixels\r\n" +
            "    float alpha = 10 * texture2D( texture, gl_TexCoord[0].st ).a;\r\n" +
            "\talpha -= texture2D( texture, gl_TexCoord[0].st + vec2( stepSize, 0.0 ) ).a;\r\n" +
            "    alpha -= texture2D( texture, gl_TexCoord[0].st + vec2( -stepSize, 0.0 ) ).a;\r\n" +
            "    alpha -= texture2D( texture, gl_TexCoord[0].st + vec2( 0.0, stepSize ) ).a;\r\n" +
            "    alpha -= texture2D( texture, gl_TexCoord[0].st + vec2( 0.0, -stepSize ) ).a;\r\n" +
            "\r\n" +
            "    // calculate resulting color\r\n" +
            "    gl_FragColor = vec4( outlineColour.r, outlineColour.g, outlineColour.b, outlineColour.a * alpha );\r\n" +
            "}";

            //tint
            Shader_Tint =
            "#version 120\r\n" +
            "\r\n" +
            "uniform sampler2D texture;\r\n" +
            "uniform vec4 tintColour = vec4(1, 1, 1, 1);\r\n" +
            "uniform float tintMultiplier = 0;\r\n" +
            "\r\n" +
            "void main()\r\n" +
            "{\r\n" +
            "    vec4 a = texture2D(texture, gl_TexCoord[0].st);\r\n" +
            "    vec4 b = vec4(tintColour.r, tintColour.g, tintColour.b, a.a);\r\n" +
            "    gl_FragColor = a + (b - a) * tintMultiplier;\r\n" +
            "}";

            return true;
        }

        /// <summary>
        /// Runs graphics then audio. It does nothing once a full run has completed.
        /// CancelPreloading is never cleared here, so once set, every later call stops at its first
        /// item.
        /// </summary>
        public static void Preload() {
            //done
            if (Preloaded) {
                return;
            }
            Preloading = true;

            //preload
            PreloadGraphics();
            // PreloadGraphics returns nothing, so cancellation is checked again here to skip
            // audio. If a PreloadData call already reported the cancel, Preloading is false and
            // this branch is skipped, but the return below it is not. In either case Preloaded
            // stays false, so a later call starts over from the first item.
            if(CancelPreloading && Preloading) {
                Console.WriteLine("CANCEL PRELOADING");
                Preloading = false;
                return;
            }
            PreloadAudio();

            //done
            Preloading = false;
            Preloaded = true;
        }
        public static void PreloadAudio() {
            // The true flag makes GetSoundBuffer take the name from the music archive rather than
            // the audio archive.
            if (PreloadAudio(Assets.Music_Roam, true)) return;
            if (PreloadAudio(Assets.Music_Roam2, true)) return;
            if (PreloadAudio("weapons/SFX_Pistol1.ogg")) return;
            if (PreloadAudio("weapons/SFX_Pistol2.ogg")) return;
            if (PreloadAudio("weapons/SFX_Shotgun1.ogg")) return;
            if (PreloadAudio("weapons/SFX_Shotgun2.ogg")) return;
            if (PreloadAudio("weapons/SFX_MachineGun1.ogg")) return;
            if (PreloadAudio("weapons/SFX_MachineGun2.ogg")) return;
            if (PreloadAudio("weapons/SFX_Sniper1.ogg")) return;
            if (PreloadAudio("weapons/SFX_Sniper2.ogg")) return;
            if (PreloadAudio("weapons/shotgunLoadShell.ogg")) return;
            if (PreloadAudio("ricochet/sfx_bullet_rico_1.ogg")) return;
            if (PreloadAudio("ricochet/sfx_bullet_rico_2.ogg")) return;
            if (PreloadAudio("ricochet/sfx_bullet_rico_3.ogg")) return;
            if (PreloadAudio("ricochet/sfx_bullet_rico_4.ogg")) return;
            if (PreloadAudio("ricochet/sfx_bullet_rico_5.ogg")) return;
            if (PreloadAudio("ricochet/sfx_bullet_rico_6.ogg")) return;
            if (PreloadAudio("splat/sfx_splat_1.ogg")) return;
            if (PreloadAudio("splat/sfx_splat_2.ogg")) return;
            if (PreloadAudio("splat/sfx_splat_3.ogg")) return;
            if (PreloadAudio("splat/sfx_splat_4.ogg")) return;
            if (PreloadAudio("splat/sfx_splat_5.ogg")) return;
            if (PreloadAudio("splat/sfx_splat_6.ogg")) return;
            if (PreloadAudio("misc/sfx_woosh_1.wav")) return;
            if (PreloadAudio("misc/sfx_woosh_2.wav")) return;
            if (PreloadAudio("misc/sfx_woosh_3.wav")) return;
            if (PreloadAudio("misc/sfx_woosh_4.wav")) return;
            if (PreloadAudio("misc/sfx_woosh_5.wav")) return;
            if (PreloadAudio("misc/sfx_woosh_6.wav")) return;
            if (PreloadAudio("misc/sfx_woosh_7.wav")) return;
            if (PreloadAudio("misc/sfx_woosh_8.wav")) return;
            if (PreloadAudio("weapons/melee/sfx_sharp_hit_1.ogg")) return;
            if (PreloadAudio("weapons/melee/sfx_sharp_hit_2.ogg")) return;
            if (PreloadAudio("weapons/melee/sfx_sharp_hit_3.ogg")) return;
            if (PreloadAudio("weapons/melee/sfx_sharp_hit_4.ogg")) return;
            if (PreloadAudio("weapons/melee/sfx_melee_hit_1.ogg")) return;
            if (PreloadAudio("weapons/melee/sfx_melee_hit_2.ogg")) return;
            if (PreloadAudio("weapons/melee/sfx_melee_hit_big_1.ogg")) return;
            if (PreloadAudio("weapons/melee/sfx_melee_hit_big_2.ogg")) return;
            if (PreloadAudio("weapons/melee/sfx_melee_hit_big_3.ogg")) return;
            if (PreloadAudio("voice/zombie/Zombie_Death2.ogg")) return;
            if (PreloadAudio("voice/zombie/Zombie_Death3.ogg")) return;
            if (PreloadAudio("voice/zombie/Zombie_Death4.ogg")) return;
            if (PreloadAudio("voice/zombie/Zombie_Death5.ogg")) return;
            if (PreloadAudio("misc/explode1.ogg")) return;
            if (PreloadAudio("misc/explode2.ogg")) return;
            if (PreloadAudio("sfx_coin_pickup_1.wav")) return;

            // Last item, so its cancel result needs no check; Preload tests the flag itself only
            // after graphics.
            PreloadAudio(Assets.Music_Battle01, true);
        }
        /// <summary>
        /// Checks the cancel flag before and after the load, so at most one buffer is loaded once
        /// cancel is requested. Returns true when cancelled, which makes every "if (...) return;"
        /// in the caller stop the chain. Preloading is cleared here so Preload sees it already off.
        /// </summary>
        private static bool PreloadAudio(string fileName, bool music = false) {
            if (CancelPreloading) {
                Console.WriteLine("CANCEL PRELOADING");
                Preloading = false;
                return CancelPreloading;
            }

            Audio.GetSoundBuffer(fileName, music, true);

            if (CancelPreloading) {
                Console.WriteLine("CANCEL PRELOADING");
                Preloading = false;
            }
            return CancelPreloading;
        }
        public static void PreloadGraphics() {
            //load gui
            if (PreloadData("gui/menu/pause.xml")) return;
            if (PreloadData("gui/text/cleared.xml")) return;
            if (PreloadData("gui/text/defence.xml")) return;
            if (PreloadData("gui/text/defence.xml")) return;
            if (PreloadData("gui/text/mayhem.xml")) return;
            if (PreloadData("gui/text/surfing.xml")) return;
            if (PreloadData("gui/text/treasure.xml")) return;
            if (PreloadData("gui/hud/heartGreen.xml")) return;

            //map characters
            if (PreloadData("character/map/guy/guy.xml")) return;

            //level backgrounds
            if (PreloadData("level/map/Background.xml")) return;
            if (PreloadData("level/map/Clouds.xml")) return;
            if (PreloadData("level/map/Objects.xml")) return;
            if (PreloadData("level/map/ObjectsBehind.xml")) return;
            if (PreloadData("object/map/bridge.xml")) return;
            if (PreloadData("object/map/church.xml")) return;
            if (PreloadData("object/map/farmHouse.xml")) return;
            if (PreloadData("object/map/vines.xml")) return;
            if (PreloadData("object/map/sawMill.xml")) return;
            if (PreloadData("object/map/fisherman/fisherman.xml")) return;
            if (PreloadData("character/map/goliath/goliath.xml")) return;
            if (PreloadData("object/map/hospital.xml")) return;
            if (PreloadData("object/map/towerBridge.xml")) return;

            //mini games
            if (PreloadData("gui/icon/miniGameAnim.xml")) return;
            if (PreloadData("gui/overlay/battleZone.xml")) return;
            if (PreloadData("gui/overlay/battleIndicator.xml")) return;
            if (PreloadData("gui/overlay/miniGameZone.xml")) return;
            if (PreloadData("gui/overlay/miniGameIndicator.xml")) return;
            if (PreloadData("gui/overlay/bossbattleZone.xml")) return;
            if (PreloadData("gui/overlay/bossbattleIndicator.xml")) return;

            //effects
            if (PreloadData("effect/blood/chunk.xml")) return;
            if (PreloadData("effect/blood/decal.xml")) return;
            if (PreloadData("effect/bullet/common.xml")) return;
            if (PreloadData("effect/bullet/rifle.xml")) return;
            if (PreloadData("effect/bullet/shotgun.xml")) return;
            if (PreloadData("effect/bullet/fire.xml")) return;
            if (PreloadData("object/casing.xml")) return;
            if (PreloadData("effect/impact1.xml")) return;
            if (PreloadData("effect/impact2.xml")) return;
            if (PreloadData("effect/muzzle1.xml")) return;
            if (PreloadData("effect/muzzle2.xml")) return;
            if (PreloadData("effect/muzzle3.xml")) return;
            if (PreloadData("effect/goreBone.xml")) return;
            if (PreloadData("effect/goreRib.xml")) return;
            if (PreloadData("effect/goreSkull.xml")) return;
            if (PreloadData("effect/goreZombie.xml")) return;
            if (PreloadData("effect/goreBone.xml")) return;
            if (PreloadData("effect/goreBone.xml")) return;

            //objects
            if (PreloadData("object/pickup/coin.xml")) return;
            if (PreloadData("object/pickup/food.xml")) return;
            if (PreloadData("object/crate/crate.xml")) return;
            if (PreloadData("object/pickup/powerup.xml")) return;

            //zombies
            if (PreloadData("character/zombie/zombie.xml")) return;
            if (PreloadData("character/chicken/chicken.xml")) return;
            if (PreloadData("character/hugger/hugger.xml")) return;
            if (PreloadData("character/crusher/crusher.xml")) return;
            if (PreloadData("character/shroom/shroom.xml")) return;
            if (PreloadData("character/maggot/maggot.xml")) return;
            if (PreloadData("character/spitter/spitter.xml")) return;
        }
        /// <summary>
        /// Same cancel rule as the audio version: check before and after, return true to stop the
        /// caller, and clear Preloading on cancel.
        /// </summary>
        private static bool PreloadData(string xmlFileName) {
            if (CancelPreloading) {
                Console.WriteLine("CANCEL PRELOADING");
                Preloading = false;
                return CancelPreloading;
            }

            Graphics.GetAnimatedSpriteData(xmlFileName);

            if (CancelPreloading) {
                Console.WriteLine("CANCEL PRELOADING");
                Preloading = false;
            }
            return CancelPreloading;
        }

        //specific preloads
        public static void PreloadMenuAssets() {
            //menu only assets
            Graphics.GetAnimatedSpriteData("gui/menu/main/main.xml");
            Graphics.GetAnimatedSpriteData("gui/menu/main/title.xml");
            Graphics.GetAnimatedSpriteData("gui/button/exit.xml");
            Graphics.GetAnimatedSpriteData("gui/button/options.xml");
            Graphics.GetAnimatedSpriteData("gui/button/news.xml");
            Graphics.GetAnimatedSpriteData("gui/button/newsNotify.xml");
            Graphics.GetAnimatedSpriteData("gui/button/brivolinnet.xml");
            Graphics.GetAnimatedSpriteData("gui/menu/loadingIcon.xml");
            Graphics.GetAnimatedSpriteData("gui/menu/loading.xml");
            Graphics.GetAnimatedSpriteData("effect/blood/chunk.xml");
            Graphics.GetAnimatedSpriteData("effect/goreZombie.xml");
            Graphics.GetAnimatedSpriteData("effect/goreBone.xml");
            Graphics.GetAnimatedSpriteData("effect/goreRib.xml");
            Graphics.GetAnimatedSpriteData("effect/goreSkull.xml");
            Graphics.GetAnimatedSpriteData("character/rupert/rupert.xml");
            Graphics.GetAnimatedSpriteData("gui/hud/heart.xml");
            Graphics.GetAnimatedSpriteData("gui/button/arrow.xml");
            Graphics.GetAnimatedSpriteData("gui/button/colour.xml");
            Graphics.GetAnimatedSpriteData("gui/button/simpleTick.xml");
            Graphics.GetAnimatedSpriteData("gui/icon/perkglow.xml");
            Graphics.GetAnimatedSpriteData("gui/icon/perk.xml");
            Graphics.GetAnimatedSpriteData("gui/hud/yellowGlow.xml");
            Graphics.GetAnimatedSpriteData("gui/hud/iconPound.xml");
            Graphics.GetAnimatedSpriteData("gui/button/simpleCross.xml");
            Graphics.GetAnimatedSpriteData("gui/component/slider.xml");
            Graphics.GetAnimatedSpriteData("gui/component/sliderbar.xml");
            Graphics.GetAnimatedSpriteData("gui/component/hairColourButton.xml");
            Graphics.GetAnimatedSpriteData("gui/component/comboBox/dropEnd.xml");
            Graphics.GetAnimatedSpriteData("gui/component/comboBox/dropMid.xml");
            Graphics.GetAnimatedSpriteData("gui/component/comboBox/main.xml");
            Graphics.GetAnimatedSpriteData("gui/component/comboBox/shadow.xml");
            Graphics.GetAnimatedSpriteData("gui/menu/prompt.xml");
            Graphics.GetAnimatedSpriteData("gui/menu/options/main.xml");
        }
        /// <summary>
        /// Archive entry names must match character for character, including the space before
        /// ".ogg" in the second name.
        /// </summary>
        public static void PreloadMenuSFX() {
            Audio.GetSoundBuffer("gui/SFX_MenuRollover.ogg", false, true);
            Audio.GetSoundBuffer("gui/SFX_MenuPositive .ogg", false, true);
        }
        /// <summary>
        /// Loads sprites only for the encounter types listed. Any other value loads nothing, and
        /// those characters load on first use instead.
        /// </summary>
        public static void LoadAssetsForEncounter(int encounterType) {
            //unique characters
            switch (encounterType) {
                case 2:
                    Graphics.GetAnimatedSpriteData("character/macheteSlinger/macheteSlinger.xml");
                    Graphics.GetAnimatedSpriteData("character/bat/bat.xml");
                    break;
                case 3:
                    Graphics.GetAnimatedSpriteData("character/fisherman/fisherman.xml");
                    break;
                case 4:
                    Graphics.GetAnimatedSpriteData("character/fatBoss/fatBoss.xml");
                    break;
                case 9:
                    Graphics.GetAnimatedSpriteData("character/goliath/goliath.xml");
                    break;
                case 7:
                    Graphics.GetAnimatedSpriteData("character/surgeon/surgeon.xml");
                    break;
            }
        }
        
        //get assets from stream
        /// <summary>
        /// The archives AssetStream reads by type.
        /// </summary>
        public static class ASSET_STREAMS
        {
            public const int GRAPHICS = 0, SOUND = 1, MUSIC = 2;
        }

        public static MemoryStream AssetStream(string file, int type = 0) {
            // Callers that don't care about the 4k scale use this overload, and the scale is
            // discarded.
            float a;
            return AssetStream(file, type, out a);
        }
        /// <summary>
        /// Extracts one archive entry fully into memory. Type 1 reads the audio archive, type 2 the
        /// music archive, and any other value the graphics archives. Graphics come from the 4k pack
        /// only when GraphicPack is 1, the pack was opened, and it holds this exact entry.
        /// Otherwise the standard archive is used, file by file, so a partial 4k pack still works.
        /// A 4k texture reports a scale of 0.5 so it can be drawn at the same on-screen size, e.g.
        /// a 2048 px wide 4k image at 0.5 covers 1024 px, like its standard counterpart.
        /// </summary>
        public static MemoryStream AssetStream(string file, int type, out float texureScale) {
            texureScale = 1;
            // All four ZipFile objects share one lock, so extractions from several threads, such
            // as preloading and the game, run one at a time.
            lock (DataStreamLock) {
                MemoryStream stream = new MemoryStream();
                if (type == 1) {
                    DataAudio[file].Extract(stream);
                } else if (type == 2) {
                    DataMusic[file].Extract(stream);
                } else {
                    //grab graphics
                    if (GraphicPack != 1 || Data4k == null || Data4k[file] == null) {
                        Data[file].Extract(stream);
                    } else {
                        Data4k[file].Extract(stream);
                        texureScale = 0.5f;
                    }
                }
                // Extract leaves the position at the end; rewind so the caller reads from the
                // first byte.
                stream.Position = 0;
                return stream;
            }
        }
    }
}
