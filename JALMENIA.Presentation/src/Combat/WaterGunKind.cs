/*
 * Names the water gun types with fixed integer values.
 */
namespace JALMENIA.Presentation.Combat
{
    public enum WaterGunKind
    {
        Pistol = 0,
        Rifle = 1,
        Sniper = 2,
    }
}
