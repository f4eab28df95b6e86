/*
 * Combinable bit flags; Default is GroupByNamespace alone, so ShowFullName stays off unless OR'd
 * in.
 */
namespace Fusion.Editor {
	using System;
	using UnityEditor;
	using UnityEditor.IMGUI.Controls;
	using UnityEngine;
	using Pool = UnityEngine.Pool;

	[Flags]
	public enum FusionEditorGUIDisplayTypePickerMenuFlags {
		None            = 0,
		ShowFullName    = 1,
		GroupByNamespace = 2,
		Default          = GroupByNamespace
	}
}
