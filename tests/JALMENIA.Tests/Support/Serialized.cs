using System.Reflection;

namespace JALMENIA.Tests.Support
{
    /// <summary>Sets a serialized field as a scene or asset file would.</summary>
    public static class Serialized
    {
        public static T Set<T>(T target, string field, object value)
        {
            var t = target.GetType();
            FieldInfo f = null;
            for (; f == null && t != null; t = t.BaseType)
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(target, value);
            return target;
        }
    }
}
