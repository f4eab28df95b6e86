/*
 * Builds the shared combat-test fixtures: a floor, player bodies and a frame-step shortcut, plus
 * fakes for the container, input and network. Tests drive FakeInput by setting its public fields
 * and read FakeNet's counter. Components under test read Current each frame and clear press flags
 * through the Consume methods. TestScope.Setup is static, so it stays set across tests until it is
 * cleared.
 */
using System;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Input;
using JALMENIA.Presentation.Combat;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace JALMENIA.Presentation.Tests.Combat
{
    /// <summary>Builds the scene pieces the combat tests share, as a scene file would hold them.</summary>
    internal static class CombatScene
    {
        /// <summary>
        /// The box is 1 m thick and centred at y −0.5, so its top face lies at y 0 and spans −40 to
        /// 40 in x and z.
        /// </summary>
        public static GameObject Floor()
        {
            var floor = new GameObject("Floor");
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.AddComponent<BoxCollider>().size = new Vector3(80f, 1f, 80f);
            return floor;
        }

        /// <summary>A player body: tag Player, kinematic body, 2 m capsule, wetness.</summary>
        public static GameObject Body(string name, Vector3 position)
        {
            var go = new GameObject(name) { tag = "Player" };
            go.transform.position = position;
            go.AddComponent<Rigidbody>().isKinematic = true;
            // With its centre at y 1, the capsule rests on the body's origin, so a body placed at
            // y 0 stands on the Floor's top face.
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 1f, 0f);
            capsule.radius = 0.4f;
            go.AddComponent<PlayerWetness>();
            var visuals = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            visuals.name = "Visuals";
            // The primitive's own collider is removed so that only the root capsule collides.
            UnityEngine.Object.Destroy(visuals.GetComponent<Collider>());
            visuals.transform.SetParent(go.transform, false);
            return go;
        }

        public static void Step(int frames) => EngineLoop.Step(frames);
    }

    internal sealed class TestScope : LifetimeScope
    {
        /// <summary>
        /// Read when the scope builds its container; null leaves the container empty.
        /// </summary>
        public static Action<IContainerBuilder> Setup;
        protected override void Configure(IContainerBuilder builder) => Setup?.Invoke(builder);
    }

    /// <summary>The player's buttons and look, as the host's keys would set them.</summary>
    internal sealed class FakeInput : IInputService
    {
        public float Yaw, Pitch;
        public bool Action1Pressed, Action1Held, InteractPressed, ToggleViewPressed;

        /// <summary>
        /// Only the look angles and the Action1, interact and view-toggle flags come from the
        /// fields; every other slot is fixed at zero or false.
        /// </summary>
        public InputSnapshot Current => new InputSnapshot(0f, 0f, Yaw, Pitch, false, false, false,
            Action1Pressed, false, false, false, false, false, InteractPressed, false, ToggleViewPressed, Action1Held);

        public void Tick(float deltaTime) { }
        public void SetCameraYaw(float degrees) => Yaw = degrees;
        public void SetLookSensitivityScale(float scale) { }
        public void ApplyLookDelta(float yawDeltaDegrees, float pitchDeltaDegrees) { }
        public bool ManualLookActive => false;
        public void ConsumeMovementPresses() { }
        /// <summary>
        /// Clears the pressed flag but not Action1Held, so a held trigger keeps firing across
        /// frames.
        /// </summary>
        public void ConsumeActionPresses() { Action1Pressed = false; }
        public void ConsumeAction1Press() => Action1Pressed = false;
        public void ConsumeAction2Press() { }
        public void ConsumeInteractPress() => InteractPressed = false;
        public void ConsumeSwitchWeaponPress() { }
        public void ConsumeToggleViewPress() => ToggleViewPressed = false;
    }

    internal sealed class FakeNet : IProjectileNetSync
    {
        public int Broadcasts;
        /// <summary>
        /// Only counts calls; RemoteThrowReceived is stored but never raised here.
        /// </summary>
        public void BroadcastThrow(in ThrowPayload payload) => Broadcasts++;
        public Action<ThrowPayload> RemoteThrowReceived { get; set; }
    }
}
