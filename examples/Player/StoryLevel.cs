// The story level of the game's scene, beside the arenas: the wedding hall and its rooms, the hamam, the arcade, the
// yard and the ballroom with the DJ booth, as the scene file would hold them (plain shapes; blank placeholder art).
// Positions are local to the level's root; a zone's or a person's position is the floor it stands on.
using System;
using System.Collections.Generic;
using JALMENIA.Core.Collectibles;
using JALMENIA.Domain.Enemy;
using JALMENIA.Domain.Localization;
using JALMENIA.Presentation.Collectibles;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Level;
using JALMENIA.Presentation.NPC;
using UnityEngine;
using static JALMENIA.Player.GameScene;

namespace JALMENIA.Player
{
    /// <summary>
    /// Table and Build are independent. Build names texts only by key, and every key it passes
    /// appears in Texts, so a renamed key must change in both places.
    /// </summary>
    public static class StoryLevel
    {
        /// <summary>The texts the level's people and items read with no text of their own in the code (Turkish, the default locale).</summary>
        private static readonly string[] Texts =
        {
            "hud.prompt.talk_to", "[E]  {0} ile konuş",
            "hud.dialogue.continue_hint", "[E] devam",
            "hud.boss.disco_ball_name", "HİPNOZ TOPU",
            "hud.victory.title", "ZAFER!",
            "hud.victory.subtitle", "Düğün hipnozdan kurtuldu.",
            "hud.victory.play_again", "Yeniden oynamak için Boşluk / R / Enter",
            "npc.aunt.name", "Nermin Teyze",
            "npc.aunt.1", "Dans ederken kolyemi düşürdüm!",
            "npc.aunt.2", "Bulursan kiler kapısını açarım, anahtar orada.",
            "quest.necklace.found", "Nermin Teyze'nin kolyesini buldun!",
            "npc.photographer.name", "Fotoğrafçı Cem",
            "npc.photographer.greet", "Şu çayı Rıza Amca'ya götürür müsün? Dökme sakın!",
            "npc.photographer.retry", "Çay döküldü mü? Al, yenisini götür.",
            "npc.uncle.name", "Rıza Amca",
            "npc.uncle.thanks", "Sıcacık çay! Sağ ol evladım, al şu yıldızı.",
            "npc.table7.huseyin", "Hüseyin Amca",
            "npc.table7.fatma", "Fatma Teyze",
            "npc.table7.arg.1", "Bu masa bizim, davetiyede 7 yazıyor!",
            "npc.table7.arg.2", "Hayır, 7 numara pencere kenarındaki!",
            "npc.table7.end.1", "Tamam, haklıymışsın. Al şu bozuklukları, tatlıya geçelim.",
            "npc.cat.name", "Pamuk",
            "npc.cat.follow", "Miyav! (Pamuk peşine takıldı.)",
        };

        /// <summary>
        /// Makes a new LocalizationTable on each call. Texts alternates key and value, so it is
        /// read in steps of two: Texts[0] is a key, Texts[1] its Turkish value, Texts[2] the next
        /// key. An odd-length Texts would make Texts[i + 1] run past the end on the last step.
        /// </summary>
        public static LocalizationTable Table()
        {
            var entries = new List<LocalizationTable.Entry>();
            for (int i = 0; i < Texts.Length; i += 2) entries.Add(new LocalizationTable.Entry { key = Texts[i], value = Texts[i + 1] });
            // The table is created in memory first, and the entry list is handed to Set under the
            // name "entries" only after that.
            var table = ScriptableObject.CreateInstance<LocalizationTable>();
            Set(table, "entries", entries);
            return table;
        }

        /// <summary>
        /// Lays out the whole level under the root that newRoot returns, moved to x -200. Every
        /// position below is local to that root, and every object is built in code from plain
        /// components.
        /// </summary>
        public static void Build(Func<string, GameObject> newRoot)
        {
            Transform level = newRoot("StoryLevel").transform;
            level.position = new Vector3(-200f, 0f, 0f);
            // Every object goes through Go. It is parented to the level root unless another parent
            // is given. Passing false to SetParent means the localPosition set next is the one
            // that holds, so (x, y, z) is always relative to the parent.
            GameObject Go(string name, float x, float y, float z, Transform parent = null)
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent ?? level, false);
                go.transform.localPosition = new Vector3(x, y, z);
                return go;
            }
            // The collider's centre is raised by half its height, so the box stands on the given
            // y. For example, a floor at y -1 with height 1 fills -1 to 0, which puts its top, the
            // walkable surface, at local y 0.
            GameObject Box(string name, float x, float y, float z, float sx, float sy, float sz, Transform parent = null)
            {
                var go = Go(name, x, y, z, parent);
                var box = go.AddComponent<BoxCollider>();
                box.size = new Vector3(sx, sy, sz);
                box.center = new Vector3(0f, sy / 2f, 0f);
                return go;
            }
            // A trigger zone standing on the floor (the components make their collider a trigger).
            T Zone<T>(string name, float x, float y, float z, float size = 3f) where T : Component =>
                Box(name, x, y, z, size, size, size).AddComponent<T>();
            // Turns the points, in order, into Waypoint objects under the level root. Routes are
            // therefore written in level coordinates, not relative to the zone that receives them.
            Transform[] Path(params Vector3[] at)
            {
                var points = new Transform[at.Length];
                for (int i = 0; i < at.Length; i++) points[i] = Go("Waypoint", at[i].x, at[i].y, at[i].z).transform;
                return points;
            }

            // Floors: the hall, the storeroom, the kitchen, the cake, the hamam, the arcade, the yard, the ballroom, the DJ booth.
            Box("HallFloor", 0f, -1f, 0f, 40f, 1f, 40f);
            Box("StoreFloor", -10f, -1f, 23f, 8f, 1f, 6f);
            Box("KitchenFloor", 4f, -1f, 30f, 16f, 1f, 20f);
            Box("CakeFloor", 4f, -1f, 50f, 16f, 1f, 12f);
            Box("HamamFloor", -34f, -1f, 30f, 20f, 1f, 20f);
            Box("ArcadeFloor", 22f, -1f, 28f, 16f, 1f, 16f);
            Box("YardFloor", 32f, -1f, -10f, 16f, 1f, 20f);
            Box("BallroomFloor", 0f, -1f, -45f, 30f, 1f, 30f);
            // The booth floor stands at y 5 with height 0.5, so its top is at 5.5. That is the y
            // used for the booth entrance, the DJ and the end button.
            Box("DjBoothFloor", 0f, 5f, -57f, 10f, 0.5f, 6f);
            // LevelStart stands 0.1 above the hall floor's top. It is also where the death plane
            // sends the player back.
            Transform start = Go("LevelStart", 0f, 0.1f, -15f).transform;
            Go("TerraceEdge", -19f, 0f, -20f);
            // Centred at y -13 with height 2, the death plane fills -13 to -11 across 200 units.
            // That is far below every floor top (y 0) and below the y -3 legs of the underground
            // routes, so only a fall off the level reaches it.
            Set(Box("DeathPlane", 0f, -13f, 0f, 200f, 2f, 200f).AddComponent<DeathPlaneZone>(), "respawnPoint", start);

            // The hall: the opener, the hypnotised guests, the people and what they ask for.
            Go("Intro", 0f, 0f, -15f).AddComponent<IntroSequencer>();
            // The four guests stand on a 2x2 grid. Even i gives x -4 and odd i gives x 4; i below
            // 2 gives z -4, otherwise z 4. So i = 3 stands at (4, 0, 4).
            for (int i = 0; i < 4; i++)
            {
                var guest = Go($"Guest{i + 1}", i % 2 == 0 ? -4f : 4f, 0f, i < 2 ? -4f : 4f).AddComponent<HypnotizedNpc>();
                // Each spiral is a child of its guest, 2.3 above its feet, so it moves with the
                // guest.
                Set(guest, "spiralIndicator", Go("Spiral", 0f, 2.3f, 0f, guest.transform));
            }
            // The string "quest_necklace" ties three objects together: the aunt starts it when her
            // dialogue completes, the necklace is found for it, and the storeroom door takes it.
            // All three must be spelled alike.
            var aunt = Zone<NpcDialogueTrigger>("Aunt", -10f, 0f, 16f);
            Set(aunt, "nameKey", "npc.aunt.name");
            Set(aunt, "lineKeys", new[] { "npc.aunt.1", "npc.aunt.2" });
            Set(aunt, "startsQuestOnComplete", true);
            Set(aunt, "questId", "quest_necklace");
            var necklace = Zone<QuestItemPickup>("Necklace", 8f, 0f, -12f, 0.8f);
            Set(necklace, "questId", "quest_necklace");
            Set(necklace, "foundLineKey", "quest.necklace.found");
            // The storeroom behind its quest door holds the kitchen's key.
            Set(Box("StoreDoor", -10f, 0f, 20f, 2f, 3f, 0.3f).AddComponent<QuestDoor>(), "questId", "quest_necklace");
            // The door is 2 wide at x -10 and the walls are 3 wide at -12.5 and -7.5. Together
            // they cover x -14 to -6 with no gap, which is exactly the storeroom floor's width,
            // and the back wall closes z 26.
            Box("StoreWallWest", -12.5f, 0f, 20f, 3f, 3f, 0.3f);
            Box("StoreWallEast", -7.5f, 0f, 20f, 3f, 3f, 0.3f);
            Box("StoreWallBack", -10f, 0f, 26f, 8f, 3f, 0.3f);
            // The id given to this key is the same one the kitchen door is configured with below.
            var key = Zone<RoomKeyPickup>("KitchenKey", -10f, 0f, 23f, 1f);
            key.Configure("kitchen_key");
            Go("KeyMesh", 0f, 0.5f, 0f, key.transform);
            var photographer = Zone<PhotographerNpc>("Photographer", 10f, 0f, 4f);
            Set(photographer, "nameKey", "npc.photographer.name");
            Set(photographer, "greetLineKey", "npc.photographer.greet");
            Set(photographer, "retryLineKey", "npc.photographer.retry");
            var uncle = Zone<TeaDeliveryTarget>("TeaUncle", 16f, 0f, -6f);
            Set(uncle, "nameKey", "npc.uncle.name");
            Set(uncle, "thankLineKey", "npc.uncle.thanks");
            Set(uncle, "starTokenId", "star_tea");
            // The two arguing guests share the same argument and outcome lines. They differ only
            // in z and in the name key built from who, giving npc.table7.huseyin and
            // npc.table7.fatma.
            foreach (var (who, z) in new[] { ("huseyin", -4f), ("fatma", 2f) })
            {
                var member = Zone<TableArgueNpc>($"Table7_{who}", -14f, 0f, z);
                Set(member, "nameKey", $"npc.table7.{who}");
                Set(member, "argumentLineKeys", new[] { "npc.table7.arg.1", "npc.table7.arg.2" });
                Set(member, "outcomeLineKeys", new[] { "npc.table7.end.1" });
            }
            // Three coins in a row at z 10: x = -2 + 2i gives -2, 0 and 2.
            for (int i = 0; i < 3; i++)
                Set(Zone<CollectiblePickup>($"Coin{i + 1}", -2f + 2f * i, 0f, 10f, 0.6f), "type", CollectibleType.ConfettiCoin);
            var cat = Go("Cat", -16f, 0f, -14f).AddComponent<PetCat>();
            Go("Tail", 0f, 0.3f, -0.4f, cat.transform);

            // The kitchen behind its keyed door: the secret door into the cake (and the lift back), the drain under a grate.
            var kitchenDoor = Zone<KeyedDoor>("KitchenDoor", 4f, 0f, 19f);
            // The trigger at z 19 stands just in front of the slab at z 20. The slab fills the
            // 2-wide gap between the kitchen walls at x 1.5 and 6.5, the same way the storeroom
            // door does.
            kitchenDoor.Configure("kitchen_key", Box("KitchenDoorSlab", 4f, 0f, 20f, 2f, 3f, 0.3f).transform, 5f);
            Box("KitchenWallWest", 1.5f, 0f, 20f, 3f, 3f, 0.3f);
            Box("KitchenWallEast", 6.5f, 0f, 20f, 3f, 3f, 0.3f);
            // The route rises to y 2 at z 36 inside the kitchen (z 20 to 40), then drops to z 48
            // on the cake floor (z 44 to 56).
            Set(Zone<SecretKitchenDoor>("CakeDoor", 4f, 0f, 24f), "slideWaypoints", Path(new Vector3(4f, 2f, 36f), new Vector3(4f, 0.1f, 48f)));
            // The lift runs the other way: up to y 4 over the cake, across to z 34, then down into
            // the kitchen.
            Set(Zone<KitchenReturnLift>("CakeLift", 8f, 0f, 52f), "liftWaypoints",
                Path(new Vector3(8f, 4f, 52f), new Vector3(8f, 4f, 34f), new Vector3(8f, 0.1f, 34f)));
            // The grate's trigger reaches above it, so a fall onto it is seen before the landing stops it.
            var grate = Go("DrainGrate", -1f, 1f, 32f);
            // The grate object sits at y 1. With centre 0.2 and height 0.6, its trigger spans y
            // 0.9 to 1.5, just above the solid grate's top at y 1.
            var pound = grate.AddComponent<BoxCollider>();
            pound.size = new Vector3(4f, 0.6f, 4f);
            pound.center = new Vector3(0f, 0.2f, 0f);
            var target = grate.AddComponent<GroundPoundTarget>();
            // The solid grate is a child at relative y -1, so it fills y 0 to 1 above the sink
            // drain. It is the only object to disable, and the enable list is set to an empty
            // array rather than left unset.
            Set(target, "toDisableOnPound", new[] { Box("Grate", 0f, -1f, 0f, 4f, 1f, 4f, grate.transform) });
            Set(target, "toEnableOnPound", new GameObject[0]);
            // The drain under the grate (y 0 to 0.9) leads down to y -3, runs beneath the level to
            // x -30, then rises onto the hamam floor (x -44 to -24, z 20 to 40).
            Set(Box("SinkDrain", -1f, 0f, 32f, 4f, 0.9f, 4f).AddComponent<KitchenSinkPassage>(), "drainWaypoints",
                Path(new Vector3(-1f, -3f, 32f), new Vector3(-30f, -3f, 30f), new Vector3(-30f, 0.1f, 30f)));

            // The hamam: the pool, the kurna through to the arcade, the way back to the hall.
            var pool = Box("HamamPool", -38f, 0f, 30f, 8f, 3f, 8f).AddComponent<WaterVolume>();
            // The pool box fills y 0 to 3 above the root. Its surface is given in world y as the
            // root's y plus 3, so it matches the box top; the 3 has to follow the box's height.
            pool.ConfigureSurfaceY(level.position.y + 3f);
            // The rims are 0.3 thick. An offset of 4.15 is the pool's half-width of 4 plus half a
            // rim, and a length of 8.6 is the pool's 8 plus both rims, so the corners close.
            foreach (var (dx, dz, sx, sz) in new[] { (0f, -4.15f, 8.6f, 0.3f), (0f, 4.15f, 8.6f, 0.3f), (-4.15f, 0f, 0.3f, 8.6f), (4.15f, 0f, 0.3f, 8.6f) })
                Box("PoolRim", -38f + dx, 0f, 30f + dz, sx, 3f, sz);
            // The kurna route drops to y -3, passes under the level and surfaces at (22, 30),
            // inside the arcade floor (x 14 to 30, z 20 to 36).
            Set(Zone<ArcadePassage>("Kurna", -28f, 0f, 24f), "drainWaypoints",
                Path(new Vector3(-28f, -3f, 24f), new Vector3(22f, -3f, 30f), new Vector3(22f, 0.1f, 30f)));
            // Unlike the drains, this way back climbs to y 3 and lands on the hall floor at (-16,
            // 12), with no underground leg.
            Set(Zone<HamamReturnPassage>("HamamExit", -26f, 0f, 38f), "returnWaypoints",
                Path(new Vector3(-20f, 3f, 18f), new Vector3(-16f, 0.1f, 12f)));

            // The arcade, through the hall's fake wall: the token machine, the teleporter to the ballroom, the kurna's far mouth.
            Set(Zone<FakeWallShortcut>("FakeWall", 18f, 0f, 19f, 2f), "wallToHide", Go("FakeWallPanel", 18f, 0f, 20f));
            // The pad at z -33 lies inside the ballroom floor (z -60 to -30). The token machine
            // receives this same teleporter object.
            var teleporter = Zone<ArcadeTeleporter>("Teleporter", 26f, 0f, 24f);
            Set(teleporter, "destination", Go("TeleportPad", 0f, 0.1f, -33f).transform);
            Set(Zone<ArcadeTokenDispenser>("TokenMachine", 18f, 0f, 24f), "teleporter", teleporter);
            // This route is the kurna's in reverse. It comes up in the hamam at (-28, 27), beside
            // the Kurna's own trigger at (-28, 24).
            Set(Zone<ArcadeReturnPassage>("ArcadeMouth", 26f, 0f, 32f), "returnWaypoints",
                Path(new Vector3(26f, -3f, 32f), new Vector3(-28f, -3f, 27f), new Vector3(-28f, 0.1f, 27f)));

            // The yard's mooks.
            var mook = ScriptableObject.CreateInstance<EnemyDefinition>();
            // Both mooks get the same EnemyDefinition instance, made with its default values. Both
            // stand inside the yard floor (x 24 to 40, z -20 to 0).
            foreach (var (name, x, z) in new[] { ("Mook1", 30f, -14f), ("Mook2", 36f, -4f) })
            {
                var body = Go(name, x, 0f, z);
                var capsule = body.AddComponent<CapsuleCollider>();
                // Centre 0.9 with height 1.8 puts the capsule's base at the feet, so it spans y 0
                // to 1.8.
                capsule.center = new Vector3(0f, 0.9f, 0f);
                capsule.height = 1.8f;
                capsule.radius = 0.4f;
                Set(body.AddComponent<MookEnemy>(), "definition", mook);
            }

            // The ballroom: the dance floor's tiles and the boss's arena, the disco ball with its mirror tiles and its
            // weak point on top, the DJ's glass booth above, the exit.
            for (int i = 0; i < 9; i++)
            {
                // The tiles are primitive cubes, so each brings its own mesh and collider. Column
                // i % 3 and row i / 3 give x -4, 0, 4 and z -49, -45, -41. Scale 3.9 on a spacing
                // of 4 leaves gaps of 0.1.
                var tile = GameObject.CreatePrimitive(PrimitiveType.Cube);
                tile.name = "DanceTile";
                tile.transform.SetParent(level, false);
                tile.transform.localPosition = new Vector3(-4f + 4f * (i % 3), 0.05f, -49f + 4f * (i / 3));
                tile.transform.localScale = new Vector3(3.9f, 0.1f, 3.9f);
                tile.AddComponent<DiscoTile>();
            }
            // The arena's 12 by 12 box around (0, -45) holds the whole tile grid, which spans
            // about ±5.95.
            Box("BossArena", 0f, 0f, -45f, 12f, 4f, 12f).AddComponent<BossArenaZone>();
            var ball = Go("DiscoBall", 0f, 10f, -45f);
            ball.AddComponent<SphereCollider>().radius = 3f;
            ball.AddComponent<DiscoballBoss>();
            // Six projectile tiles start inactive at the ball's centre, each with a small sphere
            // collider of its own.
            for (int i = 0; i < 6; i++)
            {
                var shard = Go("MirrorTile", 0f, 0f, 0f, ball.transform);
                shard.AddComponent<SphereCollider>().radius = 0.3f;
                shard.AddComponent<DiscoTileProjectile>();
                shard.SetActive(false);
            }
            // The weak point sits 3 above the ball's centre, at the top of its radius-3 sphere.
            // Centre 0.1 and height 0.8 make it span y 12.7 to 13.5 above the root.
            var weak = Go("WeakPoint", 0f, 3f, 0f, ball.transform).AddComponent<BoxCollider>();
            weak.size = new Vector3(3f, 0.8f, 3f);
            weak.center = new Vector3(0f, 0.1f, 0f);
            weak.gameObject.AddComponent<BossWeakPoint>();
            Zone<DjBoothEntrance>("DjBoothEntrance", 0f, 5.5f, -55f);
            var glass = Go("DjBoothGlass", 0f, 5.5f, -57f);
            // Each blend is panels.Count / 2 read before the add, so the back, left and right
            // panels get 0, 0.5 and 1.
            var panels = new List<DjBoothGlass.PanelEntry>();
            foreach (var (name, x, z, tilt) in new[] { ("GlassBack", 0f, -2.9f, 0f), ("GlassLeft", -4.9f, 0f, 8f), ("GlassRight", 4.9f, 0f, -8f) })
                panels.Add(new DjBoothGlass.PanelEntry { renderer = Go(name, x, 1.5f, z, glass.transform).AddComponent<MeshRenderer>(), tiltAngleDeg = tilt, cyanPinkBlend = panels.Count / 2f });
            glass.AddComponent<DjBoothGlass>().Configure(panels.ToArray());
            var dj = Go("DJ", -2f, 5.5f, -59f);
            // The Animator is made first so the same instance can go to Configure, along with the
            // smoke and flame particle systems placed behind the DJ.
            var djAnimator = dj.AddComponent<Animator>();
            dj.AddComponent<BobbingProp>();
            dj.AddComponent<DjCharacterController>().Configure(djAnimator,
                Go("JetpackSmoke", 0f, 1f, -0.4f, dj.transform).AddComponent<ParticleSystem>(),
                Go("JetpackFlame", 0f, 0.8f, -0.4f, dj.transform).AddComponent<ParticleSystem>());
            // The button's light is a child 1.2 above it and is handed to Configure.
            var button = Zone<HypnoEndButton>("HypnoEndButton", 3f, 5.5f, -58f, 2f);
            button.Configure(Go("ButtonLight", 0f, 1.2f, 0f, button.transform).AddComponent<Light>());
            Zone<LevelCompleteZone>("Exit", 12f, 0f, -35f);
        }
    }
}
