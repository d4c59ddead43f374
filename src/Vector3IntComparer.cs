/*
 * Equality comparer for Vector3Int keys, built on the struct's own == and GetHashCode.
 */
using System.Collections.Generic;
using UnityEngine;

public class Vector3IntComparer : IEqualityComparer<Vector3Int>
{
    public bool Equals(Vector3Int a, Vector3Int b)
    {
        return a == b;
    }

    public int GetHashCode(Vector3Int v)
    {
        return v.GetHashCode();
    }
}
