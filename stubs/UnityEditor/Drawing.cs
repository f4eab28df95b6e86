// Stand-in for the Unity Editor's inspectors, property drawers, windows and IMGUI editor controls.
// Controls write what they draw to UnityEngine.GUIScreen and return the value they were given, unless the
// host queued an input for them. PropertyField finds the [CustomPropertyDrawer] for the field's attribute or
// type, as the editor does; Editor.CreateEditor the [CustomEditor].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public abstract class GUIDrawer { }

    public abstract class PropertyDrawer : GUIDrawer
    {
        internal PropertyAttribute m_Attribute;
        internal FieldInfo m_FieldInfo;
        internal int m_Order;
        public PropertyAttribute attribute => m_Attribute;
        public FieldInfo fieldInfo => m_FieldInfo;
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) =>
            EditorGUI.LabelField(position, label, new GUIContent("No GUI Implemented"));
        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) => EditorGUIUtility.singleLineHeight;
    }

    public abstract class DecoratorDrawer : GUIDrawer { }

    /// <summary>The editor's lookup of fields, attributes and drawers behind a serialized property.</summary>
    public static class ScriptAttributeUtility
    {
        static List<(CustomPropertyDrawer attr, Type drawer)> s_Drawers;
        static readonly Dictionary<(Object, string), List<PropertyDrawer>> s_Cache = new Dictionary<(Object, string), List<PropertyDrawer>>();

        static List<(CustomPropertyDrawer, Type)> Drawers => s_Drawers ??= TypeCache.GetTypesWithAttribute<CustomPropertyDrawer>()
            .Where(t => typeof(PropertyDrawer).IsAssignableFrom(t) && !t.IsAbstract)
            .SelectMany(t => t.GetCustomAttributes<CustomPropertyDrawer>(false).Select(a => (a, t))).ToList();

        public static List<PropertyAttribute> GetFieldAttributes(FieldInfo field) =>
            field == null ? null : field.GetCustomAttributes<PropertyAttribute>(true).OrderBy(a => a.order).ToList();

        public static FieldInfo GetFieldInfoFromProperty(SerializedProperty property, out Type type)
        {
            type = property.valueType;
            return property.fieldInfo;
        }

        public static Type GetDrawerTypeForType(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var (attr, drawer) in Drawers)
                {
                    bool match = attr.type == t || t.IsGenericType && attr.type == t.GetGenericTypeDefinition();
                    if (match && (t == type || attr.useForChildren)) return drawer;
                }
                if (t != type) continue;
                foreach (var i in type.GetInterfaces())
                    foreach (var (attr, drawer) in Drawers)
                        if (attr.type == i && attr.useForChildren) return drawer;
            }
            return null;
        }

        /// <summary>The drawers of a property in the order the editor runs them: its attributes' drawers, then its type's.</summary>
        public static List<PropertyDrawer> GetDrawers(SerializedProperty property)
        {
            // The editor keeps a property's drawers between repaints (they may hold state).
            var key = (property.serializedObject.targetObject, property.propertyPath);
            if (s_Cache.TryGetValue(key, out var cached)) return cached;
            var result = s_Cache[key] = new List<PropertyDrawer>();
            var field = property.fieldInfo;
            bool isArray = property.isArray;
            if (field != null && !isArray)
            {
                foreach (var attr in GetFieldAttributes(field))
                {
                    var dt = GetDrawerTypeForType(attr.GetType());
                    if (dt == null) continue;
                    var d = (PropertyDrawer)Activator.CreateInstance(dt, true);
                    d.m_Attribute = attr; d.m_FieldInfo = field; d.m_Order = result.Count;
                    result.Add(d);
                }
            }
            if (property.valueType != null && !isArray)
            {
                var typeDrawerType = GetDrawerTypeForType(property.propertyType == SerializedPropertyType.ManagedReference && property.managedReferenceValue != null
                    ? property.valueType : property.valueType);
                if (typeDrawerType != null)
                {
                    var d = (PropertyDrawer)Activator.CreateInstance(typeDrawerType, true);
                    d.m_FieldInfo = field; d.m_Order = result.Count;
                    result.Add(d);
                }
            }
            return result;
        }
    }

    public class Editor : ScriptableObject
    {
        Object[] m_Targets;
        SerializedObject m_SerializedObject;
        public Object target { get => m_Targets[0]; set => m_Targets = new[] { value }; }
        public Object[] targets => m_Targets;
        public SerializedObject serializedObject => m_SerializedObject ??= new SerializedObject(m_Targets);

        public virtual void OnInspectorGUI() => DrawDefaultInspector();

        public bool DrawDefaultInspector()
        {
            GUI.changed = false;
            var it = serializedObject.GetIterator();
            for (bool enter = true; it.NextVisible(enter); enter = false)
                EditorGUILayout.PropertyField(it, true);
            serializedObject.ApplyModifiedProperties();
            return GUI.changed;
        }

        public static Editor CreateEditor(Object targetObject) => CreateEditor(new[] { targetObject }, null);

        /// <summary>The [CustomEditor] for the objects' type (the closest one), else the default inspector.</summary>
        public static Editor CreateEditor(Object[] targetObjects, Type editorType)
        {
            var type = targetObjects[0].GetType();
            editorType ??= FindEditorType(type) ?? typeof(Editor);
            var editor = (Editor)Activator.CreateInstance(editorType, true);
            editor.m_Targets = targetObjects;
            editor.name = editorType.Name;
            Message(editor, "OnEnable");
            return editor;
        }

        internal static Type FindEditorType(Type type)
        {
            var editors = TypeCache.GetTypesWithAttribute<CustomEditor>().Where(t => typeof(Editor).IsAssignableFrom(t))
                .SelectMany(t => t.GetCustomAttributes<CustomEditor>(false).Select(a => (a, t))).ToList();
            for (var t = type; t != null; t = t.BaseType)
                foreach (var (a, e) in editors)
                    if (a.inspectedType == t && (t == type || a.editorForChildClasses)) return e;
            return null;
        }

        internal static void Message(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(target, null); return; }
            }
        }
    }

    public class EditorWindow : ScriptableObject
    {
        internal static readonly List<EditorWindow> s_Open = new List<EditorWindow>();
        public Rect position { get; set; } = new Rect(0, 0, 800, 600);
        public Vector2 minSize { get; set; }
        public bool wantsMouseMove { get; set; }
        public GUIContent titleContent { get; set; } = new GUIContent("");

        public static T GetWindow<T>() where T : EditorWindow => GetWindow<T>(false, null, true);
        public static T GetWindow<T>(bool utility, string title, bool focus) where T : EditorWindow => (T)GetWindow(typeof(T), utility, title, focus);
        public static EditorWindow GetWindow(Type t) => GetWindow(t, false, null, true);
        public static EditorWindow GetWindow(Type t, bool utility, string title, bool focus)
        {
            // The utility and focus arguments are ignored: an open window of the type is returned
            // as it is, and a new one is never made a utility window or focused.
            var w = s_Open.FirstOrDefault(t.IsInstanceOfType);
            if (w == null)
            {
                w = (EditorWindow)CreateInstance(t);
                if (title != null) w.titleContent = new GUIContent(title);
                AssetDatabase.ApplyDefaultReferences(w);
                s_Open.Add(w);
                Editor.Message(w, "Awake");
                Editor.Message(w, "OnEnable");
            }
            return w;
        }
        public static bool HasOpenInstances<T>() where T : EditorWindow => s_Open.Any(w => w is T);

        public void Show() { if (!s_Open.Contains(this)) s_Open.Add(this); }
        /// <summary>
        /// Empty, so nothing redraws on its own; a window is drawn only when the host calls
        /// DrawForHost.
        /// </summary>
        public void Repaint() { }
        /// <summary>
        /// Unlike the editor, which also destroys the window, this only drops it from the open list
        /// and sends OnDisable and OnDestroy; a second Close sends both again.
        /// </summary>
        public void Close() { s_Open.Remove(this); Editor.Message(this, "OnDisable"); Editor.Message(this, "OnDestroy"); }

        /// <summary>Draws the window once, as the editor's repaint does.</summary>
        public void DrawForHost()
        {
            GUIScreen.WriteLine("== " + (titleContent?.text ?? GetType().Name) + " ==");
            Editor.Message(this, "OnGUI");
        }
    }

    public abstract class PopupWindowContent
    {
        public abstract void OnGUI(Rect rect);
    }

    public class PopupWindow : EditorWindow
    {
        /// <summary>Opens the popup: its content is drawn at once, under a line naming it.</summary>
        public static void Show(Rect activatorRect, PopupWindowContent windowContent)
        {
            GUIScreen.WriteLine($"== popup {windowContent.GetType().Name} ==");
            // activatorRect is ignored: the content is drawn once, at once, into a fixed 300 by
            // 200 rect at the origin, and no window stays open.
            windowContent.OnGUI(new Rect(0, 0, 300, 200));
        }
    }

    public sealed class GenericMenu
    {
        public delegate void MenuFunction();
        readonly List<(string, Action)> m_Items = new List<(string, Action)>();
        /// <summary>
        /// The on flag is dropped, so no item is ever shown checked as in the editor's menu.
        /// </summary>
        public void AddItem(GUIContent content, bool on, MenuFunction func) => m_Items.Add((content.text, () => func()));
        /// <summary>
        /// Unlike the editor's menu, which waits for a click, this lists every item and at once
        /// runs each one whose "menu:" button the host queued, so more than one item can run.
        /// </summary>
        public void ShowAsContext() => Show();
        void Show()
        {
            foreach (var (text, _) in m_Items) GUIScreen.WriteLine("- " + text);
            foreach (var (text, action) in m_Items) if (action != null && GUIScreen.Button("menu:" + text)) action();
        }
    }

    public static class EditorStyles
    {
        public static GUIStyle label { get; } = new GUIStyle("label");
        public static GUIStyle boldLabel { get; } = new GUIStyle("boldLabel") { fontStyle = FontStyle.Bold };
        public static GUIStyle miniLabel { get; } = new GUIStyle("miniLabel");
        public static GUIStyle miniButton { get; } = new GUIStyle("miniButton");
        public static GUIStyle foldout { get; } = new GUIStyle("foldout");
        public static GUIStyle helpBox { get; } = new GUIStyle("helpBox");
        public static GUIStyle miniTextField { get; } = new GUIStyle("miniTextField");
        public static GUIStyle textArea { get; } = new GUIStyle("textArea");
        public static GUIStyle popup { get; } = new GUIStyle("popup");
        public static GUIStyle iconButton { get; } = new GUIStyle("iconButton");
    }

    public static class EditorGUIUtility
    {
        public static float singleLineHeight => 18f;
        public static float standardVerticalSpacing => 2f;
        public static float labelWidth { get; set; } = 150f;
        /// <summary>
        /// Fixed at 600 here, whatever the width of the view; in the editor it follows the
        /// inspector's width.
        /// </summary>
        public static float currentViewWidth => 600f;
        public static bool wideMode { get; set; } = true;
        /// <summary>
        /// Makes a blank 1 by 1 texture named after the icon instead of loading the editor's
        /// built-in icon.
        /// </summary>
        public static GUIContent IconContent(string name) => new GUIContent(new Texture2D(1, 1) { name = name });
        public static GUIContent IconContent(string name, string text) => new GUIContent(new Texture2D(1, 1) { name = name }, text);
        public static GUIContent TrTextContent(string text) => new GUIContent(text);
        /// <summary>
        /// Only logs the name; the editor highlights the object in its window.
        /// </summary>
        public static void PingObject(Object obj) { if (obj) Debug.Log($"Ping: {obj.name}"); }
        /// <summary>
        /// Empty; the editor changes the mouse cursor over the rect.
        /// </summary>
        public static void AddCursorRect(Rect position, MouseCursor mouse) { }
    }

    public static class EditorGUI
    {
        static readonly Stack<bool> s_ChangeStack = new Stack<bool>();
        static readonly Stack<bool> s_DisabledStack = new Stack<bool>();
        static readonly HashSet<PropertyDrawer> s_Drawing = new HashSet<PropertyDrawer>();

        public static int indentLevel { get => GUIScreen.Indent; set => GUIScreen.Indent = value; }
        public static bool showMixedValue { get; set; }

        // ---- change checks and groups ----

        public static void BeginChangeCheck() { s_ChangeStack.Push(GUI.changed); GUI.changed = false; }
        public static bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            GUI.changed = (s_ChangeStack.Count > 0 && s_ChangeStack.Pop()) | changed;
            return changed;
        }
        public static void BeginDisabledGroup(bool disabled) { s_DisabledStack.Push(GUI.enabled); GUI.enabled = GUI.enabled && !disabled; }
        public static void EndDisabledGroup() { if (s_DisabledStack.Count > 0) GUI.enabled = s_DisabledStack.Pop(); }
        /// <summary>
        /// Returns the label unchanged and EndProperty does nothing, so there is no prefab-override
        /// marking or property context menu as in the editor.
        /// </summary>
        public static GUIContent BeginProperty(Rect totalPosition, GUIContent label, SerializedProperty property) => label;
        public static void EndProperty() { }

        /// <summary>As the editor's: reading changed inside the scope ends the check there.</summary>
        public class ChangeCheckScope : IDisposable
        {
            bool m_Checked, m_Changed;
            public bool changed { get { if (!m_Checked) { m_Checked = true; m_Changed = EndChangeCheck(); } return m_Changed; } }
            public ChangeCheckScope() { BeginChangeCheck(); }
            public void Dispose() => _ = changed;
        }

        public class DisabledScope : IDisposable
        {
            bool m_Disposed;
            public DisabledScope(bool disabled) { BeginDisabledGroup(disabled); }
            public void Dispose() { if (m_Disposed) return; m_Disposed = true; EndDisabledGroup(); }
        }

        public class DisabledGroupScope : DisabledScope { public DisabledGroupScope(bool disabled) : base(disabled) { } }

        public class IndentLevelScope : IDisposable
        {
            readonly int m_Increment;
            public IndentLevelScope() : this(1) { }
            public IndentLevelScope(int increment) { m_Increment = increment; indentLevel += increment; }
            public void Dispose() => indentLevel -= m_Increment;
        }

        // ---- property fields ----

        public static bool PropertyField(Rect position, SerializedProperty property) => PropertyField(position, property, null, false);
        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label) => PropertyField(position, property, label, false);

        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren)
        {
            label ??= new GUIContent(property.displayName);
            var drawer = NextDrawer(property, null);
            if (drawer != null)
            {
                s_Drawing.Add(drawer);
                try { drawer.OnGUI(position, property, label); }
                finally { s_Drawing.Remove(drawer); }
                return false;
            }
            return DefaultPropertyField(position, property, label, includeChildren);
        }

        /// <summary>The drawer that runs after <paramref name="current"/> for the property (the first when null).</summary>
        public static PropertyDrawer NextDrawer(SerializedProperty property, PropertyDrawer current)
        {
            var drawers = ScriptAttributeUtility.GetDrawers(property);
            int start = current == null ? 0 : current.m_Order + 1;
            // Not part of Unity's EditorGUI. With current null, drawers of the same type and
            // attribute as one now inside OnGUI are skipped: if the drawer at order 0 calls
            // PropertyField on its own property, start moves to 1 and that drawer runs next, and
            // with none left the default field is drawn; a given current drawer simply yields
            // order + 1.
            if (current == null)
                while (start < drawers.Count && s_Drawing.Any(d => d.GetType() == drawers[start].GetType() && d.m_Attribute == drawers[start].m_Attribute)) start++;
            return start < drawers.Count ? drawers[start] : null;
        }

        public static bool DefaultPropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren)
        {
            string text = label?.text;
            switch (property.propertyType)
            {
                case SerializedPropertyType.Integer:
                    if (property.valueType == typeof(long) || property.valueType == typeof(ulong) || property.valueType == typeof(uint))
                    { var l = GUIScreen.Control(text, property.longValue, v => v.ToString()); if (l != property.longValue) property.longValue = l; }
                    else { var i = GUIScreen.Control(text, property.intValue, v => v.ToString()); if (i != property.intValue) property.intValue = i; }
                    return false;
                case SerializedPropertyType.Boolean:
                    { var b = GUIScreen.Control(text, property.boolValue, GUIScreen.Check); if (b != property.boolValue) property.boolValue = b; }
                    return false;
                case SerializedPropertyType.Float:
                    { var f = GUIScreen.Control(text, property.doubleValue, v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)); if (f != property.doubleValue) property.doubleValue = f; }
                    return false;
                case SerializedPropertyType.String:
                case SerializedPropertyType.Character:
                    { var s = GUIScreen.Control(text, property.stringValue, v => "\"" + v + "\""); if (s != property.stringValue) property.stringValue = s; }
                    return false;
                case SerializedPropertyType.Enum:
                    {
                        var e = (Enum)property.boxedValue;
                        var n = GUIScreen.Control(text, e, v => v.ToString());
                        if (!Equals(n, e)) property.boxedValue = n;
                    }
                    return false;
                case SerializedPropertyType.ObjectReference:
                    {
                        var o = property.objectReferenceValue;
                        var n = GUIScreen.Control(text, o, v => v ? $"{v.name} ({v.GetType().Name})" : $"None ({property.valueType.Name})");
                        if (n != o) property.objectReferenceValue = n;
                    }
                    return false;
                case SerializedPropertyType.Generic:
                    {
                        string header = property.isArray ? $"{text} [{property.arraySize}]" : text;
                        if (!includeChildren || !property.hasChildren) { GUIScreen.Prefix(header); return false; }
                        property.isExpanded = GUIScreen.Control(header, property.isExpanded, v => v ? "v" : ">");
                        if (property.isExpanded)
                        {
                            using (new IndentLevelScope())
                            {
                                if (property.isArray) { var size = GUIScreen.Control("Size", property.arraySize, v => v.ToString()); if (size != property.arraySize) property.arraySize = size; }
                                foreach (var child in property.Children().SelectMany(c => c.m_FixedArray ? c.Children() : new[] { c })) // a fixed buffer's elements under it
                                    if (!child.m_Steps.Last().IsSize) PropertyField(position, child, new GUIContent(child.displayName), true);
                            }
                        }
                        return property.isExpanded;
                    }
                default:
                    {
                        var v = property.boxedValue;
                        var n = GUIScreen.Control(text, v, x => x?.ToString());
                        if (!Equals(n, v)) property.boxedValue = n;
                        return false;
                    }
            }
        }

        public static float GetPropertyHeight(SerializedProperty property) => GetPropertyHeight(property, null, true);
        public static float GetPropertyHeight(SerializedProperty property, bool includeChildren) => GetPropertyHeight(property, null, includeChildren);
        public static float GetPropertyHeight(SerializedProperty property, GUIContent label, bool includeChildren)
        {
            var drawer = NextDrawer(property, null);
            if (drawer != null) return drawer.GetPropertyHeight(property, label ?? new GUIContent(property.displayName));
            return GetDefaultPropertyHeight(property, includeChildren);
        }
        public static float GetDefaultPropertyHeight(SerializedProperty property, bool includeChildren)
        {
            float h = EditorGUIUtility.singleLineHeight;
            if (includeChildren && property.isExpanded && property.propertyType == SerializedPropertyType.Generic)
                foreach (var c in property.Children()) h += GetPropertyHeight(c, null, true) + EditorGUIUtility.standardVerticalSpacing;
            return h;
        }

        // ---- labels and messages ----

        public static void LabelField(Rect position, string label) => GUIScreen.WriteLine(label);
        /// <summary>A label that names the unlabelled controls drawn after it (Label#1, Label#2, ...), as a prefix label does.</summary>
        public static void LabelField(Rect position, GUIContent label) { if (!string.IsNullOrEmpty(label?.text)) GUIScreen.Prefix(label.text); }
        public static void LabelField(Rect position, GUIContent label, GUIStyle style) { if (!string.IsNullOrEmpty(label?.text)) GUIScreen.WriteLine(label.text); }
        public static void LabelField(Rect position, string label, string label2) => GUIScreen.WriteLine(label + ": " + label2);
        public static void LabelField(Rect position, GUIContent label, GUIContent label2)
        {
            if (string.IsNullOrEmpty(label?.text)) LabelField(position, label2);
            else GUIScreen.WriteLine(label.text + (string.IsNullOrEmpty(label2?.text) ? ":" : ": " + label2.text));
        }
        /// <summary>
        /// Returns the whole rect unchanged; the editor's PrefixLabel returns only the part to the
        /// right of the label.
        /// </summary>
        public static Rect PrefixLabel(Rect totalPosition, GUIContent label) { GUIScreen.Prefix(label?.text); return totalPosition; }
        public static Rect PrefixLabel(Rect totalPosition, int id, GUIContent label) => PrefixLabel(totalPosition, label);
        public static void SelectableLabel(Rect position, string text) => GUIScreen.WriteLine(text);
        public static void HelpBox(Rect position, string message, MessageType type) => GUIScreen.WriteLine($"[{type}] {message}");
        /// <summary>
        /// Empty; the editor fills the rect with the colour.
        /// </summary>
        public static void DrawRect(Rect rect, Color color) { }
        public static bool DropdownButton(Rect position, GUIContent content, FocusType focusType, GUIStyle style) =>
            GUIScreen.Button(string.IsNullOrEmpty(content?.text) ? content?.tooltip : content.text); // a button without text answers to its tooltip
        public static bool Foldout(Rect position, bool foldout, string content) => GUIScreen.Control(content, foldout, v => v ? "v" : ">");

        // ---- value controls ----

        static string Mixed(string s) => showMixedValue ? "—" : s;
        public static bool Toggle(Rect position, bool value) => GUIScreen.Control(null, value, v => Mixed(GUIScreen.Check(v)));
        public static bool Toggle(Rect position, bool value, GUIStyle style) => Toggle(position, value);
        public static bool Toggle(Rect position, string label, bool value) => GUIScreen.Control(label, value, v => Mixed(GUIScreen.Check(v)));
        public static bool Toggle(Rect position, GUIContent label, bool value) => GUIScreen.Control(label?.text, value, v => Mixed(GUIScreen.Check(v)));
        public static bool ToggleLeft(Rect position, string label, bool value) => GUIScreen.Control(label, value, v => Mixed(GUIScreen.Check(v)));
        public static string TextField(Rect position, string text) => GUIScreen.Control(null, text, v => Mixed("\"" + v + "\""));
        public static string TextField(Rect position, string label, string text) => GUIScreen.Control(label, text, v => Mixed("\"" + v + "\""));
        public static string TextField(Rect position, GUIContent label, string text) => GUIScreen.Control(label?.text, text, v => Mixed("\"" + v + "\""));
        public static int IntField(Rect position, string label, int value) => GUIScreen.Control(label, value, v => Mixed(v.ToString()));
        public static long LongField(Rect position, long value) => GUIScreen.Control(null, value, v => Mixed(v.ToString()));
        static string F(float v) => v.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public static float FloatField(Rect position, float value) => GUIScreen.Control(null, value, v => Mixed(F(v)));
        public static float FloatField(Rect position, GUIContent label, float value) => GUIScreen.Control(label?.text, value, v => Mixed(F(v)));
        /// <summary>
        /// Acts as FloatField at once and drops the style; the editor's delayed field hands back a
        /// new value only when editing ends.
        /// </summary>
        public static float DelayedFloatField(Rect position, float value, GUIStyle style) => FloatField(position, value);

        static string Options(int selected, IEnumerable<string> names) => string.Join(" | ", names.Select((n, i) => i == selected ? "(" + n + ")" : n));
        public static int Popup(Rect position, int selectedIndex, string[] displayedOptions) => GUIScreen.Control(null, selectedIndex, v => Mixed(Options(v, displayedOptions)));
        public static int Popup(Rect position, GUIContent label, int selectedIndex, GUIContent[] displayedOptions) =>
            GUIScreen.Control(label?.text, selectedIndex, v => Mixed(Options(v, displayedOptions.Select(o => o.text))));
        public static Enum EnumPopup(Rect position, Enum selected) => GUIScreen.Control(null, selected, v => Mixed(v?.ToString()));
        public static Enum EnumPopup(Rect position, string label, Enum selected) => GUIScreen.Control(label, selected, v => Mixed(v?.ToString()));
        public static Enum EnumFlagsField(Rect position, Enum enumValue) => GUIScreen.Control(null, enumValue, v => Mixed(v?.ToString()));
        public static Enum EnumFlagsField(Rect position, string label, Enum enumValue) => GUIScreen.Control(label, enumValue, v => Mixed(v?.ToString()));
        static string ObjText(Object o, Type t) => o ? $"{o.name} ({o.GetType().Name})" : $"None ({t.Name})";
        /// <summary>
        /// allowSceneObjects is ignored, and objType is used only for the text of an empty field.
        /// </summary>
        public static Object ObjectField(Rect position, Object obj, Type objType, bool allowSceneObjects) => GUIScreen.Control(null, obj, v => Mixed(ObjText(v, objType)));
        public static Object ObjectField(Rect position, GUIContent label, Object obj, Type objType, bool allowSceneObjects) => GUIScreen.Control(label?.text, obj, v => Mixed(ObjText(v, objType)));
    }

    public static class EditorGUILayout
    {
        /// <summary>
        /// Every layout control gets this same 300-wide rect at the origin; the editor's layout
        /// stacks each control below the last.
        /// </summary>
        static Rect R => new Rect(0, 0, 300, EditorGUIUtility.singleLineHeight);

        public static Rect GetControlRect(params GUILayoutOption[] options) => R;
        public static Rect GetControlRect(bool hasLabel, params GUILayoutOption[] options) => R;
        /// <summary>
        /// Only the height is kept: the rect is not placed after the previous control as in the
        /// editor.
        /// </summary>
        public static Rect GetControlRect(bool hasLabel, float height, params GUILayoutOption[] options) => new Rect(0, 0, 300, height);
        public static Rect GetControlRect(bool hasLabel, float height, GUIStyle style, params GUILayoutOption[] options) => new Rect(0, 0, 300, height);

        public static bool PropertyField(SerializedProperty property, params GUILayoutOption[] options) => PropertyField(property, null, false);
        public static bool PropertyField(SerializedProperty property, bool includeChildren, params GUILayoutOption[] options) => PropertyField(property, null, includeChildren);
        public static bool PropertyField(SerializedProperty property, GUIContent label, params GUILayoutOption[] options) => PropertyField(property, label, false);
        /// <summary>As the editor's layout: the control's height is asked of its drawer first, then it is drawn.</summary>
        static bool PropertyField(SerializedProperty property, GUIContent label, bool includeChildren) =>
            EditorGUI.PropertyField(GetControlRect(true, EditorGUI.GetPropertyHeight(property, label, includeChildren)), property, label, includeChildren);

        public static void LabelField(string label, GUIStyle style, params GUILayoutOption[] options) => EditorGUI.LabelField(R, label);
        public static void LabelField(string label, string label2, params GUILayoutOption[] options) => EditorGUI.LabelField(R, label, label2);
        public static void LabelField(GUIContent label, GUIContent label2, params GUILayoutOption[] options) => EditorGUI.LabelField(R, label, label2);
        public static void SelectableLabel(string text, GUIStyle style, params GUILayoutOption[] options) => EditorGUI.SelectableLabel(R, text);
        public static void PrefixLabel(string label) => EditorGUI.PrefixLabel(R, new GUIContent(label));
        public static void HelpBox(string message, MessageType type) => EditorGUI.HelpBox(R, message, type);
        /// <summary>
        /// Empty: the editor leaves a small gap, but no gap is written here.
        /// </summary>
        public static void Space() { }

        public static bool Toggle(string label, bool value, params GUILayoutOption[] options) => EditorGUI.Toggle(R, label, value);
        public static int IntField(string label, int value, params GUILayoutOption[] options) => EditorGUI.IntField(R, label, value);
        public static string TextField(string label, string text, GUIStyle style, params GUILayoutOption[] options) => EditorGUI.TextField(R, label, text);
        public static int Popup(GUIContent label, int selectedIndex, GUIContent[] displayedOptions, params GUILayoutOption[] options) => EditorGUI.Popup(R, label, selectedIndex, displayedOptions);
        public static Enum EnumPopup(Enum selected, params GUILayoutOption[] options) => EditorGUI.EnumPopup(R, selected);
        public static bool Foldout(bool foldout, string content) => EditorGUI.Foldout(R, foldout, content);

        /// <summary>
        /// Returns the position it was given, so nothing scrolls, and EndScrollView does nothing.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }

        /// <summary>
        /// This scope and VerticalScope do no layout: their style is dropped, Dispose does nothing
        /// and rect is the same fixed rect, so controls inside are not placed side by side or
        /// stacked as in the editor.
        /// </summary>
        public class HorizontalScope : IDisposable
        {
            public Rect rect => R;
            public HorizontalScope(params GUILayoutOption[] options) { }
            public HorizontalScope(GUIStyle style, params GUILayoutOption[] options) { }
            public void Dispose() { }
        }

        public class VerticalScope : IDisposable
        {
            public Rect rect => R;
            public VerticalScope(params GUILayoutOption[] options) { }
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options) { }
            public void Dispose() { }
        }
    }
}
