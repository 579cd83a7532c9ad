// Stand-in for Unity's AudioSource (engine stand-in): a sound player that holds its pitch; there is no sound device,
// so playing makes no sound.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        float pitchValue = 1f;

        public float pitch
        {
            get { return pitchValue; }
            set { pitchValue = value; }
        }

        public void Play()
        {
        }
    }
}
