// Stand-in for Unity's Shader (engine stand-in): a named shader that materials refer to; it compiles and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        Shader()
        {
        }

        // The shader of that name, the same object for the same name, as Unity's loaded shaders are.
        public static Shader Find(string name)
        {
            Shader shader;
            if (!byName.TryGetValue(name, out shader))
            {
                shader = new Shader();
                shader.name = name;
                byName[name] = shader;
            }
            return shader;
        }
    }
}
