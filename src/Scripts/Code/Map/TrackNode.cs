using UnityEngine;

public partial class Track
{
    public partial struct Node
    {
        // The point and the heading at distance dst along this node's segment or arc.
        public void GetPosDirAt(float dst, out Vector2 pos, out Vector2 dir)
        {
            pos = GetAt(dst);
            dir = DirectionAt(dst);
        }
    }
}
