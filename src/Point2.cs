/*
 * Serializable value pair of integer coordinates X and Y, both set by its constructor.
 */
using System;

[Serializable]
public struct Point2
{
    public int X;
    public int Y;

    public Point2(int x, int y)
    {
        X = x;
        Y = y;
    }
}
