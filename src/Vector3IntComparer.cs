using System.Collections.Generic;
using UnityEngine;

public class Vector3IntComparer : IEqualityComparer<Vector3Int>
{
    public bool Equals(Vector3Int a, Vector3Int b)
    {
        return a.x == b.x && a.y == b.y && a.z == b.z;
    }

    public int GetHashCode(Vector3Int v)
    {
        return (v.x * 73856093) ^ (v.y * 19349663) ^ (v.z * 83492791);
    }
}
