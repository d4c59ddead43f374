/*
 * At Start, builds a 50x50 texture for the renderer's _MainTex when none is assigned. It is either
 * a mask of tile positions relative to this object or a grey distance field around tiles found by
 * raycasts. areaIndex selects which tiles count, the colours, the filtering and the falloff. Water
 * tile positions are gathered first for the tile filter, and the object is shifted only after the
 * texture exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterBehaviour : MonoBehaviour
{
    public Texture tex;
    public bool genTex;
    public bool genDistTex;
    public int areaIndex;

    private int _bridgeLayer;
    private int _riverLayer;

    /// <summary>
    /// Used as a set of water tile positions; every stored value is true.
    /// </summary>
    private Dictionary<Vector3Int, bool> _waterDict = new Dictionary<Vector3Int, bool>();
    
    // Start is called before the first frame update
    void Start()
    {
        _bridgeLayer = LayerMask.NameToLayer("Bridge");
        _riverLayer = LayerMask.NameToLayer("River");

        // Runs first because shouldUseTile reads it for areas 4 and 5.
        generateWaterDict();
        // An assigned texture is kept, and genTex takes precedence over genDistTex.
        if (tex == null)
        {
            if (genTex)
            {
                createTex();
            }
            else if (genDistTex)
            {
                createDistanceTex();
            }
        }

        // The shift comes after generation, so the pixel mapping uses the unshifted position.
        transform.position += new Vector3(-0.25f, 0.0f, -0.5f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void createTex()
    {
        int size = getSize();
        Texture2D newTex = new Texture2D(size, size);
        newTex.filterMode = getFilterMode();
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                newTex.SetPixel(x, y, getColorForTex(false));
            }
        }

        GameObject tileRoot = GameObject.Find("StaticEntities/Tiles");
        for (int i = 0; i < tileRoot.transform.childCount; i++)
        {
            Transform child = tileRoot.transform.GetChild(i);
            if (!shouldUseTile(child.gameObject))
            {
                continue;
            }
            
            Vector3Int tile = TileUtils.getTilePositionFromWorld(child.transform.position - transform.position - new Vector3(0.01f, 0, 0.01f));
            // Pixels are centred on this object by adding size/2: tile (-3,0,7) maps to pixel
            // (22,32).
            newTex.SetPixel(tile.x + size / 2, tile.z + size / 2, getColorForTex(true));
        }

        // Area 4 also marks every water tile, including those not under StaticEntities/Tiles.
        if (areaIndex == 4)
        {
            doWaterCheck(newTex, size);
        }
        
        newTex.Apply();
        GetComponent<Renderer>().material.SetTexture("_MainTex", newTex);
    }

    void createDistanceTex()
    {
        // Rays hit only layers 9 through 12.
        int layerMask = (1 << 9);
        layerMask = layerMask | (1 << 10);
        layerMask = layerMask | (1 << 11);
        layerMask = layerMask | (1 << 12);

        List<Vector3Int> whitePixelLocations = new List<Vector3Int>();
        
        GameObject tileRoot = GameObject.Find("StaticEntities/Tiles");
        int sceneDim = getDim();
        // Casts down from 10 units above each tile centre across [-dim, dim) on both axes and
        // records each hit tile relative to this object.
        for (int x = -sceneDim; x < sceneDim; x++)
        {
            for (int z = -sceneDim; z < sceneDim; z++)
            {
                Vector3 worldPos = TileUtils.getWorldPosFromTile(new Vector3Int(x, 0, z));
                Vector3 rayCastPos = worldPos + new Vector3(0.0f, 10.0f, 0.0f);
                RaycastHit hit = new RaycastHit();
                Physics.Raycast(new Ray(rayCastPos, Vector3.down), out hit, 1000.0f, layerMask);
                if (hit.collider != null)
                {
                    Vector3Int tile = TileUtils.getTilePositionFromWorld(worldPos - transform.position);
                    whitePixelLocations.Add(tile);
                }
            }
        }

        int size = getSize();
        Texture2D distanceTex = new Texture2D(size, size);
        distanceTex.filterMode = getFilterModeForDistanceTex();
        
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                // Each pixel takes the smallest TileUtils.getDistance to any hit tile; if there
                // were no hits, the distance stays at MaxValue and the clamp makes the pixel
                // white.
                Vector3Int tile = new Vector3Int(x - size / 2, 0, y - size / 2);
                float minDist = float.MaxValue;
                foreach (Vector3Int whiteTile in whitePixelLocations)
                {
                    float dist = TileUtils.getDistance(whiteTile, tile);
                    if (dist < minDist)
                    {
                        minDist = dist;
                    }
                }

                // Example: area 1 at distance 1 gives (1/2)² = 0.25, area 0 at distance 1.5 gives
                // 0.5, and other areas at distance 3.5 give 0.25.
                float remap = Mathf.Clamp(getDistInterpolation(minDist), 0.0f, 1.0f);
                distanceTex.SetPixel(x, y, new Color(remap, remap, remap));
            }
        }
        
        distanceTex.Apply();
        GetComponent<Renderer>().material.SetTexture("_MainTex", distanceTex);
    }

    /// <summary>
    /// Area 3 leaves out bridge tiles, areas 4 and 5 keep only tiles at water positions, and every
    /// other area keeps all tiles.
    /// </summary>
    bool shouldUseTile(GameObject g)
    {
        if (areaIndex == 3)
        {
            return g.layer != _bridgeLayer;
        }
        
        if (areaIndex == 4 || areaIndex == 5)
        {
            Vector3Int tilePos = TileUtils.getTilePositionFromWorld(g.transform.position);
            if (_waterDict.ContainsKey(tilePos))
            {
                Debug.Log("Should use " + tilePos);
            }

            return _waterDict.ContainsKey(tilePos);
        }

        return true;
    }

    FilterMode getFilterMode()
    {
        if (areaIndex == 3)
        {
            return FilterMode.Bilinear;
        }

        return FilterMode.Point;
    }

    Color getColorForTex(bool isWhite)
    {
        // Areas 4 and 5 invert the mask: an opaque white background with transparent black marks.
        if (areaIndex == 4 || areaIndex == 5)
        {
            if (isWhite) return new Color(0.0f, 0.0f, 0.0f, 0.0f);
            else return new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }

        if (isWhite)
        {
            return Color.white;
        }

        return Color.black;
    }

    void doWaterCheck(Texture2D tex, int size)
    {
        WaterEntity[] waters = FindObjectsOfType<WaterEntity>();
        foreach (WaterEntity water in waters)
        {
            Transform waterTileRoot = water.transform.Find("Tiles");
            for (int i = 0; i < waterTileRoot.childCount; i++)
            {
                // The same (0.01, 0, 0.01) offset as in createTex.
                Vector3Int tile = TileUtils.getTilePositionFromWorld(waterTileRoot.GetChild(i).position - transform.position - new Vector3(0.01f, 0, 0.01f));
                // Uses the same size/2 centring as createTex.
                tex.SetPixel(tile.x + size / 2, tile.z + size / 2, getColorForTex(true));
            }
        }

        tex.Apply();
    }

    void generateWaterDict()
    {
        WaterEntity[] waters = FindObjectsOfType<WaterEntity>();
        foreach (WaterEntity water in waters)
        {
            Transform tiles = water.transform.Find("Tiles");
            for (int i = 0; i < tiles.childCount; i++)
            {
                Vector3Int tilePos = TileUtils.getTilePositionFromWorld(tiles.GetChild(i).position);
                // Skipping positions already present keeps overlapping water entities from making
                // Add throw.
                if (_waterDict.ContainsKey(tilePos))
                {
                    continue;
                }
                _waterDict.Add(tilePos, true);
            }
        }
    }

    int getSize()
    {
        return 50;
    }

    FilterMode getFilterModeForDistanceTex()
    {
        return FilterMode.Bilinear;
    }

    float getDistInterpolation(float minDist)
    {
        if (areaIndex == 0)
        {
            return (minDist / getDistance());
        }
        
        // Every area except 0 uses a squared falloff, so the field stays darker near tiles.
        return Mathf.Pow(minDist / getDistance(), 2);
    }

    float getDistance()
    {
        if (areaIndex == 6)
        {
            return 3.0f;
        }
        
        if (areaIndex == 0) 
        {
            return 3.0f;
        }

        if (areaIndex == 1)
        {
            return 2.0f;
        }
        
        return 7.0f;
    }

    int getDim()
    {
        // Area 5 scans 150x150 tiles and other areas 100x100.
        if (areaIndex == 5)
        {
            return 75;
        }

        return 50;
    }
}
