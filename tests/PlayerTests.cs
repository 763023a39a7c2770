/*
 * Plays runs in the gameplay scene and checks the player's body, combat, health and parasite
 * against what the scene prints and what its components hold. Each test calls StartRun for a fresh
 * folder and a built dungeon. It then mixes typed input from Run with direct calls such as
 * RemoveBodyPart, FeedParasite and ChangeHealth to reach a state quickly. Offer, Buy and Put build
 * on each other: Offer asks the parasite viewer for buffs and returns the titles shown, Buy clicks
 * one, and Put applies an offered button's effect to a chosen part without a click. Health starts
 * at 100 for player and enemy.
 */
using System.Linq;
using _Project.Scripts.Gameplay.Features.Buff;
using _Project.Scripts.Gameplay.Features.Health;
using _Project.Scripts.Gameplay.Features.Parasite;
using _Project.Scripts.Gameplay.Features.Player;
using _Project.Scripts.Gameplay.Features.Props;
using UnityEngine;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class PlayerTests
    {
        static GameObject Player => Object("Player");
        static Health Hp => Player.GetComponent<Health>();
        static PartsController Parts => Find<PartsController>();
        static PlayerMovement Movement => Find<PlayerMovement>();
        static Animator Anim => Player.GetComponentInChildren<Animator>();
        /// <summary>
        /// Searches every object, active or not, unlike Object, so the viewer is still found after
        /// buying hides it.
        /// </summary>
        static ParasiteViewer Viewer => Host.Objects.Select(g => g.GetComponent<ParasiteViewer>()).First(v => v != null);

        /// <summary>
        /// SuggestBuffs is called directly; half a second later show Title lists the titles
        /// offered.
        /// </summary>
        static string Offer()
        {
            Viewer.SuggestBuffs();
            return Run("wait 0.5", "show Title");
        }

        /// <summary>
        /// Clicking a title needs an offer on screen, so Buy always makes a fresh one first.
        /// </summary>
        static void Buy(string title)
        {
            Offer();
            Run("click " + title, "wait 0.5");
        }

        /// <summary>
        /// Takes the effect from the offered button with that title, so an offer must be up; First
        /// throws if no button has it. The effect goes onto the given part directly.
        /// </summary>
        static void Put(BodyPart part, string title) => Parts.ApplyEffectToPart(part,
            Host.Objects.Select(g => g.GetComponent<BuffButton>()).First(b => b?._buff?.Title == title)._buff.Effect);

        /// <summary>
        /// Moves whichever enemy FindAnyObjectByType returns; the bite test relies on later calls
        /// returning the same one.
        /// </summary>
        static Health Enemy(float x, float z)
        {
            var enemy = Find<EnemyMovement>();
            enemy.transform.position = new Vector3(x, 0, z);
            return enemy.GetComponent<Health>();
        }

        /// <summary>Takes the dungeon's enemies away, so none that wanders in stops the player's walk.</summary>
        static void Alone()
        {
            foreach (var enemy in UnityEngine.Object.FindObjectsByType<EnemyMovement>(FindObjectsSortMode.None)) UnityEngine.Object.Destroy(enemy.gameObject);
        }

        /// <summary>
        /// Holds for 0.1 s, then waits a full second so the reload, full 1.1 s after the press,
        /// ends before the next swing.
        /// </summary>
        static void Swing() => Run("input Mouse/leftButton 1", "wait 0.1", "input Mouse/leftButton 0", "wait 1");

        [Fact]
        public void MoveAcceleratesLookTurnsAndStepsAlternate()
        {
            StartRun();
            Alone();
            // With the pointer low in the middle of the screen the model faces -z; one second of D
            // leaves x between 3 and 5.9, short of full speed because movement speeds up from
            // rest.
            var output = Run("input Mouse/position 960 100", "input Keyboard/d 1", "wait 1");
            var at = Player.transform.position;
            Assert.InRange(at.x, 3f, 5.9f);
            Assert.True(Anim.transform.forward.z < -0.9f);
            // The camera target leads the player toward the pointer, more than a unit along -z.
            Assert.True(Object("CameraTarget").transform.position.z < at.z - 1f);
            Assert.Matches(@"PlayerWalk_L[\s\S]*PlayerWalk_R", output);
        }

        [Fact]
        public void SwingHurtsEnemyAndBreaksPropOnceAndReloads()
        {
            StartRun();
            // Enemy ahead-left and prop ahead-right, both in one swing: the enemy drops from 100
            // to 80 and the prop's collider goes off.
            var enemy = Enemy(-0.6f, 1f);
            var prop = Find<Prop>();
            prop.transform.position = new Vector3(0.6f, 0, 1f);
            // Half a second after the press the bar shows 0.4 to 0.5, and after 1.1 s it is full;
            // the comma in "fill 1," keeps it from matching 0.1 or 10.
            var output = Run("input Mouse/leftButton 1", "wait 0.1", "input Mouse/leftButton 0", "wait 0.4", "show ReloadBar", "wait 0.6", "show ReloadBar");
            Assert.Contains("Effects plays PlayerAttack", output);
            Assert.Equal(80, enemy.CurrentHealth);
            Assert.False(prop.GetComponent<Collider>().enabled);
            Assert.Matches(@"ReloadBar: fill 0\.[45]", output);
            Assert.Contains("ReloadBar: fill 1,", output);
        }

        [Fact]
        public void BiteWithoutArmsHeadbuttAsHeadAlone()
        {
            StartRun();
            // Without arms the attack is a bite for 10 (100 to 90); without legs as well it stays
            // 10 (to 80); the head alone hits for 15 at 1.5 units (to 65).
            foreach (var part in new[] { BodyPart.ArmLeft, BodyPart.ArmRight }) Parts.RemoveBodyPart(part);
            var enemy = Enemy(0, 1f);
            Swing();
            Assert.Equal(90, enemy.CurrentHealth);
            foreach (var part in new[] { BodyPart.LegLeft, BodyPart.LegRight }) Parts.RemoveBodyPart(part);
            // The return value is dropped: the same enemy is moved back in front and enemy still
            // points at it.
            Enemy(0, 1f);
            Swing();
            Assert.Equal(80, enemy.CurrentHealth);
            Parts.RemoveBodyPart(BodyPart.Body);
            Enemy(0, 1.5f);
            Swing();
            Assert.Equal(65, enemy.CurrentHealth);
        }

        [Fact]
        public void AnimatorFollowsMoveBlockAttackAndLegs()
        {
            StartRun();
            // A short wait after each input is enough for the Animator to follow, down to 0.02 s
            // for IsAttack.
            Run("input Keyboard/d 1", "wait 0.5");
            Assert.True(Anim.GetFloat("Speed") > 0.5f);
            Run("input Keyboard/d 0", "input Mouse/rightButton 1", "wait 0.5");
            Assert.True(Anim.GetBool("IsBlock"));
            Run("input Mouse/rightButton 0", "wait 0.1", "input Mouse/leftButton 1", "wait 0.02");
            Assert.True(Anim.GetBool("IsAttack"));
            // Losing the left leg sets IsLeft and clears every other flag, even IsAttack while the
            // button is still held.
            Parts.RemoveBodyPart(BodyPart.LegLeft);
            Run("wait 0.1");
            Assert.True(Anim.GetBool("IsLeft"));
            Assert.False(Anim.GetBool("IsRight") || Anim.GetBool("IsBlock") || Anim.GetBool("IsAttack") || Anim.GetBool("IsRunning"));
        }

        [Fact]
        public void TestButtonTakesHeadWithItsPartsAndEndsRun()
        {
            StartRun();
            // The Test button removes the head with its eyes and ears, scatters five Piece
            // objects, turns the BadVision volume fully on and offers Restart.
            var output = Run("click Test", "wait 1", "show");
            Assert.DoesNotMatch(@"object (Head|Eye|Ear)\w* at", output);
            Assert.Contains("object Body at", output);
            Assert.Equal(5, Host.Objects.Count(g => g.name == "Piece(Clone)"));
            Assert.Contains("volume BadVision: weight 1", output);
            Assert.Contains("button Restart", output);
        }

        [Fact]
        public void BoughtEffectsChangeDamageHealthAndSpeed()
        {
            StartRun();
            // Each buy is a fresh offer and click: the damage buff takes a swing from 20 to 30,
            // the health buff max health to 150, the speed buff speed to 10 with the running flag
            // on.
            Buy("Сила");
            var enemy = Enemy(0, 1.5f);
            Swing();
            Assert.Equal(70, enemy.CurrentHealth);
            Buy("Живучесть");
            Assert.Equal(150, Hp.MaxHealth);
            Buy("Скорость");
            Assert.Equal(10, Movement.Speed);
            Assert.True(Anim.GetBool("IsRunning"));
        }

        [Fact]
        public void EffectIsUndoneWhenReplacedOrItsPartLost()
        {
            StartRun();
            // Put needs buttons on screen, so one offer is made and reused for every Put.
            Offer();
            Put(BodyPart.Body, "Живучесть");
            // The same effect twice on the body gives 150, not 200: the second replaces the first
            // and undoes it.
            Put(BodyPart.Body, "Живучесть");
            Assert.Equal(150, Hp.MaxHealth);
            Put(BodyPart.LegLeft, "Скорость");
            Put(BodyPart.LegRight, "Скорость");
            // Three speed effects on two legs give 20, since the right leg's second replaces its
            // first; the 3 is the decimal precision of the comparison.
            Put(BodyPart.LegRight, "Скорость");
            Assert.Equal(20, Movement.Speed, 3);
            // Losing a leg undoes its effect and switches to one-leg movement; losing the body
            // drops max health back to 100.
            Parts.RemoveBodyPart(BodyPart.LegRight);
            Assert.Equal(SpeedType.OneLeg, Movement.CurrentSpeedType);
            Parts.RemoveBodyPart(BodyPart.Body);
            Assert.Equal(100, Hp.MaxHealth);
        }

        [Fact]
        public void MovementModeFollowsBody()
        {
            StartRun();
            Alone();
            var cc = Player.GetComponent<CharacterController>();
            // Losses pile up row by row: one leg gives 2.5 to 4 units in a second at height 3, no
            // legs 0.3 to 1 at 0.8, no arms as well 0.5 to 3 at 0.8, and the head alone 2.5 to 5
            // at 0.
            foreach (var (lost, min, max, height) in new[] { (new[] { BodyPart.LegLeft }, 2.5f, 4f, 3f), (new[] { BodyPart.LegRight }, 0.3f, 1f, 0.8f),
                         (new[] { BodyPart.ArmLeft, BodyPart.ArmRight }, 0.5f, 3f, 0.8f), (new[] { BodyPart.Body }, 2.5f, 5f, 0f) })
            {
                foreach (var part in lost) Parts.RemoveBodyPart(part);
                // Each row starts at the origin, and the extra second after releasing D passes
                // before the next loss.
                Player.transform.position = Vector3.zero;
                Run("input Keyboard/d 1", "wait 1", "input Keyboard/d 0");
                Assert.InRange(Player.transform.position.x, min, max);
                Assert.Equal(height, cc.height);
                Run("wait 1");
            }
        }

        [Fact]
        public void BlockCutsDamageOnlyFromTheFront()
        {
            StartRun();
            var combat = Find<PlayerCombat>();
            // Blocking while facing -z: a hit from -z, in front, is cut to 0.2, and one from +z,
            // behind, stays at 1; without the right arm the block stops and the front hit stays at
            // 1.
            Run("input Mouse/position 960 100", "input Mouse/rightButton 1", "wait 0.5");
            Assert.Equal(0.2f, combat.GetIncomingDamageMultiplier(new Vector3(0.5f, 0, -3)));
            Assert.Equal(1f, combat.GetIncomingDamageMultiplier(new Vector3(0, 0, 3)));
            Parts.RemoveBodyPart(BodyPart.ArmRight);
            Run("wait 0.1");
            Assert.Equal(1f, combat.GetIncomingDamageMultiplier(new Vector3(0, 0, -3)));
        }

        [Fact]
        public void ZeroHealthEndsRun()
        {
            StartRun();
            // -150 on 100 health ends at 0, not below; the change lands after 0.5 s, and Restart
            // shows by 1.5 s.
            Hp.ChangeHealthWithDelay(-150, 0.5f);
            Assert.Contains("button Restart", Run("wait 1.5", "show Restart"));
            Assert.Equal(0, Hp.CurrentHealth);
        }

        [Fact]
        public void DelayedChangeReplacesPendingOneAndHealthClamps()
        {
            StartRun();
            // The second delayed change replaces the pending first, so 100 - 30 gives 70, not 60.
            // Healing past max stops at 100, and a lower max pulls current health down to it.
            Hp.ChangeHealthWithDelay(-10, 1f);
            Hp.ChangeHealthWithDelay(-30, 1f);
            Run("wait 1.5");
            Assert.Equal(70, Hp.CurrentHealth);
            Hp.ChangeHealth(500);
            Assert.Equal(100, Hp.CurrentHealth);
            Hp.ChangeMaxHealth(60);
            Assert.Equal(60, Hp.CurrentHealth);
        }

        [Fact]
        public void HungerHurtsUntilAKillFeedsParasite()
        {
            StartRun();
            // Enemies are switched off so only hunger hurts: after 18.5 s the icon is full red and
            // health is down by 5.
            foreach (var e in UnityEngine.Object.FindObjectsByType<EnemyMovement>(FindObjectsSortMode.None)) e.enabled = false;
            Assert.Contains("HungerIcon: fill 1, colour RGBA(1.00, 0.00, 0.00", Run("wait 18.5", "show HungerIcon"));
            Assert.Equal(95, Hp.CurrentHealth);
            // The kill feeds the parasite: level 2, bar back to empty, icon white again.
            Find<EnemyMovement>().GetComponent<Health>().ChangeHealth(-100);
            var output = Run("wait 2", "show Parasite", "show HungerIcon");
            Assert.Contains("ParasiteLevel: Паразит 2", output);
            Assert.Contains("ParasiteBar: fill 0,", output);
            Assert.Contains("HungerIcon: fill 1, colour RGBA(1.00, 1.00, 1.00", output);
        }

        [Fact]
        public void FifthLevelOffersBuffsAndBuyingOneAppliesIt()
        {
            StartRun();
            var parasite = Find<ParasiteController>();
            while (parasite.CurrentLevelParasite < 5) parasite.FeedParasite();
            var output = Run("wait 0.5", "show");
            Assert.Equal(5, Host.Objects.Count(g => g.name == "BuffButton(Clone)"));
            Assert.Matches(@"Title: Сила\s+text Description: Урон \+10\s+text Price: 10\s+image Icon: .*sprite Сила", output);
            int satiety = parasite.CurrentSatiety;
            // Buying adds the price to satiety rather than taking it away. The icons then show
            // ArmRightPositive, the left ear tinted 0.30 red and the right ear at full; the
            // buttons are gone and the viewer is hidden.
            output = Run("click Сила", "wait 1", "show Icon");
            Assert.Equal(satiety + 10, parasite.CurrentSatiety);
            Assert.Contains("EarLeftIcon: fill 1, colour RGBA(0.30", output);
            Assert.Contains("EarRightIcon: fill 1, colour RGBA(1.00", output);
            Assert.Contains("sprite ArmRightPositive", output);
            Assert.Equal(0, Host.Objects.Count(g => g.name == "BuffButton(Clone)"));
            Assert.False(Viewer.gameObject.activeSelf);
        }

        [Fact]
        public void BuffWithNoPartLeftIsNotOffered()
        {
            StartRun();
            // With no arms the damage buff has no part to go on and is left out of the offer.
            Parts.RemoveBodyPart(BodyPart.ArmLeft);
            Parts.RemoveBodyPart(BodyPart.ArmRight);
            var output = Offer();
            Assert.DoesNotContain("Сила", output);
            Assert.Contains("Скорость", output);
        }

        [Fact]
        public void LargePriceCrossesSeveralThresholds()
        {
            StartRun();
            var parasite = Find<ParasiteController>();
            // The speed buff's price passes more than one level threshold; leftover satiety stays
            // below the new threshold and the label follows the level.
            Buy("Скорость");
            var output = Run("show Parasite");
            Assert.True(parasite.CurrentLevelParasite >= 3);
            Assert.InRange(parasite.CurrentSatiety, 0, parasite.CurrentThreshold - 1);
            Assert.Contains($"Паразит {parasite.CurrentLevelParasite}", output);
        }

        [Fact]
        public void SpikesGiveRandomBuff()
        {
            // Seeded before the start so the spikes' random buff comes out the same each time; the
            // player starts 4 units along +z from the spikes and walks into them with S.
            Random.InitState(3);
            StartRun();
            Player.transform.position = Object("Spikes").transform.position + new Vector3(0, -0.25f, 4);
            var output = Run("input Keyboard/s 1", "wait 1.5", "input Keyboard/s 0", "wait 1", "show Negative", "show Parasite");
            Assert.Matches("sprite (ArmLeft|Body)Negative", output);
            Assert.Contains("Паразит 3", output);
        }
    }
}
