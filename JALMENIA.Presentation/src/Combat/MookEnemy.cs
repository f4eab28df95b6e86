/*
 * A physics-driven enemy that runs a state machine on each physics step. It patrols along
 * waypoints or back and forth, chases when it can see the player, searches the last known position
 * after losing sight, and attacks with a tinted windup followed by repeated strikes. A player
 * landing on it from above deals damage through OnCollisionEnter, which feeds the same TakeDamage
 * path as outside hits. Each hit stuns it, can enrage it once below half health, and alerts other
 * instances within alertRadius through ReceiveAlert. Init supplies the services, each of which may
 * be null, and Start needs a definition.
 */
using JALMENIA.Core.Audio;
using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Combat;
using JALMENIA.Domain.Enemy;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(CapsuleCollider))]
    public sealed class MookEnemy : MonoBehaviour, IDamageable
    {
        /// <summary>
        /// Supplies every tuning value; Start disables the component when this is unassigned.
        /// </summary>
        [SerializeField] private EnemyDefinition definition;

        [Tooltip("Optional patrol route. Leave empty for simple back-and-forth.")]
        [SerializeField] private Transform[] patrolWaypoints;

        /// <summary>
        /// Dead is terminal: FixedUpdate, TakeDamage, collisions and alerts all return early once
        /// it is set. When its timer runs out, HitStun always leads back to Patrol.
        /// </summary>
        private enum State { Patrol, Chase, Searching, Attack, HitStun, Dead }

        private State _state;
        private int   _health;
        /// <summary>
        /// Latched once by CheckRage and never cleared; it scales chase speed and attack cooldown
        /// and switches the base tint to ColRage.
        /// </summary>
        private bool  _enraged;
        /// <summary>
        /// True only from entering Attack until the first strike. A strike, leaving range or a hit
        /// clears it, so later strikes in the same Attack stay untinted.
        /// </summary>
        private bool  _inWindup;

        /// <summary>
        /// Counts down the windup first, then the cooldown between strikes.
        /// </summary>
        private float   _attackTimer;
        private float   _stunTimer;
        /// <summary>
        /// Accumulates only while chasing without sight, and resets whenever the player is seen
        /// again.
        /// </summary>
        private float   _sightLossTimer;
        private float   _searchTimer;

        private Vector3 _patrolOrigin;
        private Vector3 _patrolDest;
        private int     _waypointIndex;
        /// <summary>
        /// Target for chasing without sight and for searching, set on sight and by alerts from
        /// other enemies.
        /// </summary>
        private Vector3 _lastKnownPos;

        private bool _patrolForward = true;

        private Rigidbody             _body;
        private Rigidbody             _playerBody;
        private Transform             _player;
        private Renderer              _renderer;
        private MaterialPropertyBlock _mpb;

        private IHealthService     _playerHealth;
        private IAudioService      _audio;
        private ICollectibleService _collectibles;

        /// <summary>
        /// Every service use goes through a null-conditional call, so a missing service just skips
        /// that sound, the player damage or the coin drop.
        /// </summary>
        public void Init(
            IHealthService playerHealth,
            IAudioService  audio,
            ICollectibleService collectibles)
        {
            _playerHealth = playerHealth;
            _audio        = audio;
            _collectibles = collectibles;
        }

        /// <summary>
        /// Tints are written through a MaterialPropertyBlock, so the renderer's shared material
        /// asset is left unchanged.
        /// </summary>
        private static readonly int   BaseColorId = Shader.PropertyToID("_BaseColor");
        private static readonly Color ColNormal   = Color.white;
        private static readonly Color ColRage     = new Color(1f,    0.15f, 0.05f);
        private static readonly Color ColWindup   = new Color(1f,    0.65f, 0f);

        private void Awake()
        {
            _body = GetComponent<Rigidbody>();
            // Rotation is driven only by FaceTarget, so physics must not tip the capsule.
            _body.freezeRotation = true;

            // May be null; SetTint then does nothing.
            _renderer = GetComponentInChildren<Renderer>();
            _mpb      = new MaterialPropertyBlock();
        }

        private void Start()
        {
            // Disabling stops FixedUpdate, so the state code never reads a null definition.
            if (definition == null) { enabled = false; return; }

            _health        = definition.maxHealth;
            _patrolOrigin  = transform.position;
            // Example: spawned at the origin facing +z with patrolRange 5, the far end is (0, 0,
            // 5).
            _patrolDest    = _patrolOrigin + transform.forward * definition.patrolRange;
            _waypointIndex = 0;
            _state         = State.Patrol;

            // The player is looked up once. If none is tagged, _player stays null and FixedUpdate
            // returns on every step.
            var playerGo = GameObject.FindWithTag("Player");
            if (playerGo != null)
            {
                _player     = playerGo.transform;
                _playerBody = playerGo.GetComponent<Rigidbody>();
            }
        }

        // Movement, patrol, chase, searching, attack run on the physics step,
        // since the states drive rigidbody velocity and forces.
        private void FixedUpdate()
        {
            if (_state == State.Dead || _player == null) return;

            switch (_state)
            {
                case State.HitStun:
                    // Once the stun expires, the leftover knockback is cleared and the enemy
                    // returns to Patrol whatever it was doing before. The next patrol tick
                    // re-enters Chase if the player is visible.
                    _stunTimer -= Time.fixedDeltaTime;
                    if (_stunTimer <= 0f)
                    {
                        SetHorizVelocity(Vector3.zero);
                        _state = State.Patrol;
                    }
                    break;
                case State.Patrol:  TickPatrol();  break;
                case State.Chase:   TickChase();   break;
                case State.Searching: TickSearching(); break;
                case State.Attack:  TickAttack();  break;
            }
        }

        // -- States -----------------------------------------------------------

        private void TickPatrol()
        {
            // The sight check comes before any movement, so spotting the player interrupts the
            // patrol on the same step.
            if (CanSeePlayer()) { EnterChase(); return; }

            if (patrolWaypoints != null && patrolWaypoints.Length > 0)
                TickWaypointPatrol();
            else
                TickSimplePatrol();
        }

        private void TickWaypointPatrol()
        {
            var target = patrolWaypoints[_waypointIndex];
            // A null entry sends the index back to the first waypoint and skips movement for this
            // step.
            if (target == null) { _waypointIndex = 0; return; }

            // Arrival is judged horizontally within 0.4 units. Example with three waypoints: index
            // 2 wraps to 0.
            if (HorizDist(target.position) < 0.4f)
            {
                _waypointIndex = (_waypointIndex + 1) % patrolWaypoints.Length;
                SetHorizVelocity(Vector3.zero);
                return;
            }

            MoveToward(target.position, definition.patrolSpeed);
        }

        private void TickSimplePatrol()
        {
            // Ping-pongs between the spawn point and the far end computed in Start.
            var target = _patrolForward ? _patrolDest : _patrolOrigin;
            if (HorizDist(target) < 0.4f)
            {
                _patrolForward = !_patrolForward;
                SetHorizVelocity(Vector3.zero);
                return;
            }
            MoveToward(target, definition.patrolSpeed);
        }

        private void TickChase()
        {
            if (CanSeePlayer())
            {
                _sightLossTimer = 0f;
                _lastKnownPos   = _player.position;

                // The attack starts only while the player is seen and in range. With attackWindup
                // 0.5, the first strike lands 0.5 seconds later unless interrupted.
                if (HorizDist(_player.position) <= definition.attackRadius)
                {
                    SetHorizVelocity(Vector3.zero);
                    FaceTarget(_player.position);
                    _state       = State.Attack;
                    _attackTimer = definition.attackWindup;
                    _inWindup    = true;
                    return;
                }

                MoveToward(_player.position, ChaseSpeed());
            }
            else
            {
                // After losing sight, the enemy keeps heading for the last known position for
                // sightLossGrace seconds. Example: a grace of 1 with a 0.02 step is 50 steps.
                _sightLossTimer += Time.fixedDeltaTime;

                if (_sightLossTimer >= definition.sightLossGrace)
                {
                    EnterSearching();
                    return;
                }

                MoveToward(_lastKnownPos, ChaseSpeed());
            }
        }

        /// <summary>
        /// Walks to the last known position, waits once within 0.5 units, and returns to Patrol
        /// when searchDuration runs out. Seeing the player again switches back to Chase and alerts
        /// others.
        /// </summary>
        private void TickSearching()
        {
            if (CanSeePlayer())
            {
                EnterChase();
                return;
            }

            _searchTimer -= Time.fixedDeltaTime;
            if (_searchTimer <= 0f)
            {
                _state = State.Patrol;
                SetHorizVelocity(Vector3.zero);
                return;
            }

            if (HorizDist(_lastKnownPos) > 0.5f)
                MoveToward(_lastKnownPos, ChaseSpeed());
            else
                SetHorizVelocity(Vector3.zero);
        }

        private void TickAttack()
        {
            // The 1.2 factor adds hysteresis. With attackRadius 2, the enemy leaves Attack only
            // beyond 2.4, so a player hovering near 2 does not make it flicker between states.
            if (HorizDist(_player.position) > definition.attackRadius * 1.2f)
            {
                _inWindup = false;
                SetTint(CurrentBaseColor());
                // Leaving Attack does not alert others. It chases if the player is visible, and
                // otherwise searches with a full timer.
                _state = CanSeePlayer() ? State.Chase : State.Searching;
                if (_state == State.Searching) _searchTimer = definition.searchDuration;
                return;
            }

            FaceTarget(_player.position);
            SetHorizVelocity(Vector3.zero);

            if (_inWindup && definition.attackWindup > 0f)
            {
                // f rises from 0 to 1 as the timer runs down. Example: windup 0.5 with the timer
                // at 0.25 gives f 0.5, halfway to orange.
                float f = 1f - Mathf.Clamp01(_attackTimer / definition.attackWindup);
                SetTint(Color.Lerp(CurrentBaseColor(), ColWindup, f));
            }

            _attackTimer -= Time.fixedDeltaTime;
            // Each strike resets the timer to the cooldown, damages and pushes the player, and
            // lunges forward. The next attack tick zeroes horizontal velocity again, which cuts
            // the lunge short.
            if (_attackTimer <= 0f)
            {
                _inWindup    = false;
                SetTint(CurrentBaseColor());
                _attackTimer = AttackCooldown();

                _playerHealth?.TakeDamage(definition.attackDamage);
                PushPlayer();

                // Lunge uses a physics force — safe inside FixedUpdate.
                _body.AddForce(transform.forward * definition.attackLungeForce, ForceMode.Impulse);
            }
        }

        // -- Stomp ------------------------------------------------------------

        private void OnCollisionEnter(Collision collision)
        {
            if (_state == State.Dead) return;
            if (!collision.collider.CompareTag("Player")) return;
            if (_playerBody == null) return;

            // The negated absolute value keeps this at or below zero, so the sign of the relative
            // velocity does not matter; the contact normals decide whether the player is above.
            float playerFallSpeed = -Mathf.Abs(collision.relativeVelocity.y);
            // Stomps only count when the impact closes at least stompMinVelocity vertically.
            // With stompMinVelocity 4, a y velocity of -3 is ignored, so side bumps and upward
            // jumps into the enemy deal no damage.
            if (playerFallSpeed > -definition.stompMinVelocity) return;

            bool playerAbove = false;
            // At least one contact normal must have a y below -0.5, meaning it lies within 60
            // degrees of straight down.
            for (int i = 0; i < collision.contactCount; i++)
            {
                if (collision.contacts[i].normal.y < -0.5f) { playerAbove = true; break; }
            }
            if (!playerAbove) return;

            // Example with stompMinVelocity 4: a closing speed of 12 is a ground pound, while 6
            // deals ordinary stomp damage.
            bool isGroundPound = playerFallSpeed < -10f;
            TakeDamage(isGroundPound ? definition.groundPoundStompDamage : definition.stompDamage);

            // Only the player's vertical velocity is overwritten, so horizontal momentum carries
            // through the bounce.
            var bounce = _playerBody.linearVelocity;
            bounce.y = definition.stompBounce;
            _playerBody.linearVelocity = bounce;
        }

        // -- Damage & death ---------------------------------------------------

        public void TakeDamage(int amount)
        {
            // Knockback is applied before the death check, so a killing blow still pushes the
            // body. Any living state, Attack included, is replaced by HitStun with a fresh timer.
            if (_state == State.Dead) return;

            _health -= amount;
            _inWindup = false;

            _audio?.Play(AudioCue.EnemyHit);
            ApplyHitKnockback();

            if (_health <= 0) { Die(); return; }

            // CheckRage runs before SetTint, so the hit that crosses the threshold already shows
            // the rage colour; SetTint also clears any windup orange.
            CheckRage();
            SetTint(CurrentBaseColor());
            _stunTimer = definition.hitStunDuration;
            _state     = State.HitStun;
            AlertNearby();
        }

        private void Die()
        {
            // Dead is set first, so hits, stomps and alerts during deathDelay are ignored.
            _state = State.Dead;
            SetHorizVelocity(Vector3.zero);

            _audio?.Play(AudioCue.EnemyDeath);

            // The instance ID makes each enemy's drop key distinct.
            if (definition.coinDrop > 0)
                _collectibles?.Collect(
                    CollectibleType.ConfettiCoin,
                    $"enemy_kill_{GetInstanceID()}",
                    definition.coinDrop);

            // The object stays visible for deathDelay seconds before it is deactivated.
            Invoke(nameof(Deactivate), definition.deathDelay);
        }

        private void Deactivate() => gameObject.SetActive(false);

        private void CheckRage()
        {
            if (_enraged) return;
            // Integer division: maxHealth 5 gives a threshold of 2, and maxHealth 6 gives 3.
            if (_health <= definition.maxHealth / 2)
            {
                _enraged = true;
                SetTint(ColRage);
            }
        }

        // -- Helpers ----------------------------------------------------------

        private float ChaseSpeed()
            => definition.chaseSpeed * (_enraged ? definition.rageSpeedMultiplier : 1f);

        /// <summary>
        /// Example: a cooldown of 2 with a factor of 0.5 gives one strike per second once enraged.
        /// </summary>
        private float AttackCooldown()
            => definition.attackCooldown * (_enraged ? definition.rageCooldownFactor : 1f);

        private Color CurrentBaseColor() => _enraged ? ColRage : ColNormal;

        private void EnterChase()
        {
            // Alerts go out only when coming from Patrol or Searching.
            bool fresh  = _state == State.Patrol || _state == State.Searching;
            _lastKnownPos   = _player.position;
            _sightLossTimer = 0f;
            _state          = State.Chase;
            if (fresh) AlertNearby();
        }

        private void EnterSearching()
        {
            _searchTimer = definition.searchDuration;
            _state       = State.Searching;
        }

        /// <summary>
        /// Alerts do not cascade, because ReceiveAlert never calls AlertNearby. An enemy whose
        /// collider appears more than once ignores the repeats once it is chasing or searching.
        /// </summary>
        private void AlertNearby()
        {
            foreach (var col in Physics.OverlapSphere(transform.position, definition.alertRadius))
            {
                var mook = col.GetComponent<MookEnemy>();
                if (mook == null || mook == this) continue;
                mook.ReceiveAlert(_player.position);
            }
        }

        public void ReceiveAlert(Vector3 knownPlayerPos)
        {
            // Only Patrol and HitStun accept an alert, so an alert can cut a stun short.
            if (_state == State.Dead || _state == State.Chase ||
                _state == State.Attack || _state == State.Searching) return;

            _lastKnownPos   = knownPlayerPos;
            _sightLossTimer = 0f;
            _state          = CanSeePlayer() ? State.Chase : State.Searching;
            if (_state == State.Searching) _searchTimer = definition.searchDuration;
        }

        private void ApplyHitKnockback()
        {
            if (_player == null) return;
            // Pushes the enemy horizontally away from the player. If the two overlap, it falls
            // back to pushing backwards.
            var dir = (transform.position - _player.position);
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.001f) dir = -transform.forward;
            _body.AddForce(dir.normalized * definition.hitKnockback, ForceMode.Impulse);
        }

        private void PushPlayer()
        {
            if (_playerBody == null) return;
            // Pushes the player horizontally away from the enemy. If the two overlap, it falls
            // back to the enemy's facing direction.
            var push = _player.position - transform.position;
            push.y = 0f;
            if (push.sqrMagnitude < 0.001f) push = transform.forward;
            _playerBody.AddForce(push.normalized * definition.attackKnockback, ForceMode.Impulse);
        }

        private bool CanSeePlayer()
        {
            // The cheap horizontal range test runs before the linecast.
            if (HorizDist(_player.position) > definition.sightRadius) return false;

            // Both ends are raised one unit so the line is not cast at ground level. An
            // unobstructed line, or a first hit tagged Player, counts as seen.
            var from = transform.position + Vector3.up;
            var to   = _player.position   + Vector3.up;

            // Ignore trigger hits so a trigger zone can't mask actual geometry.
            if (!Physics.Linecast(from, to, out var hit, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                return true;
            return hit.collider.CompareTag("Player");
        }

        private void SetTint(Color color)
        {
            if (_renderer == null) return;
            _mpb.SetColor(BaseColorId, color);
            _renderer.SetPropertyBlock(_mpb);
        }

        // -- Movement ---------------------------------------------------------

        private void MoveToward(Vector3 target, float speed)
        {
            // Sets a constant horizontal speed toward the target and leaves the vertical velocity
            // to gravity. A target directly above normalizes to zero and stops the body.
            FaceTarget(target);
            var dir = new Vector3(
                target.x - transform.position.x,
                0f,
                target.z - transform.position.z).normalized;
            SetHorizVelocity(dir * speed);
        }

        private void SetHorizVelocity(Vector3 v)
            => _body.linearVelocity = new Vector3(v.x, _body.linearVelocity.y, v.z);

        private void FaceTarget(Vector3 target)
        {
            var dir = target - transform.position;
            dir.y   = 0f;
            // Skips turning within 0.1 units, where LookRotation would get a near-zero vector.
            // Each step covers 12 times the step length of the remaining angle, so a 0.02 step
            // turns 24 percent of the way.
            if (dir.sqrMagnitude < 0.01f) return;
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                Quaternion.LookRotation(dir, Vector3.up),
                12f * Time.fixedDeltaTime);
        }

        /// <summary>
        /// Height is ignored, so players and waypoints on other levels still count as near.
        /// </summary>
        private float HorizDist(Vector3 other)
        {
            float dx = transform.position.x - other.x;
            float dz = transform.position.z - other.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        // -- Editor -----------------------------------------------------------

        private void OnDrawGizmosSelected()
        {
            if (definition == null) return;

            // The sight ring turns red once enraged; the attack ring is red and the alert ring
            // orange.
            Gizmos.color = _enraged ? Color.red : Color.yellow;
            Gizmos.DrawWireSphere(transform.position, definition.sightRadius);

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, definition.attackRadius);

            Gizmos.color = new Color(1f, 0.6f, 0f);
            Gizmos.DrawWireSphere(transform.position, definition.alertRadius);

            // Patrol path: waypoints if set, otherwise show the back-and-forth range.
            if (patrolWaypoints != null && patrolWaypoints.Length > 0)
            {
                Gizmos.color = Color.cyan;
                for (int i = 0; i < patrolWaypoints.Length; i++)
                {
                    if (patrolWaypoints[i] == null) continue;
                    Gizmos.DrawWireSphere(patrolWaypoints[i].position, 0.25f);
                    int next = (i + 1) % patrolWaypoints.Length;
                    if (patrolWaypoints[next] != null)
                        Gizmos.DrawLine(patrolWaypoints[i].position, patrolWaypoints[next].position);
                }
            }
            else
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(
                    transform.position,
                    transform.position + transform.forward * definition.patrolRange);
            }

            // Shows the search target only while the component is in Searching.
            if (_state == State.Searching)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawLine(transform.position, _lastKnownPos);
                Gizmos.DrawWireSphere(_lastKnownPos, 0.4f);
            }
        }
    }
}
