/*
 * Draws a TickRate.Selection as four rows: client tick rate, client send rate, server tick rate
 * and server send rate. Each row has a label plus either a popup or, on wide fields, ratio buttons
 * or a slider beside a value label. The current selection is read by reflection from the target
 * object, and each pick is clamped by the client tick rate. Only a changed selection is written
 * back to the four serialized ints. Option arrays are cached statically and refilled on every
 * draw.
 */
namespace Fusion.Editor {
	using UnityEditor;
	using UnityEngine;

	[CustomPropertyDrawer(typeof(TickRate.Selection))]
	[FusionPropertyDrawerMeta(HasFoldout = false)]
	public class TickRateDrawer : PropertyDrawer {

		/// <summary>
		/// One preallocated array per length 1 to 4, looked up by length minus one; this means a
		/// client tick rate must have between one and four ratios.
		/// </summary>
		static readonly GUIContent[][] _reusableRatioGUIArrays = new[] { new GUIContent[1], new GUIContent[2], new GUIContent[3], new GUIContent[4] };
		static readonly int[][]        _reusableRatioIntArrays = new[] { new int[1],       new int[2],       new int[3],       new int[4] };

		/// <summary>
		/// A separate set for the server rows, so filling them does not overwrite the ratio arrays
		/// still used by later rows.
		/// </summary>
		static readonly GUIContent[][] _reusableServerGUIArrays = new[] { new GUIContent[1], new GUIContent[2], new GUIContent[3], new GUIContent[4] };
		static readonly int[][]        _reusableServerIntArrays = new[] { new int[1],       new int[2],       new int[3],       new int[4] };

		static readonly LazyGUIStyle _buttonStyle = LazyGUIStyle.Create(_ => new GUIStyle(EditorStyles.miniButton) { fontSize = 9, alignment = TextAnchor.MiddleCenter });

		private const int PAD = 0;

		private static GUIContent[] _clientRateOptions;
		private static int[]        _clientRateValues;
		/// <summary>
		/// Built together with ClientRateValues by ExtractClientRates on first access.
		/// </summary>
		private static GUIContent[] ClientRateOptions {
			get {
				if (_clientRateOptions != null) {
					return _clientRateOptions;
				}

				ExtractClientRates();

				return _clientRateOptions;
			}
		}

		private static int[] ClientRateValues {
			get {
				if (_clientRateValues != null) {
					return _clientRateValues;
				}

				ExtractClientRates();

				return _clientRateValues;
			}
		}

		public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
			// Four rows, each one standard line plus vertical spacing.
			return (base.GetPropertyHeight(property, label) + EditorGUIUtility.standardVerticalSpacing) * 4 + PAD;
		}

		/// <summary>
		/// Draws one labelled row and returns an entry of values. currentValue indexes the full
		/// list, while options and values begin at offset, so lookups subtract offset. Both rects
		/// move down one row for the next call.
		/// </summary>
		private int DrawPopup(ref Rect labelRect, ref Rect fieldRect,
			float rowHeight, GUIContent guiContent, int[] sliderValues, int[] values, GUIContent[] options, int currentValue, int offset = 0) {
			EditorGUI.LabelField(labelRect, guiContent);
			var prevIndentLevel = EditorGUI.indentLevel;
			EditorGUI.indentLevel = 0;

			int currentPopupValue;
			var  popupRect = fieldRect;
			// Fields wider than 120 pixels show the value in the right 64 pixels and put buttons
			// or a slider in the rest; narrower fields get a plain popup.
			if (fieldRect.width > 120) {
				var sliderRect = new Rect(fieldRect);
				sliderRect.xMax = fieldRect.xMax - 64;

				popupRect = new Rect(fieldRect);
				popupRect.xMin  = fieldRect.xMax - 64;
				// A list of up to four entries gives 3, which selects the four ratio buttons; only
				// longer lists, like the client rates, use a slider.
				var maxSlider = System.Math.Max(3, sliderValues.Length - 1);

				if (maxSlider == 3) {
					var baseRect = new Rect(sliderRect);
					var btnW     = sliderRect.width * 1 / 4f;
					// Each button is disabled when its index lies outside the shifted option list.
					// With offset 1 and three options, 1:1 is disabled because offset > 0, while
					// 1/2, 1/4 and 1/8 stay enabled.
					using (new EditorGUI.DisabledScope(options.Length + offset < 4)) {
						var btn = new Rect(baseRect);
						btn.width = btnW;
						if (GUI.Toggle(btn, currentValue == 3, new GUIContent("1/8"), _buttonStyle)) {
							currentValue = 3;
						}
					}

					using (new EditorGUI.DisabledScope(options.Length + offset < 3 || offset > 2)) {
						var btn = new Rect(baseRect);
						btn.width   = btnW;
						btn.x       = baseRect.x + btnW;
						if (GUI.Toggle(btn, currentValue == 2, new GUIContent("1/4"), _buttonStyle)) {
							currentValue = 2;
						}
					}

					using (new EditorGUI.DisabledScope(options.Length + offset < 2 || offset > 1)) {
						var btn = new Rect(baseRect);
						btn.width   = btnW;
						btn.x       = baseRect.x + btnW * 2;
						if (GUI.Toggle(btn, currentValue == 1, new GUIContent("1/2"), _buttonStyle)) {
							currentValue = 1;
						}
					}

					using (new EditorGUI.DisabledScope(options.Length + offset < 1 || offset > 0)) {
						var btn = new Rect(baseRect);
						btn.width   = btnW;
						btn.x       = baseRect.x + btnW * 3;
						if (GUI.Toggle(btn, currentValue == 0, new GUIContent("1:1"), _buttonStyle)) {
							currentValue = 0;
						}
					}

					// The chosen index, shifted by offset, picks both the shown label and the
					// returned value.
					EditorGUI.LabelField(popupRect, options[currentValue - offset], new GUIStyle(EditorStyles.label) { padding = new RectOffset(4, 0, 0, 0) });
					currentPopupValue = values[currentValue - offset];
				} else {
					// The slider runs from maxSlider on the left to 0 on the right, so higher
					// indices sit further left; the result is clamped into the shifted range
					// before the popup.
					currentValue = (int)GUI.HorizontalSlider(sliderRect, currentValue, maxSlider, 0);
					if (currentValue - offset < 0)
						currentValue = offset;
					else if (currentValue - offset >= values.Length)
						currentValue = values.Length - 1 + offset;
					currentPopupValue = values[EditorGUI.Popup(popupRect, GUIContent.none, currentValue - offset, options)];
				}
			} else {
				popupRect = fieldRect;
				int currentValueIndex = EditorGUI.Popup(popupRect, GUIContent.none, currentValue - offset, options);
				// Keeps any out-of-range index the popup returns inside values.
				currentValueIndex = System.Math.Clamp(currentValueIndex, 0, values.Length - 1);
				currentPopupValue = values[currentValueIndex];
			}

			EditorGUI.indentLevel    =  prevIndentLevel;
			labelRect.y              += rowHeight + EditorGUIUtility.standardVerticalSpacing;
			fieldRect.y              += rowHeight + EditorGUIUtility.standardVerticalSpacing;
			return currentPopupValue;
		}

		public override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
			using (var scope = new FusionEditorGUI.PropertyScope(position, label, property)) {
				var rowHeight = base.GetPropertyHeight(property, label);

				position.xMin += PAD;
				position.xMax -= PAD;

				position.yMin += PAD;
				position.yMax -= PAD;

				var clientRateProperty = property.FindPropertyRelativeOrThrow("Client");
				var serverIndex = property.FindPropertyRelativeOrThrow("ServerIndex");
				var clientSendIndex = property.FindPropertyRelativeOrThrow("ClientSendIndex");
				var serverSendIndex = property.FindPropertyRelativeOrThrow("ServerSendIndex");

				TickRate.Selection value = GetSelectionValue(property);
				var oldValue = value;
				// An invalid stored client rate falls back to the default's client rate when
				// building the ratio lists.
				var clientTickRate = TickRate.Get(TickRate.IsValid(value.Client) ? value.Client : TickRate.Default.Client);

				var clientRateChoiceIndex = GetIndexForClientRate(clientTickRate.Client);

				var rowRect = new Rect(position) {
					height = base.GetPropertyHeight(property, label)
				};
				var labelWidth = EditorGUIUtility.labelWidth;
				var labelRect = new Rect(rowRect) {
					width = labelWidth
				};
				var popupRect = new Rect(rowRect) {
					xMin = rowRect.xMin + labelWidth
				};

				// Both value lists are the client rates, so this returns a rate rather than an
				// index. _clientRateValues is already filled here because GetIndexForClientRate
				// went through ClientRateValues.
				value.Client = DrawPopup(ref labelRect, ref popupRect, rowHeight, new GUIContent("Client Tick Rate"), _clientRateValues, _clientRateValues, ClientRateOptions, clientRateChoiceIndex, 0);
				value = clientTickRate.ClampSelection(value);

				// Labels are the client rate set's tick rates and values are plain indices; Count
				// 3 gives values {0, 1, 2}. Since these lists hold at most four entries, the next
				// three rows always use buttons on wide fields.
				var reusableRatioGUIContents = _reusableRatioGUIArrays[clientTickRate.Count - 1];
				var reusableRatioIntValues = _reusableRatioIntArrays[clientTickRate.Count - 1];
				for (int i = 0; i < clientTickRate.Count; ++i) {
					reusableRatioGUIContents[i] = new GUIContent(clientTickRate.GetTickRate(i).ToString());
					reusableRatioIntValues[i]   = i;
				}

				value.ClientSendIndex = DrawPopup(ref labelRect, ref popupRect, rowHeight, new GUIContent("Client Send Rate"), reusableRatioIntValues, reusableRatioIntValues, reusableRatioGUIContents, value.ClientSendIndex, 0);

				// The server tick row gets one option, the first ratio, with value 0; the other
				// buttons are disabled because only one option exists.
				var serverOptions = _reusableServerGUIArrays[0];
				var serverValues  = _reusableServerIntArrays[0];

				serverOptions[0] = reusableRatioGUIContents[0];
				serverValues[0]  = 0;

				value.ServerIndex = DrawPopup(ref labelRect, ref popupRect, rowHeight, new GUIContent("Server Tick Rate"), reusableRatioIntValues, serverValues, serverOptions, value.ServerIndex, 0);
				value             = clientTickRate.ClampSelection(value);

				// Server send choices start at the server tick index. With four ratios and
				// ServerIndex 1, indices 1 to 3 are offered with offset 1.
				var offset = value.ServerIndex;
				var length = reusableRatioGUIContents.Length - offset;

				var serverSendOptions = _reusableServerGUIArrays[length - 1];
				var serverSendValues  = _reusableServerIntArrays[length - 1];

				for (int i = 0; i < length; ++i) {
					serverSendOptions[i] = reusableRatioGUIContents[i + offset];
					serverSendValues[i]  = reusableRatioIntValues[i + offset];
				}

				value.ServerSendIndex = DrawPopup(ref labelRect, ref popupRect, rowHeight, new GUIContent("Server Send Rate"), reusableRatioIntValues, serverSendValues, serverSendOptions, value.ServerSendIndex, offset);

				// Writes back only when something changed, after one more clamp, so a plain redraw
				// does not modify the object.
				if (!oldValue.Equals(value)) {
					value                 = clientTickRate.ClampSelection(value);
					clientRateProperty.intValue = value.Client;
					clientSendIndex.intValue = value.ClientSendIndex;
					serverIndex.intValue  = value.ServerIndex;
					serverSendIndex.intValue  = value.ServerSendIndex;
					property.serializedObject.ApplyModifiedProperties();
				}
			}
		}

		/// <summary>
		/// Searches the cached client rates from the end; returns -1 when the rate is not present.
		/// </summary>
		private int GetIndexForClientRate(int clientRate) {
			for (int i = ClientRateValues.Length - 1; i >= 0; --i) {
				if (_clientRateValues[i] == clientRate) {
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Fills the lists in reverse order of TickRate.Available, so the last available rate
		/// becomes index 0.
		/// </summary>
		private static void ExtractClientRates() {
			int count = TickRate.Available.Count;

			_clientRateOptions = new GUIContent[count];
			_clientRateValues  = new int[count];

			for (int i = 0, j = count - 1; i < count; ++i, --j) {
				_clientRateOptions[i] = new GUIContent(TickRate.Available[j].Client.ToString());
				_clientRateValues[i]  = TickRate.Available[j].Client;
			}
		}

		/// <summary>
		/// Walks the property path one field at a time from the target object; for example
		/// "config.rate" reads config, then rate. A step that matches no field yields
		/// TickRate.Default, and later steps continue from that value.
		/// </summary>
		private static TickRate.Selection GetSelectionValue(SerializedProperty property) {
			object value = property.serializedObject.targetObject;

			var elements = property.propertyPath.Split('.');
			foreach (var element in elements) {
				value = GetValueFromFieldName(element, value);
			}

			return (TickRate.Selection)value;
		}

		/// <summary>
		/// GetField with these flags finds public and non-public fields on the object's own type,
		/// but not private fields declared on its base types.
		/// </summary>
		private static object GetValueFromFieldName(string name, object obj, System.Reflection.BindingFlags bindings = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) {
			var fieldInfo = obj.GetType().GetField(name, bindings);
			if (fieldInfo != null) {
				return fieldInfo.GetValue(obj);
			}

			return TickRate.Default;
		}
	}
}
