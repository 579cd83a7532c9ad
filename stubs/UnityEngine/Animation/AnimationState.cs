// Stand-in for Unity's AnimationState (engine stand-in): one clip of a legacy Animation under the name it was added as.
namespace UnityEngine
{
    public class AnimationState
    {
        string stateName;
        AnimationClip clipValue;

        internal AnimationState(string name, AnimationClip clip)
        {
            stateName = name;
            clipValue = clip;
        }

        internal string name
        {
            get { return stateName; }
        }

        public AnimationClip clip
        {
            get { return clipValue; }
        }
    }
}
