/*
 * Plays the level's story and traversal pieces end to end through LevelWorld: a key and its door,
 * the tea quest from giver to receiver, the timed intro, the boss start and finish, a ride along
 * waypoints, and the death plane. The player enters zones with Walk, presses interact, and time
 * advances with EngineLoop.RunFor, so each assert follows a fixed order of entries, presses and
 * seconds. Several expected quest ids and prompt texts are never set by the tests, so these tests
 * pin values that the pieces supply.
 */
using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Quest;
using JALMENIA.Core.Story;
using JALMENIA.Presentation.Collectibles;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Level;
using JALMENIA.Presentation.NPC;
using JALMENIA.Services.Movement;
using JALMENIA.Tests.Support;
using UnityEngine;
using Xunit;

namespace JALMENIA.Presentation.Tests.Level
{
    public class LevelTests
    {
        [Fact]
        public void A_key_picked_up_opens_its_keyed_door()
        {
            using var w = new LevelWorld();
            var player = w.Player(new Vector3(0f, 0f, -20f));
            var key = w.Zone<RoomKeyPickup>(new Vector3(10f, 0f, 0f));
            key.Configure("room_a");
            key.Init(w.Keys, w.Hud, w.Loc);
            var slab = LevelWorld.Point(new Vector3(20f, 0f, 0f));
            var door = w.Zone<KeyedDoor>(new Vector3(20f, 0f, 0f));
            // The key id must match the pickup's; the slab is the point at x 20, and the 5 passed
            // here is the height the slab must reach once the door opens.
            door.Configure("room_a", slab, 5f);
            door.Init(w.Keys, w.Input, w.Hud, w.Loc);

            // Going to the door first, without the key, must show the locked prompt.
            w.Walk(player, new Vector3(20f, 0f, 0f));
            Assert.Equal("Kilitli. Anahtar bul.", w.Prompt);

            w.Walk(player, new Vector3(10f, 0f, 0f));
            Assert.True(w.Keys.Has("room_a"));
            // Walking out to z −20 and back gives the door zone a fresh entry now that the key is
            // held.
            w.Walk(player, new Vector3(0f, 0f, -20f));
            w.Walk(player, new Vector3(20f, 0f, 0f));
            Assert.Equal("[E]  Kapıyı aç", w.Prompt);
            w.PressInteract();
            EngineLoop.RunFor(1.5f);
            Assert.Equal(5f, slab.position.y, 3);
        }

        [Fact]
        public void The_photographer_gives_the_tea_quest_and_the_delivery_completes_it_with_the_star()
        {
            using var w = new LevelWorld(("hud.prompt.talk_to", "[E]  {0} ile konuş"), ("npc.photo", "Foto"),
                ("npc.photo.greet", "Çayı götür."), ("npc.uncle", "Amca"), ("npc.uncle.thanks", "Sağ ol!"));
            var player = w.Player(new Vector3(0f, 0f, -20f));
            var photographer = w.Zone<PhotographerNpc>(new Vector3(10f, 0f, 0f));
            Serialized.Set(photographer, "nameKey", "npc.photo");
            Serialized.Set(photographer, "greetLineKey", "npc.photo.greet");
            // The photographer gets CarryService so that talking to it both starts the tea quest
            // and starts the carry.
            photographer.Init(w.Quests, w.Dialogue, w.Input, w.Hud, w.Loc, w.Carry);
            var uncle = w.Zone<TeaDeliveryTarget>(new Vector3(20f, 0f, 0f));
            Serialized.Set(uncle, "nameKey", "npc.uncle");
            Serialized.Set(uncle, "thankLineKey", "npc.uncle.thanks");
            Serialized.Set(uncle, "starTokenId", "star_tea");
            uncle.Init(w.Quests, w.Collectibles, w.Dialogue, w.Input, w.Hud, w.Loc, w.Carry);

            w.Walk(player, new Vector3(10f, 0f, 0f));
            Assert.Equal("[E]  Foto ile konuş", w.Prompt);
            w.PressInteract();
            // The quest id is never set on the component, so this pins the id the photographer
            // uses.
            Assert.Equal(QuestStatus.Active, w.Quests.GetStatus("quest_tea_delivery"));
            Assert.True(w.Carry.IsCarrying);
            Assert.Equal("Çayı götür.", w.Dialogue.CurrentLine);
            w.PressInteract();

            w.Walk(player, new Vector3(0f, 0f, -20f));
            w.Walk(player, new Vector3(20f, 0f, 0f));
            Assert.Equal("[E]  Amca ile konuş", w.Prompt);
            // Delivering must complete the quest and award exactly one star token; the next press
            // closes the thanks.
            w.PressInteract();
            Assert.Equal(QuestStatus.Complete, w.Quests.GetStatus("quest_tea_delivery"));
            Assert.Equal(1, w.Collectibles.GetCount(CollectibleType.StarToken));
            Assert.Equal("Sağ ol!", w.Dialogue.CurrentLine);
            w.PressInteract();
            Assert.False(w.Dialogue.IsShowing);
        }

        [Fact]
        public void The_intro_sequence_reaches_its_objective_prompt()
        {
            using var w = new LevelWorld();
            new GameObject("Intro").AddComponent<IntroSequencer>().Init(w.Story, w.Dialogue, w.Input, w.Hud, w.Loc);

            // The times add up: first line by 1 s, second line by 4.2 s, dialogue finished and
            // objective shown by 10.6 s, prompt cleared by 14.6 s.
            EngineLoop.RunFor(1f);
            Assert.Equal("ISOT", w.Dialogue.CurrentSpeaker);
            Assert.StartsWith("Düğündeki herkes", w.Dialogue.CurrentLine);
            EngineLoop.RunFor(3.2f);
            Assert.StartsWith("Şu kulaklıkları", w.Dialogue.CurrentLine);
            EngineLoop.RunFor(6.4f);
            Assert.False(w.Dialogue.IsShowing);
            Assert.True(w.Story.HasHeadphones);
            Assert.Equal(StoryPhase.Investigation, w.Story.Phase);
            Assert.Equal("Görev: DJ kabinini bul.", w.Prompt);
            EngineLoop.RunFor(4f);
            Assert.Null(w.Prompt);
        }

        [Fact]
        public void The_dj_booth_starts_the_boss_and_the_hypno_end_button_ends_it()
        {
            using var w = new LevelWorld();
            var player = w.Player(new Vector3(0f, 0f, -20f));
            w.Zone<DjBoothEntrance>(new Vector3(10f, 0f, 0f)).Init(w.Story, w.Boss, w.Hud, w.Loc);
            w.Zone<HypnoEndButton>(new Vector3(20f, 0f, 0f)).Init(w.Input, w.Hud, w.Loc, w.Story, w.Boss, null);
            // The story is put in Investigation before the booth is entered; entering must then
            // move it to BossEncounter and start the boss in Phase1.
            w.Story.AdvanceTo(StoryPhase.Investigation);

            w.Walk(player, new Vector3(10f, 0f, 0f));
            Assert.Equal(StoryPhase.BossEncounter, w.Story.Phase);
            Assert.Equal(BossPhase.Phase1, w.Boss.CurrentPhase);
            Assert.Equal("DJ seni gördü! Hipnoz topu hücumda!", w.Prompt);

            w.Walk(player, new Vector3(20f, 0f, 0f));
            Assert.Equal("[E]  HYPNO END", w.Prompt);
            // One press must defeat the boss outright, stop it being active and resolve the story.
            w.PressInteract();
            Assert.Equal(BossPhase.Defeated, w.Boss.CurrentPhase);
            Assert.False(w.Boss.IsActive);
            Assert.Equal(StoryPhase.Resolved, w.Story.Phase);
            Assert.Equal("Hipnoz sona erdi!", w.Prompt);
        }

        [Fact]
        public void A_ride_moves_the_player_along_its_path_and_hands_control_back()
        {
            using var w = new LevelWorld();
            var player = w.Player(new Vector3(0f, 0f, -20f));
            // The floor's top face is at y −0.5, half a metre below the player's feet.
            var floor = new GameObject("Floor").AddComponent<BoxCollider>();
            floor.transform.position = new Vector3(0f, -1f, 0f);
            floor.size = new Vector3(40f, 1f, 40f);
            var movement = player.AddComponent<MovementService>();
            var rider = player.AddComponent<PlayerRideController>();
            var body = player.GetComponent<Rigidbody>();
            var pipe = w.Zone<ArcadePassage>(Vector3.zero);
            Serialized.Set(pipe, "drainWaypoints", new[] { LevelWorld.Point(new Vector3(0f, 0f, 10f)), LevelWorld.Point(new Vector3(10f, 0f, 10f)) });
            pipe.Init(w.Input, w.Hud, w.Loc);

            w.Walk(player, Vector3.zero);
            Assert.Equal("[E]  Kurnadan geç", w.Prompt);
            w.PressInteract();
            // While riding, the body is kinematic and MovementService is disabled, so only the
            // ride moves the player.
            Assert.True(rider.IsRiding);
            Assert.True(body.isKinematic);
            Assert.False(movement.enabled);
            EngineLoop.RunFor(1.5f);
            Assert.True(Vector3.Distance(new Vector3(0f, 0f, 10f), player.transform.position) < 0.5f);

            // By 3.1 s in total the ride must be over, exactly on the last waypoint; Body made the
            // rigidbody kinematic, so false here shows that the ride's end clears it.
            EngineLoop.RunFor(1.6f);
            Assert.False(rider.IsRiding);
            Assert.False(body.isKinematic);
            Assert.True(movement.enabled);
            Assert.True(Vector3.Distance(new Vector3(10f, 0f, 10f), player.transform.position) < 1e-3f);
        }

        [Fact]
        public void The_death_plane_costs_a_heart_and_sends_the_player_back_unless_switched_off()
        {
            using var w = new LevelWorld();
            var player = w.Player(new Vector3(0f, 0f, 0f));
            var plane = w.Zone<DeathPlaneZone>(new Vector3(0f, -20f, 0f), 10f);
            Serialized.Set(plane, "respawnPoint", LevelWorld.Point(new Vector3(0f, 1f, 0f)));
            plane.Init(w.Health);

            // With gravity on, the player falls from y 0 towards the zone centred 20 m down.
            player.GetComponent<Rigidbody>().useGravity = true;
            EngineLoop.RunFor(3f);
            // After 3 s exactly one heart must be lost, and the player must be back above y −10.
            Assert.Equal(w.Health.MaxHearts - 1, w.Health.CurrentHearts);
            Assert.True(player.transform.position.y > -10f);

            // Online play switches the planes off.
            plane.enabled = false;
            // Respawn refills the hearts, so the final assert can only see damage from the
            // disabled plane, and there must be none.
            w.Health.Respawn();
            w.Walk(player, new Vector3(0f, -20f, 0f));
            Assert.Equal(w.Health.MaxHearts, w.Health.CurrentHearts);
        }
    }
}
