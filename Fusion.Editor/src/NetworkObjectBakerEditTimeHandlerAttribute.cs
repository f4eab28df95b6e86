/*
 * Marks a static bake handler; Order sets its place among the handlers for the same type.
 */
namespace Fusion.Editor {
  using System;

  [AttributeUsage(AttributeTargets.Method)]
  public class NetworkObjectBakerEditTimeHandlerAttribute : Attribute {
    public int Order { get; set; }
  }
}
