/*
 * Draws a custom Unity inspector for NetworkObject components, and can edit several selected
 * objects at once. For a single prefab root it shows either a reimport warning or a spawnable
 * toggle with the prefab's source description. For a single scene object that has not been baked,
 * it shows a warning. In play mode it adds a runtime info foldout. Advanced settings follow, then
 * read-only baked data, then authority and despawn controls while a runner is running. Changes to
 * flags reach the component in two ways: through the serialized Flags integer followed by
 * ApplyModifiedProperties, or by writing obj.Flags directly and marking the target dirty. The
 * static reflection handles act as keys for help prefixes.
 */
namespace Fusion.Editor {

  using UnityEditor;
  using UnityEngine;
  using System;
  using System.Runtime.InteropServices;
  using System.Reflection;
  using System.Collections.Generic;
  using UnityEditor.SceneManagement;
  using System.Linq;
  using System.Diagnostics;
  using Debug = UnityEngine.Debug;

  [CustomEditor(typeof(NetworkObject), true)]
  [InitializeOnLoad]
  [CanEditMultipleObjects]
  public class NetworkObjectEditor : BehaviourEditor {
    /// <summary>
    /// Reflection handles are resolved once, in static initializers, when the class loads. Every
    /// label below passes them to LayoutHelpPrefix, and several labels also use their Name as the
    /// visible text.
    /// </summary>
    private static PropertyInfo _isSpawnable = ReflectionUtils.GetPropertyOrThrow(typeof(NetworkObject), "IsSpawnable", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    private static PropertyInfo _objInterest = ReflectionUtils.GetPropertyOrThrow(typeof(NetworkObject), "ObjectInterest", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    /// <summary>
    /// Maps each flag value to the enum field of the same name. MakeControls fills it lazily.
    /// Because it is static, all editor instances share it.
    /// </summary>
    private static Dictionary<NetworkObjectFlags, FieldInfo> _networkObjectFlagsFieldInfo = new Dictionary<NetworkObjectFlags, FieldInfo>();

    private static FieldInfo _networkTypeId     = ReflectionUtils.GetFieldOrThrow(typeof(NetworkObject), nameof(NetworkObject.NetworkTypeId), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    private static PropertyInfo _networkId      = ReflectionUtils.GetPropertyOrThrow<NetworkId>(typeof(NetworkObject), nameof(NetworkObject.Id), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    private static FieldInfo _nestingRoot       = ReflectionUtils.GetFieldOrThrow(typeof(NetworkObjectHeader), nameof(NetworkObjectHeader.NestingRoot), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    private static FieldInfo _nestingKey        = ReflectionUtils.GetFieldOrThrow(typeof(NetworkObjectHeader), nameof(NetworkObjectHeader.NestingKey), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    private static PropertyInfo _InputAuthority = ReflectionUtils.GetPropertyOrThrow(typeof(NetworkObject), nameof(NetworkObject.InputAuthority), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    private static PropertyInfo _StateAuthority = ReflectionUtils.GetPropertyOrThrow(typeof(NetworkObject), nameof(NetworkObject.StateAuthority), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    private static PropertyInfo _HasInputAuthority = ReflectionUtils.GetPropertyOrThrow(typeof(NetworkObject), nameof(NetworkObject.HasInputAuthority), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    private static PropertyInfo _HasStateAuthority = ReflectionUtils.GetPropertyOrThrow(typeof(NetworkObject), nameof(NetworkObject.HasStateAuthority), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

    private bool _runtimeInfoFoldout;
    private SerializedProperty _enableInterpolationSerializedProp;

    protected override void OnEnable() {
      base.OnEnable();
      // OnInspectorGUI draws this cached property without looking it up again, so OnEnable must
      // run before the first draw.
      _enableInterpolationSerializedProp = serializedObject.FindPropertyOrThrow(nameof(NetworkObject.EnableInterpolation));
    }

    /// <summary>
    /// Returns the Description of the global prefab source found for this GUID. If no source is
    /// found it returns the literal text "Null", so the label is never empty.
    /// </summary>
    static string GetLoadInfoString(NetworkObjectGuid guid) {
      if (NetworkProjectConfigUtilities.TryGetGlobalPrefabSource<INetworkPrefabSource>(guid, out var source)) {
        return source.Description;
      }
      return "Null";
    }

    #region Inspector GUI

    private static readonly GUIContent _guiContentEmpty = new GUIContent("");
    private static readonly GUIContent _guiContentNone = new GUIContent("None");
    private static readonly GUIContent _guiContentInputAuthority = new GUIContent("Input Authority");

    /// <summary>
    /// Sections are drawn top to bottom in a fixed order. The prefab and runtime sections appear
    /// only when exactly one object is selected.
    /// </summary>
    public override void OnInspectorGUI() {
      FusionEditorGUI.InjectScriptHeaderDrawer(serializedObject);

      FusionEditorGUI.ScriptPropertyField(serializedObject);

      SerializedProperty flags = serializedObject.FindPropertyOrThrow(nameof(NetworkObject.Flags));

      var obj = (NetworkObject)target;

      // prefab non-runtime
      if (targets.Length == 1) {
        // True for the prefab asset itself, or for the root of the prefab currently open in prefab
        // editing mode.
        if (AssetDatabase.IsMainAsset(obj.gameObject) || PrefabStageUtility.GetPrefabStage(obj.gameObject)?.prefabContentsRoot == obj.gameObject) {
          Debug.Assert(!AssetDatabaseUtils.IsSceneObject(obj.gameObject));

          // A Flags value whose version part is None has not been processed yet. In that case only
          // a reimport button is offered instead of the settings.
          if (obj.Flags.GetVersion() == NetworkObjectFlags.None) {
            using (new FusionEditorGUI.WarningScope("Prefab needs to be re-imported.")) {
              if (GUILayout.Button("Reimport")) {
                // Uses the open prefab stage's asset path when there is one, and falls back to the
                // asset database path otherwise.
                var path = PrefabStageUtility.GetPrefabStage(obj.gameObject)?.assetPath ?? AssetDatabase.GetAssetPath(obj.gameObject);
                Debug.Assert(!string.IsNullOrEmpty(path));
                AssetDatabase.ImportAsset(path);
              }
            }
          } else {

            EditorGUILayout.Space();
            EditorGUILayout.LabelField("Prefab Settings", EditorStyles.boldLabel);

            EditorGUI.BeginChangeCheck();

            // Spawnable

            var isSpawnable = EditorGUI.Toggle(
               FusionEditorGUI.LayoutHelpPrefix(this, _isSpawnable, true),
              "Is Spawnable",
              !obj.Flags.IsIgnored());

            // The ignored bit is the inverse of the toggle. The new value is written through the
            // serialized Flags property as an Int32 and then applied.
            if (EditorGUI.EndChangeCheck()) {
              var newValue = obj.Flags.SetIgnored(!isSpawnable);
              serializedObject.FindProperty(nameof(NetworkObject.Flags)).intValue = (Int32)newValue;
              serializedObject.ApplyModifiedProperties();
            }

            // Stays "---" when the prefab is not spawnable or has no asset path.
            string infoStr = "---";
            if (isSpawnable) {
              var path = PrefabStageUtility.GetPrefabStage(obj.gameObject)?.assetPath ?? AssetDatabase.GetAssetPath(obj.gameObject);
              if (!string.IsNullOrEmpty(path)) {
                // The asset GUID string from the database is parsed into a NetworkObjectGuid
                // before the prefab source lookup.
                infoStr = GetLoadInfoString(NetworkObjectGuid.Parse(AssetDatabase.AssetPathToGUID(path)));
              }
            }
            using (new EditorGUILayout.HorizontalScope()) {
              EditorGUILayout.PrefixLabel("Prefab Source");
              EditorGUILayout.SelectableLabel(infoStr, EditorStyles.label, GUILayout.Height(EditorGUIUtility.singleLineHeight));
            }
          }

        } else if (AssetDatabaseUtils.IsSceneObject(obj.gameObject) && obj.Flags.GetVersion() == NetworkObjectFlags.None && !EditorApplication.isPlaying) {
          using (new FusionEditorGUI.WarningScope("This object hasn't been baked yet. Save the scene or enter playmode.")) {
          }
        }
      }


      // runtime foldout


      if (EditorApplication.isPlaying && targets.Length == 1) {
        EditorGUILayout.Space();
        // Stores the foldout state in the isExpanded flag of the Flags serialized property instead
        // of in a field of this editor.
        flags.isExpanded = EditorGUILayout.Foldout(flags.isExpanded, "Runtime Info");
        if (flags.isExpanded) {
          using (new FusionEditorGUI.BoxScope(indent: 1)) {
            EditorGUI.LabelField(FusionEditorGUI.LayoutHelpPrefix(this, _networkTypeId, true), _networkTypeId.Name, obj.NetworkTypeId.ToString());

            EditorGUILayout.Toggle("Is Valid", obj.IsValid);

            // For an invalid object only the type id and the validity toggle are shown, because
            // the fields below read runtime state.
            if (obj.IsValid) {
              EditorGUI.LabelField(FusionEditorGUI.LayoutHelpPrefix(this, _networkId, true), _networkId.Name, obj.Id.ToString());
              EditorGUILayout.IntField("Word Count", NetworkObject.GetWordCount(obj));
              var hasMeta = obj.Meta != null;
              // Meta may be null, and then the nesting root and key fall back to "---".
              EditorGUI.LabelField(FusionEditorGUI.LayoutHelpPrefix(this, _nestingRoot, true), _nestingRoot.Name, hasMeta ? obj.Meta.NestingRoot.ToString() : "---");
              EditorGUI.LabelField(FusionEditorGUI.LayoutHelpPrefix(this, _nestingKey, true), _nestingKey.Name, hasMeta ? obj.Meta.NestingKey.ToString() : "---");

              EditorGUI.LabelField(FusionEditorGUI.LayoutHelpPrefix(this, _InputAuthority, true), _InputAuthority.Name, obj.InputAuthority.ToString());
              EditorGUI.LabelField(FusionEditorGUI.LayoutHelpPrefix(this, _StateAuthority, true), _StateAuthority.Name, obj.StateAuthority.ToString());

              EditorGUI.Toggle(FusionEditorGUI.LayoutHelpPrefix(this, _HasInputAuthority, true), _InputAuthority.Name, obj.HasInputAuthority);
              EditorGUI.Toggle(FusionEditorGUI.LayoutHelpPrefix(this, _HasStateAuthority, true), _StateAuthority.Name, obj.HasStateAuthority);

              EditorGUILayout.Toggle("Is Simulated", obj.IsInSimulation);
              // True only when the runner's player object for the local player is this exact
              // instance.
              EditorGUILayout.Toggle("Is Local PlayerObject", ReferenceEquals(obj.Runner.GetPlayerObject(obj.Runner.LocalPlayer), obj));
              EditorGUILayout.Toggle("Has Main TRSP", obj.Meta?.HasMainTRSP ?? false);
              EditorGUILayout.LabelField("Runtime Flags", obj.RuntimeFlags.ToString());
              EditorGUILayout.LabelField("Header Flags", obj.Meta?.Flags.ToString());

              // The last received tick is shown only on clients.
              if (obj.Runner.IsClient) {
                EditorGUILayout.IntField("Last Received Tick", (int)obj.LastReceiveTick);
              }
            }
          }
        }
      }

      // This outer change check wraps the Enable Interpolation field. The inner interest-mode
      // check at its own level applies its own change independently.
      EditorGUI.BeginChangeCheck();

      {
        var _config = NetworkProjectConfig.Global;
        var isRuntime = EditorApplication.isPlaying;
        // Every advanced setting is read-only during play mode.
        using (new EditorGUI.DisabledScope(isRuntime)) {
          EditorGUILayout.Space();
          EditorGUILayout.LabelField("Advanced Settings", EditorStyles.boldLabel);

          EditorGUILayout.PropertyField(_enableInterpolationSerializedProp, new GUIContent("Enable Interpolation"));
          EditorGUILayout.Space();
          EditorGUILayout.LabelField("Shared Mode Settings", EditorStyles.boldLabel);

          // Making an object a master client object disables the two toggles below and forces both
          // of them off.
          MakeControls(NetworkObjectFlags.MasterClientObject, "Is Master Client Object");

          EditorGUI.BeginDisabledGroup(obj.Flags.Has(NetworkObjectFlags.MasterClientObject));
          {
            if (obj.Flags.Has(NetworkObjectFlags.MasterClientObject)) {
              // Passing false for forceTo clears this bit even though the toggle cannot be
              // clicked.
              MakeControls(NetworkObjectFlags.AllowStateAuthorityOverride, "Allow State Authority Override", false);
            } else {
              MakeControls(NetworkObjectFlags.AllowStateAuthorityOverride, "Allow State Authority Override");
            }

            if (obj.Flags.Has(NetworkObjectFlags.MasterClientObject)) {
              MakeControls(NetworkObjectFlags.DestroyWhenStateAuthorityLeaves, "Destroy When State Authority Leaves", false);
            } else {
              MakeControls(NetworkObjectFlags.DestroyWhenStateAuthorityLeaves, "Destroy When State Authority Leaves");
            }
          }
          EditorGUI.EndDisabledGroup();

          EditorGUILayout.Space();
          EditorGUILayout.LabelField("Interest Management Settings", EditorStyles.boldLabel);

          EditorGUI.BeginChangeCheck();
          var modeMask = (NetworkObjectInterestModes)EditorGUI.EnumPopup(
            FusionEditorGUI.LayoutHelpPrefix(this, _objInterest, true),
            "Object Interest",
            obj.Flags.GetInterestMode());
          // The chosen interest mode is stored inside the Flags bits by SetInterestMode and
          // written back through the serialized property.
          if (EditorGUI.EndChangeCheck()) {
            var newValue = obj.Flags.SetInterestMode(modeMask);
            serializedObject.FindProperty(nameof(NetworkObject.Flags)).intValue = (Int32)newValue;
            serializedObject.ApplyModifiedProperties();
          }
        }
      }

      if (EditorGUI.EndChangeCheck()) {
        serializedObject.ApplyModifiedProperties();
      }

      EditorGUILayout.Space();

      // Draws a one-pixel gray line as a separator.
      EditorGUI.DrawRect(EditorGUILayout.GetControlRect(false, 1), Color.gray);
      EditorGUILayout.Space();

      EditorGUILayout.LabelField("Baked Data", EditorStyles.boldLabel);

      using (new FusionEditorGUI.BoxScope(indent: 1)) {
        using (new EditorGUI.DisabledScope(true)) {
          // Shows the mixed-value state when the selected objects differ, but the text itself
          // comes from the first target.
          using (new FusionEditorGUI.ShowMixedValueScope(flags.hasMultipleDifferentValues)) {
            FusionEditorGUI.LayoutSelectableLabel(EditorGUIUtility.TrTextContent("Flags"), obj.Flags.ToString());
            // The sort key is printed as eight hex digits, so 255 is shown as 000000FF.
            FusionEditorGUI.LayoutSelectableLabel(EditorGUIUtility.TrTextContent(nameof(NetworkObject.SortKey)), obj.SortKey.ToString("X8"));
          }

          using (new EditorGUI.IndentLevelScope()) {
            EditorGUILayout.PropertyField(serializedObject.FindPropertyOrThrow(nameof(NetworkObject.NestedObjects)));
            EditorGUILayout.PropertyField(serializedObject.FindPropertyOrThrow(nameof(NetworkObject.NetworkedBehaviours)));
          }
        }
      }

      // These controls change live network state, so they appear only while the object's runner is
      // running.
      if (obj.Runner && obj.Runner.IsRunning) {

        EditorGUILayout.Space();

        EditorGUI.DrawRect(EditorGUILayout.GetControlRect(false, 1), Color.gray);
        EditorGUILayout.Space();

        // The input authority popup can be used only on a peer that holds state authority over the
        // object.
        using (new EditorGUI.DisabledScope(!obj.HasStateAuthority)) {
          var (playerRefIds, options, currentOptionIX) = GetInputAuthorityPopupContent(obj);
          var newOptionIX = EditorGUILayout.Popup(_guiContentInputAuthority, currentOptionIX, options);

          // Each popup index maps to a player id. Index 0 maps to -1, index 1 (the blank entry)
          // maps to 0, and later indices map to active players. The id is converted with
          // PlayerRef.FromIndex.
          if (newOptionIX != currentOptionIX) {
            obj.AssignInputAuthority(PlayerRef.FromIndex(playerRefIds[newOptionIX]));
          }
        }

        // The && short-circuits, so the button is drawn only in Shared game mode.
        if (obj.Runner.GameMode == GameMode.Shared && GUILayout.Button("Request State Authority")) {
          obj.RequestStateAuthority();
        }

        if (GUILayout.Button("Despawn")) {
          obj.Runner.Despawn(obj);
        }
      }

      // This local function captures obj and this. It draws a toggle for one flag bit, writes the
      // result straight into obj.Flags, and calls SetDirty so the edit is saved.
      void MakeControls(NetworkObjectFlags flag, string name, bool? forceTo = null) {

        var isSet      = obj.Flags.Has(flag);

        // A flag's ToString gives its member name, which matches the static field that
        // LayoutHelpPrefix needs. The lookup is cached after the first time.
        if (!_networkObjectFlagsFieldInfo.TryGetValue(flag, out var info)) {
          info = ReflectionUtils.GetFieldOrThrow(typeof(NetworkObjectFlags), flag.ToString(),
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

          _networkObjectFlagsFieldInfo.Add(flag, info);
        }

        var newValue = UnityEditor.EditorGUI.Toggle(
          FusionEditorGUI.LayoutHelpPrefix(this, info, false),
          name,
          isSet
        );

        // A value is written when the user changes it, or when forceTo disagrees with the
        // displayed value. For example, with isSet true and forceTo false, the disabled toggle
        // returns true, so the condition holds, newValue becomes false and the bit is cleared.
        if (newValue != isSet || (forceTo != null && newValue != forceTo.Value)) {
          if (forceTo != null) {
            newValue = forceTo.Value;
          }

          if (newValue)
            obj.Flags |= flag;
          else
            obj.Flags &= ~(flag);

          EditorUtility.SetDirty(target);
        }
      }
    }

    /// <summary>
    /// Assigns the value only when it differs by the default equality comparer. It invokes setDirty
    /// with the host before the assignment and returns whether a change was made.
    /// </summary>
    static bool Set<T>(UnityEngine.Object host, ref T field, T value, Action<object> setDirty) {
      if (!EqualityComparer<T>.Default.Equals(field, value)) {
        setDirty?.Invoke(host);
        field = value;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Replaces the array with a new copy of the list when the field is null, has a different
    /// length, or differs in any element by the default comparer. The length test runs before
    /// SequenceEqual.
    /// </summary>
    static bool Set<T>(UnityEngine.Object host, ref T[] field, List<T> value, Action<object> setDirty) {
      var eq = EqualityComparer<T>.Default;
      if (field == null || field.Length != value.Count || !field.SequenceEqual(value, eq)) {
        setDirty?.Invoke(host);
        field = value.ToArray();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to this method and their interpolated arguments
    /// are removed unless FUSION_EDITOR_TRACE is defined.
    /// </summary>
    [Conditional("FUSION_EDITOR_TRACE")]
    static void Trace(string msg) => Debug.Log($"[Fusion/NetworkObjectEditor] {msg}");

    /// <summary>
    /// Throws ArgumentNullException when the prefab is null, including a destroyed Unity object.
    /// Throws ArgumentException when the asset database has no GUID for it, otherwise parses the
    /// GUID string.
    /// </summary>
    public static NetworkObjectGuid GetPrefabGuid(NetworkObject prefab) {
      if (prefab == null) {
        throw new ArgumentNullException(nameof(prefab));
      }
      if (AssetDatabase.TryGetGUIDAndLocalFileIdentifier(prefab, out var guid, out long _) == false) {
        throw new ArgumentException(string.Format("No guid for {0}", prefab), nameof(prefab));
      }
      return NetworkObjectGuid.Parse(guid);
    }

    /// <summary>
    /// Builds the popup as "None" (id -1), then a blank entry (id 0), then "Player N" for each
    /// active player. For example, with players 1, 2 and 3 the count is 5 and the options are None,
    /// blank, Player 1, Player 2, Player 3. If the input authority's PlayerId is 2, the selected
    /// index is 3. When no player matches, the index stays 0.
    /// </summary>
    private static (int[] playerRefIds, GUIContent[] options, int currentOptionIX) GetInputAuthorityPopupContent(NetworkObject obj) {
      // The two extra slots are for the None entry and the blank entry.
      var count = obj.Runner.ActivePlayers.Count() + 2;
      // The arrays are reallocated only when they are missing or too small. On reallocation the
      // two fixed leading entries are set again.
      if (_reusableContent == null || count > _reusableContent.Length) {
        _reusablePlayerIds = new int[count];
        _reusablePlayerIds[0] = -1;
        _reusablePlayerIds[1] = 0;
        _reusableContent = new GUIContent[count];
        _reusableContent[0] = _guiContentNone;
        _reusableContent[1] = _guiContentEmpty;
      }

      var currentOptionIX = 0;

      // Clears slots left over from an earlier, larger player list. The returned arrays can be
      // longer than count, and the extra entries show as blank.
      for (var i = 2; i < _reusableContent.Length; ++i) {
        _reusableContent[i] = _guiContentEmpty;
      }

      var index = 2;
      foreach (var ply in obj.Runner.ActivePlayers) {
        _reusablePlayerIds[index] = ply.PlayerId;
        _reusableContent[index] = new GUIContent($"Player {ply.PlayerId}");
        if (ply.PlayerId == obj.InputAuthority.PlayerId) {
          currentOptionIX = index;
        }
        ++index;
      }

      return (_reusablePlayerIds, _reusableContent, currentOptionIX);
    }
    
    /// <summary>
    /// These buffers are shared by every inspector and created lazily by
    /// GetInputAuthorityPopupContent, so a popup built later overwrites the contents of an earlier
    /// one.
    /// </summary>
    private static GUIContent[] _reusableContent;
    private static int[] _reusablePlayerIds;

    #endregion
  }
}
