/*
 * Specializes the message drawer for warnings: it uses the warning message type, the warning icon
 * and the warning inline color, and takes the text and the box-or-inline choice from the
 * attribute.
 */
namespace Fusion.Editor {
  using UnityEditor;
  using UnityEngine;

  [CustomPropertyDrawer(typeof(WarnIfAttribute))]
  class WarnIfAttributeDrawer : MessageIfDrawerBase {
    WarnIfAttribute Attribute => ((WarnIfAttribute) attribute);

    protected override bool  IsBox           => Attribute.AsBox;
    protected override string Message        => Attribute.Message;
    protected override MessageType MessageType => MessageType.Warning;

    protected override Color InlineBoxColor => FusionEditorSkin.WarningInlineBoxColor;

    protected override Texture MessageIcon => FusionEditorSkin.WarningIcon;
  }
}
