// Stand-in for the Fusion runtime's inspector attributes that the editor's drawers read.
using System;
using UnityEngine;

namespace Fusion
{
    public enum CompareOperator { Equal, NotEqual, Less, LessOrEqual, GreaterOrEqual, Greater, NonZero, Zero, MaskAny }

    /// <summary>Compares a member of the inspected object against a value.</summary>
    public abstract class DoIfAttributeBase : DecoratingPropertyAttribute
    {
        public string ConditionMember;
        public CompareOperator Compare;
        public bool ErrorOnConditionMemberNotFound = true;
        internal bool _isDouble;
        internal double _doubleValue;
        internal long _longValue;

        protected DoIfAttributeBase(string conditionMember, double compareToValue, CompareOperator compare) : base(true)
        {
            ConditionMember = conditionMember; Compare = compare; _isDouble = true; _doubleValue = compareToValue;
        }

        protected DoIfAttributeBase(string conditionMember, long compareToValue, CompareOperator compare) : base(true)
        {
            ConditionMember = conditionMember; Compare = compare; _longValue = compareToValue;
        }
    }

    public enum DrawIfMode { ReadOnly, Hide }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class DrawIfAttribute : DoIfAttributeBase
    {
        public DrawIfMode Mode = DrawIfMode.ReadOnly;
        public DrawIfAttribute(string conditionMember, double compareToValue, CompareOperator compare = CompareOperator.Equal, DrawIfMode mode = DrawIfMode.ReadOnly)
            : base(conditionMember, compareToValue, compare) { Mode = mode; }
        public DrawIfAttribute(string conditionMember, long compareToValue, CompareOperator compare = CompareOperator.Equal, DrawIfMode mode = DrawIfMode.ReadOnly)
            : base(conditionMember, compareToValue, compare) { Mode = mode; }
        public DrawIfAttribute(string conditionMember, bool compareToValue, CompareOperator compare = CompareOperator.Equal, DrawIfMode mode = DrawIfMode.ReadOnly)
            : base(conditionMember, compareToValue ? 1L : 0L, compare) { Mode = mode; }
        public DrawIfAttribute(string conditionMember, CompareOperator compare = CompareOperator.NonZero, DrawIfMode mode = DrawIfMode.ReadOnly)
            : base(conditionMember, 0L, compare) { Mode = mode; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ErrorIfAttribute : DoIfAttributeBase
    {
        public string Message;
        public bool AsBox;
        public ErrorIfAttribute(string conditionMember, long compareToValue, string message, CompareOperator compare = CompareOperator.Equal)
            : base(conditionMember, compareToValue, compare) { Message = message; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class WarnIfAttribute : DoIfAttributeBase
    {
        public string Message;
        public bool AsBox;
        public WarnIfAttribute(string conditionMember, long compareToValue, string message, CompareOperator compare = CompareOperator.Equal)
            : base(conditionMember, compareToValue, compare) { Message = message; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class DirectoryPathAttribute : DrawerPropertyAttribute { public DirectoryPathAttribute() : base(true) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayAsEnumAttribute : DrawerPropertyAttribute
    {
        public Type EnumType;
        public string EnumTypeMemberName;
        public DisplayAsEnumAttribute(Type enumType) : base(true) { EnumType = enumType; }
        public DisplayAsEnumAttribute(string enumTypeMemberName) : base(true) { EnumTypeMemberName = enumTypeMemberName; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ExpandableEnumAttribute : DrawerPropertyAttribute
    {
        public bool AlwaysExpanded;
        public bool ShowFlagsButtons = true;
        public bool ShowInlineHelp;
        public ExpandableEnumAttribute() : base(true) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FieldEditorButtonAttribute : DecoratingPropertyAttribute
    {
        public string Label;
        public string TargetMethod;
        public bool AllowMultipleTargets;
        public FieldEditorButtonAttribute(string label, string targetMethod) : base(true) { Label = label; TargetMethod = targetMethod; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class FixedBufferPropertyAttribute : DrawerPropertyAttribute
    {
        public Type Type;
        public Type SurrogateType;
        public int Capacity;
        public FixedBufferPropertyAttribute(Type type, Type surrogateType, int capacity) : base(true) { Type = type; SurrogateType = surrogateType; Capacity = capacity; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class NetworkPrefabAttribute : DrawerPropertyAttribute { public NetworkPrefabAttribute() : base(true) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class NormalizedRectAttribute : DrawerPropertyAttribute
    {
        public bool InvertY;
        public float AspectRatio;
        public NormalizedRectAttribute(bool invertY = true, float aspectRatio = 0) : base(true) { InvertY = invertY; AspectRatio = aspectRatio; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class UnityAssetGuidAttribute : DrawerPropertyAttribute { public UnityAssetGuidAttribute() : base(true) { } }

    /// <summary>Marks the backing field that holds a [Networked] property's default.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultForPropertyAttribute : Attribute
    {
        public string PropertyName;
        public int WordOffset;
        public int WordCount;
        public DefaultForPropertyAttribute(string propertyName, int wordOffset, int wordCount) { PropertyName = propertyName; WordOffset = wordOffset; WordCount = wordCount; }
    }

    [Flags]
    public enum TraceChannels { None = 0, Global = 1, Stun = 2, Object = 4, Network = 8, Prefab = 16, SceneInfo = 32, SceneManager = 64, SimulationMessage = 128, HostMigration = 256, Encryption = 512, DummyTraffic = 1024, Realtime = 2048, MemoryTrack = 4096, Snapshots = 8192, Time = 16384 }
}
