/*
 * Exercises level pieces through LevelWorld, which supplies the services, localisation table,
 * player and trigger zones; the using declaration disposes it when each test ends. Tests move the
 * player with Walk, press interact, advance time, and read the prompt, dialogue, quest, boss and
 * story state. Prompts are compared as final text, and tests that pass no key and text pairs still
 * expect text for the pieces' own prompts.
 */
using JALMENIA.Core.Combat;
using JALMENIA.Core.Quest;
using JALMENIA.Core.Story;
using JALMENIA.Presentation.Level;
using JALMENIA.Presentation.NPC;
using JALMENIA.Tests.Support;
using UnityEngine;
using Xunit;

namespace JALMENIA.Presentation.Tests.Level
{
    public class LevelPiecesTests
    {
        [Fact]
        public void A_dialogue_npc_starts_its_quest_when_its_lines_end()
        {
            // Each pair maps a key to its text; the talk prompt's {0} is filled with the text of
            // nameKey, which is how the expected prompt below is formed.
            using var w = new LevelWorld(("hud.prompt.talk_to", "[E]  {0} ile konuş"), ("npc.aunt", "Teyze"),
                ("npc.aunt.1", "Kolyemi kaybettim."), ("npc.aunt.2", "Bulur musun?"));
            var player = w.Player(new Vector3(0f, 0f, -20f));
            var aunt = w.Zone<NpcDialogueTrigger>(Vector3.zero);
            Serialized.Set(aunt, "nameKey", "npc.aunt");
            Serialized.Set(aunt, "lineKeys", new[] { "npc.aunt.1", "npc.aunt.2" });
            Serialized.Set(aunt, "startsQuestOnComplete", true);
            Serialized.Set(aunt, "questId", "quest_necklace");
            aunt.Init(w.Quests, w.Dialogue, w.Input, w.Hud, w.Loc);

            // The player starts at z −20, outside the zone, so walking to the origin counts as
            // entering it.
            w.Walk(player, Vector3.zero);
            Assert.Equal("[E]  Teyze ile konuş", w.Prompt);
            w.PressInteract();
            Assert.Equal("Kolyemi kaybettim.", w.Dialogue.CurrentLine);
            w.PressInteract();
            Assert.Equal("Bulur musun?", w.Dialogue.CurrentLine);
            // After the last line the quest must still be NotStarted; only the press that closes
            // the dialogue starts it.
            Assert.Equal(QuestStatus.NotStarted, w.Quests.GetStatus("quest_necklace"));
            w.PressInteract();
            Assert.False(w.Dialogue.IsShowing);
            Assert.Equal(QuestStatus.Active, w.Quests.GetStatus("quest_necklace"));
        }

        [Fact]
        public void The_pet_cat_follows_the_player_who_claims_it()
        {
            using var w = new LevelWorld(("npc.cat.name", "Pamuk"), ("npc.cat.follow", "Miyav!"));
            var cat = new GameObject("Cat").AddComponent<PetCat>();
            // The player starts 1 m from the cat, so the first interact press reaches it without
            // any walking.
            cat.Init(null, w.Input, w.Dialogue, w.Loc, 7f);
            var player = w.Player(new Vector3(1f, 0f, 0f));

            w.PressInteract();
            Assert.Equal("Pamuk", w.Dialogue.CurrentSpeaker);
            Assert.Equal("Miyav!", w.Dialogue.CurrentLine);

            w.Walk(player, new Vector3(6f, 0f, 0f));
            EngineLoop.RunFor(2f);
            Assert.True(Vector3.Distance(cat.transform.position, player.transform.position) < 2.5f);
            // This check follows a 34 m move with no RunFor, so the cat must close the gap within
            // whatever Walk itself runs.
            w.Walk(player, new Vector3(40f, 0f, 0f));
            Assert.True(Vector3.Distance(cat.transform.position, player.transform.position) < 2.5f);
        }

        [Fact]
        public void The_arcade_teleporter_sends_the_player_on_for_a_token_from_the_dispenser()
        {
            using var w = new LevelWorld();
            var player = w.Player(new Vector3(0f, 0f, -20f));
            var teleporter = w.Zone<ArcadeTeleporter>(new Vector3(10f, 0f, 0f));
            Serialized.Set(teleporter, "destination", LevelWorld.Point(new Vector3(50f, 0f, 50f)));
            teleporter.Init(w.Input, w.Hud, w.Loc);
            var dispenser = w.Zone<ArcadeTokenDispenser>(new Vector3(20f, 0f, 0f));
            Serialized.Set(dispenser, "teleporter", teleporter);
            dispenser.Init(w.Input, w.Hud, w.Loc);

            // Between zones the player returns to z −20, so each zone is left and entered again.
            w.Walk(player, new Vector3(10f, 0f, 0f));
            Assert.Equal("Jeton gerekli.", w.Prompt);

            w.Walk(player, new Vector3(0f, 0f, -20f));
            w.Walk(player, new Vector3(20f, 0f, 0f));
            Assert.Equal("[E]  Jeton al", w.Prompt);
            w.PressInteract();
            Assert.True(teleporter.HasToken);
            w.Walk(player, new Vector3(0f, 0f, -20f));
            w.Walk(player, new Vector3(10f, 0f, 0f));
            Assert.Equal("[E]  Işınlan", w.Prompt);
            w.PressInteract();
            // The press must put the player exactly on the destination point and spend the token.
            Assert.Equal(new Vector3(50f, 0f, 50f), player.transform.position);
            Assert.False(teleporter.HasToken);
        }

        [Fact]
        public void A_quest_door_opens_when_its_quest_completes()
        {
            using var w = new LevelWorld();
            var door = new GameObject("Door").AddComponent<QuestDoor>();
            Serialized.Set(door, "questId", "quest_table7");
            door.Init(w.Quests);

            // Starting the quest must leave the door up; completing it must deactivate the door's
            // whole GameObject.
            w.Quests.StartQuest("quest_table7");
            Assert.True(door.gameObject.activeSelf);
            w.Quests.CompleteQuest("quest_table7");
            Assert.False(door.gameObject.activeSelf);
        }

        [Fact]
        public void The_disco_ball_throws_tiles_that_cost_hearts_and_the_exit_opens_once_it_is_beaten()
        {
            using var w = new LevelWorld();
            var player = w.Player(new Vector3(0f, 0f, 0f));
            var ball = new GameObject("DiscoBall");
            ball.transform.position = new Vector3(0f, 6f, 0f);
            var tile = new GameObject("Tile");
            // The tile is a 0.3 m sphere, parented inactive under the ball.
            tile.AddComponent<SphereCollider>().radius = 0.3f;
            tile.AddComponent<DiscoTileProjectile>().Init(w.Health);
            tile.transform.SetParent(ball.transform, false);
            tile.SetActive(false);
            ball.AddComponent<DiscoballBoss>().Init(w.Boss);
            w.Zone<BossArenaZone>(Vector3.zero, 4f).Init(w.Boss);
            var exit = w.Zone<LevelCompleteZone>(new Vector3(30f, 0f, 0f));
            exit.Init(w.Boss, w.Hud, w.Loc);
            bool victory = false;
            float fade = 0f;
            w.Hud.OnShowVictory += () => victory = true;
            w.Hud.OnFadeAlpha += a => fade = a;

            // The player stands in the arena zone at the origin, so two frames must start the boss
            // in Phase1, and 3.5 s later exactly one heart must be gone.
            EngineLoop.Step(2);
            Assert.Equal(BossPhase.Phase1, w.Boss.CurrentPhase);
            EngineLoop.RunFor(3.5f);
            Assert.Equal(w.Health.MaxHearts - 1, w.Health.CurrentHearts);

            w.Walk(player, new Vector3(30f, 0f, 0f));
            Assert.Equal("Önce disko topunu yen!", w.Prompt);
            while (w.Boss.IsActive) w.Boss.RegisterHit();
            // The loop above hits until the boss reports inactive; the ball object must then be
            // hidden.
            Assert.False(ball.activeSelf);
            // Leaving and re-entering the exit after the win must, within 1.5 s, fade fully to 1
            // and raise the victory event.
            w.Walk(player, new Vector3(0f, 0f, 0f));
            w.Walk(player, new Vector3(30f, 0f, 0f));
            EngineLoop.RunFor(1.5f);
            Assert.Equal(1f, fade);
            Assert.True(victory);
        }

        [Fact]
        public void The_dj_escapes_by_jetpack_at_the_confrontation()
        {
            using var w = new LevelWorld();
            var dj = new GameObject("DJ");
            dj.transform.position = new Vector3(0f, 5f, 0f);
            var bob = dj.AddComponent<BobbingProp>();
            dj.AddComponent<DjCharacterController>().Init(w.Story, w.Dialogue, w.Hud, w.Loc);
            // Before the confrontation, BobbingProp must have moved the DJ off y 5.
            EngineLoop.RunFor(1f);
            Assert.NotEqual(5f, dj.transform.position.y);

            // From here the times add up: by 1 s bobbing stops and the dialogue starts, by 5 s it
            // has closed, by 8 s the DJ is above y 10, and by 15 s it is deactivated.
            w.Story.AdvanceTo(StoryPhase.DjConfrontation);
            EngineLoop.RunFor(1f);
            Assert.False(bob.enabled);
            Assert.Equal("DJ Süleyman", w.Dialogue.CurrentSpeaker);
            EngineLoop.RunFor(4f);
            Assert.False(w.Dialogue.IsShowing);
            EngineLoop.RunFor(3f);
            Assert.True(dj.transform.position.y > 10f);
            EngineLoop.RunFor(7f);
            Assert.False(dj.activeSelf);
        }

        [Fact]
        public void Arenas_switch_by_id_keep_the_choice_and_bound_the_play_space()
        {
            using var w = new LevelWorld();
            var pool = Arena(ArenaId.PoolDay, 20f);
            var pentagon = Arena(ArenaId.PentagonPlayground, 40f);

            // SelectedId is static, so the choice outlives any single ArenaRoot.
            ArenaRoot.SelectedId = ArenaId.PentagonPlayground;
            Assert.Equal(ArenaId.PentagonPlayground, ArenaRoot.SelectedId);
            Assert.Same(pentagon, ArenaRoot.Apply(ArenaRoot.SelectedId));
            Assert.Same(pentagon, ArenaRoot.Active);
            Assert.False(pool.gameObject.activeSelf);
            Assert.True(ArenaRoot.TryGetArenaBounds(out var b));
            Assert.Equal(40f, b.size.x, 3);
            // The 40 m floor spans x −20 to 20; x 25 must count as in and x 29 as out, which fits
            // a limit of 20 plus the 8 passed in, and y −9 lies below the −8 passed in.
            Assert.False(SafeReseat.IsOutOfBounds(new Vector3(25f, 0f, 0f), -8f, 8f));
            Assert.True(SafeReseat.IsOutOfBounds(new Vector3(29f, 0f, 0f), -8f, 8f));
            Assert.True(SafeReseat.IsOutOfBounds(new Vector3(0f, -9f, 0f), -8f, 8f));

            Object.DestroyImmediate(pool.gameObject);
            // With its root destroyed, PoolDay has no arena: Apply returns null yet still hides
            // the other one, and with no bounds nothing counts as out, not even x 500.
            Assert.Null(ArenaRoot.Apply(ArenaId.PoolDay));
            Assert.False(pentagon.gameObject.activeSelf);
            Assert.False(ArenaRoot.TryGetArenaBounds(out _));
            Assert.False(SafeReseat.IsOutOfBounds(new Vector3(500f, 0f, 0f), -8f, 8f));
        }

        private static ArenaRoot Arena(ArenaId id, float width)
        {
            // The floor child's box gives the arena its width, so the arena bounds must be as wide
            // as the width passed in.
            var root = new GameObject(id.ToString()).AddComponent<ArenaRoot>();
            Serialized.Set(root, "id", id);
            var floor = new GameObject("Floor");
            floor.transform.SetParent(root.transform, false);
            floor.AddComponent<BoxCollider>().size = new Vector3(width, 1f, width);
            return root;
        }
    }
}
