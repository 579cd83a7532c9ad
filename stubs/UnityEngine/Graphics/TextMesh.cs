// Stand-in for Unity's TextMesh (engine stand-in): the text and colour of 3D text, held for its MeshRenderer; drawn by nothing.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        string textValue = "";
        Color colorValue = Color.white;

        public string text
        {
            get { return textValue; }
            set { textValue = value; }
        }

        public Color color
        {
            get { return colorValue; }
            set { colorValue = value; }
        }
    }
}
