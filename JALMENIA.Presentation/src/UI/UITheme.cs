/*
 * Holds the shared UI colours as static readonly RGBA values in the 0..1 range, so every screen
 * reads the same values instead of building its own.
 */
using UnityEngine;

namespace JALMENIA.Presentation.UI
{
    /// <summary>
    /// The shared UI palette: the menu, the pause menu, the team lobby and the HUD all draw with these colours.
    /// </summary>
    public static class UITheme
    {
        public static readonly Color White = new Color(1f, 1f, 1f, 1f);
        public static readonly Color TextPrimary = new Color(0.95f, 0.97f, 1f, 1f);
        public static readonly Color TextMuted = new Color(0.66f, 0.74f, 0.86f, 1f);
        public static readonly Color TextOnLight = new Color(0.05f, 0.09f, 0.18f, 1f);
        public static readonly Color Highlight = new Color(1f, 0.84f, 0.24f, 1f);
        public static readonly Color Primary = new Color(0.2f, 0.62f, 1f, 1f);
        public static readonly Color PrimaryDeep = new Color(0.07f, 0.28f, 0.62f, 1f);
        public static readonly Color Accent = new Color(0.13f, 0.5f, 0.92f, 1f);
        public static readonly Color Success = new Color(0.3f, 0.86f, 0.47f, 1f);
        public static readonly Color Danger = new Color(0.88f, 0.24f, 0.26f, 1f);
        /// <summary>
        /// Card, PanelDim and Outline are translucent (alpha below 1), so they tint whatever is
        /// drawn beneath them.
        /// </summary>
        public static readonly Color Card = new Color(0.06f, 0.1f, 0.2f, 0.86f);
        public static readonly Color PanelSolid = new Color(0.07f, 0.11f, 0.21f, 1f);
        public static readonly Color PanelDim = new Color(0.02f, 0.05f, 0.11f, 0.72f);
        public static readonly Color Outline = new Color(1f, 1f, 1f, 0.2f);
        public static readonly Color BackdropTop = new Color(0.1f, 0.36f, 0.72f, 1f);
        public static readonly Color BackdropBottom = new Color(0.03f, 0.09f, 0.22f, 1f);
        /// <summary>
        /// Takes its value from Highlight, which is declared above it; static fields in one class
        /// initialise in textual order, so moving this line above Highlight would leave it all
        /// zeros.
        /// </summary>
        public static readonly Color BtnSelectedFill = Highlight;
        public static readonly Color BtnUnselectedFill = new Color(1f, 1f, 1f, 0.08f);
        public static readonly Color TeamRed = TeamPalette.Red;
        public static readonly Color TeamBlue = TeamPalette.Blue;

        /// <summary>The solid panel colour at the given opacity.</summary>
        public static Color Panel(float alpha)
        {
            // Keeps PanelSolid's RGB and swaps only the alpha; e.g. Panel(0.5f) gives (0.07, 0.11,
            // 0.21, 0.5). The alpha is passed through unclamped.
            return new Color(PanelSolid.r, PanelSolid.g, PanelSolid.b, alpha);
        }
    }
}
