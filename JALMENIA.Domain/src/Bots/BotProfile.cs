/*
 * Holds one rival bot's tuning as a Unity asset: perception, aim, water-gun cadence and ammo, and
 * fighting movement, each read through a matching property. Preset builds a fresh instance for a
 * difficulty. It starts from the field initializers and overwrites nine fields for Easy or Hard;
 * any other value, Medium included, keeps the initializers. sightRange, soakPerHit, maxAmmo,
 * ammoRegenPerSecond, engageDistance and personalSpace are never touched by Preset, so every
 * difficulty shares them.
 */
using System;
using JALMENIA.Core.Bots;
using UnityEngine;

namespace JALMENIA.Domain.Bots
{
    /// <summary>
    /// Tuning knobs for one rival bot — the SAME water gun the players use, driven by the SAME wetness
    /// win loop, behind these "brain" values: how quick to notice a soaking-dry opponent, how true the
    /// aim is, how long it fires in bursts then rests, how much it leans into its personal space, how
    /// hard a hit soaks. Kids' game → keep the knobs gentle. MVP: three preset factories; the designer
    /// can hand-tune the fields after creation via the menu item.
    /// </summary>
    [CreateAssetMenu(menuName = "Splash Ball Party/Bot Profile", fileName = "BotProfile")]
    public sealed class BotProfile : ScriptableObject
    {
        [Header("Perception")]
        [Tooltip("Seconds between spotting a rival and opening fire.")]
        [SerializeField] private float reactionSeconds = 0.55f;
        [Tooltip("Max distance at which the bot acquires / chases a target.")]
        [SerializeField] private float sightRange = 40f;

        [Header("Aim")]
        [Tooltip("Random angular error applied to every shot, in degrees.")]
        [SerializeField] private float aimJitterDegrees = 4f;
        [Tooltip("How fast the bot turns its aim toward the target, deg/s.")]
        [SerializeField] private float turnSpeedDegPerSec = 240f;

        [Header("Water gun")]
        [Tooltip("Hitscan range of the bot's water gun.")]
        [SerializeField] private float fireRange = 14f;
        [Tooltip("Seconds between shots while a burst is live.")]
        [SerializeField] private float fireInterval = 0.34f;
        [Tooltip("Wetness applied per landed shot.")]
        [SerializeField] private float soakPerHit = 12f;
        [Tooltip("Seconds of sustained fire before the bot eases off the trigger.")]
        [SerializeField] private float burstSeconds = 1.4f;
        [Tooltip("Seconds of trigger rest between bursts.")]
        [SerializeField] private float burstPauseSeconds = 0.9f;
        [Tooltip("Tank size in shots; an empty tank regenerates over time.")]
        [SerializeField] private float maxAmmo = 24f;
        [Tooltip("Shots regenerated per second (below the burst fire rate, so long fights still drain the tank and give rivals an opening).")]
        [SerializeField] private float ammoRegenPerSecond = 1.5f;

        [Header("Movement")]
        [Tooltip("Preferred fighting distance (the bot closes in beyond this).")]
        [SerializeField] private float engageDistance = 10f;
        [Tooltip("Distance under which the bot backs away while fighting.")]
        [SerializeField] private float personalSpace = 4f;
        [Tooltip("Sideways strafe input while fighting (0 = stands still).")]
        [SerializeField] private float strafeIntensity = 0.8f;
        [Tooltip("Seconds between strafe direction flips while fighting.")]
        [SerializeField] private float strafeFlipSeconds = 2f;

        public float ReactionSeconds => reactionSeconds;
        public float SightRange => sightRange;
        public float AimJitterDegrees => aimJitterDegrees;
        public float TurnSpeedDegPerSec => turnSpeedDegPerSec;
        public float FireRange => fireRange;
        public float FireInterval => fireInterval;
        public float SoakPerHit => soakPerHit;
        public float BurstSeconds => burstSeconds;
        public float BurstPauseSeconds => burstPauseSeconds;
        public float MaxAmmo => maxAmmo;
        public float AmmoRegenPerSecond => ammoRegenPerSecond;
        public float EngageDistance => engageDistance;
        public float PersonalSpace => personalSpace;
        public float StrafeIntensity => strafeIntensity;
        public float StrafeFlipSeconds => strafeFlipSeconds;

        public static BotProfile Preset(BotDifficulty difficulty)
        {
            // Each call creates a new in-memory instance rather than a saved asset, so repeated
            // calls never share or overwrite one profile.
            var p = CreateInstance<BotProfile>();
            // The name carries the enum value's text, for example BotProfile_Hard.
            p.name = $"BotProfile_{difficulty}";
            // Only Easy and Hard have cases and there is no default branch, so every other value
            // returns the initializer values unchanged.
            switch (difficulty)
            {
                // Easy slows everything down. For example, 0.45 s between shots is about 2.2 shots
                // per second, fired in 0.9 s bursts separated by 1.6 s rests.
                case BotDifficulty.Easy:
                    p.reactionSeconds = 1f;
                    p.aimJitterDegrees = 8f;
                    p.turnSpeedDegPerSec = 150f;
                    p.fireRange = 11f;
                    p.fireInterval = 0.45f;
                    p.burstSeconds = 0.9f;
                    p.burstPauseSeconds = 1.6f;
                    p.strafeIntensity = 0.35f;
                    p.strafeFlipSeconds = 2.8f;
                    break;
                // Hard pushes the same nine fields the other way: 0.26 s between shots is about
                // 3.8 per second, in 2.2 s bursts with only 0.45 s rests.
                case BotDifficulty.Hard:
                    p.reactionSeconds = 0.25f;
                    p.aimJitterDegrees = 1.8f;
                    p.turnSpeedDegPerSec = 360f;
                    p.fireRange = 17f;
                    p.fireInterval = 0.26f;
                    p.burstSeconds = 2.2f;
                    p.burstPauseSeconds = 0.45f;
                    p.strafeIntensity = 1f;
                    p.strafeFlipSeconds = 1.3f;
                    break;
                // Medium == the serialized defaults above.
            }
            return p;
        }
    }
}
