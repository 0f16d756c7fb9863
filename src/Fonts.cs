/*
 * Maps a font number, or the script found in a string, to an SFML font for drawing text. ComicBook
 * and ToonTorrunt load in the static constructor, and the other fonts load on first access and are
 * then reused. Default prefers a language override file before using Language.FONT.
 */
namespace TALBETRA
{
    internal static class Fonts
    {
        public static SFML.Graphics.Font ComicBook;

        public static SFML.Graphics.Font ToonTorrunt;

        // The same font under the name the credits and the language list use
        public static SFML.Graphics.Font ToonBrivolin
        {
            get { return ToonTorrunt; }
        }

        public static SFML.Graphics.Font LanguageFontOverride;

        public static SFML.Graphics.Font Default
        {
            get
            {
                // A non-empty override name wins over the numbered font. Clearing the name also
                // drops the cached override.
                if (Language.FONT_OVERRIDE != "")
                {
                    // Loaded from the languages folder once and reused while the override name
                    // stays non-empty.
                    if (LanguageFontOverride == null) LanguageFontOverride = new SFML.Graphics.Font("languages/" + Language.FONT_OVERRIDE);
                    if (LanguageFontOverride != null) return LanguageFontOverride;
                }
                else if (LanguageFontOverride != null) LanguageFontOverride = null;

                return GetFont(Language.FONT);
            }
        }

        private static SFML.Graphics.Font _mplus;
        public static SFML.Graphics.Font mplus
        {
            get
            {
                // The first read opens the asset and caches the font, and later reads return that
                // same instance.
                if (_mplus == null) _mplus = new SFML.Graphics.Font(Assets.AssetStream("fonts/mplus-1p-medium.ttf"));
                return _mplus;
            }
        }

        private static SFML.Graphics.Font _msyh;
        public static SFML.Graphics.Font msyh
        {
            get
            {
                if (_msyh == null) _msyh = new SFML.Graphics.Font(Assets.AssetStream("fonts/msyh.otf"));
                return _msyh;
            }
        }

        private static SFML.Graphics.Font _Grobold;
        public static SFML.Graphics.Font Grobold
        {
            get
            {
                if (_Grobold == null) _Grobold = new SFML.Graphics.Font(Assets.AssetStream("fonts/GROBOLD.ttf"));
                return _Grobold;
            }
        }

        private static SFML.Graphics.Font _PoetsenOne;
        public static SFML.Graphics.Font PoetsenOne
        {
            get
            {
                if (_PoetsenOne == null) _PoetsenOne = new SFML.Graphics.Font(Assets.AssetStream("fonts/PoetsenOne-Regular.otf"));
                return _PoetsenOne;
            }
        }

        private static SFML.Graphics.Font _TimSale;
        public static SFML.Graphics.Font TimSale
        {
            get
            {
                if (_TimSale == null) _TimSale = new SFML.Graphics.Font(Assets.AssetStream("fonts/v_CCTimSaleLower.ttf"));
                return _TimSale;
            }
        }

        /// <summary>
        /// These two are plain fields rather than lazy getters, so they are filled here on first
        /// use of the class.
        /// </summary>
        static Fonts()
        {
            ComicBook = new SFML.Graphics.Font(Assets.AssetStream("fonts/ComicBookItalic.otf"));
            ToonTorrunt = new SFML.Graphics.Font(Assets.AssetStream("fonts/ToonTorrunt.otf"));
        }

        public static SFML.Graphics.Font GetFont(int no)
        {
            if (no == -1) return Default;
            switch (no)
            {
                case 1:
                    return mplus;
                case 3:
                    return PoetsenOne;
                case 4:
                    return TimSale;
                case 5:
                    return msyh;
                default:
                    // Numbers 0 and 2, and any unlisted number, all give ComicBook.
                    return ComicBook;
            }
        }

        public static SFML.Graphics.Font GetFont(int no, SFML.Graphics.Font defaultFont)
        {
            // Here -1 goes straight to Language.FONT, skipping the override file, and unknown
            // numbers return the caller's font.
            if (no == -1) no = Language.FONT;
            switch (no)
            {
                case 1:
                    return mplus;
                case 3:
                    return PoetsenOne;
                case 4:
                    return TimSale;
                case 5:
                    return msyh;
                default:
                    return defaultFont;
            }
        }

        public static SFML.Graphics.Font GetBestFitFont(string str)
        {
            return GetFont(GetBestFitFontNo(str));
        }

        public static int GetBestFitFontNo(string str)
        {
            // Language font 5 takes every string, whatever its script.
            if (Language.FONT == 5) return 5;
            // The first check that matches wins. CJK ideographs or kana, or language font 1, give
            // 1. A listed set of Cyrillic letters gives 4. Other Cyrillic gives 2 unless the
            // language font is 4 or 2. A listed set of accented Latin letters gives 3, and
            // anything else gives 0. For example, "日本" under language font 0 gives 1, which
            // GetFont maps to mplus.
            if (Language.FONT == 1 || System.Text.RegularExpressions.Regex.IsMatch(str, @"[\u4E00-\u9FAF|\u3040-\u3096|\u30A1-\u30FA|\uFF66-\uFF9D|\u31F0-\u31FF]")) return 1;
            else if (System.Text.RegularExpressions.Regex.IsMatch(str, ".*[ілїєІЛЇЄ].*")) return 4;
            else if (Language.FONT != 4 && Language.FONT != 2 && System.Text.RegularExpressions.Regex.IsMatch(str, @"\p{IsCyrillic}")) return 2;
            else if (System.Text.RegularExpressions.Regex.IsMatch(str, ".*[şğİŞĞ].*")) return 3;
            else return 0;
        }
    }
}
