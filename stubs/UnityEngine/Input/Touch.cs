// Stand-in for Unity's Touch and TouchPhase (engine stand-in): one finger on the screen in the current frame.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public TouchPhase phase { get; internal set; }

        // The screen reports no pressure, so a touch counts as full pressure (1 of 1).
        public float pressure
        {
            get { return 1f; }
        }

        public float maximumPossiblePressure
        {
            get { return 1f; }
        }
    }
}
