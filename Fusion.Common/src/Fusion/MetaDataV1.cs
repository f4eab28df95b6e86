/*
 * Declares eighteen empty read-only structs, one for each byte size from 70 to 87, whose explicit
 * layout forces them to occupy exactly that many bytes. Each implements IMetaConstant and repeats
 * its size through ExpectedSize, so the type alone stands for a fixed byte count. They carry no
 * fields, so their size is the only data they hold.
 */
namespace Fusion {
  using System.Runtime.InteropServices;

  /// <summary>
  /// With LayoutKind.Explicit and no fields, the Size value alone sets how many bytes the struct
  /// takes up.
  /// </summary>
  [StructLayout(LayoutKind.Explicit, Size = 70)]
  public readonly struct MetaConstant70 : IMetaConstant {
    /// <summary>
    /// Must stay equal to the Size in the StructLayout above, or the reported size will disagree
    /// with the struct's real size.
    /// </summary>
    public int ExpectedSize => 70;
  }

  [StructLayout(LayoutKind.Explicit, Size = 71)]
  public readonly struct MetaConstant71 : IMetaConstant {
    public int ExpectedSize => 71;
  }

  [StructLayout(LayoutKind.Explicit, Size = 72)]
  public readonly struct MetaConstant72 : IMetaConstant {
    public int ExpectedSize => 72;
  }

  [StructLayout(LayoutKind.Explicit, Size = 73)]
  public readonly struct MetaConstant73 : IMetaConstant {
    public int ExpectedSize => 73;
  }

  [StructLayout(LayoutKind.Explicit, Size = 74)]
  public readonly struct MetaConstant74 : IMetaConstant {
    public int ExpectedSize => 74;
  }

  [StructLayout(LayoutKind.Explicit, Size = 75)]
  public readonly struct MetaConstant75 : IMetaConstant {
    public int ExpectedSize => 75;
  }

  [StructLayout(LayoutKind.Explicit, Size = 76)]
  public readonly struct MetaConstant76 : IMetaConstant {
    public int ExpectedSize => 76;
  }

  [StructLayout(LayoutKind.Explicit, Size = 77)]
  public readonly struct MetaConstant77 : IMetaConstant {
    public int ExpectedSize => 77;
  }

  [StructLayout(LayoutKind.Explicit, Size = 78)]
  public readonly struct MetaConstant78 : IMetaConstant {
    public int ExpectedSize => 78;
  }

  [StructLayout(LayoutKind.Explicit, Size = 79)]
  public readonly struct MetaConstant79 : IMetaConstant {
    public int ExpectedSize => 79;
  }

  [StructLayout(LayoutKind.Explicit, Size = 80)]
  public readonly struct MetaConstant80 : IMetaConstant {
    public int ExpectedSize => 80;
  }

  [StructLayout(LayoutKind.Explicit, Size = 81)]
  public readonly struct MetaConstant81 : IMetaConstant {
    public int ExpectedSize => 81;
  }

  [StructLayout(LayoutKind.Explicit, Size = 82)]
  public readonly struct MetaConstant82 : IMetaConstant {
    public int ExpectedSize => 82;
  }

  [StructLayout(LayoutKind.Explicit, Size = 83)]
  public readonly struct MetaConstant83 : IMetaConstant {
    public int ExpectedSize => 83;
  }

  [StructLayout(LayoutKind.Explicit, Size = 84)]
  public readonly struct MetaConstant84 : IMetaConstant {
    public int ExpectedSize => 84;
  }

  [StructLayout(LayoutKind.Explicit, Size = 85)]
  public readonly struct MetaConstant85 : IMetaConstant {
    public int ExpectedSize => 85;
  }

  [StructLayout(LayoutKind.Explicit, Size = 86)]
  public readonly struct MetaConstant86 : IMetaConstant {
    public int ExpectedSize => 86;
  }

  /// <summary>
  /// Last of the run: a further size follows the same pattern, with Size and ExpectedSize set to
  /// the same number.
  /// </summary>
  [StructLayout(LayoutKind.Explicit, Size = 87)]
  public readonly struct MetaConstant87 : IMetaConstant {
    public int ExpectedSize => 87;
  }
}
