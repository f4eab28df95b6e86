using JALMENIA.Core.Match;
using JALMENIA.Presentation.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JALMENIA.Presentation.Combat
{
    // World-space nameplate: ник + цвет команды над головой. Canvas WorldSpace, позиция над
    // головой, разворот к камере — без Billboard-префаба.
    [DisallowMultipleComponent]
    public sealed class TeamNameplate : MonoBehaviour
    {
        /// Общая для сцены команда ЛОКАЛЬНОГО игрока — чтобы подсветить тиммейта сквозь стены.
        public static Team LocalTeam = Team.None;

        static readonly int ZTestId = Shader.PropertyToID("unity_GUIZTestMode");

        const float HeightAbovePlayer = 2.35f;
        const float WorldScale = 0.012f;        // TMP world-space

        /// <summary>
        /// Starts at -1, not Unassigned, so ApplyDepthMode can tell that no team has been applied
        /// yet.
        /// </summary>
        Team _team = (Team)(-1);
        Canvas _canvas;
        RectTransform _rt;
        TextMeshProUGUI _label;
        TextMeshProUGUI _outline;
        Transform _anchor;
        bool _throughWalls;

        void Awake()
        {
            _anchor = transform;
            if (_label == null) Build();
        }

        /// Задаёт объект, над которым держать ник.
        public void SetAnchor(Transform anchor)
        {
            if (anchor != null) _anchor = anchor;
        }

        /// Задаёт ник и цвет команды.
        public void SetInfo(string playerName, Team team)
        {
            // Build creates the canvas and labels, so a call before Awake still finds them; Awake
            // then skips its own build.
            if (_label == null) Build(); // ранний вызов до Awake — пересоздаём безопасно

            // Null or empty names show "?" so the plate is never blank.
            string text = string.IsNullOrEmpty(playerName) ? "?" : playerName;
            _label.text = text;
            _outline.text = text;
            _label.color = TeamPalette.Of(team);
            _team = team;
            ApplyDepthMode();
        }

        /// Над своими — рисуем поверх стен (ZTest=Always), над остальными — обычная проверка
        /// глубины. Пересчитывает режим и порядок отрисовки при смене команды или локального тима.
        void ApplyDepthMode()
        {
            if (_label == null) return;
            bool wall = _team != Team.None && _team == LocalTeam;
            // The -1 sentinel in _team forces the first call to apply the mode even when wall
            // matches the default false; after SetInfo the early return skips redundant material
            // writes.
            if (wall == _throughWalls && _team != (Team)(-1)) return; // t=-1 — форс первого применения
            _throughWalls = wall;

            // Values are UnityEngine.Rendering.CompareFunction: 8 is Always, 4 is LessEqual.
            float mode = wall ? 8f : 4f; // 8 = Always, 4 = LessEqual
            // fontMaterial gives each label its own material instance, so the ZTest change affects
            // only this nameplate.
            if (_label) _label.fontMaterial.SetFloat(ZTestId, mode);
            if (_outline) _outline.fontMaterial.SetFloat(ZTestId, mode);
            // A higher sorting order draws teammate plates after other world-space UI so they stay
            // on top.
            if (_canvas)  _canvas.sortingOrder = wall ? 50 : 0;
        }

        /// Показывает или скрывает ник.
        public void SetVisible(bool visible)
        {
            if (_canvas == null) return;
            // Toggles only the child canvas, so LateUpdate keeps running; the check skips
            // redundant SetActive calls.
            if (_canvas.gameObject.activeSelf != visible) _canvas.gameObject.SetActive(visible);
        }

        void Build()
        {
            var canvasGo = new GameObject("Nameplate");
            canvasGo.transform.SetParent(transform, worldPositionStays: false);
            _canvas = canvasGo.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.WorldSpace;
            var cg = canvasGo.AddComponent<CanvasGroup>();
            cg.interactable = false;

            _rt = _canvas.GetComponent<RectTransform>();
            _rt.sizeDelta = new Vector2(360f, 90f);
            // Scales the 360x90 canvas to about 4.3 by 1.1 world units.
            _rt.localScale = Vector3.one * WorldScale;

            // Тень под основным лейблом: чёрный TMP слегка смещён — лёгкая обводка без
            // шейдера.
            _outline = MakeLabel(_canvas.transform,
                new Color(0f, 0f, 0f, 0.72f), new Vector2(2.5f, -2.5f));
            _label = MakeLabel(_canvas.transform, Color.white, Vector2.zero);
        }

        static TextMeshProUGUI MakeLabel(Transform parent, Color color, Vector2 offset)
        {
            var go = new GameObject("Text", typeof(RectTransform));
            go.transform.SetParent(parent, worldPositionStays: false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            rt.anchoredPosition = offset;
            var tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = string.Empty;
            tmp.fontSize = 44;
            tmp.color = color;
            tmp.fontStyle = FontStyles.Bold;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.raycastTarget = false;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            return tmp;
        }

        void LateUpdate()
        {
            if (_anchor == null || _canvas == null) return;
            // Runs every frame because LocalTeam is a static field that can change without
            // notifying existing nameplates.
            ApplyDepthMode(); // догоняем смену LocalTeam

            // Позиция задаётся в мире, чтобы ярлык не крутился вместе с родителем.
            _canvas.transform.position = _anchor.position + Vector3.up * HeightAbovePlayer;

            // Разворот в сторону камеры (Camera.main, иначе первая из Camera.allCameras). Без
            // камеры — оставляем как есть.
            var cam = UnityEngine.Camera.main;
            if (cam == null)
            {
                var cams = UnityEngine.Camera.allCameras;
                if (cams != null && cams.Length > 0) cam = cams[0];
            }
            if (cam == null) return;
            // Looks from the camera toward the plate, not at the camera, because UI text faces the
            // back of its forward axis; this keeps the text readable rather than mirrored.
            _canvas.transform.rotation = Quaternion.LookRotation(
                _canvas.transform.position - cam.transform.position,
                Vector3.up);
        }
    }
}
