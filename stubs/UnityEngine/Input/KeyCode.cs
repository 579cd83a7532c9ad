// Stand-in for Unity's KeyCode (engine stand-in): the keys the game reads; Escape is the phone's back button.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        LeftShift = 304
    }
}
