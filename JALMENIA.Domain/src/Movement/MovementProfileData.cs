/*
 * Holds an immutable set of character movement tuning values, grouped into ground, jump, double
 * jump and ground pound, dash and charge jump, wall, damage and swim settings. A shorter
 * constructor fills the swim, fall gravity, dash and charge jump values with fixed defaults and
 * chains to the full constructor, whose body is the only place the fields are assigned. Gravity,
 * initial jump velocity and double jump kick velocity are not stored but recomputed on each read
 * from the jump height and time to apex. Canonical builds the baseline profile through the shorter
 * constructor.
 */
using System;
using JALMENIA.Domain;

namespace JALMENIA.Domain.Movement
{
    /// <summary>基线手感见<see cref="MovementProfileData.Canonical"/>。</summary>
    public readonly struct MovementProfileData
    {
        /// <summary>
        /// TurnAccelMultiplier and InputDeadzone are set only through the optional parameters of
        /// the full constructor, so profiles built through the shorter constructor, Canonical
        /// included, get 1 and 0.
        /// </summary>
        public readonly float WalkSpeed;
        public readonly float RunSpeed;
        public readonly float TimeToTopSpeed;
        public readonly float AirControlMultiplier;
        public readonly float TurnAccelMultiplier;
        public readonly float InputDeadzone;

        /// <summary>
        /// JumpHeight and JumpTimeToApex are the inputs to Gravity and JumpInitialVelocity, so
        /// changing either one changes both derived values. FallGravityMultiplier is 1 when built
        /// through the shorter constructor.
        /// </summary>
        public readonly float JumpHeight;
        public readonly float JumpTimeToApex;
        public readonly float CoyoteTime;
        public readonly float JumpBuffer;
        public readonly float FallGravityMultiplier;

        /// <summary>
        /// DoubleJumpHeight feeds DoubleJumpKickVelocity together with the derived Gravity.
        /// </summary>
        public readonly float DoubleJumpHeight;
        public readonly float DoubleJumpLockout;
        public readonly float GroundPoundDownVelocity;

        /// <summary>
        /// Through the shorter constructor the dash gets speed 60, duration 0.14 and a turn rate of
        /// 600 degrees per second, while DashMaxHoldDuration and both charge jump values are 0.
        /// </summary>
        public readonly float DashSpeed;
        public readonly float DashDuration;
        public readonly float DashTurnDegPerSec;
        public readonly float DashMaxHoldDuration;
        public readonly float ChargeJumpMaxHoldTime;
        public readonly float ChargeJumpBonusHeight;

        public readonly float WallStickTime;
        public readonly float WallSlideGravityMultiplier;
        public readonly float WallSlideTerminalDown;
        public readonly float WallJumpHorizontal;
        public readonly float WallJumpVertical;

        public readonly float DamageStunDuration;
        public readonly float DamageInvulnDuration;
        public readonly float DamageKnockbackSpeed;

        /// <summary>
        /// Through the shorter constructor these take 4, 18, 3, 3, 0.4, 3 and 6, in declaration
        /// order.
        /// </summary>
        public readonly float SwimMaxSpeed;
        public readonly float SwimAccel;
        public readonly float SwimAscendSpeed;
        public readonly float SwimDescendSpeed;
        public readonly float SwimBuoyancy;
        public readonly float SwimVerticalDrag;
        public readonly float SwimSurfaceJumpBoost;

        /// <summary>19 参构造，游泳、下落重力、冲刺与蓄力跳各项取默认值；新调用走全参构造。</summary>
        public MovementProfileData(
            float walkSpeed,
            float runSpeed,
            float timeToTopSpeed,
            float airControlMultiplier,
            float jumpHeight,
            float jumpTimeToApex,
            float coyoteTime,
            float jumpBuffer,
            float doubleJumpHeight,
            float doubleJumpLockout,
            float groundPoundDownVelocity,
            float wallStickTime,
            float wallSlideGravityMultiplier,
            float wallSlideTerminalDown,
            float wallJumpHorizontal,
            float wallJumpVertical,
            float damageStunDuration,
            float damageInvulnDuration,
            float damageKnockbackSpeed)
            : this(
                walkSpeed, runSpeed, timeToTopSpeed, airControlMultiplier, jumpHeight, jumpTimeToApex,
                coyoteTime, jumpBuffer, doubleJumpHeight, doubleJumpLockout, groundPoundDownVelocity,
                wallStickTime, wallSlideGravityMultiplier, wallSlideTerminalDown, wallJumpHorizontal, wallJumpVertical,
                damageStunDuration, damageInvulnDuration, damageKnockbackSpeed,
                swimMaxSpeed: 4f, swimAccel: 18f, swimAscendSpeed: 3f, swimDescendSpeed: 3f,
                swimBuoyancy: 0.4f, swimVerticalDrag: 3f, swimSurfaceJumpBoost: 6f,
                fallGravityMultiplier: 1f, dashSpeed: 60f, dashDuration: 0.14f,
                dashTurnDegPerSec: 600f, dashMaxHoldDuration: 0f, chargeJumpMaxHoldTime: 0f, chargeJumpBonusHeight: 0f)
        {
        }

        /// <summary>
        /// The shorter constructor chains into this one, so every profile is built here. The 33
        /// leading parameters are required, and the last two are optional with defaults 1 and 0.
        /// </summary>
        public MovementProfileData(
            float walkSpeed,
            float runSpeed,
            float timeToTopSpeed,
            float airControlMultiplier,
            float jumpHeight,
            float jumpTimeToApex,
            float coyoteTime,
            float jumpBuffer,
            float doubleJumpHeight,
            float doubleJumpLockout,
            float groundPoundDownVelocity,
            float wallStickTime,
            float wallSlideGravityMultiplier,
            float wallSlideTerminalDown,
            float wallJumpHorizontal,
            float wallJumpVertical,
            float damageStunDuration,
            float damageInvulnDuration,
            float damageKnockbackSpeed,
            float swimMaxSpeed,
            float swimAccel,
            float swimAscendSpeed,
            float swimDescendSpeed,
            float swimBuoyancy,
            float swimVerticalDrag,
            float swimSurfaceJumpBoost,
            float fallGravityMultiplier,
            float dashSpeed,
            float dashDuration,
            float dashTurnDegPerSec,
            float dashMaxHoldDuration,
            float chargeJumpMaxHoldTime,
            float chargeJumpBonusHeight,
            float turnAccelMultiplier = 1f,
            float inputDeadzone = 0f)
        {
            // Each readonly field can only be set in a constructor body, and this is the only one
            // that assigns them, so a new field needs both a parameter and an assignment here.
            WalkSpeed = walkSpeed;
            RunSpeed = runSpeed;
            TimeToTopSpeed = timeToTopSpeed;
            AirControlMultiplier = airControlMultiplier;
            JumpHeight = jumpHeight;
            JumpTimeToApex = jumpTimeToApex;
            CoyoteTime = coyoteTime;
            JumpBuffer = jumpBuffer;
            DoubleJumpHeight = doubleJumpHeight;
            DoubleJumpLockout = doubleJumpLockout;
            GroundPoundDownVelocity = groundPoundDownVelocity;
            WallStickTime = wallStickTime;
            WallSlideGravityMultiplier = wallSlideGravityMultiplier;
            WallSlideTerminalDown = wallSlideTerminalDown;
            WallJumpHorizontal = wallJumpHorizontal;
            WallJumpVertical = wallJumpVertical;
            DamageStunDuration = damageStunDuration;
            DamageInvulnDuration = damageInvulnDuration;
            DamageKnockbackSpeed = damageKnockbackSpeed;
            SwimMaxSpeed = swimMaxSpeed;
            SwimAccel = swimAccel;
            SwimAscendSpeed = swimAscendSpeed;
            SwimDescendSpeed = swimDescendSpeed;
            SwimBuoyancy = swimBuoyancy;
            SwimVerticalDrag = swimVerticalDrag;
            SwimSurfaceJumpBoost = swimSurfaceJumpBoost;
            FallGravityMultiplier = fallGravityMultiplier;
            DashSpeed = dashSpeed;
            DashDuration = dashDuration;
            DashTurnDegPerSec = dashTurnDegPerSec;
            DashMaxHoldDuration = dashMaxHoldDuration;
            ChargeJumpMaxHoldTime = chargeJumpMaxHoldTime;
            ChargeJumpBonusHeight = chargeJumpBonusHeight;
            TurnAccelMultiplier = turnAccelMultiplier;
            InputDeadzone = inputDeadzone;
        }

        /// <summary>
        /// Constant gravity under which a jump launched at JumpInitialVelocity peaks at JumpHeight
        /// after JumpTimeToApex. Canonical gives 2 * 2.8 / (0.42 * 0.42) = 5.6 / 0.1764 ≈ 31.75.
        /// JumpTimeToApex must be non-zero, or the float division yields infinity or NaN.
        /// </summary>
        public float Gravity => 2f * JumpHeight / (JumpTimeToApex * JumpTimeToApex);
        /// <summary>
        /// Launch speed for the main jump, 2h/t. Canonical gives 5.6 / 0.42 ≈ 13.33, and 13.33² /
        /// (2 * 31.75) ≈ 2.8 recovers JumpHeight.
        /// </summary>
        public float JumpInitialVelocity => 2f * JumpHeight / JumpTimeToApex;
        /// <summary>
        /// Speed needed to rise DoubleJumpHeight under Gravity, from v = sqrt(2gh). Canonical gives
        /// sqrt(2 * 31.75 * 2) ≈ 11.27. When the product is zero, negative or NaN, the comparison
        /// is false and 0 is returned without taking a square root.
        /// </summary>
        public float DoubleJumpKickVelocity => 2f * Gravity * DoubleJumpHeight > 0f
            ? Sqrt(2f * Gravity * DoubleJumpHeight)
            : 0f;

        /// <summary>
        /// Calls the double-precision Math.Sqrt and narrows the result back to float.
        /// </summary>
        private static float Sqrt(float v) => (float)Math.Sqrt(v);

        /// <summary>
        /// Returns a freshly built value on every read. Because it goes through the shorter
        /// constructor, it carries that constructor's swim, fall gravity, dash and charge jump
        /// defaults.
        /// </summary>
        public static MovementProfileData Canonical =>
            new MovementProfileData(
                walkSpeed: 4.5f,
                runSpeed: 8f,
                timeToTopSpeed: 0.35f,
                airControlMultiplier: 0.6f,
                jumpHeight: 2.8f,
                jumpTimeToApex: 0.42f,
                coyoteTime: 0.12f,
                jumpBuffer: 0.15f,
                doubleJumpHeight: 2f,
                doubleJumpLockout: 0.08f,
                groundPoundDownVelocity: 18f,
                wallStickTime: 0.18f,
                wallSlideGravityMultiplier: 0.4f,
                wallSlideTerminalDown: 4f,
                wallJumpHorizontal: 7f,
                wallJumpVertical: 5f,
                damageStunDuration: 0.6f,
                damageInvulnDuration: 0.4f,
                damageKnockbackSpeed: 4f);
    }
}
