// Stand-in for UnityEngine.Texture, the base of render textures (and of Texture2D): its size only.
namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
}
