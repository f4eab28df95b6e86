/*
 * Lays the struct out explicitly: a four-byte int at offset zero, with the NetworkSceneInfo value
 * stored immediately after it at offset four.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Object = UnityEngine.Object;

namespace Fusion {
  [StructLayout(LayoutKind.Explicit)]
  unsafe struct NetworkSceneInfoWithPadding {
    [FieldOffset(0)] public int _dummy;
    [FieldOffset(4)] public NetworkSceneInfo Value;
  }
}
