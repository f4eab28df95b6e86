/*
 * Checks the player's hurt path and the melee hit on the stepped engine loop, wiring
 * HealthService, CarryService and the player components by hand through their Construct methods.
 * One damage event must both spill the carried tea and flash the screen, and losing the last heart
 * must respawn the player at once. Dummy adds up the damage it takes, so the melee test can tell
 * which collider was struck.
 */
using JALMENIA.Core.Combat;
using JALMENIA.Infrastructure.Time;
using JALMENIA.Presentation.Combat;
using JALMENIA.Services.Combat;
using JALMENIA.Services.Quest;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static JALMENIA.Presentation.Tests.Combat.CombatScene;

namespace JALMENIA.Presentation.Tests.Combat
{
    public class PlayerHurtTests
    {
        public PlayerHurtTests() => EngineLoop.Reset();

        private sealed class Dummy : MonoBehaviour, IDamageable
        {
            public int Damage;
            public void TakeDamage(int amount) => Damage += amount;
        }

        [Fact]
        public void A_hurt_player_sees_a_flash_and_spills_the_tea_and_is_respawned_when_the_hearts_run_out()
        {
            var health = new HealthService(new UnityGameClock());
            var carry = new CarryService();
            var player = Body("Player", Vector3.zero);
            var respawn = player.AddComponent<PlayerRespawnController>();
            respawn.Construct(health);
            respawn.SetSpawn(new Vector3(3f, 0.1f, 3f), Quaternion.identity);
            var scope = new GameObject("Scope");
            scope.AddComponent<PlayerDamageFlash>().Construct(health);
            scope.AddComponent<TeaCarryMonitor>().Construct(carry, health);
            Step(1);
            carry.StartCarry();

            // One heart of damage: one frame later the carry must be dropped and the flash
            // visible, and after one more second its alpha must be back at zero.
            health.TakeDamage(1);
            Step(1);
            Assert.False(carry.IsCarrying);                               // spilled
            Assert.True(GameObject.Find("DamageFlash").GetComponent<Image>().color.a > 0f);
            EngineLoop.RunFor(1f);
            Assert.Equal(0f, GameObject.Find("DamageFlash").GetComponent<Image>().color.a);

            player.transform.position = new Vector3(0f, 5f, 0f);
            EngineLoop.RunFor(2f);                                        // past the hurt immunity
            // Dealing all remaining hearts empties health; with no frame stepped, the player must
            // already be at the set spawn with full hearts.
            health.TakeDamage(health.CurrentHearts);
            Assert.Equal(new Vector3(3f, 0.1f, 3f), player.transform.position);
            Assert.Equal(health.MaxHearts, health.CurrentHearts);
        }

        [Fact]
        public void A_melee_press_hits_what_stands_in_front_of_the_player_only()
        {
            var player = Body("Player", Vector3.zero);
            var front = new GameObject("Front");
            // Both boxes sit 1 m from the player at capsule-centre height, one ahead along +z and
            // one behind, so only facing separates them.
            front.transform.position = new Vector3(0f, 1f, 1f);
            front.AddComponent<BoxCollider>();
            var hit = front.AddComponent<Dummy>();
            var behind = new GameObject("Behind");
            behind.transform.position = new Vector3(0f, 1f, -1f);
            behind.AddComponent<BoxCollider>();
            var missed = behind.AddComponent<Dummy>();
            var input = new FakeInput();
            var melee = new GameObject("Scope").AddComponent<PlayerMelee>();
            melee.Construct(input, null);
            melee.SetOwner(player.transform, input);
            Step(1);

            input.Action1Pressed = true;
            Step(1);
            Assert.Equal(1, hit.Damage);
            Assert.Equal(0, missed.Damage);
        }
    }
}
