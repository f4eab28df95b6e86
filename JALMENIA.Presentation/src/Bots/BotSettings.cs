/*
 * Keeps bot difficulty and the bot count for each team in PlayerPrefs, saving after every write.
 * It also derives whether bots are enabled and which nickname a slot gets.
 */
using JALMENIA.Core.Bots;
using JALMENIA.Core.Match;
using UnityEngine;

namespace JALMENIA.Presentation.Bots
{
    /// <summary>
    /// Bot difficulty and team size — persisted across launches.
    /// </summary>
    public static class BotSettings
    {
        public const int MaxPerTeam = 10;

        const string PrefsKey  = "sa_bot_difficulty";
        const string RedKey    = "sa_bot_count_red";
        const string BlueKey   = "sa_bot_count_blue";

        public static BotDifficulty Difficulty
        {
            // With nothing stored, this reads as the difficulty whose underlying value is 1.
            get => (BotDifficulty)PlayerPrefs.GetInt(PrefsKey, 1);
            set { PlayerPrefs.SetInt(PrefsKey, (int)value); PlayerPrefs.Save(); }
        }

        public static int RedCount
        {
            // Counts are clamped on both read and write, so a stored value outside 0..10 still
            // comes back in range. Defaults are 1 red and 2 blue.
            get => Mathf.Clamp(PlayerPrefs.GetInt(RedKey, 1), 0, MaxPerTeam);
            set { PlayerPrefs.SetInt(RedKey, Mathf.Clamp(value, 0, MaxPerTeam)); PlayerPrefs.Save(); }
        }

        public static int BlueCount
        {
            get => Mathf.Clamp(PlayerPrefs.GetInt(BlueKey, 2), 0, MaxPerTeam);
            set { PlayerPrefs.SetInt(BlueKey, Mathf.Clamp(value, 0, MaxPerTeam)); PlayerPrefs.Save(); }
        }

        public static int CountFor(Team team) => team == Team.Red ? RedCount : BlueCount;

        /// <summary>
        /// Bots are enabled only when difficulty is not Off and at least one team has a bot.
        /// </summary>
        public static bool Enabled => Difficulty != BotDifficulty.Off && (RedCount + BlueCount) > 0;

        public static string NickFor(int slot)
        {
            // Turkish names. Suffix once the names run out so the
            // same name never appears twice on one arena.
            string[] names =
            {
                "Şimşek", "Roket", "Turbo", "Köpüş", "Maviş",
                "Zıpzıp", "Pırtık", "Cıvıl", "Pıtır", "Minnoş",
                "Tarçın", "Fındık", "Mango", "Limon", "Şeker",
                "Karamel", "Boncuk", "Çıtçıt", "Fıstık", "Badem",
                "Bulut", "Paşa",
            };
            // Slot 1 maps to index 0. With 22 names, slot 23 gives i = 22 and n = 1, so it returns
            // "BOT Şimşek 2".
            int i  = Mathf.Abs(slot - 1);
            int n  = i / names.Length;
            string suffix = n > 0 ? $" {n + 1}" : string.Empty;
            return $"BOT {names[i % names.Length]}{suffix}";
        }
    }
}
