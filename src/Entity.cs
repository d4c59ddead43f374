using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anything EntityManager keeps on the tile map.
/// </summary>
public interface Entity
{
    bool isBlocking(Vector3 pos);
    List<Vector3Int> getTilesOccupied();
    EntityType getType();
    void reset();
    void destroy();
    void onEnteredTile(Vector3Int tile, GameObject obj);
    void onExitedTile(Vector3Int tile, GameObject obj);
    void activate(bool active, bool isSolved);
    bool isActive();
}
