/*
 * Play-mode tests for level generation, enemies, combat, spawners and breakable props, checked
 * through scripted Run commands and direct inspection of scene objects. Dungeon rooms are checked
 * for grid layout and door states, and the end-room portal for the kill quota it requires. Enemy
 * tests first call Lone, which leaves one enemy facing the player at a chosen distance. Attack
 * tests then use UntilAttack to wait for that enemy's attack animation before acting. Spawner and
 * prop tests place blockers or props by hand and call Spawn or TakeDamage directly.
 */
using System.Linq;
using System.Reflection;
using _Project.Scripts.Gameplay.Features.Generator.Dungeon;
using _Project.Scripts.Gameplay.Features.Health;
using _Project.Scripts.Gameplay.Features.Props;
using UnityEngine;
using Xunit;
using static Tests.Play;
using Object = UnityEngine.Object;

namespace Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Unsorted search, so the order of the result is not fixed; callers that take element 0
        /// get an arbitrary instance.
        /// </summary>
        private static T[] All<T>() where T : Object => Object.FindObjectsByType<T>(FindObjectsSortMode.None);
        private static Health PlayerHealth => Object("Player").GetComponent<Health>();

        /// <summary>A run with one enemy left, standing at (0, 0, z) and facing the player at the origin.</summary>
        private static (EnemyMovement, string) Lone(float z)
        {
            // Waits three seconds so the level and its enemies exist; the output of that wait is
            // returned for animation checks.
            Start("GameplayScene");
            var output = Run("wait 3");
            var enemies = All<EnemyMovement>();
            foreach (var other in enemies.Skip(1)) Object.Destroy(other.gameObject);
            enemies[0].transform.position = new Vector3(0, 0, z);
            // A 180 degree yaw turns the enemy toward -z, so it looks back at the player at the
            // origin.
            enemies[0].transform.rotation = Quaternion.Euler(0, 180, 0);
            return (enemies[0], output);
        }

        private static void UntilAttack()
        {
            var output = "";
            // Polls in 0.05 s steps for at most 60 rounds, about 3 s, keeping all output, and
            // stops as soon as the attack animation appears.
            for (int i = 0; i < 60 && !output.Contains("SkeletonAttack"); i++) output += Run("wait 0.05");
            Assert.Contains("SkeletonAttack", output);
        }

        [Fact]
        public void LevelOneIsAnnouncedThenDungeonPlayerAndQuota()
        {
            Start("GameplayScene");
            var player = Object("Player").transform;
            // The player is moved off the origin first, so the later check proves that level start
            // puts the player back at (0, 0, 0).
            player.position = new Vector3(5, 0, 5);
            Assert.Contains("text LevelText: Уровень 1", Run("wait 1", "show LevelText"));
            // One second in, only the level announcement has appeared and no rooms exist yet.
            Assert.Empty(All<DungeonRoom>());
            var quota = Run("wait 2", "show Quota");
            var manager = Find<GameManager>();
            Assert.Equal(1, manager.CurrentLevel);
            Assert.Equal(Vector3.zero, player.position);
            Assert.True(manager.CountToNextLevel > 0);
            // The kill quota equals the number of enemies spawned, so clearing every enemy meets
            // it.
            Assert.Equal(manager.CountToNextLevel, All<EnemyMovement>().Length);
            Assert.Contains($"text Quota: <sprite name=\"SoulIcon\"> 0/{manager.CountToNextLevel}", quota);
        }

        [Fact]
        public void DungeonRoomsEndRoomAndDoorsFollowTheirNeighbours()
        {
            StartRun();
            var rooms = All<DungeonRoom>();
            Assert.Equal(25, rooms.Length);
            Assert.Equal(25, rooms.Select(r => r.GridPosition).Distinct().Count());
            // Rooms sit 18 units apart: grid (2, -1) lies at world (36, 0, -18).
            Assert.All(rooms, r => Assert.Equal(new Vector3(r.GridPosition.x * 18, 0, r.GridPosition.y * 18), r.transform.position));
            Assert.Equal(Vector2Int.zero, Assert.Single(rooms, r => r.Type == RoomType.START).GridPosition);
            float Far(DungeonRoom r) => Vector2Int.Distance(Vector2Int.zero, r.GridPosition);
            // The end room is at least as far from the start, in Euclidean grid distance, as any
            // normal room.
            var end = Far(Assert.Single(rooms, r => r.Type == RoomType.END));
            Assert.All(rooms.Where(r => r.Type == RoomType.NORMAL), r => Assert.True(Far(r) <= end));
            var doors = rooms.SelectMany(r => r.GetComponentsInChildren<Transform>(true).Where(t => t.gameObject.name.StartsWith("Door"))
                .Select(t => (t, side: Vector3.Scale(t.position - r.transform.position, new Vector3(1, 0, 1)) / 8.75f))).ToList();
            // A door is active only when no other door lies 0.5 units further out on its side.
            // Example: a door at x = 8.75 of a room at 0 meets the door of the room at 18, which
            // sits at 18 - 8.75 = 9.25; so shared walls are open, while doors on outer walls stay
            // active.
            Assert.All(doors, d => Assert.Equal(
                !doors.Any(o => (o.t.position - d.t.position - d.side * 0.5f).magnitude < 0.01f), d.t.gameObject.activeSelf));
        }

        [Fact]
        public void EndRoomDoorStartsNextLevelOnlyWithQuotaMet()
        {
            StartRun();
            var manager = Find<GameManager>();
            var player = Object("Player").transform;
            var portal = Object("Portal").transform.position;
            var oldRoom = Find<DungeonRoom>();
            // Standing on the portal before the quota is met must not advance the level.
            player.position = new Vector3(portal.x, 0, portal.z);
            Assert.DoesNotContain("Уровень 2", Run("wait 0.5", "show LevelText"));
            Assert.Equal(1, manager.CurrentLevel);

            // Parks the player 4 units south of the portal and kills every enemy with -100 so the
            // quota is met.
            player.position = new Vector3(portal.x, 0, portal.z - 4);
            foreach (var enemy in All<EnemyMovement>()) enemy.GetComponent<Health>().ChangeHealth(-100);
            Run("wait 2");
            Assert.Equal(manager.CountToNextLevel, manager.KilledEnemiesCount);
            // Holding W for 1.5 s walks the player into the portal.
            Assert.Contains("Уровень 2", Run("input Keyboard/w 1", "wait 1.5", "input Keyboard/w 0", "show LevelText"));
            var quota = Run("wait 2.5", "show Quota");
            Assert.Equal(2, manager.CurrentLevel);
            // Unity's overloaded equality reports the destroyed room as null, so the old level was
            // torn down and a new one of 25 rooms was built.
            Assert.True(oldRoom == null);
            Assert.Equal(25, All<DungeonRoom>().Length);
            Assert.Equal(0, manager.KilledEnemiesCount);
            Assert.Equal(All<EnemyMovement>().Length, manager.CountToNextLevel);
            Assert.Contains($"0/{manager.CountToNextLevel}", quota);
        }

        [Fact]
        public void EnemyPatrolsSpotsChasesAndAttacks()
        {
            var (enemy, output) = Lone(6);
            Assert.Contains("plays SkeletonWalk", output);
            Assert.Contains("plays SkeletonDetect", Run("wait 1"));
            // The enemy stands still while the detect animation plays, checked to 2 decimals.
            Assert.Equal(6f, enemy.transform.position.z, 2);
            Assert.Contains("plays SkeletonAttack", Run("wait 3.5"));
            // It closes from z = 6 to within 2.05 of the player before striking, and one hit takes
            // the player from 100 to 90.
            Assert.True(enemy.transform.position.z <= 2.05f);
            Assert.Equal(90f, PlayerHealth.CurrentHealth);
        }

        [Fact]
        public void HitCancelsPendingEnemyAttackAndKnocksBack()
        {
            var (enemy, _) = Lone(1.5f);
            UntilAttack();
            // A click during the enemy's wind-up cancels its attack, leaves the player at full
            // health and takes 20 from the enemy.
            Run("input Mouse/leftButton 1", "wait 0.1", "input Mouse/leftButton 0", "wait 0.7");
            Assert.True(enemy.transform.position.z > 3.5f);
            // After the hit flash the model's emission returns to all zeros.
            Assert.Contains("emission colour RGBA(0.00, 0.00, 0.00, 0.00)", Run("wait 1", "show Model"));
            Assert.Equal(100f, PlayerHealth.CurrentHealth);
            Assert.Equal(80f, enemy.GetComponent<Health>().CurrentHealth);
        }

        [Fact]
        public void BlockedEnemyDamageIsAtLeastOne()
        {
            Lone(1.5f);
            var combat = Find<_Project.Scripts.Gameplay.Features.Player.PlayerCombat>();
            // Sets the private block multiplier to zero through reflection, so a blocked hit would
            // scale to 0 without the floor.
            combat.GetType().GetField("_blockDamageMultiplier", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(combat, 0f);
            Run("input Mouse/rightButton 1");
            UntilAttack();
            Run("wait 1.7");
            // The blocked hit still costs 1, leaving 99.
            Assert.Equal(99f, PlayerHealth.CurrentHealth);
        }

        [Fact]
        public void KilledEnemyDiesSinksAndCountsAsKill()
        {
            var (enemy, _) = Lone(1.5f);
            var health = enemy.GetComponent<Health>();
            // -90 leaves a tenth of the enemy's health, which is why the bar fill is asserted as
            // 0.1 after the killing click.
            health.ChangeHealth(-90);
            var bar = enemy.GetComponentInChildren<Canvas>();
            Run("input Mouse/leftButton 1", "wait 0.1", "input Mouse/leftButton 0", "wait 0.3");
            Assert.Equal(0.1f, enemy.GetComponentInChildren<UnityEngine.UI.Image>().fillAmount, 2);
            // The health bar turns to match the main camera's rotation.
            Assert.Equal(Camera.main.transform.rotation, bar.transform.rotation);
            var shown = Run("wait 0.5", "show");
            Assert.False(enemy.enabled || bar.enabled);
            Assert.All(enemy.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
            Assert.Contains("object DeathEffect(Clone)", shown);
            // The dying enemy has disabled movement, bar and colliders, then sinks below y = 0
            // before it is destroyed.
            Assert.True(enemy.transform.position.y < 0);
            var quota = Run("wait 1.5", "show");
            Assert.True(enemy == null);
            Assert.Equal(1, Find<GameManager>().KilledEnemiesCount);
            Assert.Contains($"> 1/{Find<GameManager>().CountToNextLevel}", quota);
            // A single kill updates both the quota counter and the parasite level text.
            Assert.Contains("text ParasiteLevel: Паразит 2", quota);
        }

        [Fact]
        public void SpawnersPlaceCopiesOnFreeSpotsWithinRadius()
        {
            StartRun();
            // Each spawn effect sits one unit above the point where its copy was placed.
            var spots = Host.Objects.Where(o => o.name == "SpawnEffect(Clone)").Select(o => o.transform.position - Vector3.up).ToList();
            var spawners = All<Spawner>();
            Assert.Equal(spawners.Sum(s => s.CountToSpawn), spots.Count);
            // Each spawner's copies lie within 4.01 units of its first child, and together they
            // match the summed CountToSpawn.
            Assert.All(spawners, s => Assert.Equal(s.CountToSpawn, spots.Count(p => (p - s.transform.GetChild(0).position).magnitude <= 4.01f)));
            // No spot overlaps layers 8 or 9 within a 0.5 radius; the mask is 256 | 512 = 768.
            Assert.All(spots, p => Assert.False(Physics.CheckSphere(p, 0.5f, (1 << 8) | (1 << 9))));
        }

        [Fact]
        public void SpawnerSkipsCopyWhenEverySpotIsBlocked()
        {
            StartRun();
            var spawner = All<Spawner>()[0];
            var block = new GameObject("Block") { layer = 8 };
            block.transform.position = spawner.transform.GetChild(0).position;
            // A 10 × 10 box on layer 8 reaches 5 units from the centre, covering every spot within
            // the spawn radius, so Spawn finds no free spot.
            block.AddComponent<BoxCollider>().size = new Vector3(10, 3, 10);
            int count = All<EnemyMovement>().Length;
            spawner.Spawn();
            Assert.Equal(count, All<EnemyMovement>().Length);
            // With the blocker disabled, the same call places exactly one copy.
            block.SetActive(false);
            spawner.Spawn();
            Assert.Equal(count + 1, All<EnemyMovement>().Length);
        }

        [Fact]
        public void PropsStandOnDistinctPointsAndBreakOnceWhenHit()
        {
            StartRun();
            foreach (var generator in All<PropsGenerator>())
            {
                var props = generator.GetComponentsInChildren<Prop>().Select(p => p.transform.position).ToList();
                var points = generator.GetComponentsInChildren<Transform>().Where(t => t.gameObject.name.StartsWith("Point")).Select(t => t.position);
                Assert.InRange(props.Count, 1, 4);
                Assert.Equal(props.Count, props.Distinct().Count());
                // Each generator places 1 to 4 props, on distinct positions, each on one of its
                // Point children.
                Assert.All(props, p => Assert.Contains(points, t => (t - p).magnitude < 0.01f));
            }
            var prop = Find<Prop>();
            // Puts the prop 1.5 units in front of the player so the click reaches it.
            prop.transform.position = new Vector3(0, 0, 1.5f);
            var pieces = prop.GetComponentsInChildren<Rigidbody>();
            Run("input Mouse/leftButton 1", "wait 0.15", "input Mouse/leftButton 0");
            Assert.False(prop.GetComponent<Collider>().enabled);
            Assert.All(pieces, p => Assert.False(p.isKinematic));
            var velocities = pieces.Select(p => p.velocity).ToList();
            // A second hit on an already broken prop leaves the velocities of its pieces
            // unchanged.
            prop.TakeDamage();
            Assert.Equal(velocities, pieces.Select(p => p.velocity));
            Run("wait 2.8");
            // The pieces shrink below full scale after 2.8 s, and they and the prop are destroyed
            // 0.4 s later.
            Assert.All(pieces, p => Assert.True(p.transform.localScale.x < 1));
            Run("wait 0.4");
            Assert.True(prop == null && pieces.All(p => p == null));
        }
    }
}
