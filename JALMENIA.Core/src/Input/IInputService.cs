/*
 * Declares the interface through which gameplay code reads frame input as an InputSnapshot,
 * alongside calls that push camera yaw, look deltas and a sensitivity scale into the source, and
 * calls that clear individual pressed flags.
 */
namespace JALMENIA.Core.Input {
    /// <summary>
    /// Tek girdi kaynagi. Runtime Tick(dt) cagirir;
    /// diger tum sistemler Current'i okuyacak.
    /// </summary>
    public interface IInputService {
        InputSnapshot Current { get; }
        void Tick(float deltaTime);
        void SetCameraYaw(float degrees);
        void SetLookSensitivityScale(float scale);
        void ApplyLookDelta(float yawDeltaDegrees, float pitchDeltaDegrees);
        bool ManualLookActive { get; }
        void ConsumeMovementPresses();
        void ConsumeActionPresses();
        void ConsumeAction1Press();
        void ConsumeAction2Press();
        void ConsumeInteractPress();
        void ConsumeSwitchWeaponPress();
        void ConsumeToggleViewPress();
    }
}
