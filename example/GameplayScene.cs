/*
 * Builds the gameplay scene. Shared systems come from Common. Next comes an inactive Prefabs root
 * holding the enemy, props, rooms, effects and buff button templates, then the dungeon generator,
 * camera, player, HUD, and the pause, settings and result panels wired to a GameplayBootstrap.
 * Objects are created before the components that reference them, and mutual references are closed
 * afterwards with Set. The buff list and price config are static and built once, when the class is
 * initialised.
 */
using System;
using System.Linq;
using _Project.Scripts.Gameplay.Features.Buff;
using _Project.Scripts.Gameplay.Features.Generator.Dungeon;
using _Project.Scripts.Gameplay.Features.Health;
using _Project.Scripts.Gameplay.Features.Parasite;
using _Project.Scripts.Gameplay.Features.Player;
using _Project.Scripts.Gameplay.Features.Props;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    internal static partial class Scenes
    {
        /// <summary>
        /// Masks are built as 1 &lt;&lt; layer; for example, walls plus props gives 256 | 512 =
        /// 768.
        /// </summary>
        public const int PlayerLayer = 6, EnemyLayer = 7, WallLayer = 8, PropLayer = 9;

        /// <summary>
        /// Each buff gets an icon sprite named after its title. toLose lists the parts the buff
        /// takes away, toApply the parts it applies to, and the effect pairs the buff type with its
        /// value.
        /// </summary>
        private static Buff Buff(string title, string description, int price, BuffType type, float value, BodyPart[] toLose, params BodyPart[] toApply) =>
            New<Buff>("_title", title, "_icon", Sprite(title), "_description", description, "_price", price,
                "_partsToLose", toLose, "_effect", New<Effect>("_buffType", type, "_value", value), "_bodyPartsToApply", toApply);

        /// <summary>
        /// Entries 3 and 4, the two with negative values, are also handed to the parasite as random
        /// effects by index, so reordering this array changes which buffs that is. All five go into
        /// the price config.
        /// </summary>
        private static readonly Buff[] Buffs =
        {
            Buff("Сила", "Урон +10", 10, BuffType.Damage, 10, new[] { BodyPart.EarLeft, BodyPart.EarRight }, BodyPart.ArmRight, BodyPart.ArmLeft),
            Buff("Живучесть", "Здоровье +50", 15, BuffType.Health, 50, new[] { BodyPart.EyeLeft }, BodyPart.Body),
            Buff("Скорость", "Быстрые ноги", 20, BuffType.Speed, 1, new[] { BodyPart.ArmLeft }, BodyPart.LegLeft, BodyPart.LegRight),
            Buff("Слабость", "Урон -5", 5, BuffType.Damage, -5, new BodyPart[0], BodyPart.ArmLeft, BodyPart.ArmRight),
            Buff("Хрупкость", "Здоровье -20", 5, BuffType.Health, -20, new BodyPart[0], BodyPart.Body),
        };

        private static readonly PricesConfig Prices = Asset<PricesConfig>("PricesConfig", "_buffPrices", Buffs);

        /// <summary>
        /// The wall layer is the default; floors and decorative pieces pass layer 0 so they stay
        /// out of the wall and prop masks.
        /// </summary>
        private static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, int layer = WallLayer, bool trigger = false)
        {
            var go = Go(name, parent, position, layer);
            go.Add<BoxCollider>("size", size, "isTrigger", trigger);
            return go;
        }

        /// <summary>
        /// The MeshRenderer is what makes Show list the object with its position.
        /// </summary>
        private static GameObject Drawn(GameObject go)
        {
            go.AddComponent<MeshRenderer>();
            return go;
        }

        /// <summary>A room prefab: floor, walls, and a door mesh (closed while active) in each door's gap.</summary>
        private static GameObject Room(string name, Transform prefabs, params Direction[] doors)
        {
            // The room root carries its own renderer.
            var room = Drawn(Go(name, prefabs));
            // The floor is 18 by 18 with its top at y = 0 (centre -0.25, height 0.5).
            Box("Floor", room.transform, new Vector3(0, -0.25f, 0), new Vector3(18, 0.5f, 18), 0);
            // ConnectorData is a non-public nested type, so it is reached by reflection, and the
            // array is made with Array.CreateInstance so its element type matches the field.
            var connectorType = typeof(DungeonRoom).GetNestedType("ConnectorData", System.Reflection.BindingFlags.NonPublic);
            var connectors = Array.CreateInstance(connectorType, doors.Length);
            // Sides 0 to 3 are cast to Direction. Each side object is turned 90 degrees about Y,
            // so the same local offsets place walls on every edge: z = 8.75 plus half of the 0.5
            // thickness reaches 9, the floor's half width.
            for (int side = 0; side < 4; side++)
            {
                var wall = Go("Side" + (Direction)side, room.transform);
                wall.transform.localRotation = Quaternion.Euler(0, 90 * side, 0);
                // A connector's index follows the door's position in the doors argument, not the
                // side number.
                int door = Array.IndexOf(doors, (Direction)side);
                if (door < 0) { Box("Wall", wall.transform, new Vector3(0, 1.5f, 8.75f), new Vector3(18, 3, 0.5f)); continue; }
                // The two 7.5-long segments centred at ±5.25 span 1.5 to 9 on each side, leaving a
                // 3-wide gap from -1.5 to 1.5 that the 3-wide door mesh fills.
                Box("WallLeft", wall.transform, new Vector3(-5.25f, 1.5f, 8.75f), new Vector3(7.5f, 3, 0.5f));
                Box("WallRight", wall.transform, new Vector3(5.25f, 1.5f, 8.75f), new Vector3(7.5f, 3, 0.5f));
                var mesh = Drawn(Box("Door" + (Direction)side, wall.transform, new Vector3(0, 1.5f, 8.75f), new Vector3(3, 3, 0.5f)));
                // Set writes through the boxed connector, and SetValue stores it at that door's
                // index.
                connectors.SetValue(Set(Activator.CreateInstance(connectorType), "_direction", (Direction)side, "_doorMesh", mesh), door);
            }
            room.Add<DungeonRoom>("_connectors", connectors);
            return room;
        }

        private static void Spawner(GameObject room, GameObject enemy)
        {
            var spawner = Go("Spawner", room.transform, new Vector3(3, 0, 3));
            // One enemy is spawned within a radius of 4, with walls and props (mask 768) treated
            // as obstacles.
            spawner.Add<Spawner>("_objectToSpawn", enemy, "_countToSpawn", 1, "_spawnPoint", Go("SpawnPoint", spawner.transform).transform,
                "_spawnRadius", 4f, "_obstacleLayers", (LayerMask)((1 << WallLayer) | (1 << PropLayer)));
        }

        private static void Props(GameObject room, Transform[] props)
        {
            var generator = Go("Props", room.transform);
            // Four spawn points, one near each corner at ±6.
            var points = new[] { new Vector3(-6, 0, -6), new Vector3(6, 0, -6), new Vector3(-6, 0, 6), new Vector3(6, 0, 6) }
                .Select((p, i) => Go("Point" + i, generator.transform, p).transform).ToArray();
            generator.Add<PropsGenerator>("_prefabs", props, "_spawnPoints", points);
        }

        private static Transform Prop(string name, Transform prefabs)
        {
            // The prop itself is on the prop layer, so player attacks and spawner obstacle checks
            // include it.
            var prop = Drawn(Box(name, prefabs, Vector3.zero, new Vector3(1, 1.2f, 1), PropLayer));
            var parts = Enumerable.Range(0, 3).Select(i =>
            {
                // Three pieces stacked at y 0.3, 0.6 and 0.9, each with a Rigidbody, on layer 0.
                var part = Drawn(Box("Piece" + i, prop.transform, new Vector3(0, 0.3f + 0.3f * i, 0), new Vector3(0.8f, 0.3f, 0.8f), 0));
                return part.AddComponent<Rigidbody>();
            }).ToArray();
            prop.Add<Prop>("propParts", parts);
            return prop.transform;
        }

        private static GameObject Enemy(Transform prefabs)
        {
            // The collider is on the enemy layer, which PlayerCombat's mask includes.
            var enemy = Go("Skeleton", prefabs, layer: EnemyLayer);
            enemy.Add<CapsuleCollider>("center", new Vector3(0, 1, 0));
            // Kinematic, so physics does not push the agent-driven body.
            enemy.Add<Rigidbody>("isKinematic", true);
            enemy.Add<NavMeshAgent>("stoppingDistance", 0.5f);
            var health = enemy.AddComponent<Health>();
            var model = Drawn(Go("Model", enemy.transform));
            var effects = Go("EffectsPoint", enemy.transform, new Vector3(0, 1, 0)).transform;
            // The target and player masks are the player layer (64); the obstacle mask is the wall
            // layer (256). The spawn and death effects are created under Prefabs, so they are
            // inactive templates.
            enemy.Add<EnemyMovement>("_targetMask", (LayerMask)(1 << PlayerLayer), "_obstacleMask", (LayerMask)(1 << WallLayer),
                "_animator", model.AddComponent<Animator>(), "_attackPoint", Go("AttackPoint", enemy.transform, new Vector3(0, 1, 1)).transform,
                "_playerLayers", (LayerMask)(1 << PlayerLayer), "_effectSpawn", Drawn(Go("SpawnEffect", prefabs)), "_effectsPoint", effects);
            // The health bar floats 2.5 units above the enemy on its own canvas.
            var bar = Go("HealthCanvas", enemy.transform, new Vector3(0, 2.5f, 0), ui: true);
            bar.AddComponent<BillyBoardCanvas>();
            bar.Add<EnemyHealth>("_enemy", enemy, "_canvas", bar.AddComponent<Canvas>(), "_health", health,
                "_fillImage", Image("HealthFill", bar.transform, Color.white), "_effectPoint", effects, "_death", Drawn(Go("DeathEffect", prefabs)));
            return enemy;
        }

        public static void BuildGameplay()
        {
            Common(out var audio, out var save, out var input, out var data, out var canvas);
            var ui = canvas.transform;
            var prefabs = Go("Prefabs");
            // Deactivated before anything is added, so every object built under it is inactive in
            // the hierarchy and serves only as a template; Show and Click skip it.
            prefabs.SetActive(false);

            var enemy = Enemy(prefabs.transform);
            // The template handed to every body part as "_parties".
            var piece = Drawn(Go("Piece", prefabs.transform));
            piece.AddComponent<Rigidbody>();
            var props = new[] { Prop("Barrel", prefabs.transform), Prop("Crate", prefabs.transform) };
            // The start and cross rooms open on all four sides, the corridor up and down, the
            // corner up and right, and the end room only up.
            var start = Room("StartRoom", prefabs.transform, Direction.UP, Direction.RIGHT, Direction.DOWN, Direction.LEFT);
            var cross = Room("CrossRoom", prefabs.transform, Direction.UP, Direction.RIGHT, Direction.DOWN, Direction.LEFT);
            Spawner(cross, enemy);
            Props(cross, props);
            var corridor = Room("CorridorRoom", prefabs.transform, Direction.UP, Direction.DOWN);
            Props(corridor, props);
            var spikes = Drawn(Box("Spikes", corridor.transform, new Vector3(0, 0.25f, 0), new Vector3(2, 0.5f, 2), 0, true));
            // The spike trap sits in the corridor; its trigger event, filtered to the player
            // layer, calls Spikes.Effect.
            spikes.Add<EventByTrigger>("_unityEvent", Event(spikes.AddComponent<Spikes>().Effect), "_layerMask", (LayerMask)(1 << PlayerLayer));
            var corner = Room("CornerRoom", prefabs.transform, Direction.UP, Direction.RIGHT);
            Spawner(corner, enemy);
            var end = Room("EndRoom", prefabs.transform, Direction.UP);
            var portal = Drawn(Box("Portal", end.transform, new Vector3(0, 1, 0), new Vector3(3, 2, 3), 0, true));
            var quota = Go("QuotaCanvas", portal.transform, new Vector3(0, 2, 0), ui: true);
            quota.AddComponent<Canvas>();
            portal.Add<Door>("_quotaText", Text("Quota", quota.transform));
            // The portal names the GameManager type and its NewLevel method as strings, not as a
            // reference; entering it with a player-layer collider invokes that lookup.
            var find = portal.Add<FindAndExecute>("_componentTypeName", "GameManager", "_methodName", "NewLevel");
            portal.Add<EventByTrigger>("_unityEvent", Event(find.FindAndExecuteMethod), "_layerMask", (LayerMask)(1 << PlayerLayer));

            var dungeon = Go("Dungeon");
            var surface = dungeon.AddComponent<NavMeshSurface>();
            // The dungeon gets one start room, three middle room types and one end room, and
            // BakeSurface links the generator to the NavMesh surface.
            var generator = dungeon.Add<DungeonGenerator>("_startRoomPrefab", start, "_roomPrefabs", new[] { cross, corridor, corner }, "_endRoomPrefab", end);
            dungeon.Add<BakeSurface>("_navMeshSurface", surface, "_dungeonGenerator", generator);

            var announce = Ui("Announce", ui);
            var fade = Image("Fade", announce.transform, Color.black);
            // The fade image starts inactive.
            fade.gameObject.SetActive(false);
            var viewer = announce.Add<GameplayViewer>("_fadeImage", fade, "_levelText", Text("LevelText", announce.transform));

            var cameraTarget = Go("CameraTarget");
            // The camera is a child of CameraTarget, offset 14 up and 10 back and pitched down
            // 54.5 degrees.
            var camera = Go("Main Camera", cameraTarget.transform, new Vector3(0, 14, -10)).Add<Camera>();
            camera.tag = "MainCamera";
            camera.transform.localRotation = Quaternion.Euler(54.5f, 0, 0);

            var player = Go("Player", layer: PlayerLayer);
            var manager = Go("GameManager").Add<GameManager>("_gameplayViewer", viewer, "_dungeonGenerator", generator, "_player", player.transform);
            // The data handler is given the manager only after both exist.
            Set(data, "_gameManager", manager);
            // With centre 1.5 and height 3, the capsule spans y 0 to 3.
            player.Add<CharacterController>("center", new Vector3(0, 1.5f, 0), "height", 3f, "radius", 0.8f);
            var model = Go("Model", player.transform);
            var body = Go("Zombie", model.transform);
            var head = Drawn(Go("HeadOnly", model.transform));
            var attackPoint = Go("AttackPoint", model.transform, new Vector3(0, 1, 1));
            var health = player.AddComponent<Health>();
            var movement = player.Add<PlayerMovement>("_playerCamera", camera, "_playerModel", player.transform, "_headObject", head,
                "_zombieObject", body, "_inputHandler", input, "_cameraTarget", cameraTarget.transform);
            // Attacks hit the enemy and prop layers, 128 | 512 = 640; the reload bar is a green
            // image on the canvas.
            var combat = player.Add<PlayerCombat>("_attackPoint", attackPoint.transform, "_trailRenderer", Go("Trail", attackPoint.transform).AddComponent<TrailRenderer>(),
                "_enemyLayers", (LayerMask)((1 << EnemyLayer) | (1 << PropLayer)), "_reloadAmount", Image("ReloadBar", ui, Color.green));
            player.Add<PlayerAnimations>("_animator", model.AddComponent<Animator>());
            var stats = player.Add<PlayerStats>("_playerCombat", combat, "_health", health);

            // The head relies on the eyes and ears, and the body on the limbs; every other part
            // relies on none.
            BodyPart[] Relying(BodyPart part) => part switch
            {
                BodyPart.Head => new[] { BodyPart.EyeLeft, BodyPart.EyeRight, BodyPart.EarLeft, BodyPart.EarRight },
                BodyPart.Body => new[] { BodyPart.ArmLeft, BodyPart.ArmRight, BodyPart.LegLeft, BodyPart.LegRight },
                _ => new BodyPart[0],
            };
            // One Parts value for each BodyPart except None, in enum order. Each gets a canvas
            // icon starting on its Normal sprite, Normal, Positive and Negative sprites, one
            // rendered object under the Zombie body, its reliant parts, and the piece template.
            var parts = Enum.GetValues<BodyPart>().Where(p => p != BodyPart.None).Select(p => New<Parts>("_partType", p,
                "_partImage", Set(Image(p + "Icon", ui, Color.white), "sprite", Sprite(p + "Normal")), "_partSpriteNormal", Sprite(p + "Normal"),
                "_partSpritePositiveEffect", Sprite(p + "Positive"), "_partSpriteNegativeEffect", Sprite(p + "Negative"),
                "_partObjects", new[] { Drawn(Go(p.ToString(), body.transform)) }, "_reliantParts", Relying(p), "_parties", new[] { piece })).ToArray();
            var partsController = player.Add<PartsController>("_availableParts", parts, "_playerMovement", movement, "_playerStats", stats,
                "_badVisionVolume", Go("BadVision").Add<Volume>("weight", 0f), "_partDeadColor", new Color(0.3f, 0.3f, 0.3f),
                "_partEffectColor", new Color(1f, 0.9f, 0.4f), "_partSpawn", player.transform);

            var offer = Panel<ParasiteViewer>("BuffOffer", ui);
            // The buff button template lives under the inactive Prefabs root.
            var buttonPrefab = Go("BuffButton", prefabs.transform, ui: true);
            buttonPrefab.Add<Image>("sprite", Blank);
            buttonPrefab.Add<BuffButton>("_button", buttonPrefab.AddComponent<Button>(), "_titleText", Text("Title", buttonPrefab.transform),
                "_descriptionText", Text("Description", buttonPrefab.transform), "_priceText", Text("Price", buttonPrefab.transform),
                "_iconImage", Image("Icon", buttonPrefab.transform, Color.white));
            // The parasite and the offer panel refer to each other, so the panel's fields are
            // filled after the parasite exists; the satiety threshold starts at 1.
            var parasite = player.Add<ParasiteController>("_partsController", partsController, "_randomEffects", new[] { Buffs[3], Buffs[4] },
                "_health", health, "_viewer", offer, "_progressImage", Image("ParasiteBar", ui, Color.red, 0f),
                "_hungerIndicatorImage", Image("HungerIcon", ui, Color.white), "_levelText", Text("ParasiteLevel", ui),
                "_levelString", "Паразит ", "_initialSatietyThreshold", 1);
            Set(offer, "_buttonsParent", Ui("Buttons", offer.transform).transform, "_buffButton", buttonPrefab, "_parasite", parasite, "_pricesConfig", Prices);
            // A visible Test button is wired to partsController.Test.
            Button("Test", ui).onClick.AddPersistentListener(partsController.Test);

            var pause = Panel<PauseViewer>("PausePanel", ui);
            // Settings' Back button returns to the pause panel.
            var settings = Settings(ui, save, pause);
            var result = Panel<GameResultViewer>("ResultPanel", ui);
            // The bootstrap is created before the pause and result panels so both can reference
            // it.
            var bootstrap = Go("GameplayBootstrap").AddComponent<GameplayBootstrap>();
            Set(pause, "_continueButton", Button("Continue", pause.transform), "_endGameButton", Button("EndGame", pause.transform),
                "_settingsButton", Button("Settings", pause.transform), "_backInMenuButton", Button("BackInMenu", pause.transform),
                "_gameplayBootstrap", bootstrap, "_settingsViewer", settings);
            Set(result, "_resultText", Text("Result", result.transform), "_recordText", Text("Record", result.transform),
                "_restartButton", Button("Restart", result.transform), "_menuButton", Button("Menu", result.transform), "_gameplayBootstrap", bootstrap);
            // _buttonsOnScene collects the buttons of the pause, settings and result panels,
            // including inactive ones, because true is passed.
            Set(bootstrap, "_gameManager", manager, "_inputHandler", input, "_pauseViewer", pause, "_audioSystem", audio,
                "_buttonsOnScene", pause.GetComponentsInChildren<Button>(true).Concat(settings.GetComponentsInChildren<Button>(true))
                    .Concat(result.GetComponentsInChildren<Button>(true)).ToArray(),
                "_gameResultViewer", result, "_dataHandler", data, "_playerHealth", health);
        }
    }
}
