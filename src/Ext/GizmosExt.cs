using System;
using UnityEngine;

namespace Ext
{
    public static class GizmosExt
    {
        // Sets Gizmos.matrix for the `using` block and puts the old one back on Dispose.
        public class GizmosMatrix : IDisposable
        {
            readonly Matrix4x4 previous;

            public GizmosMatrix(Matrix4x4 matrix)
            {
                previous = Gizmos.matrix;
                Gizmos.matrix = matrix;
            }

            public void Dispose()
            {
                Gizmos.matrix = previous;
            }
        }
    }
}
