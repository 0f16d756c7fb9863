/*
 * Builds and animates a horizontal strip of scaled-down character cards that one player scrolls
 * through to pick a save, with a row of small dots underneath marking each card. SetupGraphics
 * creates one card per save (at most 16), plus a blank new-character card while fewer than 16
 * saves exist. Cards already chosen by other players in the MainMenu are disabled and dimmed.
 * UpdateCards either rebuilds the strip or refreshes it in place when saves or selections change.
 * Update slides the card layer toward CardLayerTargetX, which SlideTo sets.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.UI.Components;
using Joystick = SFML.Window.Joystick;

namespace TALBETRA.UI
{
    internal class SelectionIndicator : RectangleShape
    {
        /// <summary>
        /// Alpha and Colour are kept as floats so they can ease gradually, and are cast to byte
        /// only when FillColor is rebuilt.
        /// </summary>
        public float Alpha = 100;
        public float TargetAlpha = 100;
        public float Colour = 255;
        public float TargetColour = 255;

        public SelectionIndicator(Vector2f size) : base(size)
        {
            FillColor = new Color((byte)Colour, (byte)Colour, (byte)Colour, (byte)Alpha);
        }

        public void Update(float dt)
        {
            // FillColor is rebuilt only while a value is still moving toward its target, so a
            // settled dot does no work per frame.
            if (Alpha != TargetAlpha || Colour != TargetColour)
            {
                Alpha = Utils.LinearInterpolate(Alpha, TargetAlpha, 30 * dt, true, 0.1f, true);
                Colour = Utils.LinearInterpolate(Colour, TargetColour, 30 * dt, true, 0.1f, true);
                FillColor = new Color((byte)Colour, (byte)Colour, (byte)Colour, (byte)Alpha);
            }
        }

        public void Select()
        {
            TargetAlpha = 230;
        }

        public void Unselect()
        {
            TargetAlpha = 100;
        }

        public void SetEnabled(bool enabled)
        {
            // A disabled card's dot becomes grey (90) rather than white (255), while its alpha is
            // still controlled separately by Select and Unselect.
            TargetColour = enabled ? 255 : 90;
        }

    }

    internal class CharacterCardSelector : UserInterface
    {
        public CharacterCard Card;

        public List<CharacterCard> Cards;
        private DisplayObject CardLayer;
        private DisplayObject IndicatorLayer;
        private List<SelectionIndicator> Indicators;

        private bool Initialised = false;

        public CharacterCardSelector(Game Game, CharacterCard card, int playerNo = 0) : base(Game)
        {
            Card = card;
            Parent = card;
            MainPlayerNo = playerNo;
            MainPlayerJoystickID = GetJoystickID(playerNo);

            // SetupGraphics returns early until this flag is true, so any call to it before Card
            // and the player fields are assigned does nothing.
            Initialised = true;
            SetupGraphics(false);
        }

        public override void Init()
        {
            base.Init();
            // Only player 0 listens to the mouse wheel, and the handler is reattached in
            // OnNewWindow when the window is replaced.
            if (MainPlayerNo == 0) Game.Window.MouseWheelScrolled += OnMouseWheelScrolled;
        }

        public override void Deinit()
        {
            base.Deinit();
            if (MainPlayerNo == 0) Game.Window.MouseWheelScrolled -= OnMouseWheelScrolled;
        }

        protected override void OnNewWindow(object sender, EventArgs e)
        {
            base.OnNewWindow(sender, e);
            if (MainPlayerNo == 0) Game.Window.MouseWheelScrolled += OnMouseWheelScrolled;
        }

        public override void SetupGraphics(bool recreated)
        {
            if (!Initialised)
                return;

            base.SetupGraphics(recreated);
            if (recreated) Clear(false);

            Cards = new List<CharacterCard>();
            CardLayer = new DisplayObject();

            Indicators = new List<SelectionIndicator>();
            IndicatorLayer = new DisplayObject();

            // With 3 saves, max is 4: cards 0 to 2 hold saves and card 3 gets null save data as a
            // new-character slot. With 16 or more saves, only the first 16 are shown and there is
            // no blank card.
            int max = Game.Save.Saves.Count >= 16 ? 16 : Game.Save.Saves.Count + 1;
            for (int i = 0; i < max; i++)
            {
                CharacterCard card = new CharacterCard(this, i, i >= Game.Save.Saves.Count ? null : Game.Save.Saves[i], CharacterCard.CharacterCardState.NewCharacter);
                card.MouseEnabled = false;
                // A save that another player's card already holds is disabled here. The first card
                // that is not disabled becomes SelectionDefault.
                if (((MainMenu)Card.UI).SelectedCharacterCards.Exists(c => c.SaveData != null && c.SaveData.ID == i))
                {
                    card.Enabled = false;
                    card.DimAlphaTarget = 160;
                }
                else if (SelectionDefault == null) SelectionDefault = card;
                card.Back.OutlineColor = Entities.Player.GetColor(MainPlayerNo + 1);
                // Linking each card to its neighbour lets left and right movement step along the
                // strip.
                if (i > 0)
                {
                    card.ComponentLeft = Cards[i - 1];
                    Cards[i - 1].ComponentRight = card;
                }
                card.SetScale(0.8f);
                card.Origin = new Vector2f(card.Back.Size.X / 2, card.Back.Size.Y / 2);
                // Cards are spaced (width + 78) * ScaleX apart, and card 0 is offset by one full
                // card width.
                card.Position = new Vector2f((card.Back.Size.X + 78) * i * card.ScaleX + card.Back.Size.X, card.Origin.Y);
                card.PositionDest = card.Position;
                card.ScaleDest = card.ScaleX;
                CardLayer.AddChild(card);
                Cards.Add(card);

                var dot = new SelectionIndicator(new Vector2f(1, 6));
                // Dots are one unit wide and placed every two units, which leaves a one-unit gap
                // between them.
                dot.Position = new Vector2f(2 * i, 0);
                Indicators.Add(dot);
                IndicatorLayer.AddChild(dot);
                card.RelativeIndicator = dot;
                dot.SetEnabled(card.Enabled);
            }

            AddChild(CardLayer);

            // This is integer division, so the row of max*2-1 units is stretched to roughly 288
            // wide. For example, with max 4 the scale is 288/7 = 41.
            IndicatorLayer.ScaleX = 288 / (max * 2 - 1);
            IndicatorLayer.Position = new Vector2f(36, 565);
            AddChild(IndicatorLayer);

            SelectionDefault.Select(MainPlayerJoystickID);

            TextOutlined joinText = new TextOutlined(Language.UI_SELECTCHAR, Fonts.Default, 32, 2f, new Vector2f(0, 2));
            joinText.Color = Entities.Player.GetColor(MainPlayerNo + 1);
            // The title is centred within a width of 360.
            joinText.Position = new Vector2f((360 - joinText.GetLocalBounds().Width) / 2, 4);
            AddChild(joinText);
        }

        public void UpdateCards(bool newCharacter = false)
        {
            SelectionDefault = null;
            int max = Game.Save.Saves.Count >= 16 ? 16 : Game.Save.Saves.Count + 1;
            // A rebuild happens when a new save still needs an extra blank card, or when there are
            // more cards than saves + 1, meaning a save was removed. The selected index is kept
            // and clamped to the new card count.
            if ((newCharacter && max > Game.Save.Saves.Count) || Cards.Count >= Game.Save.Saves.Count + 2)
            {
                int index = -1;
                if (Selection is CharacterCard) index = Cards.IndexOf((CharacterCard)Selection);
                SetupGraphics(true);
                if (index >= Cards.Count) index = Cards.Count - 1;
                if (index != -1) Cards[index].Select(MainPlayerJoystickID);
                // The layer is snapped straight to its target so the rebuilt strip does not
                // animate from X = 0.
                CardLayer.X = CardLayerTargetX;
                if (Selection == null) SelectionDefault.Select(MainPlayerJoystickID);
            }
            else
            {
                for (int i = 0; i < max; i++)
                {
                    // Once 16 saves exist, no blank card remains, so every card is reloaded as a
                    // Normal card with its save.
                    if (newCharacter && max <= Game.Save.Saves.Count)
                    {
                        Cards[i].SaveData = Game.Save.Saves[i];
                        Cards[i].State = CharacterCard.CharacterCardState.Normal;
                        Cards[i].SetupGraphics(true);
                        Cards[i].Back.OutlineColor = Entities.Player.GetColor(MainPlayerNo + 1);
                        Cards[i].DimAlpha = 158f;
                    }
                    else if (Cards[i].State == CharacterCard.CharacterCardState.Normal && Game.Save.Saves.Count <= i)
                    {
                        Cards[i].SaveData = null;
                        Cards[i].State = CharacterCard.CharacterCardState.NewCharacter;
                        Cards[i].SetupGraphics(true);
                        Cards[i].Back.OutlineColor = Entities.Player.GetColor(MainPlayerNo + 1);
                    }
                    if (((MainMenu)Card.UI).SelectedCharacterCards.Exists(c => c.SaveData != null && c.SaveData.ID == i))
                    {
                        Cards[i].Enabled = false;
                        if (Cards[i].Selected)
                        {
                            // The card loses its selection, but its dot is set back to the
                            // highlighted alpha.
                            Cards[i].Unselect(-1);
                            Cards[i].RelativeIndicator?.Select();
                        }
                        Cards[i].DimAlphaTarget = 160;
                    }
                    else
                    {
                        Cards[i].Enabled = true;
                        Cards[i].DimAlphaTarget = 0f;
                        if (SelectionDefault == null) SelectionDefault = Cards[i];
                    }
                    Cards[i].RelativeIndicator?.SetEnabled(Cards[i].Enabled);
                }
                // If nothing is left selected, selection falls back to the first enabled card.
                if (Selection == null) SelectionDefault.Select(MainPlayerJoystickID);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (CardLayer.X != CardLayerTargetX)
            {
                CardLayer.X = Utils.LinearInterpolate(CardLayer.X, CardLayerTargetX, 20 * dt, true, 1f, true);
            }
            for (int i = 0; i < Cards.Count; i++)
            {
                Cards[i].Update(dt);
                // Scale shrinks linearly with the card's distance from the layer's current centre.
                // At distance 0 it is 0.8, at 92.5 it is 0.4, and at 185 or more it is 0. Only
                // cards whose ScaleDest is 0.8 are affected.
                if (Cards[i].ScaleDest == 0.8f) Cards[i].ScaleX = (1 - Math.Min(Math.Abs(-Cards[i].PositionDest.X + Cards[i].Origin.X - CardLayer.X) / 185, 1)) * 0.8f;
            }
            for (int i = 0; i < Indicators.Count; i++) Indicators[i].Update(dt);
        }

        private void OnMouseWheelScrolled(object sender, SFML.Window.MouseWheelScrollEventArgs e)
        {
            if (!(Selection is CharacterCard)) return;
            // A positive wheel delta moves left and any other delta moves right, with -1 passed as
            // the second argument.
            MoveSelection(e.Delta > 0 ? Constraints.Directional.MoveLeft : Constraints.Directional.MoveRight, -1);
        }

        public void SlideTo(CharacterCard card)
        {
            // How far to the left should the card layer slide
            int index = Cards.IndexOf(card);
            if (index == -1) return;
            CurrentlySelectedCard = card;
            // The target X is chosen so that the card's centre lands at the layer's origin. Update
            // then eases CardLayer.X toward it.
            CardLayerTargetX = -card.PositionDest.X + card.Origin.X;
        }

        public void SnapCardLayerX()
        {
            // Jumps to the target without the slide animation.
            CardLayer.X = CardLayerTargetX;
        }

        /// <summary>
        /// Set only by SlideTo, to the card the strip was last centred on.
        /// </summary>
        public CharacterCard CurrentlySelectedCard = null;
        /// <summary>
        /// The X position CardLayer eases toward in Update. It starts at 0 and is set by SlideTo.
        /// </summary>
        float CardLayerTargetX = 0;
    }
}
