namespace JALMENIA.Core.Match {
    /// <summary>
    /// Team names as the HUD shows them. No team has no name, which the HUD reads as a draw.
    /// </summary>
    public static class TeamInfo {
        public static string DisplayName(Team team) {
            switch (team) {
                case Team.Red: return "KIRMIZI";
                case Team.Blue: return "MAVİ";
                default: return string.Empty;
            }
        }
    }
}
