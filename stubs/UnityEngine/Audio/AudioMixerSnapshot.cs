// Stand-in for Unity's AudioMixerSnapshot (engine stand-in): a stored state of a mixer; TransitionTo makes its mixer
// move to it, and the mixer and snapshot remember when and over how long.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        internal AudioMixer mixer;
        internal float transitionStart = -1f;
        internal float transitionDuration;

        internal AudioMixerSnapshot(AudioMixer mixer)
        {
            this.mixer = mixer;
        }

        public void TransitionTo(float timeToReach)
        {
            transitionStart = Time.time;
            transitionDuration = timeToReach;
            // Switches at once here, while Unity blends over timeToReach.
            mixer.currentSnapshot = this;
        }
    }
}
