using JALMENIA.Core.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// A dance-floor tile that lights in the colour of the boss fight's phase (the boss HUD's
    /// colours) and goes back to its own colour when there is no fight.
    /// </summary>
    public sealed class DiscoTile : MonoBehaviour
    {
        private static readonly Color Phase1Color = new Color(0.30f, 0.85f, 1.00f, 1f);
        private static readonly Color Phase2Color = new Color(1.00f, 0.55f, 0.10f, 1f);
        private static readonly Color Phase3Color = new Color(1.00f, 0.12f, 0.12f, 1f);

        private Renderer _renderer;
        private Color _baseColor;

        private void Awake()
        {
            _renderer = GetComponent<Renderer>();
            if (_renderer != null) _baseColor = _renderer.material.color;
        }

        public void SetBossPhase(BossPhase phase)
        {
            if (_renderer == null) return;
            _renderer.material.color = phase switch
            {
                BossPhase.Phase1 => Phase1Color,
                BossPhase.Phase2 => Phase2Color,
                BossPhase.Phase3 => Phase3Color,
                _ => _baseColor,
            };
        }
    }
}
