/*
 * Bit flags for one-off movement happenings. Each member is a distinct power of two, so several
 * can be combined in one value, for example Jumped | Landed = 9.
 */
using System;

namespace JALMENIA.Domain.Movement
{
    [Flags]
    public enum MovementEvents
    {
        None = 0,
        Jumped = 1 << 0,
        DoubleJumped = 1 << 1,
        WallJumped = 1 << 2,
        Landed = 1 << 3,
        DashStarted = 1 << 4,
        GroundPoundStarted = 1 << 5,
        GroundPoundLanded = 1 << 6,
        WallStickStarted = 1 << 7,
        WallSlideStarted = 1 << 8,
        EnteredWater = 1 << 9,
        ExitedWater = 1 << 10
    }
}
