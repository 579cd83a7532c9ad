// Stand-in for Unity's legacy Animation component (engine stand-in): holds its clips by name and its default clip,
// and remembers which clip it was told to play and when; the clips have no curves, so nothing moves.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        AnimationClip defaultClip;
        // Replaced, never changed in place, so a clone that copied the reference cannot see later additions.
        AnimationState[] states = new AnimationState[0];
        internal AnimationClip playingClip;
        internal float playStartTime;

        // The default clip, the one Play() plays.
        public AnimationClip clip
        {
            get { return defaultClip; }
            set { defaultClip = value; }
        }

        // The state of the clip added under that name, or null.
        public AnimationState this[string name]
        {
            get
            {
                foreach (var state in states)
                {
                    if (state.name == name)
                        return state;
                }
                return null;
            }
        }

        public AnimationClip GetClip(string name)
        {
            var state = this[name];
            return state != null ? state.clip : null;
        }

        // Adds `clip` under `newName`; a clip of another name is copied under the new one, as Unity does.
        public void AddClip(AnimationClip clip, string newName)
        {
            if (ReferenceEquals(clip, null))
                throw new System.ArgumentNullException("clip");
            var added = clip;
            if (clip.name != newName)
            {
                added = new AnimationClip();
                added.name = newName;
            }
            var grown = new AnimationState[states.Length + 1];
            int count = 0;
            foreach (var state in states)
            {
                if (state.name != newName)
                    grown[count++] = state;
            }
            grown[count++] = new AnimationState(newName, added);
            System.Array.Resize(ref grown, count);
            states = grown;
        }

        // Plays the default clip from its start; false when there is none.
        public bool Play()
        {
            if (defaultClip == null)
                return false;
            playingClip = defaultClip;
            playStartTime = Time.time;
            return true;
        }

        public void Stop()
        {
            playingClip = null;
        }
    }
}
