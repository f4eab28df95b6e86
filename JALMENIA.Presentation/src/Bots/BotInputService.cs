/*
 * Stands in for the keyboard input service so bot logic can drive a character. Setters store
 * heading, movement and jump in fields. Current packs them into an InputSnapshot, with the fourth
 * value zero and every other button false.
 */
using JALMENIA.Core.Input;

namespace JALMENIA.Presentation.Bots
{
    /// <summary>
    /// Bot kontrol çubuğu — olağan klavye servisi (<see cref="UnityInputService"/>)
    /// yerine kullanılır.
    /// </summary>
    public sealed class BotInputService : IInputService
    {
        float _yaw;
        float _moveX, _moveZ;
        bool _jumpPressed, _jumpHeld;

        /// <summary>
        /// A new snapshot is built on every read, so it always reflects the latest Set and Press
        /// calls.
        /// </summary>
        public InputSnapshot Current => new InputSnapshot(
            _moveX, _moveZ, _yaw, 0f,
            _jumpPressed, _jumpHeld, false, false, false, false,
            false, false, false, false, false, false, false);

        public void SetHeading(float yawDegrees) => _yaw = yawDegrees;
        public void SetMove(float x, float z) { _moveX = x; _moveZ = z; }
        /// <summary>
        /// Jump stays both pressed and held until Neutral or ConsumeMovementPresses clears it. The
        /// consume call leaves movement untouched.
        /// </summary>
        public void PressJump() { _jumpPressed = true; _jumpHeld = true; }
        public void Neutral()
        {
            _moveX = 0f; _moveZ = 0f;
            _jumpPressed = false; _jumpHeld = false;
        }

        public void Tick(float deltaTime) { }

        public void SetCameraYaw(float degrees) => _yaw = degrees;
        public void SetLookSensitivityScale(float scale) { }
        public void ApplyLookDelta(float yawDeltaDegrees, float pitchDeltaDegrees) { }

        public bool ManualLookActive => false;
        public void ConsumeMovementPresses() { _jumpPressed = false; _jumpHeld = false; }
        public void ConsumeActionPresses() { }
        public void ConsumeAction1Press() { }
        public void ConsumeAction2Press() { }
        public void ConsumeInteractPress() { }
        public void ConsumeSwitchWeaponPress() { }
        public void ConsumeToggleViewPress() { }
    }
}
