// Stand-in for Unity's Texture2D (engine stand-in): an image of a size, with no pixels; sprites are cut from it.
namespace UnityEngine
{
    public class Texture2D : Object
    {
        int widthValue;
        int heightValue;

        public Texture2D(int width, int height)
        {
            widthValue = width;
            heightValue = height;
        }

        public int width
        {
            get { return widthValue; }
        }

        public int height
        {
            get { return heightValue; }
        }
    }
}
