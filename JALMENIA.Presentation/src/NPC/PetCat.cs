/*
 * Drives a pet cat NPC that wanders to random points around where it stood at Init until a nearby
 * player presses interact, then shows a localized dialogue line and trails that player at a side
 * offset. Init must run first: it stores the services, the wander center, the first target and the
 * "Tail" child. Each Update tries a claim while wandering, advances the current state's movement,
 * then swings the tail. Player lookups are throttled by a scan timer that only counts down while
 * TryClaim runs.
 */
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Presentation.Input;
using UnityEngine;

namespace JALMENIA.Presentation.NPC
{
    /// <summary>
    /// Simple pet NPC: wanders the scene, and when the player is close and
    /// presses interact the cat starts following the player. The cat wanders a
    /// small radius around where it spawns.
    /// </summary>
    public sealed class PetCat : MonoBehaviour
    {
        /// <summary>
        /// Wander switches to Follow on a claim; Follow goes back to Wander only when the followed
        /// transform becomes null.
        /// </summary>
        private enum CatState { Wander, Follow }

        [SerializeField] private string nameKey = "npc.cat.name";
        [SerializeField] private string followKey = "npc.cat.follow";

        /// <summary>Desplazamiento lateral respecto al jugador (positivo: a su derecha).</summary>
        [UnityEngine.SerializeField] private float followLateralOffset;

        /// <summary>
        /// Used only when the lateral offset is still zero at Init: a GameObject name ending in "2"
        /// gets -0.7 (left of the player), any other name +0.7 (right).
        /// </summary>
        private const float DefaultSideOffset = 0.7f;

        private IInputService _fallbackInput;
        private IDialogueService _dialogue;
        private ILocalizationService _loc;
        private Transform _player;

        private CatState _state = CatState.Wander;
        private Vector3 _wanderCenter;
        private float _wanderRadius;
        private Vector3 _wanderTarget;
        /// <summary>
        /// While _pausing is set, the cat stands at its reached target until _pauseTimer runs out.
        /// </summary>
        private float _pauseTimer;
        private bool _pausing;

        private Transform _tail;
        private float _tailPhase;

        private const float WanderSpeed = 1.5f;
        private const float FollowSpeed = 4.2f;
        /// <summary>
        /// Within this distance of the follow anchor the cat stops moving.
        /// </summary>
        private const float FollowStop = 1.4f;
        private const float InteractDist = 2.5f;
        /// <summary>
        /// Also serves as the per-second turn rate in both move methods.
        /// </summary>
        private const float TeleportDist = 10f;
        private const float TailFreq = 2.5f;
        private const float TailAmp = 32f;

        // Player GameObjects (both co-op players carry the "Player" tag).
        private GameObject[] _players;
        /// <summary>
        /// Starts at zero, so the first RefreshPlayers call always scans.
        /// </summary>
        private float _playerScanTimer;
        private const float PlayerScanInterval = 0.75f;

        /// <summary>Optionally overrides the dialogue keys.</summary>
        public void SetDialogueKeys(string catNameKey, string catFollowKey)
        {
            if (!string.IsNullOrEmpty(catNameKey)) nameKey = catNameKey;
            if (!string.IsNullOrEmpty(catFollowKey)) followKey = catFollowKey;
        }

        /// <summary>Sobrescribe el desplazamiento lateral (pon 0 para fijar automático en Init).</summary>
        public void SetFollowSide(float lateralOffset)
        {
            // Passing 0 lets Init choose the side, but only if this is called before Init.
            followLateralOffset = lateralOffset;
        }

        public void Init(
            Transform player,
            IInputService input,
            IDialogueService dialogue,
            ILocalizationService loc,
            float wanderRadius = 7f)
        {
            _player = player;
            _fallbackInput = input;
            _dialogue = dialogue;
            _loc = loc;
            // The wander area is centered on the position at Init time, not on later positions.
            _wanderCenter = transform.position;
            _wanderRadius = wanderRadius;
            _wanderTarget = PickTarget();
            _tail = transform.Find("Tail");

            // Gata 1 sigue al jugador a la derecha; gata 2, a la izquierda (si no se fijó el lateral).
            if (Mathf.Approximately(followLateralOffset, 0f))
                followLateralOffset = name != null && name.EndsWith("2") ? -DefaultSideOffset : DefaultSideOffset;
        }

        private void Update()
        {
            // Claim first: the same key press that triggers the dialogue also
            // flips the cat into Follow, so it starts following immediately.
            if (_state == CatState.Wander) TryClaim();

            switch (_state)
            {
                case CatState.Wander: TickWander(); break;
                case CatState.Follow: TickFollow(); break;
            }
            AnimateTail();
        }

        /// <summary>
        /// Claims for the first player in array order who is within 2.5 units and pressed interact
        /// this frame, so if two players press at once the lower index wins.
        /// </summary>
        private void TryClaim()
        {
            RefreshPlayers();
            if (_players == null) return;

            for (int i = 0; i < _players.Length; i++)
            {
                GameObject p = _players[i];
                if (p == null) continue;
                if (Vector3.Distance(transform.position, p.transform.position) > InteractDist) continue;

                // Each player's own input is resolved, with the injected service passed as the
                // fallback.
                IInputService input = PlayerInputResolver.For(p, _fallbackInput);
                if (input == null || !input.Current.InteractPressed) continue;

                // The press is consumed before the state changes and the dialogue opens.
                input.ConsumeInteractPress();
                _player = p.transform;
                _state = CatState.Follow;
                // The dialogue gets the localized name and a single localized line; with no
                // dialogue service the state still switches.
                _dialogue?.Show(_loc.Get(nameKey), new[] { _loc.Get(followKey) }, null);
                return;
            }
        }

        private void RefreshPlayers()
        {
            _playerScanTimer -= Time.deltaTime;
            // Rescans when no array exists yet or the 0.75 s interval has run out; at 60 fps that
            // is roughly every 45 frames.
            if (_players != null && _playerScanTimer > 0f) return;

            _playerScanTimer = PlayerScanInterval;
            _players = GameObject.FindGameObjectsWithTag("Player");
        }

        private void TickWander()
        {
            if (_pausing)
            {
                _pauseTimer -= Time.deltaTime;
                if (_pauseTimer <= 0f)
                {
                    _pausing = false;
                    _wanderTarget = PickTarget();
                }
                return;
            }

            Vector3 to = _wanderTarget - transform.position;
            // Height is ignored, so arrival is judged by horizontal distance under 0.3 units.
            to.y = 0f;
            if (to.magnitude < 0.3f)
            {
                _pausing = true;
                // Waits a random 1.2 to 3.8 seconds before TickWander picks the next target.
                _pauseTimer = Random.Range(1.2f, 3.8f);
                return;
            }
            MoveTo(_wanderTarget, WanderSpeed);
        }

        private void TickFollow()
        {
            if (_player == null) { _state = CatState.Wander; return; }

            // The anchor is offset along the player's right axis, so the cat keeps to one side as
            // the player turns.
            Vector3 anchor = _player.position + _player.right * followLateralOffset;
            float dist = Vector3.Distance(transform.position, anchor);
            if (dist > TeleportDist)
            {
                // Beyond 10 units the cat snaps 1.2 units behind the anchor, opposite the player's
                // forward, and skips movement that frame.
                transform.position = anchor - _player.forward * 1.2f;
                return;
            }
            // Between 1.4 and 10 units the cat moves at 4.2 units/s, including vertically.
            if (dist > FollowStop)
                MoveToward3D(anchor, FollowSpeed);
        }

        private void MoveTo(Vector3 target, float speed)
        {
            Vector3 dir = target - transform.position;
            dir.y = 0f;
            // Skips near-zero vectors, which cannot be normalized or used as a look direction.
            if (dir.sqrMagnitude < 0.001f) return;
            dir.Normalize();

            transform.position += dir * (speed * Time.deltaTime);
            // Interpolation factor deltaTime*10 turns about 17% of the remaining angle per frame
            // at 60 fps.
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                Quaternion.LookRotation(dir, Vector3.up),
                Time.deltaTime * TeleportDist);
        }

        /// <summary>Se mueve en 3D hacia el objetivo, pero solo gira en el plano horizontal.</summary>
        private void MoveToward3D(Vector3 target, float speed)
        {
            Vector3 dirWorld = target - transform.position;
            if (dirWorld.sqrMagnitude < 0.001f) return;
            dirWorld.Normalize();

            transform.position += dirWorld * (speed * Time.deltaTime);

            Vector3 flat = new Vector3(dirWorld.x, 0f, dirWorld.z);
            // Turns only when the horizontal part is significant, so a mostly vertical step keeps
            // the current facing.
            if (flat.sqrMagnitude > 0.01f)
            {
                transform.rotation = Quaternion.Slerp(
                    transform.rotation,
                    Quaternion.LookRotation(flat.normalized, Vector3.up),
                    Time.deltaTime * TeleportDist);
            }
        }

        private void AnimateTail()
        {
            // The phase advances even without a tail, keeping the timing continuous.
            _tailPhase += Time.deltaTime * TailFreq;
            if (_tail == null) return;
            // Tail is pitched 40° and yaws ±32° on a sine; at 2.5 rad/s one full swing takes about
            // 2.5 s.
            _tail.localRotation = Quaternion.Euler(40f, Mathf.Sin(_tailPhase) * TailAmp, 0f);
        }

        private Vector3 PickTarget()
        {
            float angle = Random.Range(0f, Mathf.PI * 2f);
            // Targets lie 1 unit to the wander radius from the center, at the center's height.
            float dist = Random.Range(1f, _wanderRadius);
            return new Vector3(
                _wanderCenter.x + Mathf.Cos(angle) * dist,
                _wanderCenter.y,
                _wanderCenter.z + Mathf.Sin(angle) * dist);
        }
    }
}
