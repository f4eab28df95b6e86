/*
 * Passes the attribute's message, box setting, and the error colour and icon to
 * MessageIfDrawerBase, which does the actual drawing of the error message.
 */
using Fusion.Editor;using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(ErrorIfAttribute))]
  class ErrorIfAttributeDrawer : MessageIfDrawerBase {
    ErrorIfAttribute Attribute => (ErrorIfAttribute)attribute;

    protected override bool IsBox => Attribute.AsBox;
    protected override string Message => Attribute.Message;
    protected override MessageType MessageType => MessageType.Error;
    protected override Color InlineBoxColor => FusionEditorSkin.ErrorInlineBoxColor;
    protected override Texture MessageIcon => FusionEditorSkin.ErrorIcon;
  }
}
