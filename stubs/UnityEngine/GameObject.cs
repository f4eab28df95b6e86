// Stand-in for UnityEngine.GameObject.
namespace UnityEngine
{
    public class GameObject : Object
    {
        public GameObject() { }
        public GameObject(string name) { this.name = name; }
    }
}
