// Stand-in for Unity's AnimationClip (engine stand-in): a named animation with no curves; playing it moves nothing.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }
}
