/*
 * Holds one UnitySurrogateBase in a serialize-reference field of a ScriptableObject, with
 * unserialized slots for its SerializedProperty and Type.
 */
using Fusion.Internal;
using System;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Fusion.Editor {
	internal class FusionUnitySurrogateBaseWrapper : ScriptableObject {
		[SerializeReference]
		public UnitySurrogateBase Surrogate;

		[NonSerialized]
		public SerializedProperty SurrogateProperty;
		[NonSerialized]
		public Type SurrogateType;
	}
}
