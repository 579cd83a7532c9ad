// Stand-in for Unity's TrailRenderer (engine stand-in): a renderer that would draw a trail behind its moving object;
// here it draws nothing and the game only moves its transform.
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
    }
}
