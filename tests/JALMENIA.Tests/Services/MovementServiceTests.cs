using JALMENIA.Core.Input;
using JALMENIA.Domain.Movement;
using JALMENIA.Services.Movement;
using UnityEngine;
using Xunit;

namespace JALMENIA.Tests.Services
{
    public class MovementServiceTests
    {
        /// <summary>A pad: stick and jump set by the test; presses stay latched until consumed.</summary>
        private sealed class Pad : IInputService
        {
            public float MoveX, MoveZ, Yaw;
            public bool Jump, JumpHeld;

            public InputSnapshot Current => new InputSnapshot(MoveX, MoveZ, Yaw, 0f, Jump, JumpHeld, false, false, false, false, false, false);
            public void Tick(float deltaTime) { }
            public void SetCameraYaw(float degrees) => Yaw = degrees;
            public void SetLookSensitivityScale(float scale) { }
            public void ApplyLookDelta(float yawDeltaDegrees, float pitchDeltaDegrees) { }
            public bool ManualLookActive => false;
            public void ConsumeMovementPresses() => Jump = false;
            public void ConsumeActionPresses() { }
            public void ConsumeAction1Press() { }
            public void ConsumeAction2Press() { }
            public void ConsumeInteractPress() { }
            public void ConsumeSwitchWeaponPress() { }
            public void ConsumeToggleViewPress() { }

            public void PressJump() { Jump = true; JumpHeld = true; }
        }

        private static MovementService BuildScene(Pad pad, Vector3 floorCenter, Vector3 floorSize)
        {
            EngineLoop.Reset();
            var floor = new GameObject("Floor");
            floor.transform.position = floorCenter;
            floor.AddComponent<BoxCollider>().size = floorSize;

            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<Rigidbody>().freezeRotation = true;
            var capsule = player.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 1f, 0f);
            var movement = player.AddComponent<MovementService>();
            movement.SetInput(pad);
            EngineLoop.Step(10);
            return movement;
        }

        [Fact]
        public void Player_runs_jumps_lands_and_double_jumps_on_a_floor()
        {
            var pad = new Pad();
            var movement = BuildScene(pad, new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f));
            var body = movement.transform;
            Assert.True(movement.IsGrounded);
            Assert.Equal(MovementState.Grounded, movement.CurrentState);

            // Running along the camera's yaw (90 degrees: world +x) reaches the run speed.
            pad.Yaw = 90f;
            pad.MoveZ = 1f;
            EngineLoop.Step(60);
            Vector3 v = movement.GetComponent<Rigidbody>().linearVelocity;
            Assert.InRange(body.position.x, 4f, 10f);
            Assert.InRange(v.x, 7.9f, 8.1f);
            Assert.True(movement.IsGrounded);

            // Jump: airborne with one jump used, rising toward the profile's 2.8 m apex.
            pad.MoveZ = 0f;
            pad.PressJump();
            float top = 0f;
            for (int i = 0; i < 20; i++) { EngineLoop.Step(); top = Mathf.Max(top, body.position.y); }
            Assert.False(movement.IsGrounded);
            Assert.Equal(1, movement.JumpsUsedSinceGrounded);
            Assert.InRange(top, 2.3f, 3.0f);

            // Lands, and the jump count starts over.
            pad.JumpHeld = false;
            EngineLoop.Step(60);
            Assert.True(movement.IsGrounded);
            Assert.Equal(0, movement.JumpsUsedSinceGrounded);
            Assert.InRange(body.position.y, -0.01f, 0.05f);

            // A second press in the air is the double jump: it climbs higher than one jump.
            pad.PressJump();
            EngineLoop.Step(15);
            pad.PressJump();
            EngineLoop.Step(2);
            Assert.Equal(2, movement.JumpsUsedSinceGrounded);
            for (int i = 0; i < 30; i++) { EngineLoop.Step(); top = Mathf.Max(top, body.position.y); }
            Assert.True(top > 3.5f, $"double jump apex {top}");

            // A third press in the air does nothing; the player lands again.
            pad.PressJump();
            EngineLoop.Step(120);
            Assert.True(movement.IsGrounded);
            Assert.Equal(MovementState.Grounded, movement.CurrentState);
            Assert.Equal(0, movement.JumpsUsedSinceGrounded);
        }

        [Fact]
        public void Coyote_time_keeps_the_ground_jump_briefly_and_a_buffered_press_jumps_on_landing()
        {
            // A ledge at x = 2: the player runs off it toward +x.
            var pad = new Pad();
            var movement = BuildScene(pad, new Vector3(-48f, -0.5f, 0f), new Vector3(100f, 1f, 10f));
            var body = movement.transform;
            pad.Yaw = 90f;
            pad.MoveZ = 1f;
            while (movement.IsGrounded) EngineLoop.Step();
            float leftAt = body.position.x;

            // Within coyote time the press is still the ground jump (one jump used, not two).
            EngineLoop.Step(3);
            pad.PressJump();
            EngineLoop.Step(2);
            Assert.Equal(1, movement.JumpsUsedSinceGrounded);
            Assert.True(body.position.x > leftAt);

            // Off the ledge with coyote time gone, a later fall uses up the ground jump.
            var movement2 = BuildScene(pad = new Pad { Yaw = 90f, MoveZ = 1f }, new Vector3(-48f, -0.5f, 0f), new Vector3(100f, 1f, 10f));
            while (movement2.IsGrounded) EngineLoop.Step();
            EngineLoop.Step(15);
            Assert.Equal(1, movement2.JumpsUsedSinceGrounded);

            // With both jumps spent, a press just before touching down is buffered and jumps on landing.
            var movement3 = BuildScene(pad = new Pad(), new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f));
            pad.PressJump();
            EngineLoop.Step(15);
            pad.PressJump();
            EngineLoop.Step(15);
            Assert.Equal(2, movement3.JumpsUsedSinceGrounded);
            while (movement3.transform.position.y > 0.4f) EngineLoop.Step();
            pad.PressJump();
            pad.JumpHeld = false;
            EngineLoop.Step(12);
            Assert.Equal(1, movement3.JumpsUsedSinceGrounded);
            Assert.True(movement3.transform.position.y > 0.5f);
        }
    }
}
