namespace JALMENIA.Core.Match {
    /// <summary>
    /// One player's row in the standings of a round or set.
    /// </summary>
    public readonly struct MatchStanding {
        public readonly int PlayerId;
        public readonly string Name;
        public readonly int Score;
        public readonly bool IsOut;
        public readonly Team Team;

        public MatchStanding(int playerId, string name, int score, int setPoints, bool isOut, Team team) {
            PlayerId = playerId;
            Name = name;
            Score = score;
            IsOut = isOut;
            Team = team;
        }
    }
}
