/*
 * Checks the data types behind bots, throwables, characters, cosmetics and audio cues, mostly
 * their built-in defaults. ScriptableObject assets start with no entries here. Several tests first
 * show what the ToData, ToHats or TryGet calls fall back to. They then fill the private serialized
 * lists through Serialized.Set to see how entries are read.
 */
using JALMENIA.Core.Audio;
using JALMENIA.Core.Bots;
using JALMENIA.Core.Characters;
using JALMENIA.Core.Combat;
using JALMENIA.Domain.Audio;
using JALMENIA.Domain.Bots;
using JALMENIA.Domain.Characters;
using JALMENIA.Domain.Combat;
using JALMENIA.Tests.Support;
using UnityEngine;
using Xunit;

namespace JALMENIA.Tests.Domain
{
    public class DomainDataTests
    {
        [Fact]
        public void BotProfile_presets_differ_by_difficulty_and_medium_keeps_defaults()
        {
            // Medium keeps the profile's default reaction time of 0.55 s; easy is slower at 1 s
            // with range 11, and hard is faster at 0.25 s with range 17.
            var easy = BotProfile.Preset(BotDifficulty.Easy);
            var hard = BotProfile.Preset(BotDifficulty.Hard);
            var medium = BotProfile.Preset(BotDifficulty.Medium);
            Assert.Equal(1f, easy.ReactionSeconds);
            Assert.Equal(11f, easy.FireRange);
            Assert.Equal(0.25f, hard.ReactionSeconds);
            Assert.Equal(17f, hard.FireRange);
            Assert.Equal(0.55f, medium.ReactionSeconds);
            Assert.Equal(40f, hard.SightRange);
        }

        [Fact]
        public void ThrowableCatalog_defaults_and_get()
        {
            var catalog = ThrowableCatalog.Defaults();
            Assert.Equal(ThrowableId.Snowball, catalog.Weapons[0].Id);
            Assert.Equal(ThrowableId.WaterBalloon, catalog.Get(ThrowableId.WaterBalloon).Id);
            // Get returns null for an id missing from the defaults, here the water gun.
            Assert.Null(catalog.Get(ThrowableId.WaterGun));
            // A null list becomes an empty one, so Get on it returns null rather than throwing.
            catalog.SetWeapons(null);
            Assert.Empty(catalog.Weapons);
            Assert.Null(catalog.Get(ThrowableId.Snowball));
        }

        [Fact]
        public void Character_catalog_falls_back_to_defaults_and_names_blank_entries()
        {
            var catalog = ScriptableObject.CreateInstance<CharacterCatalog>();
            // With no entries, the catalog reports four default characters, the second being a
            // variant.
            Assert.Equal(4, catalog.ToData().Length);
            Assert.True(catalog.ToData()[1].IsVariant);

            var entries = new System.Collections.Generic.List<CharacterCatalog.Entry>
            {
                new CharacterCatalog.Entry { displayName = "", tint = Color.white },
            };
            Serialized.Set(catalog, "entries", entries);
            // A blank display name is replaced by the base name plus a one-based index, so entry 0
            // reads "ISOT 1".
            Assert.Equal("ISOT 1", catalog.ToData()[0].DisplayName);

            var roster = ScriptableObject.CreateInstance<CharacterRoster>();
            Assert.Equal(0, roster.Count);
            // An empty roster returns null options, not an empty array.
            Assert.Null(roster.ToOptions());
        }

        [Fact]
        public void Cosmetic_catalog_defaults_start_with_none()
        {
            var catalog = ScriptableObject.CreateInstance<CosmeticCatalog>();
            var hats = catalog.ToHats();
            var glasses = catalog.ToGlasses();
            // Index 0 of both lists is the none option, so the real styles start at index 1.
            Assert.True(hats[0].IsNone);
            Assert.True(glasses[0].IsNone);
            Assert.Equal(CosmeticStyle.HatCrown, hats[3].Style);
            Assert.Equal(CosmeticStyle.GlassesSun, glasses[2].Style);
        }

        [Fact]
        public void AudioCueProfile_TryGet_returns_first_match()
        {
            var profile = ScriptableObject.CreateInstance<AudioCueProfile>();
            Assert.False(profile.TryGet(AudioCue.Jump, out _));
            // Two entries share the Jump cue; TryGet returns the first, with volume 0.5.
            Serialized.Set(profile, "entries", new[]
            {
                new AudioCueProfile.CueEntry { Cue = AudioCue.Jump, Volume = 0.5f },
                new AudioCueProfile.CueEntry { Cue = AudioCue.Jump, Volume = 0.9f },
            });
            Assert.True(profile.TryGet(AudioCue.Jump, out var entry));
            Assert.Equal(0.5f, entry.Volume);
        }
    }
}
