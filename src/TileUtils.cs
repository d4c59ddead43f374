using UnityEngine;

public static class TileUtils
{
    public const float TILE_DIM = 1f;

    // The grid is flat: height is left out, so a drowned mover sunk below the surface stays on its water tile.
    public static Vector3Int getTilePositionFromWorld(Vector3 pos)
    {
        return new Vector3Int(Mathf.RoundToInt(pos.x / TILE_DIM), 0, Mathf.RoundToInt(pos.z / TILE_DIM));
    }

    public static Vector3 getWorldPosFromTile(Vector3Int tile)
    {
        return new Vector3(tile.x * TILE_DIM, tile.y * TILE_DIM, tile.z * TILE_DIM);
    }

    public static Vector3 getTileCenter(Vector3 pos)
    {
        return getWorldPosFromTile(getTilePositionFromWorld(pos));
    }

    public static int getManhattanDistance(Vector3Int a, Vector3Int b)
    {
        return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.z - b.z);
    }

    public static float getDistance(Vector3Int a, Vector3Int b)
    {
        return Vector3.Distance(a, b);
    }

    public static float floorDistance(Vector3 a, Vector3 b)
    {
        return Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.z - b.z) * (a.z - b.z));
    }
}
