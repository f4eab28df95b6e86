/*
 * Draws an immediate-mode GUI box in the bottom-right corner with the rigidbody's velocity, its
 * horizontal speed, the movement service's state and a list of controls. Awake fills in missing
 * serialized references from the same GameObject, and OnGUI draws nothing while either is missing.
 */
using UnityEngine;
using JALMENIA.Services.Movement;

namespace JALMENIA.Presentation.HUD
{
    /// <summary>Debug overlay showing movement state for tuning. Drawn in OnGUI.</summary>
    public sealed class DebugMovementOverlay : MonoBehaviour
    {
        [SerializeField] private MovementService movement;
        [SerializeField] private Rigidbody body;

        private GUIStyle headerStyle;
        private GUIStyle bodyStyle;

        private void Awake()
        {
            // Empty inspector fields fall back to components on the same GameObject; if either is
            // still null, OnGUI returns at once.
            if (movement == null) movement = GetComponent<MovementService>();
            if (body == null) body = GetComponent<Rigidbody>();
        }

        private void OnGUI()
        {
            if (movement == null || body == null) return;

            // The styles are made lazily here because GUI.skin can only be read inside OnGUI, and
            // caching them avoids new allocations on every GUI event.
            if (headerStyle == null) headerStyle = new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } };
            if (bodyStyle == null) bodyStyle = new GUIStyle(GUI.skin.label) { fontSize = 14, normal = { textColor = new Color(0.85f, 0.95f, 1f) } };

            // A 320x200 box with a 12-pixel margin from the bottom-right; on a 1920x1080 screen it
            // starts at x 1588, y 868.
            var rect = new Rect(Screen.width - 320f - 12f, Screen.height - 200f - 12f, 320f, 200f);
            GUI.Box(rect, GUIContent.none);
            GUILayout.BeginArea(new Rect(rect.x + 10, rect.y + 8, rect.width - 20, rect.height));

            GUILayout.Label("ISOT — Sprint 2 debug", headerStyle);
            GUILayout.Space(4);

            var v = body.linearVelocity;
            // Each component is right-aligned in six characters with two decimals, so -3.5 shows
            // as " -3.50".
            GUILayout.Label($"Velocity   x: {v.x,6:0.00}  y: {v.y,6:0.00}  z: {v.z,6:0.00}", bodyStyle);
            // Horizontal speed leaves out the vertical component: a velocity of (3, -2, 4) reads
            // 5.00.
            GUILayout.Label($"Horiz speed: {new Vector2(v.x, v.z).magnitude:0.00} m/s  (run target 8.00)", bodyStyle);
            GUILayout.Label($"State      : {movement.CurrentState}", bodyStyle);
            GUILayout.Label($"Grounded   : {movement.IsGrounded}", bodyStyle);
            GUILayout.Label($"Jumps used : {movement.JumpsUsedSinceGrounded} / 2", bodyStyle);

            GUILayout.Space(6);
            GUILayout.Label("WASD = move    Space/A = jump (×2)", bodyStyle);
            GUILayout.Label("Shift/B = dash    C = ground pound", bodyStyle);

            GUILayout.EndArea();
        }
    }
}
