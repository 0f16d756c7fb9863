/*
 * Runs the credits screen layered over the main menu. SetupGraphics builds the faded-out backdrop,
 * the close button and an empty layer, and Open then fills that layer with credit sprites, link
 * buttons and a translator list read from the languages folder. Open must run after SetupGraphics,
 * since it uses Button_Credits and MainLayer. Each credit item keeps a start Y, a target Y and a
 * 0-to-1 progress that Update eases between, and Close only moves the targets off screen. Once the
 * top item has left, Update drops the layers, which lets Open run again, while input is handed
 * between MainMenu and this screen by toggling their ComponentsEnabled.
 */
using System;
using TALBETRA;
using TALBETRA.Display;
using SFML.System;
using SFML.Graphics;
using System.IO;
using TALBETRA.UI.Components;
using System.Diagnostics;
using Steamworks;
using TALBETRA.Network;

namespace TALBETRA.UI
{
    class Credits : UserInterface
    {
        /// <summary>
        /// Owning menu; its ComponentsEnabled is switched off while the credits are open and back
        /// on when they close.
        /// </summary>
        MainMenu MainMenu;

        AnimatedSprite Back;
        /// <summary>
        /// Current backdrop opacity from 0 to 255, moved toward BackTargetAlpha in Update and
        /// applied to Button_Credits as well; Close refuses to run while it is below 200.
        /// </summary>
        float BackAlpha = 0;
        float BackTargetAlpha = 0;

        Button Button_Credits;

        DisplayObject MainLayer;
        /// <summary>
        /// Parent of the credit sprites and link buttons; it is non-null from Open until the
        /// slide-out finishes, so Open uses it as a guard and Update uses it to decide whether to
        /// animate.
        /// </summary>
        DisplayObject Text;

        AnimatedSprite CreatedBy;
        Button Belronix1;
        AnimatedSprite ArtBy;
        AnimatedSprite OriginallyBy;
        Button Ixrolia;
        AnimatedSprite ContinuedBy;
        Button Belronix2;
        AnimatedSprite MusicBy;
        Button Seldenor;

        DisplayObject TranslationText;
        TextOutlined Translations;

        /// <summary>
        /// Per-item animation state: each item moves from its start to its target (Y for the
        /// credits, X for the translation list) as its progress goes from 0 to 1; Close shifts only
        /// the Y targets.
        /// </summary>
        float CreatedByTargetY, Belronix1TargetY, ArtByTargetY, OriginallyByTargetY, IxroliaTargetY, ContinuedByTargetY, Belronix2TargetY, MusicByTargetY, SeldenorTargetY, TranslationsTargetX;
        float CreatedByStartY, Belronix1StartY, ArtByStartY, OriginallyByStartY, IxroliaStartY, ContinuedByStartY, Belronix2StartY, MusicByStartY, SeldenorStartY, TranslationsStartX;
        float CreatedByProgress = 0, Belronix1Progress = 0, ArtByProgress = 0, OriginallyByProgress = 0, IxroliaProgress = 0, ContinuedByProgress = 0, Belronix2Progress = 0, MusicByProgress = 0, SeldenorProgress = 0, TranslationsProgress = 0;


        //BUTTONS
        const int CLOSE = 0;
        /// <summary>
        /// Both credit buttons for this name share this id, so either one opens the same link.
        /// </summary>
        const int BELRONIX = 1;
        const int IXROLIA = 2;
        const int SELDENOR = 3;


        /// <summary>
        /// Starts inactive: ESC closes through the base class, and components stay disabled until
        /// Open.
        /// </summary>
        public Credits(MainMenu mainMenu) : base(mainMenu.Game)
        {
            MainMenu = mainMenu;
            CloseOnEsc = true;
            ComponentsEnabled = false;
        }

        public override void SetupGraphics(bool recreated)
        {
            // On a rebuild the old children are cleared first so the backdrop and button are not
            // added twice.
            if (recreated) Clear(false);

            Back = Graphics.GetAnimatedSprite(Game, "gui/menu/main/main.xml");
            // Centres the backdrop horizontally when the window is wider than the base resolution,
            // otherwise aligns its right edge with the window's; a 1920-wide window over a 1280
            // base gives X = 320, a 1024-wide one gives X = -256. Y sits one base height above the
            // top.
            Back.Position = new Vector2f((Game.Size.X > Game.BaseResolution.X) ? ((float)Game.Size.X - (float)Game.BaseResolution.X) / 2 : (float)Game.Size.X - (float)Game.BaseResolution.X, -(int)Game.BaseResolution.Y);
            // The shadow node is stretched by the window-to-base width ratio and shifted by
            // -Back.X so it starts at the window's left edge wherever the backdrop is placed.
            Back.GetNode("shadow").ScaleX = (float)Game.Size.X / Game.BaseResolution.X;
            Back.GetNode("shadow").X = -Back.X;
            // Only the backdrop art is reused; the character and smoke nodes are hidden.
            Back.GetNode("character").Hide();
            Back.GetNode("smoke").Hide();
            Back.SetAlpha(0);
            AddChild(Back);

            // The CLOSE id routes clicks on this button to Close through OnFunction.
            Button_Credits = AddTextButton(Language.UI_CREDITS, 40, CLOSE);
            (Button_Credits as TextButton).TextDefaultColor = new Color(252, 201, 27);
            (Button_Credits as TextButton).Text.OutlineColour = new Color(28, 20, 0);
            (Button_Credits as TextButton).TextHoverColor = new Color(254, 239, 186);
            // Anchors the button 25 pixels in from the right edge of UIBounds and 8 up from the
            // window bottom, offset by half its hit rect.
            Button_Credits.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - Button_Credits.HitRect.Width / 2 - 25, Game.Size.Y - Button_Credits.HitRect.Height / 2 - 8);
            // Starts invisible; Update fades it together with the backdrop.
            Button_Credits.SetAlpha(0);

            MainLayer = new DisplayObject();
            AddChild(MainLayer);

            // When the UI area is letterboxed, a black bar covers the strip left of UIBounds; it
            // is added after MainLayer, where the translation list starts before sliding in.
            if (Game.UIBounds.Left > 0)
            {
                RectangleShape rect = new RectangleShape(new Vector2f(Game.UIBounds.Left, Game.Size.Y));
                rect.FillColor = Color.Black;
                AddChild(rect);
            }
        }

        public void Open()
        {
            // Ignores repeat calls while earlier credits are still on screen or sliding out.
            if (Text != null) return;
            BackTargetAlpha = 255;
            // Hands input from the main menu to this screen; Close reverses both flags.
            MainMenu.ComponentsEnabled = false;
            ComponentsEnabled = true;
            Button_Credits.Select(-1);

            Text = new DisplayObject();

            CreatedBy = Graphics.GetAnimatedSprite(Game, "gui/menu/credits/createdBy.xml");
            Text.AddChild(CreatedBy);

            // Passing Text as the parent puts the link buttons in the same layer as the plain
            // sprites.
            Belronix1 = AddButton("gui/menu/credits/belronix.xml", BELRONIX, Text);

            ArtBy = Graphics.GetAnimatedSprite(Game, "gui/menu/credits/artBy.xml");
            Text.AddChild(ArtBy);

            OriginallyBy = Graphics.GetAnimatedSprite(Game, "gui/menu/credits/orginallyBy.xml");
            Text.AddChild(OriginallyBy);

            Ixrolia = AddButton("gui/menu/credits/ixrolia.xml", IXROLIA, Text);

            ContinuedBy = Graphics.GetAnimatedSprite(Game, "gui/menu/credits/continuedBy.xml");
            Text.AddChild(ContinuedBy);

            Belronix2 = AddButton("gui/menu/credits/belronix.xml", BELRONIX, Text);

            MusicBy = Graphics.GetAnimatedSprite(Game, "gui/menu/credits/musicBy.xml");
            Text.AddChild(MusicBy);

            Seldenor = AddButton("gui/menu/credits/seldenor.xml", SELDENOR, Text);

            // Every item shares one X at mid-window; only their Y values animate.
            Text.X = Game.Size.X / 2;
            MainLayer.AddChild(Text);

            // Final on-screen Y for each item, top to bottom.
            CreatedByTargetY = 140;
            Belronix1TargetY = 216;
            ArtByTargetY = 448;
            OriginallyByTargetY = 522;
            IxroliaTargetY = 582;
            ContinuedByTargetY = 652;
            Belronix2TargetY = 705;
            MusicByTargetY = 878;
            SeldenorTargetY = 955;

            // Each item starts exactly one window height above its target, so the whole column
            // drops in; for a 1080-high window CreatedBy starts at 140 - 1080 = -940.
            CreatedBy.Y = CreatedByTargetY - Game.Size.Y;
            Belronix1.Y = Belronix1TargetY - Game.Size.Y;
            ArtBy.Y = ArtByTargetY - Game.Size.Y;
            OriginallyBy.Y = OriginallyByTargetY - Game.Size.Y;
            Ixrolia.Y = IxroliaTargetY - Game.Size.Y;
            ContinuedBy.Y = ContinuedByTargetY - Game.Size.Y;
            Belronix2.Y = Belronix2TargetY - Game.Size.Y;
            MusicBy.Y = MusicByTargetY - Game.Size.Y;
            Seldenor.Y = SeldenorTargetY - Game.Size.Y;

            // Start positions are recorded so the easing always runs from a fixed origin instead
            // of from the current position.
            CreatedByStartY = CreatedBy.Y;
            Belronix1StartY = Belronix1.Y;
            ArtByStartY = ArtBy.Y;
            OriginallyByStartY = OriginallyBy.Y;
            IxroliaStartY = Ixrolia.Y;
            ContinuedByStartY = ContinuedBy.Y;
            Belronix2StartY = Belronix2.Y;
            MusicByStartY = MusicBy.Y;
            SeldenorStartY = Seldenor.Y;

            // Progress is reset because these fields keep their values from the previous opening.
            CreatedByProgress = 0;
            Belronix1Progress = 0;
            ArtByProgress = 0;
            OriginallyByProgress = 0;
            IxroliaProgress = 0;
            ContinuedByProgress = 0;
            Belronix2Progress = 0;
            MusicByProgress = 0;
            SeldenorProgress = 0;


            //TRANSLATIONS
            TranslationText = new DisplayObject();

            // Header of the translator list, centred on X = 160 within the list.
            Translations = new TextOutlined("translations", Fonts.ComicBook, 34, 4, new Vector2f(0, 3));
            Translations.Color = new Color(252, 201, 27);
            Translations.OutlineColour = new Color(10, 10, 10);
            Translations.Position = new Vector2f(160 - Translations.GetLocalBounds().Width / 2, 0);
            TranslationText.AddChild(Translations);

            // Reads every .txt file in the languages folder relative to the working directory;
            // each file naming both a language and a translator adds one row.
            var files = Directory.GetFiles("languages", "*.txt");
            int line = 0;
            for(int i = 0; i < files.Length; i++)
            {
                // Both stay empty unless matching lines are found; a later matching line
                // overwrites an earlier one.
                string lanugage = "", translator = "";

                using (StreamReader sr = File.OpenText(files[i]))
                {
                    string s = "";
                    while ((s = sr.ReadLine()) != null)
                    {
                        // Takes the trimmed text after the first colon; a matching line without a
                        // colon yields the whole trimmed line, because IndexOf returns -1 and
                        // Substring starts at 0.
                        if (s.IndexOf("LANGUAGE_NAME") != -1) lanugage = s.Substring(s.IndexOf(':') + 1).Trim();
                        else if (s.IndexOf("TRANSLATION_BY") != -1) translator = s.Substring(s.IndexOf(':') + 1).Trim();
                    }
                    // Files missing either field are skipped without using a row, so the rows stay
                    // contiguous.
                    if (lanugage == "" || translator == "") continue;

                    TextOutlined name = new TextOutlined(lanugage, Fonts.ToonBrivolin, 30, 3, new Vector2f(0, 3));
                    TranslationText.AddChild(name);
                    // Language names are right-aligned to X = 130 and translators left-aligned at
                    // X = 160, 35 pixels per row; row 2 puts the name at Y = 100 and the
                    // translator at Y = 105.
                    name.Position = new Vector2f(130 - name.GetLocalBounds().Width, 30 + 35 * line);

                    TextOutlined by = new TextOutlined(translator, Fonts.ToonBrivolin, 30, 3, new Vector2f(0, 3));
                    TranslationText.AddChild(by);
                    by.Position = new Vector2f(160, 35 + 35 * line);

                    line++;
                }
            }
            // The list starts 500 pixels left of UIBounds and ends 10 pixels inside it, a
            // 510-pixel slide.
            TranslationText.Position = new Vector2f(Game.UIBounds.Left - 500, 15);
            MainLayer.AddChild(TranslationText);
            TranslationsTargetX = Game.UIBounds.Left + 10;
            TranslationsStartX = TranslationText.X;
            TranslationsProgress = 0;
        }

        public override void Close(bool esc = false)
        {
            // Closing is ignored until the backdrop has faded in to at least 200, so an ESC or
            // click right after Open does nothing.
            if (BackAlpha < 200) return;

            base.Close(esc);
            // Fading the backdrop out and pushing each credit target down by the window width
            // makes Update slide the column off the bottom; the translation target is left as it
            // is.
            BackTargetAlpha = 0;
            MainMenu.ComponentsEnabled = true;
            ComponentsEnabled = false;
            CreatedByTargetY += Game.Size.X;
            Belronix1TargetY += Game.Size.X;
            ArtByTargetY += Game.Size.X;
            OriginallyByTargetY += Game.Size.X;
            IxroliaTargetY += Game.Size.X;
            ContinuedByTargetY += Game.Size.X;
            Belronix2TargetY += Game.Size.X;
            MusicByTargetY += Game.Size.X;
            SeldenorTargetY += Game.Size.X;

            MainMenu.Button_Credits.Select(-1);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // The fade runs at a rate of 8*dt, and the byte cast truncates, so full opacity shows
            // only once BackAlpha reaches 255.
            if (BackAlpha != BackTargetAlpha)
            {
                BackAlpha = Utils.LinearInterpolate(BackAlpha, BackTargetAlpha, 8 * dt, true, 1f);
                Back.SetAlpha((byte)BackAlpha);
                Button_Credits.SetAlpha((byte)BackAlpha);
            }

            // Nothing else animates before Open or after the slide-out has removed the layers.
            if (Text == null) return;

            //LERPING
            if (CreatedBy.Y != CreatedByTargetY)
            {
                // Each item moves its own progress toward 1 and maps it through cosine easing
                // between start and target; the rate factor rises down the list from 2 to 3.7,
                // giving lower items the larger per-second step.
                CreatedByProgress = Utils.LinearInterpolate(CreatedByProgress, 1, 2 * dt, true, 0.0005f);
                CreatedBy.Y = Utils.CosineInterpolate(CreatedByStartY, CreatedByTargetY, CreatedByProgress);
            }
            if (Belronix1.Y != Belronix1TargetY)
            {
                Belronix1Progress = Utils.LinearInterpolate(Belronix1Progress, 1, 2.2f * dt, true, 0.0005f);
                Belronix1.Y = Utils.CosineInterpolate(Belronix1StartY, Belronix1TargetY, Belronix1Progress);
            }
            if (ArtBy.Y != ArtByTargetY)
            {
                ArtByProgress = Utils.LinearInterpolate(ArtByProgress, 1, 2.5f * dt, true, 0.0005f);
                ArtBy.Y = Utils.CosineInterpolate(ArtByStartY, ArtByTargetY, ArtByProgress);
            }
            if (OriginallyBy.Y != OriginallyByTargetY)
            {
                OriginallyByProgress = Utils.LinearInterpolate(OriginallyByProgress, 1, 2.7f * dt, true, 0.0005f);
                OriginallyBy.Y = Utils.CosineInterpolate(OriginallyByStartY, OriginallyByTargetY, OriginallyByProgress);
            }
            if (Ixrolia.Y != IxroliaTargetY)
            {
                IxroliaProgress = Utils.LinearInterpolate(IxroliaProgress, 1, 2.9f * dt, true, 0.0005f);
                Ixrolia.Y = Utils.CosineInterpolate(IxroliaStartY, IxroliaTargetY, IxroliaProgress);
            }
            if (ContinuedBy.Y != ContinuedByTargetY)
            {
                ContinuedByProgress = Utils.LinearInterpolate(ContinuedByProgress, 1, 3.1f * dt, true, 0.0005f);
                ContinuedBy.Y = Utils.CosineInterpolate(ContinuedByStartY, ContinuedByTargetY, ContinuedByProgress);
            }
            if (Belronix2.Y != Belronix2TargetY)
            {
                Belronix2Progress = Utils.LinearInterpolate(Belronix2Progress, 1, 3.3f * dt, true, 0.0005f);
                Belronix2.Y = Utils.CosineInterpolate(Belronix2StartY, Belronix2TargetY, Belronix2Progress);
            }
            if (MusicBy.Y != MusicByTargetY)
            {
                MusicByProgress = Utils.LinearInterpolate(MusicByProgress, 1, 3.5f * dt, true, 0.0005f);
                MusicBy.Y = Utils.CosineInterpolate(MusicByStartY, MusicByTargetY, MusicByProgress);
            }
            if (Seldenor.Y != SeldenorTargetY)
            {
                SeldenorProgress = Utils.LinearInterpolate(SeldenorProgress, 1, 3.7f * dt, true, 0.0005f);
                Seldenor.Y = Utils.CosineInterpolate(SeldenorStartY, SeldenorTargetY, SeldenorProgress);
            }

            // The translation list slides horizontally with the same easing at rate 3.
            if (TranslationText.X != TranslationsTargetX)
            {
                TranslationsProgress = Utils.LinearInterpolate(TranslationsProgress, 1, 3 * dt, true, 0.0005f);
                TranslationText.X = Utils.CosineInterpolate(TranslationsStartX, TranslationsTargetX, TranslationsProgress);
            }

            // Once the top item is more than 100 pixels below the window, both layers are detached
            // and nulled, which stops the animation and lets Open run again; CreatedBy is tested
            // because it has the smallest target Y.
            if (CreatedBy.Y > Game.Size.Y + 100)
            {
                MainLayer.RemoveChild(Text);
                Text = null;

                MainLayer.RemoveChild(TranslationText);
                TranslationText = null;
            }
        }

        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            // The base handler runs first for every id.
            base.OnFunction(id, joystickID, args);
            int stat;

            switch (id)
            {
                case CLOSE:
                    Close();
                    break;

                case BELRONIX:
                    // Opens the link with the system's default handler; if that throws, it starts
                    // IExplore.exe with the same address instead.
                    try { Process.Start(new ProcessStartInfo("http://creator.example/game")); }
                    catch (Exception)
                    {
                        Process.Start("IExplore.exe", "http://creator.example/game");
                    }
                    // The Steam stat counting clicks on this link rises by one only when
                    // Steamworks is enabled and its current value could be read.
                    if (Game.SteamworksEnabled && SteamUserStats.GetStat("link_credits_belronix", out stat))
                        SteamUserStats.SetStat("link_credits_belronix", stat + 1);
                    break;
                // Same pattern as above, with this button's own link and stat.
                case IXROLIA:
                    try { Process.Start(new ProcessStartInfo("http://artist.example/games/")); }
                    catch (Exception)
                    {
                        Process.Start("IExplore.exe", "http://artist.example/games/");
                    }
                    if (Game.SteamworksEnabled && SteamUserStats.GetStat("link_credits_ixrolia", out stat))
                        SteamUserStats.SetStat("link_credits_ixrolia", stat + 1);
                    break;
                case SELDENOR:
                    try { Process.Start(new ProcessStartInfo("http://composer.example/music")); }
                    catch (Exception)
                    {
                        Process.Start("IExplore.exe", "http://composer.example/music");
                    }
                    if (Game.SteamworksEnabled && SteamUserStats.GetStat("link_credits_seldenor", out stat))
                        SteamUserStats.SetStat("link_credits_seldenor", stat + 1);
                    break;

            }
        }
    }
}
