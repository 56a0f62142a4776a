/*
 * Builds and queries the board. At Start it creates one tile per cell of gridSize plus a ring of
 * wall tiles one cell outside it, shifts the board so its centre sits at this object's negated
 * mean position, and scatters obstacles and pre-filled tiles. Playable tiles are stored by integer
 * cell coordinates in tiles; walls are kept in a separate list and never returned by any lookup.
 * The query methods give the line of tiles a shot reaches and the orthogonal neighbours used for
 * tick spreading, both leaving obstacles out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridManager : MonoBehaviour
{
    public static GridManager instance;
    [SerializeField]
    private Grid grid;
    [SerializeField]
    private Tile tilePrefab;
    [SerializeField]
    private Tile wallTile;
    [SerializeField]
    public Vector2Int gridSize;
    /// <summary>
    /// Only playable cells, keyed by cell coordinates from 0 to gridSize minus one.
    /// </summary>
    public Dictionary<Vector2Int, Tile> tiles;
    private List<Tile> walls;
    [SerializeField]
    private int ObstacleCount = 4;
    [SerializeField]
    private int MaxedTileCount = 4;
    void Start()
    {
        // Assigned in Start rather than Awake, so other scripts can only use it once this Start
        // has run.
        instance = this;
     
        SetupGrid();
    }

    public Tile TileAtWorldPosition(Vector3 pos)
    {
        // The cell's z is dropped; positions off the board give null.
        return GetTileAtLocation((Vector2Int)grid.WorldToCell(pos));
    }

    public Tile GetTileAtLocation(Vector2Int pos)
    {
        if (tiles.ContainsKey(pos))
        {
            return tiles[pos];
        }
        return null;
    }

    /// <summary>
    /// Walks from pos itself (i = 0) in steps of direction for up to range cells, e.g. range 3 from
    /// (2,2) going (1,0) checks (2,2), (3,2) and (4,2). It stops at the board edge or an obstacle
    /// whose value is 0; other obstacles are passed over but not returned.
    /// </summary>
    public List<Tile> GetTileLine(Vector2Int pos, Vector2Int direction, int range = 100)
    {
        List<Tile>tileList = new List<Tile>();
        for (int i = 0; i < range; i++)
        {
            Tile t = GetTileAtLocation(pos + direction*i);
            if (t == null || t.StopShot())
            {
                break;
            }
            if(t.Modifiable())
            {
                tileList.Add(t);
            }
        }
        return tileList;
    }

    public List<Tile> GetTileNeighbors(Vector2Int pos)
    {
        List<Tile> tileList = new List<Tile>();
        Tile up = GetTileAtLocation(pos + Vector2Int.up);
        Tile down = GetTileAtLocation(pos + Vector2Int.down);
        Tile left = GetTileAtLocation(pos + Vector2Int.left);
        Tile right = GetTileAtLocation(pos + Vector2Int.right);

        // Unity's object-to-bool check makes missing cells (null) fail here.
        if (up && up.Modifiable())
        {
            tileList.Add(up);
        }
        if (down && down.Modifiable())
        {
            tileList.Add(down);
        }
        if (left && left.Modifiable())
        {
            tileList.Add(left);
        }
        if (right && right.Modifiable())
        {
            tileList.Add(right);
        }

        return tileList;
    }

    void SetupGrid() {
        walls = new List<Tile>();
        tiles = new Dictionary<Vector2Int, Tile>();
        Vector3 total = new Vector3();
        // Running from -1 to gridSize adds a border ring; for a 10 by 8 grid that is 120 cells, 80
        // tiles and 40 walls.
        for (int x = -1; x < gridSize.x + 1; x++)
        {
            for(int y = -1; y < gridSize.y + 1; y++)
            {
                if (x < 0 || x >= gridSize.x || y < 0 || y >= gridSize.y)
                {
                    //Wall
                    Vector3Int gridPosition = new Vector3Int(x, y, 0);
                    Vector3 position = grid.CellToLocal(gridPosition);
                    Tile t = Instantiate(wallTile, position, Quaternion.identity, transform);
                    walls.Add(t);

                    continue;
                }
                Vector3Int gPosition = new Vector3Int(x, y, 0);
                Vector3 pos = grid.CellToLocal(gPosition);
                Tile tile = Instantiate(tilePrefab, pos, Quaternion.identity, transform);
                tile.coordinates = (Vector2Int)gPosition;
                tiles.Add((Vector2Int)gPosition, tile);
                total += pos;
            }
        }
        // Moving this object by the negative mean tile position also moves every tile parented to
        // it.
        total /= gridSize.x * gridSize.y;
        transform.position = -total;

        SpiceGrid(ObstacleCount, MaxedTileCount);
    }

    //Put obstacles
    public void SpiceGrid(int obstacles, int valueTiles)
    {
        List<Tile> availableTiles = new List<Tile>();
        foreach (var tile in tiles.Values)
        {
            // Any tile on column or row 1 or size minus 2 is excluded, which keeps the full rows
            // and columns through the spawn corners free.
            if (tile.coordinates.x != 1 && tile.coordinates.x != gridSize.x - 2 && tile.coordinates.y != 1 && tile.coordinates.y != gridSize.y - 2)
            {
                availableTiles.Add(tile);
            }
        }

        // Obstacles are drawn without replacement, so no cell is picked twice.
        for (int i = 0; i < obstacles; i++)
        {
            int index = UnityEngine.Random.Range(0, availableTiles.Count);
            Tile t = availableTiles[index];
            t.MakeObstacle();
            availableTiles.Remove(t);
        }
        // Each round places one full Fire and one full Plant tile, so both teams start with equal
        // points; the defaults give eight tiles.
        for (int i = 0; i < valueTiles; i++)
        {
            int index = UnityEngine.Random.Range(0, availableTiles.Count);
            Tile t = availableTiles[index];
            t.element = Element.Fire;
            t.value = t.maxValue;
            availableTiles.Remove(t);
            index = UnityEngine.Random.Range(0, availableTiles.Count);
            t = availableTiles[index];
            t.element = Element.Plant;
            t.value = t.maxValue;
            availableTiles.Remove(t);
        }
    }

    void Update()
    {
        
    }
    
}
