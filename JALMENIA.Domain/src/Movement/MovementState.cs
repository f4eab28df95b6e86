/*
 * Movement modes as a plain enum, so a value holds exactly one mode at a time.
 */
namespace JALMENIA.Domain.Movement
{
    public enum MovementState
    {
        Grounded,
        Airborne,
        GroundPounding,
        WallSticking,
        WallSliding,
        Damaged,
        Swimming,
        Dashing
    }
}
