/*
 * Draws a tile grid gizmo in the Scene view centred on the tile under this object, and gathers
 * DynamicEntity-tagged objects when enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TilesDisplayScript : MonoBehaviour
{
    public GameObject wireCube;

    private bool _isDrawn = false;

    private List<GameObject> _entities = null;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnEnable()
    {
        _entities = GameObject.FindGameObjectsWithTag("DynamicEntity").ToList();
    }

    void OnDrawGizmos()
    {
        var pos = TileUtils.getTilePositionFromWorld(transform.position);
        // Indices run from -25 to 24 on each axis, so the grid is 50 by 50 tiles of TILE_DIM width
        // and 0.25 height, drawn at this transform's height.
        int tileCount = 25;
        for (int currentZ = -tileCount; currentZ < tileCount; currentZ++)
        {
            for (int currentX = -tileCount; currentX < tileCount; currentX++)
            {
                Gizmos.DrawWireCube(new Vector3(TileUtils.TILE_DIM * currentX + pos.x, transform.position.y, TileUtils.TILE_DIM * currentZ + pos.z), new Vector3(TileUtils.TILE_DIM, 0.25f, TileUtils.TILE_DIM));
            }
        }
    }
}
