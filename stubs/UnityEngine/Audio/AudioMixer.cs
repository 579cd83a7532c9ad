// Stand-in for Unity's AudioMixer (engine stand-in): holds the values of its exposed parameters and its snapshots,
// and remembers which snapshot it is moving to; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> exposed = new Dictionary<string, float>();
        List<AudioMixerSnapshot> snapshots = new List<AudioMixerSnapshot>();
        internal AudioMixerSnapshot currentSnapshot;

        // What the mixer asset would hold: its snapshots by name (the first is where it starts) and the names of its
        // exposed parameters, which start at 0 (for a volume: 0 dB, full level).
        public AudioMixer(string[] snapshotNames, string[] exposedParameters)
        {
            foreach (var snapshotName in snapshotNames)
            {
                var snapshot = new AudioMixerSnapshot(this);
                snapshot.name = snapshotName;
                snapshots.Add(snapshot);
            }
            foreach (var parameter in exposedParameters)
                exposed[parameter] = 0f;
            currentSnapshot = snapshots.Count > 0 ? snapshots[0] : null;
        }

        // False, and `value` 0, for a name that is not an exposed parameter.
        public bool GetFloat(string name, out float value)
        {
            return exposed.TryGetValue(name, out value);
        }

        // False, with no change, for a name that is not an exposed parameter.
        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name))
                return false;
            exposed[name] = value;
            return true;
        }

        // The snapshot of that name, or null.
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            foreach (var snapshot in snapshots)
            {
                if (snapshot.name == name)
                    return snapshot;
            }
            return null;
        }
    }
}
