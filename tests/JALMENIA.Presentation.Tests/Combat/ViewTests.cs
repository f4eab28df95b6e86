/*
 * Covers how the player is seen and what the player picks up: the follow camera's two views,
 * binding a roster model, variant and cosmetic looks, and collectible and quest-item pickups. Each
 * test builds its objects directly, runs a few frames or seconds, and checks transforms, material
 * colours or service counts. Serialized.Set fills the fields that a scene would otherwise hold.
 */
using System.Collections.Generic;
using JALMENIA.Core.Characters;
using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Quest;
using JALMENIA.Domain.Characters;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.Character;
using JALMENIA.Presentation.Collectibles;
using JALMENIA.Services.Collectibles;
using JALMENIA.Services.Dialogue;
using JALMENIA.Services.Quest;
using UnityEngine;
using Xunit;
using static JALMENIA.Presentation.Tests.Combat.CombatScene;
using static JALMENIA.Tests.Support.Serialized;

namespace JALMENIA.Presentation.Tests.Combat
{
    public class ViewTests
    {
        public ViewTests() => EngineLoop.Reset();

        [Fact]
        public void The_follow_camera_looks_through_the_eyes_and_the_view_toggle_swings_it_behind()
        {
            var player = Body("Player", Vector3.zero);
            var camGo = new GameObject("Camera");
            var cam = camGo.AddComponent<UnityEngine.Camera>();
            var follow = camGo.AddComponent<SimpleFollowCamera>();
            var input = new FakeInput();
            follow.Construct(input);
            follow.SetTarget(player.transform);
            // The default view must be first person, with field of view 78 and the camera 1.55
            // above a body at y 0, facing +z because the yaw is 0.
            Step(2);

            Assert.True(follow.FirstPerson);
            Assert.Equal(78f, cam.fieldOfView);
            Assert.Equal(1.55f, camGo.transform.position.y, 3);              // at eye height, looking along the yaw
            Assert.True(Vector3.Dot(camGo.transform.forward, Vector3.forward) > 0.999f);

            input.ToggleViewPressed = true;
            EngineLoop.RunFor(2f);
            Assert.False(input.ToggleViewPressed);                     // consumed
            Assert.False(follow.FirstPerson);
            Assert.Equal(60f, cam.fieldOfView);
            Vector3 p = camGo.transform.position;
            Assert.True(p.z < -4f && p.y > 2f);                        // behind and above the runner
            // The third-person camera must aim, to within a dot of 0.99, at the point 1 m above
            // the player's origin.
            Assert.True(Vector3.Dot(camGo.transform.forward, (player.transform.position + Vector3.up - p).normalized) > 0.99f);
        }

        [Fact]
        public void Binding_a_roster_model_strips_it_sets_its_feet_on_the_origin_and_fits_the_capsule()
        {
            var player = Body("Player", new Vector3(2f, 1f, 0f));
            var prefab = new GameObject("Model");
            // The prefab sits far away at (50, 50, 50), so the asserts pass only if binding moves
            // the model under the player.
            prefab.transform.position = new Vector3(50f, 50f, 50f);
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = "Body";
            body.transform.SetParent(prefab.transform, false);
            body.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            body.transform.localScale = new Vector3(0.8f, 1.6f, 0.6f);
            var roster = ScriptableObject.CreateInstance<CharacterRoster>();
            Set(roster, "entries", new List<CharacterRoster.Entry> { new CharacterRoster.Entry { displayName = "Model", modelPrefab = prefab } });

            CharacterModelBinder.Bind(player, roster, 0);

            Transform model = player.transform.Find("Visuals/CharacterModel");
            Assert.NotNull(model);
            Assert.False(model.GetComponentInChildren<Collider>(true).enabled);   // visual only
            var capsule = player.GetComponent<CapsuleCollider>();
            // The cube is 1.6 m tall and 0.8 m wide, so the fitted capsule must be 1.6 high with
            // radius 0.4 and centre 0.8, each times VisualScale.
            float scale = roster.VisualScale;
            Assert.Equal(1.6f * scale, capsule.height, 3);
            Assert.Equal(0.4f * scale, capsule.radius, 3);
            Assert.Equal(0.8f * scale, capsule.center.y, 3);
            // In the prefab the cube spans y −0.3 to 1.3; after binding its lowest point must
            // equal the player's y of 1.
            Assert.Equal(1f, model.GetComponentInChildren<Renderer>().bounds.min.y, 3);   // feet on the origin
        }

        [Fact]
        public void A_variant_option_wears_the_variant_look_until_cosmetics_replace_it_and_no_glasses_draws_none()
        {
            var player = Body("Player", Vector3.zero);
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = "Body";
            body.transform.SetParent(player.transform.Find("Visuals"), false);
            var look = player.AddComponent<CharacterAppearance>();

            // The last three arguments must become the body material's RGB: 0.5, 0.8, 1.
            look.Apply(new CharacterOption(1, "Variant", true, 0.5f, 0.8f, 1f));
            Assert.NotNull(player.transform.Find("Visuals/VariantLook"));
            Assert.Equal(new Color(0.5f, 0.8f, 1f, 1f), body.GetComponent<MeshRenderer>().sharedMaterial.color);

            look.ApplyCosmetics(CosmeticCatalog.DefaultHats()[1], CosmeticCatalog.DefaultGlasses()[0]);   // cap, no glasses
            // The variant look is checked only after a frame; the cosmetics count must be exactly
            // the cap's two pieces, with nothing for the empty glasses slot.
            Step(1);
            Assert.Null(player.transform.Find("Visuals/VariantLook"));
            Assert.Equal(2, player.transform.Find("Visuals/Cosmetics").childCount);                  // the cap's two pieces only
        }

        [Fact]
        public void A_collectible_and_a_quest_item_are_picked_up_by_the_player_once()
        {
            var collectibles = new CollectibleService();
            var quests = new QuestService();
            var dialogue = new DialogueService();
            var star = new GameObject("Star");
            star.AddComponent<SphereCollider>();
            Set(star.AddComponent<CollectiblePickup>(), "type", CollectibleType.StarToken);
            star.GetComponent<CollectiblePickup>().Init(collectibles);
            var camera = new GameObject("LostCamera");
            camera.transform.position = new Vector3(4f, 0f, 0f);
            camera.AddComponent<BoxCollider>();
            var item = camera.AddComponent<QuestItemPickup>();
            Set(item, "questId", "quest_camera");
            Set(item, "foundLineKey", "line.found");
            item.Init(collectibles, quests, dialogue, null, null, null);
            // At y −0.5 the 2 m capsule spans y −0.5 to 1.5, so it overlaps the star's default
            // sphere collider at the origin.
            var player = Body("Player", new Vector3(0f, -0.5f, 0f));
            Step(3);

            Assert.Equal(1, collectibles.GetCount(CollectibleType.StarToken));
            Assert.False(star.activeSelf);

            player.transform.position = new Vector3(4f, -0.5f, 0f);
            Step(3);
            Assert.Equal(QuestStatus.Complete, quests.GetStatus("quest_camera"));
            // Finding the quest item must complete its quest, add 50 confetti coins and show the
            // found line key exactly as given.
            Assert.Equal(50, collectibles.GetCount(CollectibleType.ConfettiCoin));
            Assert.Equal("line.found", dialogue.CurrentLine);
            Assert.False(camera.activeSelf);
        }
    }
}
