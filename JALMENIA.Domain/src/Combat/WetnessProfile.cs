using UnityEngine;

namespace JALMENIA.Domain.Combat
{
    /// <summary>
    /// Balance knobs for the wetness win-condition loop: how much you can soak, how fast you dry
    /// off, and how much a head hit hurts. Asset-driven so it can be re-balanced without code.
    /// </summary>
    [CreateAssetMenu(menuName = "Splash Ball Party/Wetness Profile", fileName = "WetnessProfile")]
    public sealed class WetnessProfile : ScriptableObject
    {
        [SerializeField] private float maxWetness = 100f;
        /// <summary>
        /// Example: with the defaults, 100 wetness takes 2 s of delay plus about 16.7 s to dry
        /// fully.
        /// </summary>
        [Tooltip("Wetness dried per second once the dry delay has elapsed.")]
        [SerializeField] private float dryPerSecond = 6f;
        [Tooltip("Seconds after the last splash before you start drying off.")]
        [SerializeField] private float dryDelaySeconds = 2f;
        [Tooltip("Multiplier for body / leg hits.")]
        [SerializeField] private float bodyMultiplier = 1f;
        /// <summary>
        /// Example: a 12-wetness body hit becomes 26.4 on the head.
        /// </summary>
        [Tooltip("Multiplier for a clean head / face hit (the 'you got me!' shot).")]
        [SerializeField] private float headMultiplier = 2.2f;
        [Tooltip("Seconds a fully-soaked player sits out before recovering dry (placeholder until the round system drives respawns).")]
        [SerializeField] private float soakedRecoverSeconds = 3f;

        public float MaxWetness => maxWetness;
        public float DryPerSecond => dryPerSecond;
        public float DryDelaySeconds => dryDelaySeconds;
        public float BodyMultiplier => bodyMultiplier;
        public float HeadMultiplier => headMultiplier;
        public float SoakedRecoverSeconds => soakedRecoverSeconds;

        /// <summary>
        /// Unsaved instance that keeps every serialized default, so it matches a freshly created
        /// asset.
        /// </summary>
        public static WetnessProfile Default()
        {
            var p = CreateInstance<WetnessProfile>();
            p.name = "WetnessProfile_Default";
            return p;
        }
    }
}
