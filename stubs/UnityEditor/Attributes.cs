// Stand-in for the Unity Editor's attributes: custom editors and drawers, menu items and load hooks.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomEditor : Attribute
    {
        public readonly Type inspectedType;
        public readonly bool editorForChildClasses;
        public CustomEditor(Type inspectedType) { this.inspectedType = inspectedType; }
        public CustomEditor(Type inspectedType, bool editorForChildClasses) { this.inspectedType = inspectedType; this.editorForChildClasses = editorForChildClasses; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CanEditMultipleObjects : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        public readonly Type type;
        public readonly bool useForChildren;
        public CustomPropertyDrawer(Type type) { this.type = type; }
        public CustomPropertyDrawer(Type type, bool useForChildren) { this.type = type; this.useForChildren = useForChildren; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MenuItem : Attribute
    {
        public readonly string menuItem;
        public readonly bool validate;
        public MenuItem(string itemName) : this(itemName, false, 1000) { }
        /// <summary>
        /// The priority argument is not stored; Unity's MenuItem keeps it in its priority field and
        /// orders the menu by it.
        /// </summary>
        public MenuItem(string itemName, bool isValidateFunction, int priority) { menuItem = itemName; validate = isValidateFunction; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InitializeOnLoadMethodAttribute : Attribute { }
}

namespace UnityEditor.Callbacks
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DidReloadScripts : Attribute { }
}

namespace UnityEditorInternal
{
    /// <summary>Named by a using; nothing from it is called.</summary>
    public static class InternalEditorUtility { }
}

namespace UnityEditor.IMGUI.Controls
{
    /// <summary>Named by a using; nothing from it is called.</summary>
    public class TreeView { }
}
