// Stand-in for Unity's Material (engine stand-in): a shader with named property values and keywords, held and
// never drawn with.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Shader shaderValue;
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        List<string> keywords = new List<string>();
        // The renderer this material was copied for by Renderer.material, if any.
        Renderer instanceOwner;

        public Material(Shader shader)
        {
            shaderValue = shader;
            // The main colour of a new material is an untinted white.
            colors["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            if (ReferenceEquals(source, null))
                throw new System.ArgumentNullException("source");
            name = source.name;
            shaderValue = source.shaderValue;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            keywords = new List<string>(source.keywords);
        }

        public Shader shader
        {
            get { return shaderValue; }
            set { shaderValue = value; }
        }

        // The main colour, the property "_Color".
        public Color color
        {
            get { return GetColorValue("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void EnableKeyword(string keyword)
        {
            if (!keywords.Contains(keyword))
                keywords.Add(keyword);
        }

        Color GetColorValue(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : Color.clear;
        }

        internal bool IsInstanceOf(Renderer renderer)
        {
            return ReferenceEquals(instanceOwner, renderer);
        }

        // A renderer's own copy of `source` (a blank material when there is none), named as Unity names it.
        internal static Material CreateInstance(Material source, Renderer owner)
        {
            Material copy = source != null ? new Material(source) : new Material((Shader)null) { name = "Default-Material" };
            copy.name = copy.name + " (Instance)";
            copy.instanceOwner = owner;
            return copy;
        }
    }
}
