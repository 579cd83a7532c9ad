// Stand-in for Unity's Animator (engine stand-in): holds the triggers set on it; there is no state machine to consume
// them, so a trigger stays set until ResetTrigger.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        List<string> triggers = new List<string>();

        public void SetTrigger(string name)
        {
            if (!triggers.Contains(name))
                triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            triggers.Remove(name);
        }
    }
}
