/*
 * Tags a field with a unit from Units, fixed at construction and read through Unit.
 */
namespace Fusion {
  using System;

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class UnitAttribute : DecoratingPropertyAttribute {
    public Units Unit { get; }

    public UnitAttribute(Units units) : base(false) {
      Unit = units;
    }
  }
}
