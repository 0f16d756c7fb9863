/*
 * Holds every piece of display text as a public static field of one class, so any code can read a
 * value such as Language.UI_PLAY directly, and the last language applied holds for the whole
 * process. Default sets the English texts, Load then overwrites each field whose name matches a
 * "KEY: value" line of a language file, and AutomateDuplicateLines builds the texts made from
 * other texts, so a language is applied in that order. Many templates carry a ^ that
 * InsertNumberString replaces with a number, drawn with full-width digits when FULL_WIDTH_NUMBERS
 * is 1. UpdateLanguageFiles passes each .txt file in the languages folder through Default, Load
 * and Save, so every file on disk ends up listing the keys this class currently has.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TALBETRA
{
    // All text that appears in the game (besides user data obviously)
    class Language
    {
        // CURRENT USED LANGUAGE
        public static string LANGUAGE_NAME;
        /// <summary>
        /// LANGUAGE_NAME and TRANSLATION_BY are ordinary keys: a language file sets them like any
        /// text and Save writes them back, but Save skips a field whose value is empty, so with the
        /// English default of "" no TRANSLATION_BY line is written.
        /// </summary>
        public static string TRANSLATION_BY;

        /// <summary>
        /// FONT, CHAR_WORD_WRAP and FULL_WIDTH_NUMBERS are the only int fields. Load parses their
        /// file values with int.Parse instead of storing text, so a value that is not a whole
        /// number throws out of Load before AutomateDuplicateLines runs.
        /// </summary>
        public static int FONT = 0;			// Main font
        /// <summary>
        /// Read from a file as plain text like the UI strings; with its "" English default Save
        /// writes no line for it.
        /// </summary>
        public static string FONT_OVERRIDE = "";
        public static int CHAR_WORD_WRAP = 0;
        /// <summary>
        /// Only the value 1 switches InsertNumberString to full-width digits; 0 or any other number
        /// keeps ordinary digits.
        /// </summary>
        public static int FULL_WIDTH_NUMBERS = 0;  // Replace numbers with full width numbers (for asian languages)

        // !!!! DON'T FORGET TO ADD NEW TEXT AT THE BOTTOM WHEN NEEDED !!!!

        // UI
        public static string UI_LOADING;
        public static string UI_START;
        public static string UI_PRESS;
        public static string UI_TOSTART;
        public static string UI_TOJOIN;
        public static string UI_CREDITS;
        public static string UI_PLAY;
        public static string UI_HOST;
        public static string UI_NEWCHAR;
        public static string UI_SELECTCHAR;
        /// <summary>
        /// A ^ in a text marks where a number or another text goes. AutomateDuplicateLines fills
        /// some of them through InsertNumberString or Replace; the others keep their ^ in the
        /// field.
        /// </summary>
        public static string UI_PLAYER_NO;
        public static string UI_JOIN;
        public static string UI_ADDITIONAL;
        public static string UI_DELETE_CHAR;
        public static string UI_DEAD_RESPAWN;
        public static string UI_DEAD_WAIT;
        public static string UI_SHOP_NOTIFY1;
        public static string UI_SHOP_NOTIFY2;
        public static string UI_CONFIRM_QUIT;

        // Input Strings
        public static string UI_GAMEPAD;
        public static string UI_KEYBOARD;
        public static string UI_KEYBOARD_GAMEPAD;
        public static string UI_ZOMBIES;

        // Utility
        public static string UI_LIST_ITEM_SEPARATOR;
        /// <summary>
        /// The English values of UI_LIST_ITEM_SEPARATOR and UI_OR begin or end with a space, so
        /// Save writes them inside quotation marks to keep that space visible in the file.
        /// </summary>
        public static string UI_OR;

        // Network Messages
        public static string UI_JOINING_GAME;
        public static string UI_JOINING;
        public static string UI_FAIL_START_SERVER;
        public static string UI_FAIL_JOIN_SERVER;
        public static string UI_CONNECTED;
        public static string UI_DISCONNECTED;
        public static string UI_LOST_CONN;
        public static string UI_SERVER_FULL;
        public static string UI_SERVER_FRIENDS_ONLY;
        /// <summary>
        /// UI_SERVER_CANT_JOIN is also put into UI_SERVER_IN_BOSS_FIGHT by AutomateDuplicateLines,
        /// so a change to it shows up in both texts.
        /// </summary>
        public static string UI_SERVER_CANT_JOIN;
        public static string UI_SERVER_IN_BOSS_FIGHT; //^ will use the above text (UI_SERVER_CANT_JOIN)
        public static string UI_SERVER_DIFF_CHANGE;

        // STATUS
        // Multiplayer - top left text
        public static string RANK;
        public static string STATUS_IN_MAIN_MENU;
        public static string STATUS_MULTIPLAYER;
        public static string STATUS_SINGLEPLAYER;
        public static string STATUS_LOCAL_COOP;
        public static string STATUS_2;
        public static string STATUS_3;
        public static string STATUS_4;
        public static string STATUS_5;
        public static string STATUS_6;
        public static string STATUS_7;
        public static string STATUS_8;
        public static string STATUS_9;

        // Title screen - before main menu
        public static string LEVEL_OVERMAP;
        public static string LEVEL_CHURCH;
        public static string LEVEL_PUB;

        // BATTLE AREAS
        public static string AREA_0;
        public static string AREA_1;
        public static string AREA_2;
        public static string AREA_3;
        public static string AREA_4;

        // BOSS BATTLE STAGES
        public static string BOSS_0;
        public static string BOSS_1;
        public static string BOSS_2;
        public static string BOSS_3;
        public static string BOSS_4;
        public static string BOSS_5;
        public static string BOSS_6;
        public static string BOSS_7;

        // DIFFICULTY
        public static string UI_DIFF_0;
        public static string UI_DIFF_1;
        public static string UI_DIFF_2;
        public static string UI_DIFF_3;
        // auto-combined strings
        public static string UI_DIFF_HELP;
        // OPTIONS
        public static string UI_DIFF_HELP_1;
        /// <summary>
        /// Save never writes UI_DIFF_HELP, and AutomateDuplicateLines builds it from UI_DIFF_0,
        /// UI_DIFF_1, UI_DIFF_3 and these help lines only while it is empty; a file that sets
        /// UI_DIFF_HELP itself keeps its own text.
        /// </summary>
        public static string UI_DIFF_HELP_2;
        public static string UI_DIFF_HELP_3;
        // Hardcore
        public static string UI_HARDCORE_ELIG;
        public static string UI_HARDCORE_ELIG_WARN;

        //------------
        // TUTORIALS
        public static string UI_TUT_EVADE;
        public static string UI_TUT_SHOOT;
        public static string UI_TUT_MELEE;
        public static string UI_TUT_DODGE;
        public static string UI_TUT_WEP_SWAP;
        public static string UI_TUT_WEP_RELOAD;
        public static string UI_TUT_ITEM_SELECT;
        public static string UI_TUT_ITEM_USE;
        public static string UI_TUT_HEAL_DANCE;
        public static string UI_TUT_DYNAMITE;
        public static string UI_TUT_PROJ_REPEL;
        public static string UI_TUT_JUMP;
        public static string UI_TUT_ROTATE;
        //
        public static string UI_HELP_BIG_PICTURE_CONTROLLER;
        public static string UI_HELP_BD_BUILD_MODE;
        public static string UI_HELP_BD_SELECT;
        public static string UI_HELP_BD_PLACE;
        public static string UI_HELP_BD_REMOVE;
        public static string UI_HELP_BD_MOVE;
        public static string UI_HELP_BD_EDIT;

        //------------
        // PAUSE MENU
        public static string UI_PAUSE_RESUME;
        public static string UI_PAUSE_SETTINGS;
        public static string UI_PAUSE_QUIT;

        //------------
        // SETTINGS
        public static string UI_SET;
        // Categories
        public static string UI_SET_GAME;
        public static string UI_SET_DISPLAY;
        public static string UI_SET_AUDIO;
        public static string UI_SET_CONTROLS;
        public static string UI_SET_SAVE_CHANGES;
        //
        public static string UI_SET_GAME_CROSSHAIR;
        public static string UI_SET_GAME_CROSSHAIR_1;
        public static string UI_SET_GAME_CROSSHAIR_2;
        public static string UI_SET_GAME_CROSSHAIR_3;
        public static string UI_SET_GAME_AIMLINE;
        public static string UI_SET_GAME_AIMLINE_1;
        public static string UI_SET_GAME_AIMLINE_2;
        public static string UI_SET_GAME_AIMLINE_3;
        public static string UI_SET_GAME_AIMLINE_COLOURS;
        public static string UI_SET_GAME_AIMLINE_COLOURS_HELP;
        public static string UI_SET_GAME_JOY_VIBRATE;
        public static string UI_SET_GAME_JOY_VIBRATE_HELP;
        public static string UI_SET_GAME_SKIP_TITLE;
        public static string UI_SET_GAME_SKIP_TITLE_HELP;
        public static string UI_SET_GAME_PRELOAD_ASSETS;
        public static string UI_SET_GAME_PRELOAD_ASSETS_HELP;
        public static string UI_SET_GAME_SHOW_PING;
        public static string UI_SET_GAME_SHOW_PING_HELP;
        public static string UI_SET_GAME_ADV;
        public static string UI_SET_GAME_ADV_CORPSE_TIME;
        public static string UI_SET_GAME_ADV_CORPSE_TIME_HELP;
        public static string UI_SET_GAME_ADV_SECONDS;
        public static string UI_SET_GAME_ADV_GIB_TIME;
        public static string UI_SET_GAME_ADV_GIB_TIME_HELP;
        public static string UI_SET_GAME_ADV_BLOOD_AMOUNT;
        public static string UI_SET_GAME_ADV_BLOOD_AMOUNT_HELP;
        public static string UI_SET_GAME_ADV_LESS_GIBS;
        public static string UI_SET_GAME_ADV_LESS_GIBS_HELP;
        public static string UI_SET_GAME_ADV_GIB_SHADOWS;
        public static string UI_SET_GAME_ADV_GIB_SHADOWS_HELP;
        public static string UI_SET_GAME_ADV_BULLET_HOLE_DECALS;
        public static string UI_SET_GAME_ADV_BULLET_HOLE_DECALS_HELP;
        public static string UI_SET_GAME_ADV_BULLET_CASINGS;
        public static string UI_SET_GAME_ADV_BULLET_CASINGS_HELP;

        public static string UI_SET_DISPLAY_ASPECT;
        public static string UI_SET_DISPLAY_RES;
        public static string UI_SET_DISPLAY_MODE;
        public static string UI_SET_DISPLAY_AA;
        public static string UI_SET_DISPLAY_FRAMERATECAP;
        public static string UI_SET_DISPLAY_VS;
        public static string UI_SET_DISPLAY_MODE_W;
        public static string UI_SET_DISPLAY_MODE_FS;
        public static string UI_SET_DISPLAY_MODE_FSW;
        public static string UI_SET_DISPLAY_GRAPHIC_PACK;
        public static string UI_SET_DISPLAY_GRAPHIC_PACK_HELP;

        public static string UI_SET_AUDIO_MASTER;
        public static string UI_SET_AUDIO_MUSIC;
        public static string UI_SET_AUDIO_GENERAL;
        public static string UI_SET_AUDIO_VOICE;
        public static string UI_SET_AUDIO_UI;

        public static string UI_SET_CONTROLS_CONTROL;
        public static string UI_SET_CONTROLS_BINDINGS;
        public static string UI_SET_CONTROLS_PRESSKEY;
        public static string UI_SET_CONTROLS_MOVEUP;
        public static string UI_SET_CONTROLS_MOVEDOWN;
        public static string UI_SET_CONTROLS_MOVELEFT;
        public static string UI_SET_CONTROLS_MOVERIGHT;
        public static string UI_SET_CONTROLS_SHOOT;
        public static string UI_SET_CONTROLS_MELEE;
        public static string UI_SET_CONTROLS_EVADE;
        public static string UI_SET_CONTROLS_TOGGLE;
        public static string UI_SET_CONTROLS_RELOAD;
        public static string UI_SET_CONTROLS_PERKSHOP;
        public static string UI_SET_CONTROLS_ACCEPT;
        public static string UI_SET_CONTROLS_CANCEL;
        public static string UI_SET_CONTROLS_MENU;
        public static string UI_SET_CONTROLS_CHAT;
        public static string UI_SET_CONTROLS_CHAT_SCROLLU;
        public static string UI_SET_CONTROLS_CHAT_SCROLLD;
        public static string UI_SET_CONTROLS_ITEM_LEFT;
        public static string UI_SET_CONTROLS_ITEM_RIGHT;
        public static string UI_SET_CONTROLS_ITEM_USE;
        public static string UI_SET_CONTROLS_CURSOR_LOCK;
        public static string UI_SET_CONTROLS_SELECT_THROWABLE;
        public static string UI_SET_CONTROLS_BUILD_MODE;
        //
        public static string UI_SET_CONTROLS_PERKSHOP_HELP;
        public static string UI_SET_CONTROLS_ITEM;
        public static string UI_SET_CONTROLS_CURSOR_LOCK_HELP;

        //------------
        // PERKS SHOP
        public static string UI_PERK_REQ1;
        public static string UI_PERK_REQ2;
        public static string UI_PERK_REQ3;
        public static string UI_PERK_REQ4;
        public static string UI_PERK_REQ5;
        //
        public static string UI_REACHZONE;


        public static string UI_PERK_1_NAME;
        public static string UI_PERK_1_DESC;
        public static string UI_PERK_2_NAME;
        public static string UI_PERK_2_DESC;
        public static string UI_PERK_3_NAME;
        public static string UI_PERK_3_DESC;
        public static string UI_PERK_4_NAME;
        public static string UI_PERK_4_DESC;
        public static string UI_PERK_5_NAME;
        public static string UI_PERK_5_DESC;
        public static string UI_PERK_6_NAME;
        public static string UI_PERK_6_DESC;
        public static string UI_PERK_7_NAME;
        public static string UI_PERK_7_DESC;
        public static string UI_PERK_8_NAME;
        public static string UI_PERK_8_DESC;
        public static string UI_PERK_9_NAME;
        public static string UI_PERK_9_DESC;
        public static string UI_PERK_10_NAME;
        public static string UI_PERK_10_DESC;
        public static string UI_PERK_11_NAME;
        public static string UI_PERK_12_NAME;
        public static string UI_PERK_12_DESC;
        public static string UI_PERK_13_NAME;
        /// <summary>
        /// UI_PERK_13_NAME has no text of its own: Default and AutomateDuplicateLines both copy
        /// UI_PERK_11_NAME into it, and Save leaves it out of every file.
        /// </summary>
        public static string UI_PERK_14_NAME;
        public static string UI_PERK_14_DESC;
        public static string UI_PERK_15_NAME;
        public static string UI_PERK_15_DESC;
        public static string UI_PERK_16_NAME;
        public static string UI_PERK_16_DESC;
        public static string UI_PERK_17_NAME;
        public static string UI_PERK_17_DESC;
        public static string UI_PERK_18_NAME;
        public static string UI_PERK_18_DESC;
        public static string UI_PERK_19_NAME;
        public static string UI_PERK_19_DESC;
        public static string UI_PERK_20_NAME;
        public static string UI_PERK_20_DESC;
        public static string UI_PERK_21_NAME;
        public static string UI_PERK_21_DESC;
        public static string UI_PERK_22_NAME;
        public static string UI_PERK_22_DESC;
        public static string UI_PERK_23_NAME;
        public static string UI_PERK_23_DESC;
        public static string UI_PERK_24_NAME;
        public static string UI_PERK_24_DESC;
        public static string UI_PERK_25_NAME;
        public static string UI_PERK_25_DESC;
        public static string UI_PERK_26_NAME;
        public static string UI_PERK_26_DESC;
        /// <summary>
        /// The names of perks 27 to 30 also feed the four finder items that AutomateDuplicateLines
        /// builds from UI_SHOP_FINDER; of these four perks only 27 has a description field, and
        /// perks 11 and 13 have none either.
        /// </summary>
        public static string UI_PERK_27_NAME;
        public static string UI_PERK_27_DESC;
        public static string UI_PERK_28_NAME;
        public static string UI_PERK_29_NAME;
        public static string UI_PERK_30_NAME;

        public static string UI_STATBUFF;
        public static string UI_STATBUFF_PRICE;
        public static string UI_STATBUFF_LOCKED;
        public static string UI_STATBUFF_1_NAME;
        public static string UI_STATBUFF_1_DESC;
        public static string UI_STATBUFF_2_NAME;
        public static string UI_STATBUFF_2_DESC;
        public static string UI_STATBUFF_3_NAME;
        public static string UI_STATBUFF_3_DESC;
        public static string UI_STATBUFF_4_NAME;
        public static string UI_STATBUFF_4_DESC;
        public static string UI_STATBUFF_5_NAME;
        public static string UI_STATBUFF_5_DESC;
        public static string UI_STATBUFF_6_NAME;
        public static string UI_STATBUFF_6_DESC;

        public static string UI_WEAPON_PRIMARY_1;
        public static string UI_WEAPON_PRIMARY_2;
        public static string UI_WEAPON_PRIMARY_3;
        public static string UI_WEAPON_PRIMARY_4;
        public static string UI_WEAPON_PRIMARY_5;
        public static string UI_WEAPON_PRIMARY_6;
        public static string UI_WEAPON_PRIMARY_7;
        public static string UI_WEAPON_PRIMARY_8;
        public static string UI_WEAPON_PRIMARY_9;
        public static string UI_WEAPON_PRIMARY_10;
       
        public static string UI_WEAPON_SIDEARM_1;
        public static string UI_WEAPON_SIDEARM_2;
        public static string UI_WEAPON_SIDEARM_3;
        public static string UI_WEAPON_SIDEARM_4;
        public static string UI_WEAPON_SIDEARM_5;

        public static string UI_WEAPON_MELEE_1;
        public static string UI_WEAPON_MELEE_2;
        public static string UI_WEAPON_MELEE_3;
        public static string UI_WEAPON_MELEE_4;
        public static string UI_WEAPON_MELEE_5;
        public static string UI_WEAPON_MELEE_6;
        public static string UI_WEAPON_MELEE_7;
        public static string UI_WEAPON_MELEE_8;
        public static string UI_WEAPON_MELEE_9;
        public static string UI_WEAPON_MELEE_10;
        public static string UI_WEAPON_MELEE_11;
        public static string UI_WEAPON_MELEE_12;
        public static string UI_WEAPON_MELEE_13;

        public static string UI_WEAPON_PRIMARY_DESC;
        public static string UI_WEAPON_SIDEARM_DESC;
        public static string UI_WEAPON_MELEE_DESC;

        public static string UI_HAT_1;
        public static string UI_HAT_2;
        public static string UI_HAT_3;
        public static string UI_HAT_4;
        public static string UI_HAT_5;
        public static string UI_HAT_6;
        public static string UI_HAT_7;
        public static string UI_HAT_8;
        public static string UI_HAT_9;
        public static string UI_HAT_10;
        public static string UI_HAT_11;
        public static string UI_HAT_12;
        public static string UI_HAT_13;
        public static string UI_HAT_14;
        public static string UI_HAT_15;
        public static string UI_HAT_16;
        public static string UI_HAT_17;
        public static string UI_HAT_18;
        public static string UI_HAT_19;
        public static string UI_HAT_20;
        public static string UI_HAT_21;
        public static string UI_HAT_22;
        public static string UI_HAT_23;
        public static string UI_HAT_24;
        public static string UI_HAT_25;
        public static string UI_HAT_26;
        public static string UI_HAT_27;
        public static string UI_HAT_28;
        public static string UI_HAT_29;
        public static string UI_HAT_30;
        public static string UI_HAT_31;
        public static string UI_HAT_32;
        public static string UI_HAT_33;
        public static string UI_HAT_34;
        public static string UI_HAT_35;
        public static string UI_HAT_36;

        public static string UI_FACEWEAR_1;
        public static string UI_FACEWEAR_2;
        public static string UI_FACEWEAR_3;
        public static string UI_FACEWEAR_4;
        public static string UI_FACEWEAR_5;
        public static string UI_FACEWEAR_6;
        public static string UI_FACEWEAR_7;
        public static string UI_FACEWEAR_8;
        public static string UI_FACEWEAR_9;
        public static string UI_FACEWEAR_10;
        public static string UI_FACEWEAR_11;
        public static string UI_FACEWEAR_12;
        public static string UI_FACEWEAR_13;
        public static string UI_FACEWEAR_14;
        public static string UI_FACEWEAR_15;
        public static string UI_FACEWEAR_16;
        public static string UI_FACEWEAR_17;
        public static string UI_FACEWEAR_18;
        public static string UI_FACEWEAR_19;
        public static string UI_FACEWEAR_20;
        public static string UI_FACEWEAR_21;
        public static string UI_FACEWEAR_22;
        public static string UI_FACEWEAR_23;
        public static string UI_FACEWEAR_24;
        public static string UI_FACEWEAR_25;
        public static string UI_FACEWEAR_26;
        public static string UI_FACEWEAR_27;
        public static string UI_FACEWEAR_28;
        public static string UI_FACEWEAR_29;
        public static string UI_FACEWEAR_30;
        public static string UI_FACEWEAR_31;

        public static string UI_HATBUFF;
        public static string UI_HAT;
        public static string UI_FACEWEAR;

        public static string UI_BUFF;
        /// <summary>
        /// The UI_BUFF_* templates with a ^ are the parts most hat and facewear buff lines are
        /// built from: AutomateDuplicateLines fills an empty UI_HATBUFF_n or UI_FACEWEARBUFF_n by
        /// putting a fixed percentage into one or more of them, joined with newlines.
        /// </summary>
        public static string UI_BUFF_MOVE_SPEED;
        public static string UI_BUFF_LEAP_DIST;
        public static string UI_BUFF_EVADE_DIST;
        public static string UI_BUFF_DAMAGE;
        public static string UI_BUFF_PROJ_DAMAGE;
        public static string UI_BUFF_SIDEARM_DAMAGE;
        public static string UI_BUFF_SHOTGUN_DAMAGE;
        public static string UI_BUFF_AUTO_DAMAGE;
        public static string UI_BUFF_MELEE_DAMAGE;
        public static string UI_BUFF_MELEE_KNOCK;
        public static string UI_BUFF_MELEE_KNOCK_CHANCE;
        public static string UI_BUFF_HEAL;
        public static string UI_BUFF_DAMAGE_RESIST;


        /// <summary>
        /// An empty hat buff text does not stay blank once AutomateDuplicateLines runs; a non-empty
        /// one is kept as written, and only the entries that code names have their ^ replaced.
        /// </summary>
        public static string UI_HATBUFF_1;
        public static string UI_HATBUFF_2;
        public static string UI_HATBUFF_3;
        public static string UI_HATBUFF_4;
        public static string UI_HATBUFF_5;
        public static string UI_HATBUFF_6;
        public static string UI_HATBUFF_7;
        public static string UI_HATBUFF_8;
        public static string UI_HATBUFF_9;
        public static string UI_HATBUFF_10;
        public static string UI_HATBUFF_11;
        public static string UI_HATBUFF_12;
        public static string UI_HATBUFF_13;
        public static string UI_HATBUFF_14;
        public static string UI_HATBUFF_15;
        public static string UI_HATBUFF_16;
        public static string UI_HATBUFF_17;
        public static string UI_HATBUFF_18;
        public static string UI_HATBUFF_19;
        public static string UI_HATBUFF_20;
        public static string UI_HATBUFF_21;
        public static string UI_HATBUFF_22;
        public static string UI_HATBUFF_23;
        public static string UI_HATBUFF_24;
        public static string UI_HATBUFF_25;
        public static string UI_HATBUFF_26;
        public static string UI_HATBUFF_27;
        public static string UI_HATBUFF_28;
        public static string UI_HATBUFF_29;
        public static string UI_HATBUFF_30;
        public static string UI_HATBUFF_31;
        public static string UI_HATBUFF_32;
        public static string UI_HATBUFF_33;
        public static string UI_HATBUFF_34;
        public static string UI_HATBUFF_35;
        public static string UI_HATBUFF_36;

        /// <summary>
        /// Facewear buff texts follow the same rule: empty ones are generated from UI_BUFF_*
        /// templates, the others are kept, and a ^ is filled only in 12, 13, 21 and 25.
        /// </summary>
        public static string UI_FACEWEARBUFF_1;
        public static string UI_FACEWEARBUFF_2;
        public static string UI_FACEWEARBUFF_3;
        public static string UI_FACEWEARBUFF_4;
        public static string UI_FACEWEARBUFF_5;
		public static string UI_FACEWEARBUFF_6;
        public static string UI_FACEWEARBUFF_7;
        public static string UI_FACEWEARBUFF_8;
        public static string UI_FACEWEARBUFF_9;
        public static string UI_FACEWEARBUFF_10;
        public static string UI_FACEWEARBUFF_11;
        public static string UI_FACEWEARBUFF_12;
        public static string UI_FACEWEARBUFF_13;
        public static string UI_FACEWEARBUFF_14;
        public static string UI_FACEWEARBUFF_15;
        public static string UI_FACEWEARBUFF_16;
        public static string UI_FACEWEARBUFF_17;
		public static string UI_FACEWEARBUFF_18;
        public static string UI_FACEWEARBUFF_19;
		public static string UI_FACEWEARBUFF_20;
		public static string UI_FACEWEARBUFF_21;
		public static string UI_FACEWEARBUFF_22;
        public static string UI_FACEWEARBUFF_23;
        public static string UI_FACEWEARBUFF_24;
        public static string UI_FACEWEARBUFF_25;
        public static string UI_FACEWEARBUFF_26;
        public static string UI_FACEWEARBUFF_27;
        public static string UI_FACEWEARBUFF_28;
        public static string UI_FACEWEARBUFF_29;
        public static string UI_FACEWEARBUFF_30;
        public static string UI_FACEWEARBUFF_31;

        // Merchants
        public static string DIALOG_PRIEST;
        /// <summary>
        /// When left empty, AutomateDuplicateLines copies DIALOG_PRIEST into it, so in English both
        /// merchants greet with the same line.
        /// </summary>
        public static string DIALOG_BARKEEP;
        public static string DIALOG_HATDEALER;
        public static string DIALOG_TRAVELLINGMERCHANT;

		public static string UI_SHOP_ZOMBIE_REPEL;
		public static string UI_SHOP_ZOMBIE_REPEL_DESC;
        /// <summary>
        /// These eight finder texts are built together from UI_SHOP_FINDER and UI_SHOP_FINDER_DESC,
        /// and the only check is whether UI_SHOP_ZOMBIE_SURF is empty; a file that gives that one
        /// field text also stops the other seven from being built.
        /// </summary>
        public static string UI_SHOP_ZOMBIE_SURF;
        public static string UI_SHOP_ZOMBIE_SURF_DESC;
        public static string UI_SHOP_DEFENCE;
        public static string UI_SHOP_DEFENCE_DESC;
        public static string UI_SHOP_TREASURE;
        public static string UI_SHOP_TREASURE_DESC;
        public static string UI_SHOP_MAYHEM;
        public static string UI_SHOP_MAYHEM_DESC;
        public static string UI_SHOP_FINDER;
        public static string UI_SHOP_FINDER_DESC;

		public static string UI_SHOP_SHIRT;
        public static string UI_SHOP_SHIRT_DESC;
		public static string UI_SHOP_CUSTOMISER;
        public static string UI_SHOP_CUSTOMISER_DESC;

		public static string UI_SHOP_BOSS1;
        public static string UI_SHOP_BOSS2;
        public static string UI_SHOP_BOSS3;
        public static string UI_SHOP_BOSS4;
        public static string UI_SHOP_BOSS5;
        public static string UI_SHOP_BOSS_DESC;
		
		public static string UI_SHOP_BED;
		/// <summary>
		/// Built as UI_SHOP_BED + " " + UI_SHOP_UNLOCKED while empty, giving "Bed (unlocked)" in
		/// English; Save never writes it, so each Load rebuilds it from the current words.
		/// </summary>
		public static string UI_SHOP_BED_UNLOCKED;
        public static string UI_SHOP_BED_DESC;

		public static string UI_SHOP_DYNAMITE;
        public static string UI_SHOP_DYNAMITE_DESC;
		public static string UI_SHOP_BOSSRUSH;
        public static string UI_SHOP_BOSSRUSH_DESC;

        public static string UI_SHOP_DESC_HARDCORE;
		public static string UI_SHOP_UNLOCKED;

        public static string UI_SHOP_MATERIALS;
        public static string UI_SHOP_MATERIALS_DESC;
        public static string UI_SHOP_DYNAMITE_EXPANDER;

        // Mini-games
        public static string UI_MINIGAME_TREASAURE;
        public static string UI_MINIGAME_MAYHEM1;
        public static string UI_MINIGAME_MAYHEM2;
        public static string UI_MINIGAME_MAYHEM3;

        public static string UI_MINIGAME_RESULT_TOTAL;
        public static string UI_MINIGAME_RESULT_COINS;
        public static string UI_MINIGAME_RESULT_ZOMBIEHIT;
        public static string UI_MINIGAME_RESULT_RAMPAIR;
        public static string UI_MINIGAME_RESULT_KILLS;
        public static string UI_MINIGAME_RESULT_MONEY;

        public static string UI_KILLS;

        // Npcs
        public static string DIALOG_LUMBERJACK_SAVE1;
        public static string DIALOG_LUMBERJACK_SAVE2;
        public static string DIALOG_LUMBERJACK_SAVE3;
        public static string DIALOG_LUMBERJACK_MAP1;
        public static string DIALOG_LUMBERJACK_MAP2;
        public static string DIALOG_LUMBERJACK_MAP3;

        public static string DIALOG_BRIDGE_SIGN1;
        public static string DIALOG_BRIDGE_SIGN2;
        
        public static string DIALOG_FINALBOSS_DEFEAT;
        public static string DIALOG_FINALBOSS_NAME;

        // Base Defence Upgrades
        public static string UI_BU_1_NAME;
        public static string UI_BU_1_DESC;
        public static string UI_BU_2_NAME;
        public static string UI_BU_2_DESC;
        public static string UI_BU_3_NAME;
        public static string UI_BU_3_DESC;
        public static string UI_BU_4_NAME;
        public static string UI_BU_4_DESC;
        public static string UI_BU_5_NAME;
        public static string UI_BU_5_DESC;
        public static string UI_BU_6_NAME;
        public static string UI_BU_6_DESC;
        public static string UI_BU_7_NAME;
        public static string UI_BU_7_DESC;
        public static string UI_BU_8_NAME;
        public static string UI_BU_8_DESC;
        public static string UI_BU_9_NAME;
        public static string UI_BU_9_DESC;
        public static string UI_BU_10_NAME;
        public static string UI_BU_10_DESC;
        public static string UI_BU_11_NAME;
        public static string UI_BU_11_DESC;
        public static string UI_BU_12_NAME;
        public static string UI_BU_12_DESC;
        public static string UI_BU_13_NAME;
        public static string UI_BU_13_DESC;
        public static string UI_BU_14_NAME;
        public static string UI_BU_14_DESC;
        public static string UI_BU_15_NAME;
        public static string UI_BU_15_DESC;
        public static string UI_BU_16_NAME;
        public static string UI_BU_16_DESC;
        public static string UI_BU_17_NAME;
        public static string UI_BU_17_DESC;
        public static string UI_BU_18_NAME;
        public static string UI_BU_18_DESC;
        public static string UI_BU_19_NAME;
        public static string UI_BU_19_DESC;
        public static string UI_BU_20_NAME;
        public static string UI_BU_20_DESC;
        public static string UI_BU_21_NAME;
        public static string UI_BU_21_DESC;
        public static string UI_BU_22_NAME;
        public static string UI_BU_22_DESC;
        public static string UI_BU_23_NAME;
        public static string UI_BU_23_DESC;
        /// <summary>
        /// UI_BU_24 to UI_BU_30 share two templates: 25 and 26 are made from 24's ^ text and 28 to
        /// 30 from 27's, and only after that do 24 and 27 get their own tier number.
        /// </summary>
        public static string UI_BU_24_NAME;
        public static string UI_BU_24_DESC;
        public static string UI_BU_25_NAME;
        public static string UI_BU_25_DESC;
        public static string UI_BU_26_NAME;
        public static string UI_BU_26_DESC;
        public static string UI_BU_27_NAME;
        public static string UI_BU_27_DESC;
        public static string UI_BU_28_NAME;
        public static string UI_BU_28_DESC;
        public static string UI_BU_29_NAME;
        public static string UI_BU_29_DESC;
        public static string UI_BU_30_NAME;
        public static string UI_BU_30_DESC;
        public static string UI_BU_31_NAME;
        public static string UI_BU_31_DESC;
        public static string UI_BU_32_NAME;
        public static string UI_BU_32_DESC;

        // Survivor buffs
        public static string UI_STATBUFF_SURVIVOR1_NAME;
        public static string UI_STATBUFF_SURVIVOR1_DESC;

        /// <summary>
        /// The names are kept as one comma-separated string so a language file holds the whole list
        /// on a single key line; RandomSuvivorName splits it again on every call.
        /// </summary>
        public static string SURVIVOR_NAMES_MALE;
        
        public static string SURVIVOR_NAMES_FEMALE;

        // Front-end prompts
        public static string UI_FRONTEND_ACCEPT;
        public static string UI_FRONTEND_BACK;

        /// <summary>
        /// Values of FONT: the number Fonts.GetFont takes.
        /// </summary>
        public static class Font
        {
            // The default font: titles are drawn in Grobold with it
            public const int FONT_Grobold = 0;
        }

        /// <summary>
        /// Resets the texts to English. When switching languages it runs before Load, because Load
        /// only assigns keys present in the file and AutomateDuplicateLines only fills derived
        /// texts that are still empty or still hold a ^. It does not build those derived texts:
        /// UI_DIFF_HELP, the finder shop texts and the blank buff lines stay empty until
        /// AutomateDuplicateLines runs.
        /// </summary>
        public static void Default()
        {
            LANGUAGE_NAME = "english";
            TRANSLATION_BY = "";

            // 0 equals Language.Font.FONT_Grobold.
            FONT = 0;
			FONT_OVERRIDE = "";
            CHAR_WORD_WRAP = 0;

            UI_LOADING = "loading";
            UI_START = "START";
            UI_PRESS = "press";
            UI_TOSTART = "to start";
            UI_TOJOIN = "to join";
            UI_CREDITS = "credits";
            UI_PLAY = "Play";
            UI_HOST = "Host Game";
            // In memory a text holds a real newline; Save writes it as the two characters \ and n,
            // and Load turns that pair back into a newline, so each key stays on one file line.
            UI_NEWCHAR = "New\nCharacter";
            UI_SELECTCHAR = "select character";
            UI_PLAYER_NO = "Player ^";
            UI_JOIN = "join a friend";
            UI_ADDITIONAL = "Additional players: press START to join/leave";
            UI_DELETE_CHAR = "Are you sure you want to delete ^?";
            UI_DEAD_RESPAWN = "to respawn";
            UI_DEAD_WAIT = "wait for the host to respawn";
            UI_SHOP_NOTIFY1 = "You now have enough to buy:";
            UI_SHOP_NOTIFY2 = "now has enough to buy:";
            UI_CONFIRM_QUIT = "Are you sure you want to Quit?\nAll progress (ie: money) made in this battle will be lost.";

            // Input Strings
            UI_GAMEPAD = "Gamepad ^";
            UI_KEYBOARD = "Keyboard";
            UI_KEYBOARD_GAMEPAD = "Keyboard/Gamepad ^";
            UI_ZOMBIES = "Zombies";

            // Utility
            UI_LIST_ITEM_SEPARATOR = ", ";
            UI_OR = " or ";

            // Network Messages
            UI_JOINING_GAME = "joining ^'s game...";
            UI_JOINING = "^ is joining...";
            UI_FAIL_START_SERVER = "Failed to start server.";
            UI_FAIL_JOIN_SERVER = "Failed to join server.";
            UI_CONNECTED = "^ connected.";
            UI_DISCONNECTED = "^ disconnected.";
            UI_LOST_CONN = "Lost connection to server";
            UI_SERVER_FULL = "Server is Full.";
            UI_SERVER_FRIENDS_ONLY = "Host has set game to friends only.";
            UI_SERVER_CANT_JOIN = "Can't join game";
            // Traced through AutomateDuplicateLines, the ^ is replaced by UI_SERVER_CANT_JOIN,
            // giving "Can't join game - in middle of boss fight.".
            UI_SERVER_IN_BOSS_FIGHT = "^ - in middle of boss fight."; //^ will use the above text (UI_SERVER_CANT_JOIN)
            UI_SERVER_DIFF_CHANGE = "Difficulty was changed to: ^";

            // STATUS
                // Multiplayer - top left text
            RANK = "Rank";
            STATUS_IN_MAIN_MENU = "Main Menu";
            STATUS_MULTIPLAYER = "Multiplayer";
            STATUS_SINGLEPLAYER = "Singleplayer";
            STATUS_LOCAL_COOP = "Local Co-op";
            STATUS_2 = "Random Encounter";
            STATUS_3 = "Boss Battle";
            STATUS_4 = "Surfing";
            STATUS_5 = "Gatling Defence";
            STATUS_6 = "Treasure";
            STATUS_7 = "Mayhem";
            STATUS_8 = "Base Defence";
            STATUS_9 = "Travelling Merchant";

                // Title screen - before main menu
            LEVEL_OVERMAP = "Overworld Map";
            LEVEL_CHURCH = "Church";
            LEVEL_PUB = "Pub";

            // BATTLE AREAS
            AREA_0 = "West Forest";
            AREA_1 = "East Forest";
            AREA_2 = "Beach";
            AREA_3 = "City";
            AREA_4 = "Parliament Courtyard";

            // BOSS BATTLE STAGES
            BOSS_0 = "Machete Slinger";
            BOSS_1 = "Fisherman";
            BOSS_2 = "Glutton";
            BOSS_3 = "Goliath";
            BOSS_4 = "Surgeon";
            BOSS_5 = "Tower Bridge";
            BOSS_6 = "Wizard";
            BOSS_7 = "Skeleton";

            // DIFFICULTY
            UI_DIFF_0 = "very easy";
            UI_DIFF_1 = "easy";
            UI_DIFF_2 = "normal";
            UI_DIFF_3 = "hard";
                // OPTIONS
            UI_DIFF_HELP_1 = "less enemies, less enemy coin drops";
            UI_DIFF_HELP_2 = "more enemies, more enemy coin drops";
            // Starts with a comma and space because AutomateDuplicateLines appends it straight
            // after UI_DIFF_HELP_1 on the very easy line, giving "less enemies, less enemy coin
            // drops, take 40% less damage".
            UI_DIFF_HELP_3 = ", take 40% less damage";
                // auto-combined strings
            UI_DIFF_HELP = "";
                // Hardcore
            UI_HARDCORE_ELIG = "Eligible for Hardcore";
            UI_HARDCORE_ELIG_WARN = "(Someone has spent money, eligibility will be gone once a boss battle begins)";

            //------------
            // TUTORIALS
            UI_TUT_EVADE = "evade";
            UI_TUT_SHOOT = "shoot";
            UI_TUT_MELEE = "melee";
            UI_TUT_DODGE = "double tap to dodge roll";
            UI_TUT_WEP_SWAP = "swap";
            UI_TUT_WEP_RELOAD = "reload";
            UI_TUT_ITEM_SELECT = "select item";
            UI_TUT_ITEM_USE = "use item";
            UI_TUT_HEAL_DANCE = "<  blue glow = heal by rapidly moving on the spot";
            UI_TUT_DYNAMITE = "select dynamite";
            UI_TUT_PROJ_REPEL = "hit projectiles with timed melee attacks";
            UI_TUT_JUMP = "jump";
            UI_TUT_ROTATE = "rotate";
            //
            UI_HELP_BIG_PICTURE_CONTROLLER = "Run Steam in BIG PICTURE MODE" +
                " for a controller friendly on-screen keyboard.";
            UI_HELP_BD_BUILD_MODE = "build mode";
            UI_HELP_BD_SELECT = "select object";
            UI_HELP_BD_PLACE = "place";
            UI_HELP_BD_REMOVE = "remove";
            UI_HELP_BD_MOVE = "move";
            UI_HELP_BD_EDIT = "edit";

            //------------
            // PAUSE MENU
            UI_PAUSE_RESUME = "resume";
            UI_PAUSE_SETTINGS = "settings";
            UI_PAUSE_QUIT = "quit to menu";

            //------------
            // SETTINGS
            UI_SET = "settings";
                // Categories
            UI_SET_GAME = "game";
            UI_SET_DISPLAY = "display";
            UI_SET_AUDIO = "audio";
            UI_SET_CONTROLS = "controls";
            UI_SET_SAVE_CHANGES = "Do you want to save the changes made?";
            
            UI_SET_GAME_CROSSHAIR = "Crosshair";
            UI_SET_GAME_CROSSHAIR_1 = "Off";
            UI_SET_GAME_CROSSHAIR_2 = "Weapon Aligned";
            UI_SET_GAME_CROSSHAIR_3 = "Mouse Position";
            UI_SET_GAME_AIMLINE = "Aim Line";
            UI_SET_GAME_AIMLINE_1 = "Off";
            UI_SET_GAME_AIMLINE_2 = "Always On";
            UI_SET_GAME_AIMLINE_3 = "Gamepad Only";
            UI_SET_GAME_AIMLINE_COLOURS = "Aim line co-op coloured";
            UI_SET_GAME_AIMLINE_COLOURS_HELP = "Colour aim lines based on player in local co-op.";
            UI_SET_GAME_JOY_VIBRATE = "Vibrate gamepad on damage";
            UI_SET_GAME_JOY_VIBRATE_HELP = "Vibrate gamepad when you take damage.";
            UI_SET_GAME_SKIP_TITLE = "Skip title screen";
            UI_SET_GAME_SKIP_TITLE_HELP = "Start off on the main menu after launching the game";
            UI_SET_GAME_PRELOAD_ASSETS = "Preload game assets in main menu";
            UI_SET_GAME_PRELOAD_ASSETS_HELP = "Preload game assets while in the main menu (indicated in the top left)";
            UI_SET_GAME_SHOW_PING = "Show ping on hud";
            UI_SET_GAME_SHOW_PING_HELP = "Show your ping on the hud while you're playing with a friend (can also be seen on the pause menu)";
            UI_SET_GAME_ADV = "ADVANCED GAME SETTINGS";
            UI_SET_GAME_ADV_CORPSE_TIME = "Corpse Show Time";
            UI_SET_GAME_ADV_CORPSE_TIME_HELP = "The time it takes before corpses fade away";
            UI_SET_GAME_ADV_SECONDS = "secs";
            UI_SET_GAME_ADV_GIB_TIME = "Gib Show Time";
            UI_SET_GAME_ADV_GIB_TIME_HELP = "The time it takes before gibs/particles fade away after landing on the ground";
            UI_SET_GAME_ADV_BLOOD_AMOUNT = "Blood Intensity";
            UI_SET_GAME_ADV_BLOOD_AMOUNT_HELP = "The amount of blood that shoots out when players or enemies take damage";
            UI_SET_GAME_ADV_LESS_GIBS = "Less Zombie Gibs";
            UI_SET_GAME_ADV_LESS_GIBS_HELP = "Reduces the amount of gibs that appear when you shoot off zombie limbs (less bones and flesh)";
            UI_SET_GAME_ADV_GIB_SHADOWS = "Gib Shadows";
            UI_SET_GAME_ADV_GIB_SHADOWS_HELP = "Gibs have shadows, adding a little more depth to them";
            UI_SET_GAME_ADV_BULLET_HOLE_DECALS = "Bullet Hole Decals";
            UI_SET_GAME_ADV_BULLET_HOLE_DECALS_HELP = "Bullets leave holes on the ground (doesn't affect performance)";
            UI_SET_GAME_ADV_BULLET_CASINGS = "Bullet Casings";
            UI_SET_GAME_ADV_BULLET_CASINGS_HELP = "Bullet/Shell casings come out of your gun when firing (affected by Gib Show Time)";

            UI_SET_DISPLAY_ASPECT = "Aspect Ratio";
            UI_SET_DISPLAY_RES = "Resolution";
            UI_SET_DISPLAY_MODE = "Display Mode";
            UI_SET_DISPLAY_AA = "Anti-aliasing Level";
            UI_SET_DISPLAY_FRAMERATECAP = "Frame Rate Cap";
            UI_SET_DISPLAY_VS = "Vertical Sync";
            UI_SET_DISPLAY_MODE_W = "Windowed";
            UI_SET_DISPLAY_MODE_FS = "Fullscreen";
            UI_SET_DISPLAY_MODE_FSW = "Fullscreen Windowed";
            UI_SET_DISPLAY_GRAPHIC_PACK = "High Resolution Sprites";
            UI_SET_DISPLAY_GRAPHIC_PACK_HELP = "Use 4K sprite/textures (over the default 1080p ones).\nRecommended only when using a 1440p or higher resolution.";

            UI_SET_AUDIO_MASTER = "Master";
            UI_SET_AUDIO_MUSIC = "Music";
            UI_SET_AUDIO_GENERAL = "General";
            UI_SET_AUDIO_VOICE = "Voice";
            UI_SET_AUDIO_UI = "UI";

            UI_SET_CONTROLS_CONTROL = "Control";
            UI_SET_CONTROLS_BINDINGS = "Bindings";
            UI_SET_CONTROLS_PRESSKEY = "press key/button";
            UI_SET_CONTROLS_MOVEUP = "Move Up";
            UI_SET_CONTROLS_MOVEDOWN = "Move Down";
            UI_SET_CONTROLS_MOVELEFT = "Move Left";
            UI_SET_CONTROLS_MOVERIGHT = "Move Right";
            UI_SET_CONTROLS_SHOOT = "Shoot";
            UI_SET_CONTROLS_MELEE = "Melee";
            UI_SET_CONTROLS_EVADE = "Evade";
            UI_SET_CONTROLS_TOGGLE = "Toggle Weapon";
            UI_SET_CONTROLS_RELOAD = "Reload";
            UI_SET_CONTROLS_SELECT_THROWABLE = "Select Dynamite";
            UI_SET_CONTROLS_PERKSHOP = "Perk Shop";
            UI_SET_CONTROLS_ACCEPT = "Accept/Use";
            UI_SET_CONTROLS_CANCEL = "Cancel";
            UI_SET_CONTROLS_MENU = "Menu";
            UI_SET_CONTROLS_CHAT = "Chat";
            UI_SET_CONTROLS_CHAT_SCROLLU = "Chat Scroll Up";
            UI_SET_CONTROLS_CHAT_SCROLLD = "Chat Scroll Down";
            UI_SET_CONTROLS_ITEM_LEFT = "Item Left";
            UI_SET_CONTROLS_ITEM_RIGHT = "Item Right";
            UI_SET_CONTROLS_ITEM_USE = "Item Use";
            UI_SET_CONTROLS_CURSOR_LOCK = "Toggle Cursor Lock";
            UI_SET_CONTROLS_BUILD_MODE = "Toggle Build Mode";
            UI_SET_CONTROLS_PERKSHOP_HELP = "Open Perk Shop while on the overworld map.";
            UI_SET_CONTROLS_ITEM = "Overworld map buff items.";
            UI_SET_CONTROLS_CURSOR_LOCK_HELP = "Toggles cursor visibility and\nlocks/unlocks the cursor\nfrom the game window.";

            //------------
            // PERKS SHOP
            UI_PERK_REQ1 = "find weapon";
            UI_PERK_REQ2 = "kill 1 boss";
            // This ^ is not filled by this class; the field keeps it for the code that shows the
            // requirement.
            UI_PERK_REQ3 = "kill ^ bosses";
            // Empty requirement texts are not written by Save, so they only appear in a file once
            // a translation gives them text.
            UI_PERK_REQ4 = "";
            UI_PERK_REQ5 = "";

            UI_REACHZONE = "Reach Zone ^";

            UI_PERK_1_NAME = "Weapon Rack";
            UI_PERK_1_DESC = "There's now a weapon rack in the Church. All weapons you've found and used before will be available there.";
            UI_PERK_2_NAME = "+Shotgun Reload Speed";
            UI_PERK_2_DESC = "Shotguns reload faster";
            UI_PERK_3_NAME = "+Shotgun Pellets";
            UI_PERK_3_DESC = "Shotguns shells produce extra pellets, resulting in more damage";
            UI_PERK_4_NAME = "SUPA SHOTGUN";
            UI_PERK_4_DESC = "Kill-streaks with shotguns give you the SUPA SHOTGUN";
            UI_PERK_5_NAME = "+Single-shot penetration";
            UI_PERK_5_DESC = "Single-shot rifles have a better chance at penetrating and damaging multiple enemies";
            UI_PERK_6_NAME = "+Single-shot firerate";
            UI_PERK_6_DESC = "Firerate of single-shot rifles is increased";
            UI_PERK_7_NAME = "SUPA SNIPER";
            UI_PERK_7_DESC = "Kill-streaks with single-shot rifles give you the SUPA SNIPER";
            UI_PERK_8_NAME = "+Auto-rifle firerate";
            UI_PERK_8_DESC = "Firerate of automatic rifles is increased";
            UI_PERK_9_NAME = "+Auto-rifle penetration";
            UI_PERK_9_DESC = "Automatic rifles have a better chance at penetrating and damaging multiple enemies";
            UI_PERK_10_NAME = "SUPA MG";
            UI_PERK_10_DESC = "Kill-streaks with automatic rifles give you the SUPA MG";
            UI_PERK_11_NAME = "+1 Heart";
            UI_PERK_12_NAME = "Heal Dance";
            UI_PERK_12_DESC = "Dancing (rapidly moving back and forth) heals you. Only works for the first 10 seconds of a battle or until you reach max health.";
            // Copied here and again in AutomateDuplicateLines, because a loaded file can change
            // UI_PERK_11_NAME while Save never writes this field.
            UI_PERK_13_NAME = UI_PERK_11_NAME;
            UI_PERK_14_NAME = "Stand Ground";
            UI_PERK_14_DESC = "Knockback resistance";
            UI_PERK_15_NAME = "Crate Finder";
            UI_PERK_15_DESC = "Better chance at finding useful crates";
            UI_PERK_16_NAME = "Money Money Money";
            UI_PERK_16_DESC = "Better chance for money drops";
            UI_PERK_17_NAME = "Hat Buff Setter";
            UI_PERK_17_DESC = "Allows you to use the buff of a hat/facewear while wearing another. Check Hat Buffs to change active buffs (can only use the buffs of unlocked hats/facewear).";
            UI_PERK_18_NAME = "+10% Move Speed";
            UI_PERK_18_DESC = "Increases movement speed to 110%";
            UI_PERK_19_NAME = "Faster Recover";
            UI_PERK_19_DESC = "Recover faster from leaps and knockdowns";
            UI_PERK_20_NAME = "+15% Move Speed";
            UI_PERK_20_DESC = "Increases movement speed for a total of 125%";
            UI_PERK_21_NAME = "+Melee DMG";
            UI_PERK_21_DESC = "All melee weapons deal slightly more damage";
            UI_PERK_22_NAME = "Amputator";
            UI_PERK_22_DESC = "Sharp melee weapons have a better chance at cutting off zombie limbs";
            UI_PERK_23_NAME = "Decapitator";
            UI_PERK_23_DESC = "Sharp melee weapons have a better chance at cutting off zombie heads";
            UI_PERK_24_NAME = "+Melee Knockback";
            UI_PERK_24_DESC = "Blunt melee weapons knock back enemies further";
            UI_PERK_25_NAME = "Melee Knockdown";
            UI_PERK_25_DESC = "Blunt melee weapons have a chance to knock down zombies";
            UI_PERK_26_NAME = "Powerful Swings";
            UI_PERK_26_DESC = "Melee attacks can hit twice as many enemies";
            UI_PERK_27_NAME = "Zombie Surfing";
            UI_PERK_28_NAME = "Gatling Gun Defence";
            UI_PERK_29_NAME = "Treasure Hunt";
            UI_PERK_30_NAME = "Mayhem";
            UI_PERK_27_DESC = "A new minigame now has a chance to appear on the overworld map";

            UI_STATBUFF = "Stat Buffing";
            UI_STATBUFF_PRICE = "Price\nPer Rank";
            UI_STATBUFF_LOCKED = "buy all perks to unlock";
            UI_STATBUFF_1_NAME = "Damage Resistance";
            UI_STATBUFF_1_DESC = "Increases Damage Resistance by 0.5%\n(up to a total of +10%)";
            UI_STATBUFF_2_NAME = "Move Speed";
            UI_STATBUFF_2_DESC = "Increases Move Speed by 0.5%\n(up to a total of +10%)";
            UI_STATBUFF_3_NAME = "Leap Distance";
            UI_STATBUFF_3_DESC = "Increases Leap Distance by 2%\n(up to a total of +40%)";
            UI_STATBUFF_4_NAME = "Melee Damage";
            UI_STATBUFF_4_DESC = "Increases damage with melee weapons by 0.5%\n(up to a total of +10%)";
            UI_STATBUFF_5_NAME = "Projectile Damage";
            UI_STATBUFF_5_DESC = "Increases damage with firearms by 0.5%\n(up to a total of +10%)";
            UI_STATBUFF_6_NAME = "Money Magnet";
            UI_STATBUFF_6_DESC = "Increases range/speed at which money is drawn to player by 5%\n(up to a total of +200%)";

            UI_WEAPON_PRIMARY_1 = "Double Barrel Shotgun";
            UI_WEAPON_PRIMARY_2 = "Lever-Action Rifle";
            UI_WEAPON_PRIMARY_3 = "Automatic Rifle";
            UI_WEAPON_PRIMARY_4 = "Pump Shotgun";
            UI_WEAPON_PRIMARY_5 = "Bolt-Action Rifle";
            UI_WEAPON_PRIMARY_6 = "Mondragon Automatic Rifle";
            UI_WEAPON_PRIMARY_7 = "Blunderbuss";
            UI_WEAPON_PRIMARY_8 = "Scoped Rifle";
            UI_WEAPON_PRIMARY_9 = "Tommy Gun";
            UI_WEAPON_PRIMARY_10 = "Dynamite Launcher";
           
            UI_WEAPON_SIDEARM_1 = "Revolver";
            UI_WEAPON_SIDEARM_2 = "Long Barreled Revolver";
            UI_WEAPON_SIDEARM_3 = "Quick Burst Pistol";
            UI_WEAPON_SIDEARM_4 = "Burst Pistol";
            UI_WEAPON_SIDEARM_5 = "Hand Crossbow";

            UI_WEAPON_MELEE_1 = "Cricket Bat";
            UI_WEAPON_MELEE_2 = "Pipe";
            UI_WEAPON_MELEE_3 = "Morning Star";
            UI_WEAPON_MELEE_4 = "Sledge Hammer";
            UI_WEAPON_MELEE_5 = "Knife";
            UI_WEAPON_MELEE_6 = "Butcher Knife";
            UI_WEAPON_MELEE_7 = "Machete";
            UI_WEAPON_MELEE_8 = "Sword";
            UI_WEAPON_MELEE_9 = "Shovel";
            UI_WEAPON_MELEE_10 = "Baseball Bat";
            UI_WEAPON_MELEE_11 = "Wood Axe";       
            UI_WEAPON_MELEE_12 = "Chain Bone Saw";
            UI_WEAPON_MELEE_13 = "Broadsword";

            UI_WEAPON_PRIMARY_DESC = "Primary Weapon";
            UI_WEAPON_SIDEARM_DESC = "Sidearm";
            UI_WEAPON_MELEE_DESC = "Melee Weapon";

            UI_HAT_1 = "Fedora";
            UI_HAT_2 = "Gangster Hat";
            UI_HAT_3 = "Lucky Bowl Hat";
            UI_HAT_4 = "Red Cap";
            UI_HAT_5 = "Custom Cap";
            UI_HAT_6 = "Top Hat";
            UI_HAT_7 = "Tall Top Hat";
            UI_HAT_8 = "Taller Top Hat";
            UI_HAT_9 = "Cowboy Hat";
            UI_HAT_10 = "Black Cowboy Hat";
            UI_HAT_11 = "Puffy Baseball Cap";
            UI_HAT_12 = "Black Puffy Baseball Cap";
            UI_HAT_13 = "Pith Helmet";
            UI_HAT_14 = "Constable Helmet";
            UI_HAT_15 = "Gaucho Hat";
            UI_HAT_16 = "Army Hat";
            UI_HAT_17 = "Mining Helmet";
            UI_HAT_18 = "Headband";
            UI_HAT_19 = "Bow";
            UI_HAT_20 = "Bonnet";
            UI_HAT_21 = "Large Brim Hat";
            UI_HAT_22 = "Morion";
            UI_HAT_23 = "Rupert's Hat";
            UI_HAT_24 = "Witch Hat";
            UI_HAT_25 = "Antlers";
            UI_HAT_26 = "Festive Hat";
            UI_HAT_27 = "Horned Helmet";
            UI_HAT_28 = "Roman Helmet";
            UI_HAT_29 = "Samurai Helmet";
            UI_HAT_30 = "Bunny Ears";
            UI_HAT_31 = "Orange Goggles (Head)";
            UI_HAT_32 = "Red Goggles (Head)";
            UI_HAT_33 = "Conical Hat";
            UI_HAT_34 = "Black Conical Hat";
            UI_HAT_35 = "Halo";
            UI_HAT_36 = "Combat Helmet";

            UI_FACEWEAR_1 = "Aviator Goggles";
            UI_FACEWEAR_2 = "Dark Aviator Goggles";
            UI_FACEWEAR_3 = "Metal Mask";
            UI_FACEWEAR_4 = "Bloody Metal Mask";
            UI_FACEWEAR_5 = "Steampunk Goggles"; 
            UI_FACEWEAR_6 = "Dark Steampunk Goggles";
            UI_FACEWEAR_7 = "Bandit Mask";
            UI_FACEWEAR_8 = "Custom Bandit Mask";
            UI_FACEWEAR_9 = "Monocle";
            UI_FACEWEAR_10 = "Spectacles";
            UI_FACEWEAR_11 = "Plague Doctor Mask";
            UI_FACEWEAR_12 = "Gas Mask";
            UI_FACEWEAR_13 = "Black Gas Mask";
            UI_FACEWEAR_14 = "Blindfold";
            UI_FACEWEAR_15 = "Crusher Mask";
            UI_FACEWEAR_16 = "Dark Crusher Mask";
            UI_FACEWEAR_17 = "Cigar";
            UI_FACEWEAR_18 = "Pumpkin Head";
            UI_FACEWEAR_19 = "Witch Nose";
            UI_FACEWEAR_20 = "Hood";
            UI_FACEWEAR_21 = "Knight Helmet";
            UI_FACEWEAR_22 = "Dark Knight Helmet";
            UI_FACEWEAR_23 = "Samurai Face Mask";
            UI_FACEWEAR_24 = "Sunglasses";
            UI_FACEWEAR_25 = "Leather Mask";
            UI_FACEWEAR_26 = "Black Leather Mask";
            UI_FACEWEAR_27 = "Orange Goggles";
            UI_FACEWEAR_28 = "Red Goggles";
            UI_FACEWEAR_29 = "Werewolf Mask";
            UI_FACEWEAR_30 = "Spitter Mask";
            UI_FACEWEAR_31 = "Snowman Head";

            UI_HATBUFF = "Hat Buffs";
            UI_HAT = "Hat";
            UI_FACEWEAR = "Facewear";

            UI_BUFF = "Buff";
            UI_BUFF_MOVE_SPEED = "+^% Move Speed";
            UI_BUFF_LEAP_DIST = "+^% Leap Distance";
            UI_BUFF_EVADE_DIST = "+^% Evade Distance";
            UI_BUFF_DAMAGE = "+^% Damage";
            UI_BUFF_PROJ_DAMAGE = "+^% Projectile Damage";
            UI_BUFF_SIDEARM_DAMAGE = "+^% Sidearm Damage";
            UI_BUFF_SHOTGUN_DAMAGE = "+^% Shotgun Damage";
            UI_BUFF_AUTO_DAMAGE = "+^% Automatic Damage";
            UI_BUFF_MELEE_DAMAGE = "+^% Melee Damage";
            UI_BUFF_MELEE_KNOCK = "+^% Melee Knockback";
            UI_BUFF_MELEE_KNOCK_CHANCE = "+Knockdown chance";
            UI_BUFF_HEAL = "+^% to all healing";
            UI_BUFF_DAMAGE_RESIST = "+^% Damage resistance";


            // An empty hat buff line is generated: AutomateDuplicateLines turns UI_HATBUFF_1 into
            // "+6% Shotgun Damage" from UI_BUFF_SHOTGUN_DAMAGE, and UI_HATBUFF_2 into "+8%
            // Automatic Damage".
            UI_HATBUFF_1 = "";
            UI_HATBUFF_2 = "";
            UI_HATBUFF_3 = "Lower chance of finding\nempty crates";
            UI_HATBUFF_4 = "";
            UI_HATBUFF_5 = "";
            // One template serves two hats: AutomateDuplicateLines first copies it into the empty
            // UI_HATBUFF_7 with 2, giving "Only lose 2% of money\non death (instead of 10%)", then
            // fills its own ^ with 5.
            UI_HATBUFF_6 = "Only lose ^% of money\non death (instead of 10%)";
            UI_HATBUFF_7 = "";
            UI_HATBUFF_8 = "Don't lose money when you\ndie, keep 50% of the money\nearned that round";
            UI_HATBUFF_9 = "+6% Lever-action Rifle\ndamage";
            UI_HATBUFF_10 = "Lever-action Rifle is as\npowerful as the\nBolt-Action Rifle";
            UI_HATBUFF_11 = "50% less damage taken\nfrom projectiles\n(fish, rocks and bones)";
            UI_HATBUFF_12 = "";
            UI_HATBUFF_13 = "Increases mini-game\nfind chance";
            UI_HATBUFF_14 = "";
            UI_HATBUFF_15 = "";
            UI_HATBUFF_16 = "";
            UI_HATBUFF_17 = "Hold 3 extra sticks of dynamite";
            UI_HATBUFF_18 = "";
            UI_HATBUFF_19 = "";
            UI_HATBUFF_20 = "";
            UI_HATBUFF_21 = "";
            UI_HATBUFF_22 = "";
            UI_HATBUFF_23 = "";
            UI_HATBUFF_24 = "";
            UI_HATBUFF_25 = "Melee attacks return 5% of damage dealt back as health";
            UI_HATBUFF_26 = "Hat crates have the\nchance of dropping two hats";
            UI_HATBUFF_27 = "+25% more money from\nplaying Mayhem";
            UI_HATBUFF_28 = "";
            UI_HATBUFF_29 = "";
            // Here the ^ stands for a whole buff line rather than a number; AutomateDuplicateLines
            // puts "+10% Leap Distance" in its place.
            UI_HATBUFF_30 = "^\nTake 40% less damage when\nleaping";
            UI_HATBUFF_31 = "";
            UI_HATBUFF_32 = "";
            // UI_HATBUFF_34 is built from this template with 100 before this field takes 50, so
            // the two hats show "£100" and "£50" from one sentence.
            UI_HATBUFF_33 = "Automatically spend £^\nwhen you're about to die to\nheal 2 hearts";
            UI_HATBUFF_34 = "^ and get +50% Damage";
            UI_HATBUFF_35 = "Hit allies with crossbow bolts to give them 1 heart of your health";
            UI_HATBUFF_36 = "^\nTake no damage from explosives";

            // Empty facewear buff lines are generated; for example UI_FACEWEARBUFF_1 becomes
            // "+2.5% Leap Distance" from UI_BUFF_LEAP_DIST.
            UI_FACEWEARBUFF_1 = "";
            UI_FACEWEARBUFF_2 = "";
            UI_FACEWEARBUFF_3 = "";
            UI_FACEWEARBUFF_4 = "";
            UI_FACEWEARBUFF_5 = "Less recoil and spread\nwith Automatic Rifles";
			UI_FACEWEARBUFF_6 = "Improved penetration\nwith Single-shot Rifles";
            UI_FACEWEARBUFF_7 = "";
            UI_FACEWEARBUFF_8 = "";
            UI_FACEWEARBUFF_9 = "Money crates drop\n25% more coins";
            UI_FACEWEARBUFF_10 = "";
            UI_FACEWEARBUFF_11 = "Zombie Repellents last\n4x as long";
            // Also the template for UI_FACEWEARBUFF_13, which takes it with 75 before this field
            // itself takes 40.
            UI_FACEWEARBUFF_12 = "Take ^% less damage from\nfire and acid";
            UI_FACEWEARBUFF_13 = "^, 40% less\ndamage from maggots";
            UI_FACEWEARBUFF_14 = "";
            UI_FACEWEARBUFF_15 = "";
            UI_FACEWEARBUFF_16 = "";
            UI_FACEWEARBUFF_17 = "Shotguns shoot an additional pellet";
			UI_FACEWEARBUFF_18 = "Pumpkins appear in\nrandom encounters\n(even more so near halloween)";
            UI_FACEWEARBUFF_19 = "";
			UI_FACEWEARBUFF_20 = "Replaces sidearm with the\nability to shoot explosive\n energy from your hands";
			UI_FACEWEARBUFF_21 = "^\nImproves hand crossbow firerate";
			UI_FACEWEARBUFF_22 = "Doubles melee damage\n'for the ultimate badass'";
            UI_FACEWEARBUFF_23 = "";
            UI_FACEWEARBUFF_24 = "Take 30% less damage when\nleaping or lying down";
            // Also the template for UI_FACEWEARBUFF_26, which takes it with 50 before this field
            // itself takes 25.
            UI_FACEWEARBUFF_25 = "+^% chance of cutting off zombie heads and limbs";
            UI_FACEWEARBUFF_26 = "";
            UI_FACEWEARBUFF_27 = "";
            UI_FACEWEARBUFF_28 = "";
            UI_FACEWEARBUFF_29 = "Replaces melee weapon with\nclaw attacks";
            UI_FACEWEARBUFF_30 = "Replaces sidearm with the\nability to spit acid";
            UI_FACEWEARBUFF_31 = "Replaces dynamite with explosive snowballs";
        

            // Merchants
            DIALOG_PRIEST = "What do ya need?";
            DIALOG_BARKEEP = "";
            DIALOG_HATDEALER = "Wanna buy some hats?";
            DIALOG_TRAVELLINGMERCHANT = "Hey there.\nWhat can i interest you in?";

            UI_SHOP_ZOMBIE_REPEL = "Zombie Repellent";
            UI_SHOP_ZOMBIE_REPEL_DESC = "Zombie Repellent prevents\nrandom encounters with\nzombies while it's active.";
			// The ^ takes a perk name in AutomateDuplicateLines; with UI_PERK_27_NAME this gives
			// "Zombie Surfing Finder".
			UI_SHOP_FINDER = "^ Finder";
            UI_SHOP_FINDER_DESC = "Greatly increases the chance\nfor a ^\nmini-game to appear.";
            // Left empty so AutomateDuplicateLines builds all eight finder texts from
            // UI_SHOP_FINDER and UI_SHOP_FINDER_DESC.
            UI_SHOP_ZOMBIE_SURF = "";
            UI_SHOP_ZOMBIE_SURF_DESC = "";
            UI_SHOP_DEFENCE = "";
            UI_SHOP_DEFENCE_DESC = "";
            UI_SHOP_TREASURE = "";
            UI_SHOP_TREASURE_DESC = "";
            UI_SHOP_MAYHEM = "";
            UI_SHOP_MAYHEM_DESC = "";

			UI_SHOP_SHIRT = "Shirt";
        	UI_SHOP_SHIRT_DESC = "Re-customise your shirt.";
			UI_SHOP_CUSTOMISER = "Character Customiser";
        	UI_SHOP_CUSTOMISER_DESC = "Change your look";

			UI_SHOP_BOSS1 = "Hay Bale";
            UI_SHOP_BOSS2 = "Chicken Leg";
            UI_SHOP_BOSS3 = "Rotten Fish";
            UI_SHOP_BOSS4 = "Mystery Meat";
            UI_SHOP_BOSS5 = "Blood Bag";
            UI_SHOP_BOSS_DESC = "Revives a certain boss.\nDefeat them again\nto earn money.";
			
			UI_SHOP_BED = "Bed";
			// Left empty so AutomateDuplicateLines builds "Bed (unlocked)" from the two texts
			// around it.
			UI_SHOP_BED_UNLOCKED = "";
            UI_SHOP_BED_DESC = "Respawn at the Pub\nif you die nearby.";

			UI_SHOP_DYNAMITE = "Stick of Dynamite";
            UI_SHOP_DYNAMITE_DESC = "A throwable explosive.";
			UI_SHOP_BOSSRUSH = "Bunch of Junk";
            UI_SHOP_BOSSRUSH_DESC = "Resets the Tower Bridge battle.";

            UI_SHOP_DESC_HARDCORE = "Going for a hardcore run?\nHave it on the house.";
			UI_SHOP_UNLOCKED = "(unlocked)";

            UI_SHOP_MATERIALS = "Materials (#)";
            UI_SHOP_MATERIALS_DESC = "Used for building in Base Defence";
            UI_SHOP_DYNAMITE_EXPANDER = "Dynamite Pouch Expander";

            // Mini-games
            UI_MINIGAME_TREASAURE = "Find the treasure chest!";
            UI_MINIGAME_MAYHEM1 = "Kill as many zombies as you can!";
            UI_MINIGAME_MAYHEM2 = "(ends when you die)";
            UI_MINIGAME_MAYHEM3 = "(ends when a player dies)";

            UI_MINIGAME_RESULT_TOTAL = "Total";
            UI_MINIGAME_RESULT_COINS = "Coins";
            UI_MINIGAME_RESULT_ZOMBIEHIT = "Zombie Hits Bonus";
            UI_MINIGAME_RESULT_RAMPAIR = "Ramp Air Bonus";
            UI_MINIGAME_RESULT_KILLS = "Kills";
            UI_MINIGAME_RESULT_MONEY = "Money";

            UI_KILLS = "^ kills";

            // Npcs
            DIALOG_LUMBERJACK_SAVE1 = "Thanks for saving me!";
            DIALOG_LUMBERJACK_SAVE2 = "Did you just try to leave me\nhere buring?\n\nWell... thanks for coming\nback i guess...";
            DIALOG_LUMBERJACK_SAVE3 = "Maybe i'll see you around.";
            DIALOG_LUMBERJACK_MAP1 = "Last time i checked there was\na big zombie in the saw mill.\n\nI can't repair this bridge\nwithout some lumber.";
            DIALOG_LUMBERJACK_MAP2 = "If you could go kill it for me,\nthat'll be great.";
            DIALOG_LUMBERJACK_MAP3 = "Oh, you killed it?\nAwesome, i'll get right on\nfixin' this bridge then.";

            DIALOG_BRIDGE_SIGN1 = "There's a sign that says:\n\"All 5 bosses must be dead to\n remove this barrier\"\n\n...who put this here?";
            DIALOG_BRIDGE_SIGN2 = "This section hasn't been\nadded yet.\n- Brivolin";
            
            DIALOG_FINALBOSS_DEFEAT = "And the one behind the hood is...";
            DIALOG_FINALBOSS_NAME = "^!?";

            // Base Defence Upgrades
            UI_BU_1_NAME = "BLOCKS";
            UI_BU_1_DESC = "Unlocks the ability to place 1x1 and 1x2 blocks.";
            UI_BU_2_NAME = "CHEAP BLOCKS";
            UI_BU_2_DESC = "Reduces the amount of materials required to place blocks to 2 (down from 5).";
            UI_BU_3_NAME = "MUD FLOOR";
            UI_BU_3_DESC = "Unlocks the ability to place 2x2 mud floors. Reduces enemy move speed by 50% and player speed by 20%.";
            UI_BU_4_NAME = "AUTO REPAIR";
            UI_BU_4_DESC = "Blocks automatically repair themselves during wave breaks.";
            UI_BU_5_NAME = "WEAPON RACKS";
            UI_BU_5_DESC = "Unlocks the ability to place weapon racks (groups of 3).";
            UI_BU_6_NAME = "MORE MATERIALS";
            UI_BU_6_DESC = "Enemies drop materials more often on death.";
            UI_BU_7_NAME = "MATERIAL FINDER";
            UI_BU_7_DESC = "Crates in random encounters now have a chance to contain a stash of materials.";
            UI_BU_8_NAME = "COLLECTOR";
            UI_BU_8_DESC = "Materials and coins automatically get collected after 10 seconds.";
            UI_BU_9_NAME = "MATERIALS FOR SALE";
            UI_BU_9_DESC = "Shops now sell materials.";
            UI_BU_10_NAME = "SHOP";
            UI_BU_10_DESC = "Unlocks the ability to place a shop in your base.";
            UI_BU_11_NAME = "FOOD CRATE";
            UI_BU_11_DESC = "Unlocks the ability to place a food crate. Use it to heal yourself. Refills overtime.";
            UI_BU_12_NAME = "FASTER REPLENISH";
            UI_BU_12_DESC = "Food crates refill faster.";
            UI_BU_13_NAME = "TNT CRATE";
            UI_BU_13_DESC = "Unlocks the ability to place TNT Crates. Use to get Dynamite, or shoot to explode. Refills overtime.";
            UI_BU_14_NAME = "HEAL AURA";
            UI_BU_14_DESC = "Gives food crates a healing aura. Heals all player and surviors within the aura.";
            UI_BU_15_NAME = "ENFORCED\nTNT CRATE";
            UI_BU_15_DESC = "Unlocks the ability to place Enforced TNT Crates. These do not explode when shot.";
            UI_BU_16_NAME = "SURVIVORS";
            UI_BU_16_DESC = "Unlocks the ability to hire AI Survivors (2 max).";
            UI_BU_17_NAME = "HATS";
            UI_BU_17_DESC = "Unlocks the ability to buy hats/facewear for Survivors (purely cosmetic, no buffs).";
            UI_BU_18_NAME = "HEALTH UPGRADES";
            UI_BU_18_DESC = "Unlocks the ability to buy health and damage resistance upgrades for Survivors.";
            UI_BU_19_NAME = "MORE SURVIVORS";
            UI_BU_19_DESC = "Increases the max amount of AI Survivors you can hire by 2 (4 max).";
            UI_BU_20_NAME = "REVIVABLE SURVIVORS";
            UI_BU_20_DESC = "Unlocks the ability manually revive fallen Surivors.";
            UI_BU_21_NAME = "DUMMIES";
            UI_BU_21_DESC = "Unlocks the ability to place Dummies. Which attract the attention of nearby common enemies.";
            UI_BU_22_NAME = "EXPLOSIVE DUMMIES";
            UI_BU_22_DESC = "Unlocks the ability to strap dynamite to Dummies, causing them to explode on death.";
            UI_BU_23_NAME = "EXTRA SIDEARMS";
            UI_BU_23_DESC = "Unlocks the ability to buy different sidearms for Survivors.";
            // AutomateDuplicateLines turns this one template into four fields: "TIER 1 FIREARMS"
            // here, "TIER 2 FIREARMS" in UI_BU_25_NAME and a second value in UI_BU_26_NAME; the
            // descriptions follow the same way.
            UI_BU_24_NAME = "TIER ^ FIREARMS";
            UI_BU_24_DESC = "Unlocks the ability to buy tier ^ firearms for Survivors.";
            // Left empty so AutomateDuplicateLines fills these from UI_BU_24_NAME and
            // UI_BU_24_DESC.
            UI_BU_25_NAME = "";
            UI_BU_25_DESC = "";
            UI_BU_26_NAME = "";
            UI_BU_26_DESC = "";
            // Feeds four tiers: this field becomes "TIER 1\nMELEE" and UI_BU_28_NAME to
            // UI_BU_30_NAME become tiers 2, 3 and 4.
            UI_BU_27_NAME = "TIER ^\nMELEE";
            UI_BU_27_DESC = "Unlocks the ability to buy tier ^ melee weapons for Survivors.";
            UI_BU_28_NAME = "";
            UI_BU_28_DESC = "";
            UI_BU_29_NAME = "";
            UI_BU_29_DESC = "";
            UI_BU_30_NAME = "";
            UI_BU_30_DESC = "";
            UI_BU_31_NAME = "DAMAGE UPGRADES";
            UI_BU_31_DESC = "Unlocks the ability to buy projectile and melee damage upgrades for Survivors.";
            UI_BU_32_NAME = "FREE GEAR CHANGES";
            UI_BU_32_DESC = "Makes all gear and weapon changes for AI Survivors free.";

            // Survivor buffs
            UI_STATBUFF_SURVIVOR1_NAME = "Health";
            UI_STATBUFF_SURVIVOR1_DESC = "Increases Health by 1 Heart\n(up to a total of 10)";

            // A comma followed by one space is the separator RandomSuvivorName expects; it
            // collapses each ", " to "," before splitting.
            SURVIVOR_NAMES_MALE = "Rupert, Abraham, Alfred, Archie, Arnold, Bernard, Bob, Charley, Claude, Corey, Douglas, Edgar, Erin, Fredric, Fletcher, Frank, George, Grey, Harold, Henry, Jack, John, Louis, Luther, Martin, Oliver, Oscar, Watson, Ron, Arin, Barry, Brian, Dan, Jesse, Jirard, Jared, Ross, Tyler, Zeke, Adrian, Kyle";
        
            SURVIVOR_NAMES_FEMALE = "Lucy, Ada, Alice, Annie, Becky, Blanche, Catherine, Clementine, Crystal, Diane, Effie, Elizabeth, Emily, Hannah, Isabella, Jane, Josie, Krista, Lily, Mabel, Mary, Mikasa, Minori, Rosie, Sylvia, Victoria, Violet, Holly, Riko, Sasha, Suzy, Talia, Zoe";

            // Front-end prompts
            UI_FRONTEND_ACCEPT = "accept";
            UI_FRONTEND_BACK = "back";
        }

        /// <summary>
        /// Picks one name from the comma-separated list for the requested sex. Collapsing ", " to
        /// "," first means each name comes out without a leading space: "Lucy, Ada" becomes
        /// "Lucy,Ada" and splits into "Lucy" and "Ada". A separator of a comma alone also works,
        /// while a comma with two spaces leaves one space at the start of the next name.
        /// </summary>
        public static string RandomSuvivorName(bool female)
        {
            // Returned as "" when the guard below does not pass.
            string name = "";
            string[] names;

            if (female)
                names = SURVIVOR_NAMES_FEMALE.Replace(", ", ",").Split(',');
            else
                names = SURVIVOR_NAMES_MALE.Replace(", ", ",").Split(',');
            
            if (names != null && names.Length > 0)
                name = names[Utils.RandomInt(0, names.Length-1)];

            return name;
        }

        /// <summary>
        /// Applies a language file on top of the current texts: each "KEY: value // note" line sets
        /// the public static field named KEY, and AutomateDuplicateLines then fills the derived
        /// texts. Keys missing from the file keep the value they already had. Returns false,
        /// changing nothing, when the file does not exist.
        /// </summary>
        public static bool Load(string file, bool fullLocation = false)
        {
            // A bare name such as "french" becomes "languages/french.txt", resolved against the
            // process working directory; with fullLocation true the argument is used as a complete
            // path, which is how UpdateLanguageFiles calls it.
            if (!fullLocation)
                file = "languages/" + file + ".txt";
			if (!File.Exists(file))
				return false;

			// The using block closes the reader even when int.Parse or Substring throws partway
			// through the file.
			using (StreamReader textFile = File.OpenText(file))
			{
				string line = "";
				while ((line = textFile.ReadLine()) != null)
				{
					// Only the first colon splits key from value, so a value may contain colons:
					// "UI_PLAY: Play: now" sets UI_PLAY to "Play: now". Lines with no colon, such
					// as blank lines and the "// Section" headers Save writes, are skipped.
					int colonSeperator = line.IndexOf(':');
					if (colonSeperator == -1)
						continue;

                    // Single line comment separator
                    int commentSep = line.IndexOf("//");
                    if (commentSep == -1)
                        commentSep = line.Length;

                    string langVariable = line.Substring(0, colonSeperator).Trim();
					// The value runs from just after the colon to the comment or line end and is
					// trimmed: "UI_PLAY:  Play  // menu" gives "Play".
					string langString = line.Substring(colonSeperator + 1, commentSep - (colonSeperator + 1)).Trim();
                    // Turns the \ and n pair that Save writes back into a real newline.
                    if (langString.IndexOf("\\n") != -1)
						langString = langString.Replace("\\n", "\n");

					// The three int fields exist, so GetField needs no null check for them. Every
					// other key sets a string field, and the ?. makes a key with no matching
					// public field do nothing instead of throwing.
					if (langVariable == "FONT" ||
                        langVariable == "CHAR_WORD_WRAP" ||
                        langVariable == "FULL_WIDTH_NUMBERS")
						typeof(Language).GetField(langVariable).SetValue(null, int.Parse(langString));
					else
						typeof(Language).GetField(langVariable)?.SetValue(null, langString);					
				}
			}

			// Runs after the whole file is read so derived texts use this file's words, for
			// example the finder shop names built from the file's perk names.
			AutomateDuplicateLines();
            return true;
        }

        /// <summary>
        /// Replaces every ^ in str with number's text from number.ToString(), which follows the
        /// current culture: ("+^% Move Speed", 6) gives "+6% Move Speed", and 2.5f gives "2.5"
        /// under a culture whose decimal separator is a period.
        /// </summary>
        public static string InsertNumberString(string str, float number)
		{
			string numberStr = number.ToString();
			// In full-width mode numberStr is rebuilt one character at a time; only the ten digits
			// and the period have cases, so 6 is written as its full-width digit in "+６% Move
			// Speed".
			if (FULL_WIDTH_NUMBERS == 1)
			{
				string oldStr = numberStr;
				numberStr = "";
				for (int i = 0; i < oldStr.Length; i++)
				{
					switch (oldStr[i])
					{
						case '0': numberStr += "０"; break;
						case '1': numberStr += "１"; break;
						case '2': numberStr += "２"; break;
						case '3': numberStr += "３"; break;
						case '4': numberStr += "４"; break;
						case '5': numberStr += "５"; break;
						case '6': numberStr += "６"; break;
						case '7': numberStr += "７"; break;
						case '8': numberStr += "８"; break;
						case '9': numberStr += "９"; break;
						case '.': numberStr += "．"; break;
					}
				}
			}

			// A str with no ^ comes back unchanged, which lets AutomateDuplicateLines run again on
			// texts it has already filled.
			return str.Replace("^", numberStr);
		}

		/// <summary>
		/// Builds texts out of other texts once English defaults or a file are in place. Each step
		/// checks for an empty field or a remaining ^, so text a file already set is kept, and with
		/// the English defaults a second call changes nothing. Order matters wherever one ^
		/// template feeds two fields: the field that reuses the template is built first, before the
		/// template receives its own number and loses the ^.
		/// </summary>
		public static void AutomateDuplicateLines()
        {
			// Duplicate text
            UI_PERK_13_NAME = UI_PERK_11_NAME;
			// A translation can leave the barkeep line out and the priest's greeting is used for
			// both.
			if (DIALOG_BARKEEP == "")
				DIALOG_BARKEEP = DIALOG_PRIEST;
			// Joins with one space, so English gives "Bed (unlocked)"; a language needing another
			// word order can set the field itself.
			if (UI_SHOP_BED_UNLOCKED == "")
				UI_SHOP_BED_UNLOCKED = UI_SHOP_BED + " " + UI_SHOP_UNLOCKED;
            
            // Combined strings
            if (UI_SERVER_IN_BOSS_FIGHT.IndexOf("^") != -1)
                UI_SERVER_IN_BOSS_FIGHT = UI_SERVER_IN_BOSS_FIGHT.Replace("^", UI_SERVER_CANT_JOIN);
			
			// Difficulty string that combines two strings explaining diff changes
			if (UI_DIFF_HELP == "")
				UI_DIFF_HELP = UI_DIFF_0 + " = " + UI_DIFF_HELP_1 + UI_DIFF_HELP_3
                + "\n" + UI_DIFF_1 + " = " + UI_DIFF_HELP_1
				+ "\n" + UI_DIFF_3 + " = " + UI_DIFF_HELP_2;

			// Traced with English: UI_SHOP_ZOMBIE_SURF becomes "Zombie Surfing Finder",
			// UI_SHOP_DEFENCE "Gatling Gun Defence Finder", and each description reads "Greatly
			// increases the chance\nfor a Zombie Surfing\nmini-game to appear." with that perk's
			// name.
			if (UI_SHOP_ZOMBIE_SURF == "")
			{
				UI_SHOP_ZOMBIE_SURF = UI_SHOP_FINDER.Replace("^", UI_PERK_27_NAME);
				UI_SHOP_ZOMBIE_SURF_DESC = UI_SHOP_FINDER_DESC.Replace("^", UI_PERK_27_NAME);

				UI_SHOP_DEFENCE = UI_SHOP_FINDER.Replace("^", UI_PERK_28_NAME);
				UI_SHOP_DEFENCE_DESC = UI_SHOP_FINDER_DESC.Replace("^", UI_PERK_28_NAME);

				UI_SHOP_TREASURE = UI_SHOP_FINDER.Replace("^", UI_PERK_29_NAME);
				UI_SHOP_TREASURE_DESC = UI_SHOP_FINDER_DESC.Replace("^", UI_PERK_29_NAME);

				UI_SHOP_MAYHEM = UI_SHOP_FINDER.Replace("^", UI_PERK_30_NAME);
				UI_SHOP_MAYHEM_DESC = UI_SHOP_FINDER_DESC.Replace("^", UI_PERK_30_NAME);
			}

			// Simply change ^ character to the set number
			if (UI_HATBUFF_1 == "")
				UI_HATBUFF_1 = InsertNumberString(UI_BUFF_SHOTGUN_DAMAGE, 6);
			if (UI_HATBUFF_2 == "")
				UI_HATBUFF_2 = InsertNumberString(UI_BUFF_AUTO_DAMAGE, 8);

			if (UI_HATBUFF_4 == "")
				UI_HATBUFF_4 = InsertNumberString(UI_BUFF_MOVE_SPEED, 2);
			if (UI_HATBUFF_5 == "")
				UI_HATBUFF_5 = InsertNumberString(UI_BUFF_MOVE_SPEED, 6);

			if (UI_HATBUFF_12 == "")
				UI_HATBUFF_12 = InsertNumberString(UI_BUFF_MELEE_KNOCK, 50);

			// Runs before UI_HATBUFF_6 is numbered: if the two steps swapped, UI_HATBUFF_7 would
			// copy the finished "5%" text, which has no ^ left for the 2.
			if (UI_HATBUFF_7 == "")
				UI_HATBUFF_7 = InsertNumberString(UI_HATBUFF_6, 2);
			// Checked for a ^ rather than for "" because this field is a translated sentence with
			// a slot, not a blank to generate.
			if (UI_HATBUFF_6.IndexOf("^") != -1)
				UI_HATBUFF_6 = InsertNumberString(UI_HATBUFF_6, 5);
			if (UI_HATBUFF_14 == "")
				UI_HATBUFF_14 = InsertNumberString(UI_BUFF_PROJ_DAMAGE, 4);
			if (UI_HATBUFF_15 == "")
				UI_HATBUFF_15 = InsertNumberString(UI_BUFF_SIDEARM_DAMAGE, 10);
			if (UI_HATBUFF_16 == "")
				UI_HATBUFF_16 = InsertNumberString(UI_BUFF_PROJ_DAMAGE, 8);
			if (UI_HATBUFF_18 == "")
				UI_HATBUFF_18 = InsertNumberString(UI_BUFF_MELEE_DAMAGE, 20);
			if (UI_HATBUFF_19 == "")
				UI_HATBUFF_19 = InsertNumberString(UI_BUFF_DAMAGE_RESIST, 1);
			if (UI_HATBUFF_20 == "")
				UI_HATBUFF_20 = InsertNumberString(UI_BUFF_HEAL, 5);
			if (UI_HATBUFF_21 == "")
				UI_HATBUFF_21 = InsertNumberString(UI_BUFF_HEAL, 25);
			if (UI_HATBUFF_22 == "")
				UI_HATBUFF_22 = InsertNumberString(UI_BUFF_DAMAGE_RESIST, 8);
			if (UI_HATBUFF_23 == "")
				UI_HATBUFF_23 = InsertNumberString(UI_BUFF_DAMAGE, 4);
			// Two buff lines joined with a newline: "+10% Leap Distance\n+10% Evade Distance".
			if (UI_HATBUFF_24 == "")
				UI_HATBUFF_24 = InsertNumberString(UI_BUFF_LEAP_DIST, 10) + "\n"
				+ InsertNumberString(UI_BUFF_EVADE_DIST, 10);
			if (UI_HATBUFF_28 == "")
				UI_HATBUFF_28 = InsertNumberString(UI_BUFF_DAMAGE_RESIST, 10);
			if (UI_HATBUFF_29 == "")
				UI_HATBUFF_29 = InsertNumberString(UI_BUFF_DAMAGE, 8);
			// Three stacked lines: "+2% Move Speed\n+10% Leap Distance\n+10% Evade Distance";
			// UI_HATBUFF_32 below differs only in the 4% move speed.
			if (UI_HATBUFF_31 == "")
				UI_HATBUFF_31 = InsertNumberString(UI_BUFF_MOVE_SPEED, 2) + "\n"
				+ InsertNumberString(UI_BUFF_LEAP_DIST, 10) + "\n"
				+ InsertNumberString(UI_BUFF_EVADE_DIST, 10);
			if (UI_HATBUFF_32 == "")
				UI_HATBUFF_32 = InsertNumberString(UI_BUFF_MOVE_SPEED, 4) + "\n"
				+ InsertNumberString(UI_BUFF_LEAP_DIST, 10) + "\n"
				+ InsertNumberString(UI_BUFF_EVADE_DIST, 10);
			// Puts a finished buff line into the sentence's ^, giving "+10% Leap Distance\nTake
			// 40% less damage when\nleaping"; UI_HATBUFF_36 below does the same with "+5% Damage
			// resistance".
			if (UI_HATBUFF_30.IndexOf("^") != -1)
				UI_HATBUFF_30 = UI_HATBUFF_30.Replace("^", InsertNumberString(UI_BUFF_LEAP_DIST, 10));
			if (UI_HATBUFF_36.IndexOf("^") != -1)
				UI_HATBUFF_36 = UI_HATBUFF_36.Replace("^", InsertNumberString(UI_BUFF_DAMAGE_RESIST, 5));

            if (UI_FACEWEARBUFF_1 == "")
				UI_FACEWEARBUFF_1 = InsertNumberString(UI_BUFF_LEAP_DIST, 2.5f);
			if (UI_FACEWEARBUFF_2 == "")
				UI_FACEWEARBUFF_2 = InsertNumberString(UI_BUFF_LEAP_DIST, 5);
			if (UI_FACEWEARBUFF_3 == "")
				UI_FACEWEARBUFF_3 = InsertNumberString(UI_BUFF_MELEE_DAMAGE, 8);
			if (UI_FACEWEARBUFF_4 == "")
				UI_FACEWEARBUFF_4 = InsertNumberString(UI_BUFF_MELEE_DAMAGE, 25);
			if (UI_FACEWEARBUFF_7 == "")
				UI_FACEWEARBUFF_7 = InsertNumberString(UI_BUFF_SIDEARM_DAMAGE, 10);
			if (UI_FACEWEARBUFF_8 == "")
				UI_FACEWEARBUFF_8 = InsertNumberString(UI_BUFF_SIDEARM_DAMAGE, 30);
			if (UI_FACEWEARBUFF_10 == "")
				UI_FACEWEARBUFF_10 = InsertNumberString(UI_BUFF_DAMAGE_RESIST, 1);
			if (UI_FACEWEARBUFF_14 == "")
				UI_FACEWEARBUFF_14 = InsertNumberString(UI_BUFF_DAMAGE_RESIST, 4);
			if (UI_FACEWEARBUFF_15 == "")
				UI_FACEWEARBUFF_15 = InsertNumberString(UI_BUFF_MELEE_KNOCK, 60);
			// The knockdown text has no ^, so it is appended as is: "+60% Melee
			// Knockback\n+Knockdown chance".
			if (UI_FACEWEARBUFF_16 == "")
				UI_FACEWEARBUFF_16 = InsertNumberString(UI_BUFF_MELEE_KNOCK, 60)
				+ "\n" + UI_BUFF_MELEE_KNOCK_CHANCE;
            if (UI_FACEWEARBUFF_19 == "")
				UI_FACEWEARBUFF_19 = InsertNumberString(UI_BUFF_LEAP_DIST, 5) + "\n"
				+ InsertNumberString(UI_BUFF_EVADE_DIST, 5);
			if (UI_FACEWEARBUFF_23 == "")
				UI_FACEWEARBUFF_23 = InsertNumberString(UI_BUFF_DAMAGE, 2);
            if (UI_FACEWEARBUFF_27 == "")
				UI_FACEWEARBUFF_27 = InsertNumberString(UI_BUFF_MOVE_SPEED, 2) + "\n"
				+ InsertNumberString(UI_BUFF_LEAP_DIST, 10) + "\n"
				+ InsertNumberString(UI_BUFF_EVADE_DIST, 10);
			if (UI_FACEWEARBUFF_28 == "")
				UI_FACEWEARBUFF_28 = InsertNumberString(UI_BUFF_MOVE_SPEED, 4) + "\n"
				+ InsertNumberString(UI_BUFF_LEAP_DIST, 10) + "\n"
				+ InsertNumberString(UI_BUFF_EVADE_DIST, 10);
			// Gives "+5% Damage resistance\nImproves hand crossbow firerate" in English.
			if (UI_FACEWEARBUFF_21.IndexOf("^") != -1)
				UI_FACEWEARBUFF_21 = UI_FACEWEARBUFF_21.Replace("^", InsertNumberString(UI_BUFF_DAMAGE_RESIST, 5));
			// Both fields need their ^ here, since UI_FACEWEARBUFF_12 is used as a template with
			// 75: the result is "Take 75% less damage from\nfire and acid, 40% less\ndamage from
			// maggots". Only afterwards does UI_FACEWEARBUFF_12 take its own 40.
			if (UI_FACEWEARBUFF_13.IndexOf("^") != -1
                && UI_FACEWEARBUFF_12.IndexOf("^") != -1)
                UI_FACEWEARBUFF_13 = UI_FACEWEARBUFF_13.Replace("^", InsertNumberString(UI_FACEWEARBUFF_12, 75));
			// After the step above, so UI_FACEWEARBUFF_12 still has its ^ when used as a template
			// and ends as "Take 40% less damage from\nfire and acid".
			if (UI_FACEWEARBUFF_12.IndexOf("^") != -1)
				UI_FACEWEARBUFF_12 = InsertNumberString(UI_FACEWEARBUFF_12, 40);
			// Built before UI_FACEWEARBUFF_25 is numbered, giving "+50% chance of cutting off
			// zombie heads and limbs" while 25 goes on to "+25% ...".
			if (UI_FACEWEARBUFF_26 == "")
				UI_FACEWEARBUFF_26 = InsertNumberString(UI_FACEWEARBUFF_25, 50);
			if (UI_FACEWEARBUFF_25.IndexOf("^") != -1)
				UI_FACEWEARBUFF_25 = InsertNumberString(UI_FACEWEARBUFF_25, 25);
			
			// Traced: UI_HATBUFF_33 with 100 is "Automatically spend £100\nwhen you're about to
			// die to\nheal 2 hearts", and putting that in the ^ here adds " and get +50% Damage"
			// to its end; UI_HATBUFF_33 then takes 50.
			if (UI_HATBUFF_34.IndexOf("^") != -1) // Combined better together
				UI_HATBUFF_34 = UI_HATBUFF_34.Replace("^", InsertNumberString(UI_HATBUFF_33, 100));
			if (UI_HATBUFF_33.IndexOf("^") != -1) // Replace placeholder with number
				UI_HATBUFF_33 = InsertNumberString(UI_HATBUFF_33, 50);
			
			////////////////////////////
			
			if (UI_BU_24_NAME.IndexOf("^") > -1 && UI_BU_25_NAME == "") // Combined better together
			{
				// Runs only while UI_BU_24_NAME still has its ^ and UI_BU_25_NAME is empty, giving
				// "TIER 2 FIREARMS" and the matching description.
				UI_BU_25_NAME = InsertNumberString(UI_BU_24_NAME, 2);
				UI_BU_25_DESC = InsertNumberString(UI_BU_24_DESC, 2);
				UI_BU_26_NAME = InsertNumberString(UI_BU_24_NAME, 2.5f);
				UI_BU_26_DESC = InsertNumberString(UI_BU_24_DESC, 2.5f);
			}
			// Doesn't work if we just overwrite it afterwards, so must be done later
			UI_BU_24_NAME = InsertNumberString(UI_BU_24_NAME, 1);
			// Numbered after the two tiers above have read the ^ template; once it holds "TIER 1
			// FIREARMS" a later call finds no ^ and the gate above stays shut.
			UI_BU_24_DESC = InsertNumberString(UI_BU_24_DESC, 1);

			// Same pattern as the firearm tiers: the three melee tiers are taken from the ^
			// template before UI_BU_27 itself becomes tier 1.
			if (UI_BU_27_NAME.IndexOf("^") > -1 && UI_BU_28_NAME == "") // Combined better together
			{
				// Traced: "TIER ^\nMELEE" gives "TIER 2\nMELEE", "TIER 3\nMELEE" and "TIER
				// 4\nMELEE" for 28, 29 and 30.
				UI_BU_28_NAME = InsertNumberString(UI_BU_27_NAME, 2);
				UI_BU_28_DESC = InsertNumberString(UI_BU_27_DESC, 2);
				UI_BU_29_NAME = InsertNumberString(UI_BU_27_NAME, 3);
				UI_BU_29_DESC = InsertNumberString(UI_BU_27_DESC, 3);
				UI_BU_30_NAME = InsertNumberString(UI_BU_27_NAME, 4);
				UI_BU_30_DESC = InsertNumberString(UI_BU_27_DESC, 4);
			}
			// Doesn't work if we just overwrite it afterwards, so must be done later
			UI_BU_27_NAME = InsertNumberString(UI_BU_27_NAME, 1);
			// With no ^ left this call returns the text unchanged, so repeated runs keep "TIER
			// 1\nMELEE".
			UI_BU_27_DESC = InsertNumberString(UI_BU_27_DESC, 1);
		}

		/// <summary>
		/// Rewrites every .txt file in the languages folder under the application base directory so
		/// each one lists all current keys: a key the file lacks gets its English or derived text,
		/// and a line whose key has no field is not written back, since Save writes only from the
		/// fields. When the loop ends, the last file processed is the active language.
		/// </summary>
		public static void UpdateLanguageFiles()
		{
			// The folder is created when missing; a new folder holds no files, so the loop then
			// does nothing.
			string langFolder = AppDomain.CurrentDomain.BaseDirectory + "languages\\";
			if (!Directory.Exists(langFolder))
				Directory.CreateDirectory(langFolder);

			// Only *.txt files directly in the folder are visited, not those in subfolders.
			string[] languageFiles = Directory.GetFiles(langFolder, "*.txt");
			for (int i = 0; i < languageFiles.Length; i++)
			{
				// Each file starts from a fresh English set, and derived lines are filled after the
				// file is read. This keeps one language from carrying into the next, and any key
				// the file lacks keeps its default.
				Default();
				// Load returns false only when the file is no longer there; the derived texts are
				// then built from English alone and the English set is written to that path.
				if (!Load(languageFiles[i], true))
					AutomateDuplicateLines();
				Save(languageFiles[i]);
			}
		}

		/// <summary>
		/// Writes every public static field of Language to file as "NAME: value" lines that Load
		/// can read back, replacing the file's contents. Three fields that AutomateDuplicateLines
		/// always rebuilds are left out, and empty fields are skipped; every other field is
		/// written, including derived texts already filled in. A "// Section" header goes before
		/// some keys, a " // note" after others, and a blank line follows the names in emptySpace.
		/// </summary>
		static void Save(string file)
		{
			FileStream lang;
			// An existing file is first emptied and then reopened for writing, so no old text is
			// left past the end of shorter new content; a missing file is created.
			if (File.Exists(file))
			{
				File.WriteAllText(file, string.Empty);
				lang = File.Open(file, FileMode.Open, FileAccess.Write);
			}
			else
				lang = File.Create(file);

			// The writer takes over the stream, and sw.Close at the end flushes and closes both.
			StreamWriter sw = new StreamWriter(lang);

			// The section headers, notes and blank lines are looked up by field name, so each one
			// lands next to its own key whatever order reflection returns the fields in.
			FieldInfo[] langFields = typeof(Language).GetFields();
			// Lines with empty space after
			string[] emptySpace = { "CHAR_WORD_WRAP",
				"UI_OR",
				"UI_SERVER_DIFF_CHANGE",
				
				"UI_DIFF_HELP_3",
				"UI_HARDCORE_ELIG_WARN",
				
				"STATUS_LOCAL_COOP",
				"STATUS_9",
				
				"LEVEL_PUB",
				"AREA_4",
				"BOSS_7",
				
				"UI_HELP_BIG_PICTURE_CONTROLLER",
				"UI_HELP_BD_EDIT",
				
				"UI_PAUSE_QUIT",
				
				"UI_SET_SAVE_CHANGES",
				
				"UI_SET_GAME_SHOW_PING_HELP",
				"UI_SET_GAME_ADV_BULLET_CASINGS_HELP",
				
				"UI_SET_DISPLAY_GRAPHIC_PACK_HELP",
				
				"UI_SET_AUDIO_UI",
				
				"UI_SET_CONTROLS_BUILD_MODE",
				"UI_SET_CONTROLS_CURSOR_LOCK_HELP",
				
				"UI_REACHZONE",
				"UI_PERK_10_DESC",
				"UI_PERK_20_DESC", "UI_PERK_26_DESC",
				"UI_PERK_30_DESC","UI_STATBUFF_LOCKED",
				"UI_STATBUFF_6_DESC",
				
				"UI_WEAPON_PRIMARY_10",
				"UI_WEAPON_SIDEARM_5",
				"UI_WEAPON_MELEE_13", "UI_WEAPON_MELEE_DESC",
				
				"UI_HAT_36",
				
				"UI_FACEWEAR_31",
				
				"UI_BUFF", "UI_BUFF_DAMAGE_RESIST",
				
				"UI_HATBUFF_36",

				"UI_FACEWEARBUFF_31",
				
				"DIALOG_TRAVELLINGMERCHANT", "UI_SHOP_MATERIALS_DESC",

				"UI_KILLS",

				"DIALOG_LUMBERJACK_SAVE3",
				"DIALOG_LUMBERJACK_MAP3",
				"DIALOG_BRIDGE_SIGN2",
				"DIALOG_FINALBOSS_NAME",
				
				"UI_BU_1_DESC",
				"UI_BU_5_DESC",
				"UI_BU_10_DESC",
				"UI_BU_15_DESC",
				"UI_BU_16_DESC",
				"UI_BU_22_DESC",
				"UI_BU_26_DESC",
				"UI_BU_32_DESC",
				
				"UI_STATBUFF_SURVIVOR1_DESC"

			};

			for (int i = 0; i < langFields.Length; i++)
			{// Don't save redundant text variables (they are combos of two other strings)
				// UI_PERK_13_NAME is copied from UI_PERK_11_NAME, and UI_DIFF_HELP and
				// UI_SHOP_BED_UNLOCKED are built while empty, so each Load recreates all three
				// from the current words.
				if (langFields[i].Name == "UI_PERK_13_NAME"
					|| langFields[i].Name == "UI_DIFF_HELP"
					|| langFields[i].Name == "UI_SHOP_BED_UNLOCKED")
				{
					continue;
				}

				// A name can set a section header or a same-line note, not both, because each case
				// sets one of them and breaks.
				string stateName = "";
				string commentText = "";
				switch (langFields[i].Name)
				{
				case "UI_JOINING_GAME":
					stateName = "Online Stuff"; break;
				case "UI_DIFF_0":
					stateName = "Difficulty Info"; break;
				case "RANK":
					stateName = "State Info"; break;
				case "UI_TUT_EVADE": stateName = "Tutorials"; break;
				case "UI_PAUSE_RESUME": stateName = "Pause"; break;
				
				case "UI_SET":
					stateName = "Settings"; break;
				case "UI_PERK_REQ1":
					stateName = "Perk Shop"; break;
				case "UI_STATBUFF":
					stateName = "Stat Buffs"; break;
				case "UI_WEAPON_PRIMARY_1":
					stateName = "Weapons";
					break;
				case "UI_HAT_1":
					stateName = "Hats"; break;
				case "UI_HATBUFF":
					stateName = "Hat Buffs"; break;
				case "DIALOG_PRIEST":
					stateName = "Hub Shop"; break;
				case "UI_MINIGAME_TREASAURE":
					stateName = "Mini-Game Info"; break;
				case "DIALOG_LUMBERJACK_SAVE1":
					stateName = "Misc Dialog"; break;
				case "UI_BU_1_NAME":
					stateName = "Build Upgrades"; break;
				case "SURVIVOR_NAMES_MALE":
					stateName = "Random Names used for AI Survivors"; break;

				case "UI_PLAYER_NO": commentText = "^ = player number"; break;
				case "UI_DELETE_CHAR": commentText = "^ = character name"; break;
				case "UI_DEAD_RESPAWN": commentText = "[button] to respawn"; break;
				case "UI_GAMEPAD": commentText = "^ = gamepad number"; break;
				case "UI_LIST_ITEM_SEPARATOR": commentText = "Used when listing items, quotation marks used to allow spaces"; break;
				case "UI_OR": commentText = "Used at the end of a list / when listing two items"; break;
				case "UI_TUT_WEP_SWAP": commentText = "toggle between primary and secondary weapon"; break;
				case "UI_SET_AUDIO_UI": commentText = "user interface"; break;
				case "DIALOG_FINALBOSS_NAME": commentText = "^ = name"; break;
				}
				// Change same line note text so it doesn't look awkward a little bit when loaded in-game
				if (stateName != "")
					sw.Write("// " + stateName + Environment.NewLine);
				// The note goes after " // ", which Load cuts off as a comment, so it never
				// becomes part of the value.
				if (commentText != "")
					commentText = " // " + commentText;

				// Convert new lines to \n
				string langString = langFields[i].GetValue(null).ToString().Replace("\n", "\\n");
				// A value with leading or trailing whitespace is wrapped in quotation marks so the
				// spaces stay visible; UI_OR is written as " or " inside quotation marks.
				if (langString != langString.Trim())
					langString = "\"" + langString + "\"";
				// The check runs after quoting, so a value made only of spaces becomes a quoted
				// string and is still written; only truly empty fields, such as UI_PERK_REQ4 in
				// English, are left out.
				if (langString == "") // Skip empty ones
					continue;

				// For example this writes "UI_PLAYER_NO: Player ^ // ^ = player number".
				sw.Write(langFields[i].Name + ": "+ langString + commentText + Environment.NewLine);
				// Add empty space if needed
				if (emptySpace.Contains(langFields[i].Name))
					sw.Write(Environment.NewLine);
			}

			// Closing the writer flushes the buffered text to the file; without it the last lines
			// could stay unwritten.
			sw.Close();
        }
    }
}
