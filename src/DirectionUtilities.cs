/*
 * Bit-flag helpers for the Directions enum that work within the low four bits. They cover
 * opposite, rotation and complement by shifts, containment tests, and conversion between flags and
 * vectors. The arithmetic treats bits 1, 2, 4 and 8 as a cycle: a shift of one is a quarter turn
 * and a shift of two a half turn.
 */
using UnityEngine;
using GARNOVO;
using System.Collections.Generic;

public static class DirectionUtilities
{
    public const Directions AllDirections = Directions.Left | Directions.Up | Directions.Right | Directions.Down;

    public struct DirectionsComparer : IEqualityComparer<Directions>
    {
        public static readonly DirectionsComparer Default = new DirectionsComparer();

        public bool Equals(Directions a, Directions b)
        {
            return a == b;
        }

        public int GetHashCode(Directions a)
        {
            return (int)a;
        }
    }

    public static Directions GetOpposite(this Directions direction)
    {
        int value = (int)direction;
        // Swaps bits two apart: 1 becomes 4 and 8 becomes 2; combined flags map bit by bit.
        int oppositeValue = ((value << 2) | (value >> 2)) & 15;
        return (Directions)oppositeValue;
    }

    public static Directions Flip(Directions direction)
    {
        int value = (int)direction;
        int flippedValue = ((value << 2) | (value >> 2)) & 15;
        return (Directions)flippedValue;
    }

    public static Directions GetComplementary(this Directions direction)
    {
        return (Directions)~((int)direction);
    }

    public static bool IsHorizontal(Directions direction)
    {
        return (direction == Directions.Left || direction == Directions.Right);
    }

    public static Directions Rotate90CW(Directions direction)
    {
        int value = (int)direction;
        // Rotates the four bits left by one: 1 becomes 2 and 8 wraps to 1.
        int rotated = ((value << 1) | (value >> 3)) & 15;
        return (Directions)rotated;
    }

    public static Directions Rotate90CCW(Directions direction)
    {
        int value = (int)direction;
        // Rotates the four bits right by one: 1 wraps to 8 and 2 becomes 1.
        int rotated = ((value << 3) | (value >> 1)) & 15;
        return (Directions)rotated;
    }

    public static Vector3 DirectionToVector(this Directions direction)
    {
        int value = (int)direction;
        // Bit 4 gives x +1, bit 1 x −1, bit 2 z +1 and bit 8 z −1; opposite bits cancel to 0.
        return new Vector3(((value & 4) >> 2) - (value & 1), 0, ((value & 2) >> 1) - ((value & 8) >> 3));
    }

    public static Vector2 DirectionToVector2(Directions direction)
    {
        int value = (int)direction;
        return new Vector2(((value & 4) >> 2) - (value & 1), ((value & 2) >> 1) - ((value & 8) >> 3));
    }

    public static Directions VectorToDirection(this Vector3 vector, float threshold = float.Epsilon)
    {
        // With the default threshold, the square underflows to 0, so only a zero vector returns
        // None here.
        if (vector.sqrMagnitude <= threshold * threshold)
        {
            return Directions.None;
        }

        Directions direction = Directions.None;
        
        // Reads x and y only; (0.5, −2, 0) with threshold 0.1 gives Right | Down.
        if (Mathf.Abs(vector.x) > threshold)
        {
            if (vector.x < 0)
            {
                direction |= Directions.Left;
            }
            else
            {
                direction |= Directions.Right;
            }
        }
        
        if (Mathf.Abs(vector.y) > threshold)
        {
            if (vector.y < 0)
            {
                direction |= Directions.Down;
            }
            else
            {
                direction |= Directions.Up;
            }
        }
        
        return direction;
    }

    public static Directions VectorToDirectionStrict(Vector3 vector, float threshold = 0)
    {
        if (vector.sqrMagnitude < threshold * threshold)
        {
            return Directions.None;
        }

        // Keeps only the larger component, so at most one flag results; on a tie x is zeroed.
        if (Mathf.Abs(vector.x) > Mathf.Abs(vector.y))
        {
            vector.y = 0;
        }
        else
        {
            vector.x = 0;
        }

        return VectorToDirection(vector, threshold);
    }

    public static bool AreEqual(this Directions a, Directions b)
    {
        return a == b;
    }

    public static bool Contains(this Directions a, Directions b)
    {
        return (a & b) == b;
    }

    public static bool ContainsAny(Directions a, Directions b)
    {
        // An empty b counts as contained; otherwise one shared bit is enough.
        return AreEqual(b, Directions.None) || (a & b) != 0;
    }
}
