// Stand-in for the Unity Editor's serialized object model, over the real fields of the inspected objects
// (Unity's rules: public or [SerializeField] fields of serializable types, nested serializable types,
// arrays, lists and fixed buffers). Writes go to the fields at once; applying marks the objects changed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum SerializedPropertyType
    {
        Generic = -1, Integer = 0, Boolean = 1, Float = 2, String = 3, Color = 4, ObjectReference = 5, LayerMask = 6,
        Enum = 7, Vector2 = 8, Vector3 = 9, Vector4 = 10, Rect = 11, ArraySize = 12, Character = 13, AnimationCurve = 14,
        Bounds = 15, Gradient = 16, Quaternion = 17, ExposedReference = 18, FixedBufferSize = 19, Vector2Int = 20,
        Vector3Int = 21, RectInt = 22, BoundsInt = 23, ManagedReference = 24, Hash128 = 25,
    }

    public class SerializedObject : IDisposable
    {
        readonly Object[] m_Targets;
        public SerializedObject(Object obj) : this(new[] { obj }) { }
        public SerializedObject(Object[] objs) { m_Targets = objs; }
        public Object targetObject => m_Targets[0];
        public Object[] targetObjects => m_Targets;
        public bool hasModifiedProperties { get; internal set; }

        public SerializedProperty FindProperty(string propertyPath) => SerializedProperty.Find(this, null, propertyPath);
        public SerializedProperty GetIterator() => new SerializedProperty(this, new SerializedProperty.Step[0], null, "", -1);
        /// <summary>
        /// Only clears and returns the changed flag, since every write has already gone to the
        /// fields; Unity writes its pending changes to the objects at this point and records an
        /// undo step.
        /// </summary>
        public bool ApplyModifiedProperties() { bool m = hasModifiedProperties; hasModifiedProperties = false; return m; }
        /// <summary>
        /// Does nothing, as values are read from the fields on each access; in Unity this pulls the
        /// objects' current state into the serialized copy.
        /// </summary>
        public void Update() { }
        /// <summary>
        /// Always true here, where Unity returns true only when it actually refreshed the object.
        /// </summary>
        public bool UpdateIfRequiredOrScript() => true;
        public void Dispose() { }

        /// <summary>The fields Unity serializes for a type, in declaration order (base types first).</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            // With the engine's types skipped, iterating a MonoBehaviour starts at its own first
            // declared field, with no m_Script property ahead of it as in Unity.
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                if (!typeof(Object).IsAssignableFrom(t) || t.Assembly != typeof(Object).Assembly) chain.Insert(0, t); // the engine's own fields are not shown
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !t.IsValueType) continue;
                    bool marked = f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference));
                    if (!f.IsPublic && !marked) continue;
                    if (f.IsDefined(typeof(FixedBufferAttribute)) || f.IsDefined(typeof(SerializeReference)) || IsSerializable(f.FieldType)) yield return f;
                }
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            if (t.IsAbstract || t.IsInterface || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false);
        }
    }

    public class SerializedProperty : IDisposable
    {
        /// <summary>One step of a property path: a field, an array element, or a fixed-buffer element.</summary>
        internal sealed class Step
        {
            public FieldInfo Field;
            public int Index = -1;
            public bool Fixed;
            public Type ElementType;
            public bool IsSize;

            public object Get(object owner)
            {
                if (Field != null)
                {
                    object v = Field.GetValue(owner);
                    if (v == null && !Field.IsDefined(typeof(SerializeReference)))
                    {
                        var ft = Field.FieldType;
                        if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (ft != typeof(string) && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(ft);
                        else if (ft == typeof(string)) v = "";
                        if (v != null && !owner.GetType().IsValueType) Field.SetValue(owner, v);
                    }
                    return v;
                }
                if (IsSize) return ((IList)owner).Count;
                if (Fixed) return FixedBuffers.Read(owner, ElementType, Index);
                return ((IList)owner)[Index];
            }

            public void Set(object owner, object value)
            {
                if (Field != null) Field.SetValue(owner, value);
                else if (Fixed) FixedBuffers.Write(owner, ElementType, Index, value);
                else ((IList)owner)[Index] = value;
            }
        }

        readonly SerializedObject m_Object;
        internal Step[] m_Steps;
        Type m_Type;
        string m_Path;
        int m_Depth;
        internal bool m_FixedArray;
        static readonly Dictionary<(Object, string), bool> s_Expanded = new Dictionary<(Object, string), bool>();

        internal SerializedProperty(SerializedObject obj, Step[] steps, Type type, string path, int depth)
        {
            m_Object = obj; m_Steps = steps; m_Type = type; m_Path = path; m_Depth = depth;
        }

        public SerializedObject serializedObject => m_Object;
        public string propertyPath => m_Path;
        public int depth => m_Depth;
        public string name
        {
            get
            {
                var last = m_Steps.LastOrDefault();
                if (last == null) return "";
                if (last.Field != null) return last.Field.Name;
                if (last.IsSize) return "size";
                return last.Fixed ? $"{m_Steps[m_Steps.Length - 2].Field?.Name}[{last.Index}]" : $"data[{last.Index}]";
            }
        }
        public string displayName => m_Steps.LastOrDefault()?.Index >= 0 ? $"Element {m_Steps.Last().Index}" : Nicify(name);
        /// <summary>
        /// For non-generic types this lowercases the CLR name, so an int field gives "int32", a
        /// float "single", a bool "boolean" and a Vector3 "vector3", where Unity gives "int",
        /// "float", "bool" and "Vector3".
        /// </summary>
        public string type => m_Type == null ? "" : propertyType == SerializedPropertyType.Generic ? m_Type.Name : m_Type.Name.ToLowerInvariant();
        public string arrayElementType => isArray ? ElementType(m_Type).Name : "";
        public bool isExpanded
        {
            get => s_Expanded.TryGetValue((m_Object.targetObject, m_Path), out var e) && e;
            set => s_Expanded[(m_Object.targetObject, m_Path)] = value;
        }
        public bool hasChildren => isArray || isFixedBuffer || (propertyType == SerializedPropertyType.Generic && Children().Any());

        internal FieldInfo fieldInfo => m_Steps.LastOrDefault(s => s.Field != null)?.Field;
        internal Type valueType => m_Type;

        public SerializedPropertyType propertyType
        {
            get
            {
                var t = m_Type;
                if (t == null) return SerializedPropertyType.Generic;
                if (m_Steps.Last().IsSize) return SerializedPropertyType.ArraySize;
                if (fieldInfo != null && fieldInfo.IsDefined(typeof(SerializeReference)) && m_Steps.Last().Field != null) return SerializedPropertyType.ManagedReference;
                if (t.IsEnum) return SerializedPropertyType.Enum;
                if (t == typeof(bool)) return SerializedPropertyType.Boolean;
                if (t == typeof(float) || t == typeof(double)) return SerializedPropertyType.Float;
                if (t == typeof(char)) return SerializedPropertyType.Character;
                if (t.IsPrimitive) return SerializedPropertyType.Integer;
                if (t == typeof(string)) return SerializedPropertyType.String;
                if (typeof(Object).IsAssignableFrom(t)) return SerializedPropertyType.ObjectReference;
                if (t == typeof(Color)) return SerializedPropertyType.Color;
                if (t == typeof(LayerMask)) return SerializedPropertyType.LayerMask;
                if (t == typeof(Vector2)) return SerializedPropertyType.Vector2;
                if (t == typeof(Vector3)) return SerializedPropertyType.Vector3;
                if (t == typeof(Vector4)) return SerializedPropertyType.Vector4;
                if (t == typeof(Rect)) return SerializedPropertyType.Rect;
                if (t == typeof(Bounds)) return SerializedPropertyType.Bounds;
                if (t == typeof(Quaternion)) return SerializedPropertyType.Quaternion;
                if (t == typeof(Vector2Int)) return SerializedPropertyType.Vector2Int;
                if (t == typeof(Vector3Int)) return SerializedPropertyType.Vector3Int;
                // AnimationCurve, Gradient, RectInt, BoundsInt and Hash128 fields fall through to
                // Generic here, though Unity gives each of them its own property type.
                return SerializedPropertyType.Generic;
            }
        }

        // ---- values ----

        object Value => Resolve(m_Object.targetObject, m_Steps.Length);

        object Resolve(object target, int count)
        {
            object cur = target;
            for (int i = 0; i < count && cur != null; i++) cur = m_Steps[i].Get(cur);
            return cur;
        }

        void SetValue(object value)
        {
            if (m_Steps.Length > 0 && m_Steps.Last().IsSize) { arraySize = Convert.ToInt32(value); return; }
            foreach (var target in m_Object.targetObjects) SetAt(target, m_Steps.Length, value);
            m_Object.hasModifiedProperties = true;
        }

        void SetAt(object target, int count, object value)
        {
            if (count == 0) return;
            object owner = Resolve(target, count - 1);
            m_Steps[count - 1].Set(owner, value);
            if (count > 1 && owner.GetType().IsValueType) SetAt(target, count - 1, owner);
        }

        /// <summary>A number stored into the field's type, wrapping as the editor does (a uint field takes -1 as 4294967295).</summary>
        object ToFieldType(object v)
        {
            var code = Type.GetTypeCode(m_Type.IsEnum ? Enum.GetUnderlyingType(m_Type) : m_Type);
            long l = code is TypeCode.Single or TypeCode.Double or TypeCode.Boolean or TypeCode.String ? 0 : AsLong(v);
            object n = code switch
            {
                TypeCode.SByte => unchecked((sbyte)l), TypeCode.Byte => unchecked((byte)l),
                TypeCode.Int16 => unchecked((short)l), TypeCode.UInt16 => unchecked((ushort)l),
                TypeCode.Int32 => unchecked((int)l), TypeCode.UInt32 => unchecked((uint)l),
                TypeCode.Int64 => l, TypeCode.UInt64 => unchecked((ulong)l), TypeCode.Char => (char)l,
                _ => Convert.ChangeType(v, m_Type, System.Globalization.CultureInfo.InvariantCulture),
            };
            return m_Type.IsEnum ? Enum.ToObject(m_Type, n) : n;
        }

        static long AsLong(object v) => v is ulong u ? unchecked((long)u) : v is Enum e ? Convert.ToInt64(e) : Convert.ToInt64(v);

        public int intValue { get => unchecked((int)AsLong(Value)); set => SetValue(ToFieldType(value)); }
        public long longValue { get => AsLong(Value); set => SetValue(ToFieldType(value)); }
        public bool boolValue { get => (bool)Value; set => SetValue(value); }
        public double doubleValue { get => Convert.ToDouble(Value); set => SetValue(ToFieldType(value)); }
        public string stringValue { get => Value as string ?? (m_Type == typeof(char) ? Value.ToString() : ""); set => SetValue(value); }
        public Object objectReferenceValue { get => Value as Object; set => SetValue(value); }
        public Vector3Int vector3IntValue { get => (Vector3Int)Value; set => SetValue(value); }
        public Rect rectValue { get => (Rect)Value; set => SetValue(value); }
        public object managedReferenceValue { get => Value; set => SetValue(value); }
        public object boxedValue { get => Value; set => SetValue(value); }

        public bool hasMultipleDifferentValues
        {
            get
            {
                if (m_Object.targetObjects.Length < 2) return false;
                var first = ValueKey(Resolve(m_Object.targetObjects[0], m_Steps.Length));
                return m_Object.targetObjects.Skip(1).Any(t => !Equals(ValueKey(Resolve(t, m_Steps.Length)), first));
            }
        }

        static object ValueKey(object v) => v is IList l && !(v is string) ? string.Join(",", l.Cast<object>()) : v;

        // ---- arrays and fixed buffers ----

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        public bool isArray => m_Type != null && !m_Steps.Last().IsSize && ElementType(m_Type) != null && (m_Type.IsArray || m_Type.IsGenericType);
        /// <summary>A new element: a value type's default, or a new instance of a [Serializable] class with its field initialisers run.</summary>
        static object NewElement(Type et) =>
            et.IsValueType || et != typeof(string) && et.IsDefined(typeof(SerializableAttribute), false) && et.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(et) : null;
        public int arraySize
        {
            get => isArray ? ((IList)Value).Count : 0;
            set
            {
                var list = (IList)Value;
                if (list.Count == value) return;
                object resized;
                if (m_Type.IsArray)
                {
                    var arr = Array.CreateInstance(m_Type.GetElementType(), value);
                    for (int i = 0; i < Math.Min(value, list.Count); i++) arr.SetValue(list[i], i);
                    // A [Serializable] class element fills every new slot with the last element's
                    // same instance here, where Unity copies the last element's values into each
                    // new slot.
                    for (int i = list.Count; i < value; i++) arr.SetValue(list.Count > 0 ? list[list.Count - 1] : NewElement(m_Type.GetElementType()), i);
                    resized = arr;
                }
                else
                {
                    var l = (IList)Activator.CreateInstance(m_Type);
                    foreach (var e in list) if (l.Count < value) l.Add(e);
                    while (l.Count < value) l.Add(NewElement(ElementType(m_Type)));
                    resized = l;
                }
                SetValue(resized);
            }
        }

        public SerializedProperty GetArrayElementAtIndex(int index)
        {
            var et = ElementType(m_Type);
            return new SerializedProperty(m_Object, m_Steps.Append(new Step { Index = index, ElementType = et }).ToArray(), et,
                $"{m_Path}.Array.data[{index}]", m_Depth + 1);
        }

        public bool isFixedBuffer => m_Steps.LastOrDefault()?.Field?.IsDefined(typeof(FixedBufferAttribute)) == true;
        public int fixedBufferSize => isFixedBuffer ? fieldInfo.GetCustomAttribute<FixedBufferAttribute>().Length : 0;
        public SerializedProperty GetFixedBufferElementAtIndex(int index)
        {
            var et = fieldInfo.GetCustomAttribute<FixedBufferAttribute>().ElementType;
            return new SerializedProperty(m_Object, m_Steps.Append(new Step { Index = index, Fixed = true, ElementType = et }).ToArray(), et,
                $"{m_Path}[{index}]", m_Depth + 1);
        }

        // ---- navigation ----

        internal IEnumerable<SerializedProperty> Children()
        {
            if (m_Type == null && m_Steps.Length == 0)
            {
                foreach (var f in SerializedObject.SerializedFields(m_Object.targetObject.GetType())) yield return Child(f);
                yield break;
            }
            if (m_Type == null || m_Steps.Last().IsSize) yield break;
            if (isFixedBuffer)
            {
                // As the editor walks a fixed buffer: its Array, then the Array's size and elements.
                if (!m_FixedArray) { yield return new SerializedProperty(m_Object, m_Steps, m_Type, m_Path + ".Array", m_Depth + 1) { m_FixedArray = true }; yield break; }
                yield return new SerializedProperty(m_Object, m_Steps.Append(new Step { IsSize = true }).ToArray(), typeof(int), m_Path + ".size", m_Depth + 1);
                for (int i = 0; i < fixedBufferSize; i++) yield return GetFixedBufferElementAtIndex(i);
                yield break;
            }
            if (isArray)
            {
                yield return new SerializedProperty(m_Object, m_Steps.Append(new Step { IsSize = true }).ToArray(), typeof(int), m_Path + ".Array.size", m_Depth + 1);
                for (int i = 0, n = arraySize; i < n; i++) yield return GetArrayElementAtIndex(i);
                yield break;
            }
            var p = propertyType;
            if (p != SerializedPropertyType.Generic && p != SerializedPropertyType.ManagedReference) yield break; // a [SerializeReference] shows its object's fields
            var runtimeType = Value?.GetType() ?? m_Type;
            foreach (var f in SerializedObject.SerializedFields(runtimeType)) yield return Child(f);
        }

        SerializedProperty Child(FieldInfo f) => new SerializedProperty(m_Object, m_Steps.Append(new Step { Field = f }).ToArray(), f.FieldType,
            m_Path.Length == 0 ? f.Name : m_Path + "." + f.Name, m_Depth + 1);

        public SerializedProperty FindPropertyRelative(string relativePropertyPath) => Find(m_Object, this, relativePropertyPath);

        internal static SerializedProperty Find(SerializedObject obj, SerializedProperty from, string path)
        {
            var cur = from ?? obj.GetIterator();
            var parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                if (part == "Array" && i + 1 < parts.Length && parts[i + 1].StartsWith("data["))
                {
                    cur = cur.GetArrayElementAtIndex(int.Parse(parts[++i].Substring(5).TrimEnd(']')));
                    continue;
                }
                int bracket = part.IndexOf('[');
                string fieldName = bracket >= 0 ? part.Substring(0, bracket) : part;
                // A path ending in Array.size finds nothing here: "Array" is matched as a field
                // name, no child has it, and null comes back, while Unity's FindProperty returns
                // the size property.
                cur = cur.Children().FirstOrDefault(c => c.m_Steps.Last().Field?.Name == fieldName);
                if (cur == null) return null;
                if (bracket >= 0) cur = cur.GetFixedBufferElementAtIndex(int.Parse(part.Substring(bracket + 1).TrimEnd(']')));
            }
            return cur;
        }

        public SerializedProperty Copy() => new SerializedProperty(m_Object, m_Steps, m_Type, m_Path, m_Depth) { m_Parents = m_Parents == null ? null : new List<SerializedProperty>(m_Parents), m_Current = m_Current };

        // The position of an iterator: the chain of parents it walked through.
        List<SerializedProperty> m_Parents;
        SerializedProperty m_Current;

        public bool Next(bool enterChildren) => Move(enterChildren, false);
        public bool NextVisible(bool enterChildren) => Move(enterChildren, true);

        bool Move(bool enterChildren, bool visibleOnly)
        {
            m_Parents ??= new List<SerializedProperty>();
            var here = m_Current ?? Copy();
            SerializedProperty next = null;
            if (enterChildren || m_Steps.Length == 0 && m_Current == null)
            {
                next = Visible(here.Children(), visibleOnly).FirstOrDefault();
                if (next != null) m_Parents.Add(here);
            }
            while (next == null && m_Parents.Count > 0)
            {
                var parent = m_Parents[m_Parents.Count - 1];
                var siblings = Visible(parent.Children(), visibleOnly).ToList();
                int i = siblings.FindIndex(s => s.m_Path == here.m_Path);
                if (i >= 0 && i + 1 < siblings.Count) next = siblings[i + 1];
                else { here = parent; m_Parents.RemoveAt(m_Parents.Count - 1); if (m_Parents.Count == 0) break; }
            }
            if (next == null) return false;
            m_Current = next;
            m_Path = next.m_Path; m_Depth = next.m_Depth; m_Steps = next.m_Steps; m_Type = next.m_Type;
            return true;
        }

        static IEnumerable<SerializedProperty> Visible(IEnumerable<SerializedProperty> props, bool visibleOnly) =>
            visibleOnly ? props.Where(p => p.fieldInfo == null || p.m_Steps.Last().Field == null || !p.fieldInfo.IsDefined(typeof(HideInInspector))) : props;

        public bool EqualContents(SerializedProperty other) => Equals(ValueKey(Value), ValueKey(other.Value));
        public static bool DataEquals(SerializedProperty a, SerializedProperty b) => a.EqualContents(b);
        public void Dispose() { }

        internal static string Nicify(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            // Unlike Unity's NicifyVariableName, a leading k before a capital is kept here: "kMax"
            // becomes "K Max", not "Max".
            if (name.StartsWith("m_")) name = name.Substring(2);
            name = name.TrimStart('_');
            if (name.Length == 0) return name;
            var sb = new System.Text.StringBuilder();
            sb.Append(char.ToUpperInvariant(name[0]));
            for (int i = 1; i < name.Length; i++)
            {
                if (char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) sb.Append(' ');
                sb.Append(name[i]);
            }
            return sb.ToString();
        }
    }

    /// <summary>Reads and writes an element of a fixed buffer inside a boxed struct.</summary>
    static class FixedBuffers
    {
        public static unsafe object Read(object box, Type elementType, int index)
        {
            var h = GCHandle.Alloc(box, GCHandleType.Pinned);
            try
            {
                byte* p = (byte*)h.AddrOfPinnedObject() + index * Marshal.SizeOf(elementType);
                return Marshal.PtrToStructure((IntPtr)p, elementType);
            }
            finally { h.Free(); }
        }

        public static unsafe void Write(object box, Type elementType, int index, object value)
        {
            var h = GCHandle.Alloc(box, GCHandleType.Pinned);
            try
            {
                byte* p = (byte*)h.AddrOfPinnedObject() + index * Marshal.SizeOf(elementType);
                Marshal.StructureToPtr(Convert.ChangeType(value, elementType), (IntPtr)p, false);
            }
            finally { h.Free(); }
        }
    }
}
