/*
 * Draws a tile's state by tinting the ground material from a gradient and enabling one child
 * object picked by element and rounded value. Terrain uses the gradient and TileTypes entry for
 * its element and evaluates the gradient at value over maxValue; obstacles use ObstaclesGradient
 * and the Obstacles list indexed by their value. previousGameObject remembers the last enabled
 * visual so switching hides it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TileDrawer : MonoBehaviour
{
    public MeshRenderer ground;
    public List<Gradient> gradients;
    public List<TileGroup> TileTypes;
    public Gradient ObstaclesGradient;
    public List<GameObject> Obstacles;
    /// <summary>
    /// The visual enabled by the last EnableVisual call, hidden when another is chosen.
    /// </summary>
    GameObject previousGameObject;
    // Start is called before the first frame update
    void Start()
    {
        DisableAll();
    }

    public int RandomObstacle()
    {
        return UnityEngine.Random.Range(0, Obstacles.Count);
    }

    public void Redraw(Tile t)
    {
        if (t.type == TileType.OBSTACLE)
        {
            int value = Mathf.RoundToInt(t.value);
            if (ground)
            {
                // Obstacle index over obstacle count, e.g. index 2 of 4 samples the gradient at
                // 0.5.
                ground.material.color = ObstaclesGradient.Evaluate(value / (float)Obstacles.Count);
            }
            EnableVisual(0, value, true);
        }
        else if (t.type == TileType.TERRAIN)
        {
            int value = Mathf.RoundToInt(t.value);
            int type = (int)t.element;
            if (ground && gradients.Count > (int)t.element)
            {
                // The value is rounded before dividing, e.g. 2.4 becomes 2 and samples 2 / 3.
                ground.material.color = gradients[(int)t.element].Evaluate(value / t.maxValue);
            }
            EnableVisual(type, value);
        }
    } 

    void EnableVisual(int elementIndex, int value, bool obstacle = false)
    {
        // An element or value outside the lists leaves the previous visual as it was.
        if (TileTypes.Count > elementIndex && TileTypes[elementIndex].tiles.Count > value)
        {
            GameObject obj = TileTypes[elementIndex]?.tiles[value];
            if(previousGameObject && obj != previousGameObject)
                previousGameObject.SetActive(false);
            // For obstacles the TileTypes visual is only recorded, not shown, though the previous
            // one is still hidden.
            if (obj && !obstacle)
                obj.SetActive(true);
            previousGameObject= obj;
        }
        //Disable Others
        for (int i = 0; i < Obstacles.Count; i++)
        {
            // Only the obstacle at this index is shown; for terrain every obstacle object is
            // switched off.
            Obstacles[i].SetActive(i == value & obstacle);
        }
    }

    void DisableAll()
    {
        foreach (var row in TileTypes)
        {
            foreach (var tile in row.tiles)
            {
                if (tile)
                    tile?.SetActive(false);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

[Serializable]
public class TileGroup
{
    public Element element;
    public List<GameObject> tiles;
}
