/*
 * Tags a field with the Type of resource its path refers to, set once when the attribute is
 * constructed.
 */
namespace Fusion {
  using System;

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class UnityResourcePathAttribute : DrawerPropertyAttribute {
    public UnityResourcePathAttribute(Type resourceType) : base(false) {
      ResourceType = resourceType;
    }

    public System.Type ResourceType { get; }
  }
}
