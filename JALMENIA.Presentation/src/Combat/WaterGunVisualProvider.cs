using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>Scene holder of the water-gun visual profile that guns and pickups look up.</summary>
    [DisallowMultipleComponent]
    public sealed class WaterGunVisualProvider : MonoBehaviour
    {
        [SerializeField] private WaterGunVisualProfile profile;

        public WaterGunVisualProfile Profile => profile;
    }
}
