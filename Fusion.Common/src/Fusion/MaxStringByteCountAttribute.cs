namespace Fusion {
  using System;

  /// <summary>
  /// Can be used as a validation tool to ensure a string does not exceed max byte count for an encoded string.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
  public sealed class MaxStringByteCountAttribute : DrawerPropertyAttribute {
    /// <summary>
    /// Passes false to the base. The limit applies to the string's bytes once encoded, not its
    /// character count.
    /// </summary>
    public MaxStringByteCountAttribute(Int32 count, String encoding) : base(false) {
      ByteCount = count;
      Encoding = encoding;
    }

    public Int32 ByteCount { get; }
    /// <summary>
    /// Encoding is kept as a name string and is not checked here, so a misspelled name goes
    /// unnoticed at this point.
    /// </summary>
    public String Encoding { get; }
  }
}
