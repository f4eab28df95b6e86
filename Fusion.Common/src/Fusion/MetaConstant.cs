namespace Fusion {
  using System;

  /// <summary>
  /// A block of bytes of a fixed size, the size in the type's name.
  /// </summary>
  public interface IMetaConstant {
    int ExpectedSize { get; }
  }

  public static class MetaConstant {
    /// <summary>
    /// The MetaConstant struct of the given size; only sizes that have a struct are valid.
    /// </summary>
    public static Type Get(int size) {
      return typeof(MetaConstant).Assembly.GetType($"{typeof(MetaConstant).FullName}{size}") ?? throw new ArgumentOutOfRangeException(nameof(size), size, "No MetaConstant of this size");
    }
  }
}
