using UnityEngine;

namespace JALMENIA.Presentation.Input
{
    /// <summary>
    /// On-screen touch controls, for mobile platforms only. Keyboard, mouse and gamepad platforms
    /// need none, so there the component switches itself off; this build targets no mobile
    /// platform and ships no on-screen controls.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class TouchControls : MonoBehaviour
    {
        private void Awake()
        {
            if (!Application.isMobilePlatform) enabled = false;
        }
    }
}
