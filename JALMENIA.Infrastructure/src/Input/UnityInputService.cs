/*
 * Reads player controls from the Unity Input System through an action map built in code and turns
 * them into InputSnapshot values. Tick, which VContainer calls each frame for an ITickable,
 * latches button presses into sticky flags that stay set until the matching Consume method clears
 * them, so a press survives until something handles it. The Current getter reads movement and held
 * buttons live. Before that, it adds the frame's mouse and right-stick look, once per frame, to a
 * yaw and a clamped pitch that ApplyLookDelta and SetCameraYaw also change. The scheme chooses
 * keys and devices so that two co-op players can share one keyboard.
 */
using System;
using JALMENIA.Core.Input;
using UnityEngine;
using UnityEngine.InputSystem;
using VContainer;
using VContainer.Unity;

namespace JALMENIA.Infrastructure.Input
{
    public sealed class UnityInputService : IInputService, IDisposable, ITickable
    {
        private readonly InputActionMap actionMap;
        private readonly InputAction moveAction;
        private readonly InputAction jumpAction;
        private readonly InputAction action1Action;
        private readonly InputAction action2Action;
        private readonly InputAction diveAction;
        private readonly InputAction groundPoundAction;
        private readonly InputAction interactAction;
        private readonly InputAction switchWeaponAction;
        private readonly InputAction toggleViewAction;
        private readonly InputAction gamepadLookAction;

        // ── LOOK TUNING ──
        // Mouse sensitivity in degrees of yaw per pixel.
        // 0.25 = 4 pixels per degree of turn.
        private const float MouseSensitivity = 0.25f;
        /// <summary>
        /// Pitch has its own lower mouse rate of 0.14 degrees per pixel, so 100 pixels of vertical
        /// motion is 14 degrees.
        /// </summary>
        private const float MousePitchSensitivity = 0.14f;
        /// <summary>
        /// Gamepad look is a rate: full right-stick deflection turns 120 degrees per second, e.g.
        /// 1.92 degrees in a 0.016 s frame.
        /// </summary>
        private const float GamepadSensitivity = 120f;
        /// <summary>
        /// Every path that changes pitch clamps it to -45..50 degrees; yaw is never wrapped and can
        /// grow past 360.
        /// </summary>
        private const float MinPitch = -45f;
        private const float MaxPitch = 50f;

        // How long after the last manual look input the camera stays "in control".
        private const float ManualLookHold = 0.55f; // seconds

        private readonly PlayerInputScheme _scheme;
        private float _cameraYaw;
        private float _cameraPitch;

        /// <summary>
        /// Press and release edges latched by Tick and held until consumed, so a press seen in one
        /// frame still shows in Current several frames later.
        /// </summary>
        private bool _jumpPressedSticky;
        private bool _jumpReleasedSticky;
        private bool _action1PressedSticky;
        private bool _action2PressedSticky;
        private bool _divePressedSticky;
        private bool _groundPoundPressedSticky;
        private bool _interactPressedSticky;
        private bool _switchWeaponPressedSticky;
        private bool _toggleViewPressedSticky;

        /// <summary>
        /// VContainer builds the service through this constructor, which always uses the
        /// single-player scheme.
        /// </summary>
        [Inject]
        public UnityInputService() : this(PlayerInputScheme.SinglePlayer) { }

        /// <summary>
        /// Multiplier on all look input, kept in 0.05..1 by SetLookSensitivityScale.
        /// </summary>
        private float _lookSensScale = 1f;

        // ── MANUAL-LOOK TIMESTAMP ──
        private float _lastManualLookTime = -100f;

        // ── ONCE-PER-FRAME YAW ACCUMULATION ──
        // The Current getter only accumulates when Time.frameCount changes.
        private int _lastAccumulationFrame = -1;

        public UnityInputService(PlayerInputScheme scheme)
        {
            _scheme = scheme;
            // Player 2 gets the arrow keys and right-hand keys with no mouse, so it does not
            // collide with player 1's WASD, mouse and left-hand keys on a shared keyboard.
            bool keyboard2 = scheme == PlayerInputScheme.CoopPlayer2;

            actionMap = new InputActionMap("ISOT");
            moveAction = actionMap.AddAction("Move", InputActionType.Value);
            moveAction.expectedControlType = "Vector2";
            if (keyboard2)
            {
                moveAction.AddCompositeBinding("2DVector")
                    .With("Up", "<Keyboard>/upArrow")
                    .With("Down", "<Keyboard>/downArrow")
                    .With("Left", "<Keyboard>/leftArrow")
                    .With("Right", "<Keyboard>/rightArrow");
            }
            else
            {
                moveAction.AddCompositeBinding("2DVector")
                    .With("Up", "<Keyboard>/w")
                    .With("Down", "<Keyboard>/s")
                    .With("Left", "<Keyboard>/a")
                    .With("Right", "<Keyboard>/d");
            }
            // The gamepad left stick is bound in every scheme; ApplyDeviceScheme decides which
            // gamepad it reads.
            moveAction.AddBinding("<Gamepad>/leftStick");

            jumpAction = actionMap.AddAction("Jump", InputActionType.Button);
            jumpAction.AddBinding(keyboard2 ? "<Keyboard>/rightShift" : "<Keyboard>/space");
            jumpAction.AddBinding("<Gamepad>/buttonSouth");

            action1Action = actionMap.AddAction("Action1", InputActionType.Button);
            if (keyboard2)
            {
                action1Action.AddBinding("<Keyboard>/rightCtrl");
            }
            else
            {
                action1Action.AddBinding("<Mouse>/leftButton");
                action1Action.AddBinding("<Keyboard>/q");
            }
            action1Action.AddBinding("<Gamepad>/buttonWest");

            action2Action = actionMap.AddAction("Action2", InputActionType.Button);
            if (keyboard2)
            {
                action2Action.AddBinding("<Keyboard>/rightAlt");
            }
            else
            {
                action2Action.AddBinding("<Mouse>/rightButton");
            }
            action2Action.AddBinding("<Gamepad>/buttonNorth");

            diveAction = actionMap.AddAction("Dive", InputActionType.Button);
            diveAction.AddBinding(keyboard2 ? "<Keyboard>/slash" : "<Keyboard>/leftShift");
            diveAction.AddBinding("<Gamepad>/buttonEast");

            groundPoundAction = actionMap.AddAction("GroundPound", InputActionType.Button);
            groundPoundAction.AddBinding(keyboard2 ? "<Keyboard>/period" : "<Keyboard>/c");
            groundPoundAction.AddBinding("<Gamepad>/dpad/down");

            interactAction = actionMap.AddAction("Interact", InputActionType.Button);
            if (keyboard2)
            {
                interactAction.AddBinding("<Keyboard>/backslash");
            }
            else
            {
                interactAction.AddBinding("<Keyboard>/e");
                interactAction.AddBinding("<Keyboard>/f");
            }
            interactAction.AddBinding("<Gamepad>/rightShoulder");

            switchWeaponAction = actionMap.AddAction("SwitchWeapon", InputActionType.Button);
            switchWeaponAction.AddBinding(keyboard2 ? "<Keyboard>/leftBracket" : "<Keyboard>/tab");
            switchWeaponAction.AddBinding("<Gamepad>/leftShoulder");

            toggleViewAction = actionMap.AddAction("ToggleView", InputActionType.Button);
            toggleViewAction.AddBinding(keyboard2 ? "<Keyboard>/rightBracket" : "<Keyboard>/v");
            toggleViewAction.AddBinding("<Gamepad>/select");

            // The right stick is not latched by Tick; AccumulateCameraYawOnce reads it directly.
            gamepadLookAction = actionMap.AddAction("GamepadLook", InputActionType.Value);
            gamepadLookAction.expectedControlType = "Vector2";
            gamepadLookAction.AddBinding("<Gamepad>/rightStick");

            // The device list is set only here, before Enable, so gamepads connected later are not
            // added to a co-op map.
            ApplyDeviceScheme(scheme);
            actionMap.Enable();
        }

        private void ApplyDeviceScheme(PlayerInputScheme scheme)
        {
            if (scheme == PlayerInputScheme.SinglePlayer)
            {
                // A default value leaves the device list unset, so the map listens to every
                // connected device.
                actionMap.devices = default;
                return;
            }

            var devices = new System.Collections.Generic.List<InputDevice>();
            var gamepads = Gamepad.all;

            // Player 1 takes the keyboard, the mouse and the first gamepad, and player 2 takes the
            // keyboard and the second gamepad. With only one gamepad connected, player 2 has just
            // the keyboard.
            if (scheme == PlayerInputScheme.CoopPlayer1)
            {
                if (Keyboard.current != null)
                {
                    devices.Add(Keyboard.current);
                }
                if (Mouse.current != null)
                {
                    devices.Add(Mouse.current);
                }
                if (gamepads.Count > 0)
                {
                    devices.Add(gamepads[0]);
                }
            }
            else
            {
                if (Keyboard.current != null)
                {
                    devices.Add(Keyboard.current);
                }
                if (gamepads.Count > 1)
                {
                    devices.Add(gamepads[1]);
                }
            }

            actionMap.devices = new Nullable<UnityEngine.InputSystem.Utilities.ReadOnlyArray<InputDevice>>(
                new UnityEngine.InputSystem.Utilities.ReadOnlyArray<InputDevice>(devices.ToArray()));
        }

        public InputSnapshot Current
        {
            get
            {
                // While text entry is capturing input, the snapshot has no movement or buttons but
                // keeps the current yaw and pitch. Look accumulation is skipped as well, so the
                // camera does not turn while typing.
                if (InputGate.TextCaptureActive)
                {
                    return new InputSnapshot(0f, 0f, _cameraYaw, _cameraPitch, false, false, false, false, false, false, false, false, false, false, false, false, false);
                }

                // Look is added before yaw and pitch are copied, so the snapshot includes this
                // frame's look input.
                AccumulateCameraYawOnce();
                Vector2 move = moveAction.ReadValue<Vector2>();
                float moveX = move.x;
                float moveZ = move.y;
                float rawCamYaw = _cameraYaw;
                float rawCamPitch = _cameraPitch;
                // Pressed and released values are the sticky latches rather than this frame's
                // edges, so they stay true in every snapshot until consumed; held values are read
                // live.
                bool jumpPressed = _jumpPressedSticky;
                bool jumpHeld = jumpAction.IsPressed();
                bool jumpReleased = _jumpReleasedSticky;
                bool action1Pressed = _action1PressedSticky;
                bool action2Pressed = _action2PressedSticky;
                bool action1Held = action1Action.IsPressed();
                return new InputSnapshot(moveX, moveZ, rawCamYaw, rawCamPitch, jumpPressed, jumpHeld, jumpReleased, action1Pressed, action2Pressed, _groundPoundPressedSticky, groundPoundAction.IsPressed(), _divePressedSticky, diveAction.IsPressed(), _interactPressedSticky, _switchWeaponPressedSticky, _toggleViewPressedSticky, action1Held);
            }
        }

        public void Tick()
        {
            // Presses made during text capture are dropped, and any latched before it began are
            // cleared so they do not fire after typing ends.
            if (InputGate.TextCaptureActive)
            {
                ClearStickyPresses();
                return;
            }

            // Tick only sets flags and never clears them, so each stays true until a Consume call
            // or until text capture begins.
            if (jumpAction.WasPressedThisFrame())
            {
                _jumpPressedSticky = true;
            }

            if (jumpAction.WasReleasedThisFrame())
            {
                _jumpReleasedSticky = true;
            }

            if (action1Action.WasPressedThisFrame())
            {
                _action1PressedSticky = true;
            }

            if (action2Action.WasPressedThisFrame())
            {
                _action2PressedSticky = true;
            }

            if (diveAction.WasPressedThisFrame())
            {
                _divePressedSticky = true;
            }

            if (groundPoundAction.WasPressedThisFrame())
            {
                _groundPoundPressedSticky = true;
            }

            if (interactAction.WasPressedThisFrame())
            {
                _interactPressedSticky = true;
            }

            if (switchWeaponAction.WasPressedThisFrame())
            {
                _switchWeaponPressedSticky = true;
            }

            if (toggleViewAction.WasPressedThisFrame())
            {
                _toggleViewPressedSticky = true;
            }
        }

        private void ClearStickyPresses()
        {
            _jumpPressedSticky = false;
            _jumpReleasedSticky = false;
            _action1PressedSticky = false;
            _action2PressedSticky = false;
            _divePressedSticky = false;
            _groundPoundPressedSticky = false;
            _interactPressedSticky = false;
            _switchWeaponPressedSticky = false;
            _toggleViewPressedSticky = false;
        }

        /// <summary>
        /// Clears the jump press and release, dive and ground-pound latches together; action,
        /// interact, switch-weapon and toggle-view presses wait for their own Consume calls.
        /// </summary>
        public void ConsumeMovementPresses()
        {
            _jumpPressedSticky = false;
            _jumpReleasedSticky = false;
            _divePressedSticky = false;
            _groundPoundPressedSticky = false;
        }

        public void ConsumeActionPresses()
        {
            _action1PressedSticky = false;
            _action2PressedSticky = false;
        }

        public void ConsumeAction1Press()
        {
            _action1PressedSticky = false;
        }

        public void ConsumeAction2Press()
        {
            _action2PressedSticky = false;
        }

        public void ConsumeInteractPress()
        {
            _interactPressedSticky = false;
        }

        public void ConsumeSwitchWeaponPress()
        {
            _switchWeaponPressedSticky = false;
        }

        public void ConsumeToggleViewPress()
        {
            _toggleViewPressedSticky = false;
        }

        /// <summary>
        /// Empty overload; latching happens in the parameterless Tick.
        /// </summary>
        public void Tick(float deltaTime) { }

        /// <summary>
        /// Overwrites yaw outright without counting as manual look, and pitch is left as it is.
        /// </summary>
        public void SetCameraYaw(float degrees)
        {
            _cameraYaw = degrees;
        }

        public void SetLookSensitivityScale(float scale)
        {
            // For example, 2 becomes 1 and 0 becomes 0.05, so look can be slowed but never sped up
            // or switched off.
            _lookSensScale = Mathf.Clamp(scale, 0.05f, 1f);
        }

        /// <summary>
        /// Deltas are scaled by the sensitivity multiplier first, and the 0.01 degree manual-look
        /// threshold is checked on the scaled values.
        /// </summary>
        public void ApplyLookDelta(float yawDeltaDegrees, float pitchDeltaDegrees)
        {
            yawDeltaDegrees *= _lookSensScale;
            pitchDeltaDegrees *= _lookSensScale;
            _cameraYaw += yawDeltaDegrees;
            _cameraPitch = Mathf.Clamp(_cameraPitch + pitchDeltaDegrees, MinPitch, MaxPitch);
            // Any deliberate yaw or pitch delta counts as manual look.
            if (Mathf.Abs(yawDeltaDegrees) > 0.01f || Mathf.Abs(pitchDeltaDegrees) > 0.01f)
            {
                _lastManualLookTime = UnityEngine.Time.time;
            }
        }

        // True while the player is actively steering the camera.
        public bool ManualLookActive
        {
            // Uses scaled Time.time, so the 0.55 s hold stretches with timeScale and does not
            // expire while it is 0.
            get { return UnityEngine.Time.time - _lastManualLookTime < ManualLookHold; }
        }

        // Called from Current getter. Guards against being called more than once
        // per frame by keying on Time.frameCount.
        private void AccumulateCameraYawOnce()
        {
            // Several reads of Current in one frame add that frame's mouse delta only once, and a
            // frame in which Current is never read adds no look input.
            int frame = UnityEngine.Time.frameCount;
            if (frame == _lastAccumulationFrame)
            {
                return;
            }
            _lastAccumulationFrame = frame;

            // While timeScale is 0, mouse and stick look are ignored entirely.
            if (UnityEngine.Time.timeScale == 0f)
            {
                return;
            }

            float dt = UnityEngine.Time.deltaTime;

            // Mouse.current bypasses the map's device list, so this scheme check is what keeps the
            // mouse away from player 2.
            if (_scheme != PlayerInputScheme.CoopPlayer2 && Mouse.current != null)
            {
                Vector2 md = Mouse.current.delta.ReadValue();
                // Mouse delta is already per frame, so deltaTime is not applied: 40 pixels right
                // at scale 1 turns 10 degrees of yaw.
                _cameraYaw += md.x * MouseSensitivity * _lookSensScale;
                _cameraPitch = Mathf.Clamp(_cameraPitch - md.y * MousePitchSensitivity * _lookSensScale, MinPitch, MaxPitch);
                // Motion over half a pixel on either axis counts as manual look.
                if (Mathf.Abs(md.x) > 0.5f || Mathf.Abs(md.y) > 0.5f)
                {
                    _lastManualLookTime = UnityEngine.Time.time;
                }
            }

            // The stick is read through the action, so each co-op player gets only the right stick
            // of their own gamepad.
            Vector2 gp = gamepadLookAction.ReadValue<Vector2>();
            _cameraYaw += gp.x * GamepadSensitivity * dt * _lookSensScale;
            _cameraPitch = Mathf.Clamp(_cameraPitch - gp.y * GamepadSensitivity * dt * _lookSensScale, MinPitch, MaxPitch);
            // A sqrMagnitude above 0.04 means deflection above 0.2, so slight stick drift still
            // turns the camera but does not count as manual look.
            if (gp.sqrMagnitude > 0.04f)
            {
                _lastManualLookTime = UnityEngine.Time.time;
            }
        }

        public void Dispose()
        {
            // Disposing the map releases its actions and bindings.
            actionMap.Dispose();
        }
    }
}
