// Stand-in for UnityEngine.Animator: records the parameters scripts set and the triggers they fire (no
// animation is played). Parameters exist when a controller declares them (AddParameter) or once set.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    [System.Serializable]
    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    public class Animator : Behaviour
    {
        private readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }

        /// <summary>Every trigger fired, in order (by name hash).</summary>
        public List<int> FiredTriggers { get; } = new List<int>();

        public AnimatorControllerParameter[] parameters => m_Parameters.ToArray();

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return h; }
        }

        /// <summary>Declares a parameter, as the controller asset would.</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            if (m_Parameters.All(p => p.name != name)) m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        /// <summary>Damped set: moves toward the value as Unity's damping does over deltaTime.</summary>
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            float cur = GetFloat(id);
            m_Floats[id] = dampTime <= 0f ? value : cur + (value - cur) * Mathf.Clamp01(deltaTime / dampTime);
        }
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float v) ? v : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetBool(int id, bool value) => m_Bools[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetTrigger(int id) => FiredTriggers.Add(id);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
    }
}
