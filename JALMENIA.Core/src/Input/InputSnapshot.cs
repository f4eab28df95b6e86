namespace JALMENIA.Core.Input {
    /// <summary>
    /// 1 frame boyunca geçerli olan deterministik girdi yakalaması.
    /// Determinism protocol §3.5.2 — bütün sistemler Move/pressed flag'lerini buradan okur.
    /// </summary>
    public readonly struct InputSnapshot {
        /// <summary>
        /// MoveX and MoveZ are kept separate from CameraYaw so each consumer builds its own move
        /// direction; the comment ranges of -1 to +1 are not clamped here.
        /// </summary>
        public readonly float MoveX;            // -1..+1, kamera uzayı
        public readonly float MoveZ;            // -1..+1
        public readonly float CameraYaw;        // derece, player input tarafından okunur
        public readonly float CameraPitch;      // derece, dar clamp

        public readonly bool JumpPressed;
        /// <summary>
        /// Held flags stay true every frame the button is down, while Pressed and Released are
        /// meant to be single-frame edges that IInputService can consume.
        /// </summary>
        public readonly bool JumpHeld;          // zıpla-tutup-yükseklik (jump-height falloff, §5)
        public readonly bool JumpReleased;      // zıpla-bırak-yerleş
        public readonly bool Action1Pressed;    // hin
        public readonly bool Action1Held;       // kar/su fırlatma basılı tutma
        public readonly bool Action2Pressed;    // eat / gölge climb
        public readonly bool GroundPoundPressed;
        public readonly bool GroundPoundHeld;
        public readonly bool DivePressed;
        public readonly bool DiveHeld;
        public readonly bool InteractPressed;   // E ile KONUŞ / şans-çarkı stop / power seç
        public readonly bool SwitchWeaponPressed; // Q ile kar/su cephane değiştir
        public readonly bool ToggleViewPressed; // sabit/omuz-ötesi görünüm geçişi
        // MoveDir türetmek için tüketici yanına MoveX/MoveZ/CameraYaw kullanır —
        // hazır tam vektör paketlemek yanlış MoveSpeed carpani demek olurdu.

        public InputSnapshot(float moveX, float moveZ, float cameraYaw, float cameraPitch,
                             bool jumpPressed, bool jumpHeld, bool jumpReleased,
                             bool action1Pressed, bool action2Pressed,
                             bool groundPoundPressed, bool divePressed,
                             bool interactPressed)
            : this(moveX, moveZ, cameraYaw, cameraPitch,
                   jumpPressed, jumpHeld, jumpReleased,
                   action1Pressed, action2Pressed,
                   groundPoundPressed, false,
                   divePressed, false, interactPressed,
                   false, false, false) {
        }

        /// <summary>
        /// The short constructor forwards here with GroundPoundHeld, DiveHeld, SwitchWeaponPressed,
        /// ToggleViewPressed and Action1Held all false, so callers using it can never report those
        /// inputs.
        /// </summary>
        public InputSnapshot(float moveX, float moveZ, float cameraYaw, float cameraPitch,
                             bool jumpPressed, bool jumpHeld, bool jumpReleased,
                             bool action1Pressed, bool action2Pressed,
                             bool groundPoundPressed, bool groundPoundHeld, bool divePressed,
                             bool diveHeld, bool interactPressed, bool switchWeaponPressed,
                             bool toggleViewPressed, bool action1Held = false) {
            MoveX = moveX;
            MoveZ = moveZ;
            CameraYaw = cameraYaw;
            CameraPitch = cameraPitch;
            JumpPressed = jumpPressed;
            JumpHeld = jumpHeld;
            JumpReleased = jumpReleased;
            Action1Pressed = action1Pressed;
            Action1Held = action1Held;
            Action2Pressed = action2Pressed;
            GroundPoundPressed = groundPoundPressed;
            GroundPoundHeld = groundPoundHeld;
            DivePressed = divePressed;
            DiveHeld = diveHeld;
            InteractPressed = interactPressed;
            SwitchWeaponPressed = switchWeaponPressed;
            ToggleViewPressed = toggleViewPressed;
        }
    }
}
