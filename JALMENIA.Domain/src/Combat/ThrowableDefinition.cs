/*
 * Describes one throwable weapon as a Unity asset, read through properties. It covers identity, an
 * ammo pool with regeneration, a lobbed flight arc, soaking with a splash falloff, and visuals.
 * Snowball and WaterBalloon build in-memory instances that assign all seventeen serialized fields,
 * so their values never depend on the field initializers. The initializers only seed assets
 * created through the menu. ThrowableCatalog.Defaults is built from these two factories.
 */
using System;
using JALMENIA.Core.Combat;
using UnityEngine;

namespace JALMENIA.Domain.Combat
{
    /// <summary>
    /// Data-driven throwable weapon — the water gun is not the only way to splash now.
    /// Balanced for a kids' game — gentle damage, soaking is the payoff. Each weapon has its
    /// own ammo capacity and regeneration time.
    /// </summary>
    [CreateAssetMenu(fileName = "Throwable_New", menuName = "JALMENIA/Throwable Definition")]
    public sealed class ThrowableDefinition : ScriptableObject
    {
        [Header("Identity")]
        [SerializeField] private ThrowableId id;
        [SerializeField] private string displayName = "Snowball";
        [Tooltip("Squash the projectile like a water balloon instead of a round ball.")]
        [SerializeField] private bool isBalloon;

        [Header("Economy")]
        [Tooltip("Max charges in this weapon's pool.")]
        [SerializeField] private int maxAmmo = 5;
        [Tooltip("Seconds to regenerate one charge while below max.")]
        [SerializeField] private float regenSeconds = 2.5f;

        [Header("Flight (a lobbed arc — gravity ON so aiming is a skill)")]
        [Tooltip("Initial speed along the throw direction (m/s).")]
        [SerializeField] private float launchSpeed = 16f;
        [Tooltip("Upward bias added to the aim direction — the higher, the loftier the arc.")]
        [SerializeField] private float upwardBias = 0.42f;
        /// <summary>
        /// With the factory values, the snowball at 0.8 falls more gently than normal gravity,
        /// while the balloon at 1.15 drops faster.
        /// </summary>
        [Tooltip("Multiplier on gravity while in flight. <1 floats (snowball), >1 drops fast (balloon).")]
        [SerializeField] private float gravityScale = 0.85f;
        [Tooltip("Seconds before an un-hit projectile auto-recycles.")]
        [SerializeField] private float lifetime = 5f;

        [Header("Impact")]
        [Tooltip("Damage dealt to an IDamageable on hit (legacy enemies; gentle — kids' game).")]
        [SerializeField] private int damage = 1;
        [Tooltip("Wetness added to a player on a body hit (head hits are multiplied by the WetnessProfile).")]
        [SerializeField] private float wetnessAmount = 14f;
        [Tooltip("Splash blast radius (m) on impact — like a small water bomb. Players within get soaked even on a near miss. 0 = direct hit only.")]
        [SerializeField] private float splashRadius = 2f;
        [Tooltip("Fraction of the wetness still applied at the very edge of the splash radius (centre = full). 0..1.")]
        [Range(0f, 1f)] [SerializeField] private float splashMinFraction = 0.35f;

        [Header("Look")]
        [SerializeField] private Color projectileColor = new Color(0.96f, 0.98f, 1f, 1f);
        [SerializeField] private Color splatColor = new Color(0.92f, 0.96f, 1f, 0.95f);
        [Tooltip("World size of the impact splat decal.")]
        [SerializeField] private float splatScale = 1f;
        [Tooltip("World diameter of the flying projectile.")]
        [SerializeField] private float visualScale = 0.4f;

        public ThrowableId Id => id;
        public string DisplayName => displayName;
        public int MaxAmmo => maxAmmo;
        public float RegenSeconds => regenSeconds;
        public float LaunchSpeed => launchSpeed;
        public float UpwardBias => upwardBias;
        public float GravityScale => gravityScale;
        public float Lifetime => lifetime;
        public int Damage => damage;
        public float WetnessAmount => wetnessAmount;
        public float SplashRadius => splashRadius;
        public float SplashMinFraction => splashMinFraction;
        public Color ProjectileColor => projectileColor;
        public Color SplatColor => splatColor;
        public float SplatScale => splatScale;
        public float VisualScale => visualScale;
        public bool IsBalloon => isBalloon;

        /// <summary>Authored baselines — friendly arcing throws; the
        /// snowball floats while the balloon plops.</summary>
        public static ThrowableDefinition Snowball()
        {
            var d = CreateInstance<ThrowableDefinition>();
            // Names the in-memory object so the snowball instance can be told apart from the
            // balloon at runtime.
            d.name = "Throwable_Snowball";
            d.id = ThrowableId.Snowball;
            // Six charges at 1.8 s each refill from empty in 6 × 1.8 = 10.8 s.
            d.displayName = "Snowball"; d.maxAmmo = 6; d.regenSeconds = 1.8f;
            d.launchSpeed = 17f; d.upwardBias = 0.38f; d.gravityScale = 0.8f; d.lifetime = 5f;  // bigger ammo + faster reload
            d.damage = 1; d.wetnessAmount = 12f; d.splashRadius = 2f; d.splashMinFraction = 0.35f;
            d.projectileColor = new Color(0.97f, 0.99f, 1f, 1f);
            d.splatColor = new Color(0.93f, 0.97f, 1f, 0.95f);
            d.splatScale = 0.9f; d.visualScale = 0.36f; d.isBalloon = false;
            return d;
        }

        public static ThrowableDefinition WaterBalloon()
        {
            var d = CreateInstance<ThrowableDefinition>();
            d.name = "Throwable_WaterBalloon";
            d.id = ThrowableId.WaterBalloon;
            // Four charges at 3 s each refill in 12 s, slower than the snowball's 10.8 s.
            d.displayName = "Water Balloon"; d.maxAmmo = 4; d.regenSeconds = 3.0f;
            d.launchSpeed = 14f; d.upwardBias = 0.5f; d.gravityScale = 1.15f; d.lifetime = 5f;  // heavies: fewer, slower reload
            // Each balloon hit carries 28 wetness against the snowball's 12, a little over double,
            // and spreads over a wider 3 m radius.
            d.damage = 1; d.wetnessAmount = 28f; d.splashRadius = 3f; d.splashMinFraction = 0.4f;
            d.projectileColor = new Color(0.35f, 0.62f, 0.98f, 1f);
            d.splatColor = new Color(0.3f, 0.66f, 0.98f, 0.95f);
            d.splatScale = 1.35f; d.visualScale = 0.44f; d.isBalloon = true;
            return d;
        }
    }
}
