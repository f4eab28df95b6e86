using UnityEngine;

namespace JALMENIA.Domain.Enemy
{
    /// <summary>
    /// Tuning for one patrolling mook: how it patrols, spots and chases the player, how its lunge
    /// attack hits, how a stomp or a hit hurts it, and what it drops. Pure data, read by MookEnemy.
    /// </summary>
    [CreateAssetMenu(menuName = "JALMENIA/Enemy Definition", fileName = "EnemyDefinition")]
    public sealed class EnemyDefinition : ScriptableObject
    {
        [Header("Health")]
        public int maxHealth = 3;

        [Header("Patrol")]
        public float patrolRange = 4f;
        public float patrolSpeed = 2f;

        [Header("Perception")]
        public float sightRadius = 9f;
        [Tooltip("Seconds the player may stay out of sight before the chase gives up.")]
        public float sightLossGrace = 1.5f;
        [Tooltip("Mooks within this radius join in when one spots the player.")]
        public float alertRadius = 6f;
        public float searchDuration = 3f;
        public float chaseSpeed = 4f;

        [Header("Attack")]
        public float attackRadius = 1.6f;
        public float attackWindup = 0.5f;
        public float attackCooldown = 1.2f;
        public int attackDamage = 1;
        public float attackKnockback = 6f;
        public float attackLungeForce = 4f;

        [Header("Stomp")]
        [Tooltip("Downward speed the player must have for a landing to count as a stomp.")]
        public float stompMinVelocity = 2f;
        public int stompDamage = 1;
        public int groundPoundStompDamage = 3;
        public float stompBounce = 9f;

        [Header("Hit reaction")]
        public float hitStunDuration = 0.5f;
        public float hitKnockback = 5f;

        [Header("Death")]
        public int coinDrop = 1;
        public float deathDelay = 1f;

        [Header("Rage (below half health)")]
        public float rageSpeedMultiplier = 1.5f;
        public float rageCooldownFactor = 0.6f;
    }
}
