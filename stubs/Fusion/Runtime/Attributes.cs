// Stand-in for the Fusion runtime's inspector attributes and unit names.
using System;
using UnityEngine;

namespace Fusion
{
    /// <summary>Marks an attribute that decorates the field's normal drawer.</summary>
    public abstract class DecoratingPropertyAttribute : PropertyAttribute
    {
        protected DecoratingPropertyAttribute(bool isEditorOnly) { }
    }

    /// <summary>Marks an attribute that replaces the field's drawer.</summary>
    public abstract class DrawerPropertyAttribute : PropertyAttribute
    {
        protected DrawerPropertyAttribute(bool isEditorOnly) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DisplayNameAttribute : DecoratingPropertyAttribute
    {
        public string Name { get; }
        public DisplayNameAttribute(string name) : base(false) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class InlineHelpAttribute : Attribute { }

    public enum Units
    {
        None, Ticks, Seconds, Milliseconds, Kilobytes, Megabytes, Normalized, Multiplier, Percentage, NPercent,
        Degrees, Hz, DegreesSec, Rad, RadiansSec, TicksSec, Units, Bytes, Count, Packets, Frames, Fps, MagnitudeSquared,
    }
}
