using JALMENIA.Core.Match;
using UnityEngine;

namespace JALMENIA.Presentation.UI
{
    /// <summary>Team colours: chips, nameplates, kill feed, standings and the team lobby.</summary>
    public static class TeamPalette
    {
        public static readonly Color Red = new Color(0.93f, 0.27f, 0.3f, 1f);
        public static readonly Color Blue = new Color(0.22f, 0.55f, 1f, 1f);
        private static readonly Color Neutral = new Color(0.78f, 0.82f, 0.88f, 1f);

        /// <summary>The team's colour; a player without a team is neutral grey.</summary>
        public static Color Of(Team team)
        {
            return team == Team.Red ? Red : team == Team.Blue ? Blue : Neutral;
        }

        /// <summary>A panel tinted with the team's colour (darkened) at the given opacity.</summary>
        public static Color Panel(Team team, float alpha)
        {
            Color c = Of(team);
            return new Color(c.r * 0.6f, c.g * 0.6f, c.b * 0.6f, alpha);
        }
    }
}
