// Stand-in for Unity's MeshFilter (engine stand-in): holds the mesh its MeshRenderer would draw.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        Mesh meshValue;

        public Mesh sharedMesh
        {
            get { return meshValue; }
            set { meshValue = value; }
        }
    }
}
