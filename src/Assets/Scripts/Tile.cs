/*
 * Holds one board cell's owning element and strength value and applies team damage to it. Shots go
 * through Apply at once, while neighbour spread is queued by TickDamage and only applied when
 * ResolveTick runs. Obstacles ignore damage, and their value chooses an obstacle visual rather
 * than a strength.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tile : MonoBehaviour
{
    public float maxValue = 3.0f;
    public float tickDamage = 1.0f;
    public float tickDamageMinValue = 2.5f;

    public TileType type;
    public Element element;
    public float value;
    public Vector2Int coordinates;

    [SerializeField]
    private TileDrawer tileDrawer;
    /// <summary>
    /// Pending spread damage, emptied by ResolveTick.
    /// </summary>
    private List<(Element, float)> TickEffect = new List<(Element, float)>();

    public void Apply(Element damageType, float amount)
    {
        if(type != TileType.TERRAIN)
        {
            return;
        }
        // Same element reinforces, any other weakens. E.g. Fire at 1 hit by Plant for 1.5 drops to
        // -0.5, then becomes Plant at 0.5; exactly 0 also passes to the attacker, and the result
        // is clamped to 0..maxValue.
        if(element == damageType)
        {
            value += amount;
        }
        else
        {
            value -= amount;
        }
        if(value <= 0)
        {
            value = -value;
            element = damageType;
        }
        value = Mathf.Clamp(value, 0, maxValue);
        Redraw();
    }

    private void Redraw()
    {
        tileDrawer?.Redraw(this);
    }

    public void ApplyTickEffect()
    {
        List<Tile> neighbors = GridManager.instance.GetTileNeighbors(coordinates);
        // Only tiles above tickDamageMinValue spread, and they give every modifiable orthogonal
        // neighbour the same fixed tickDamage whatever their own value.
        float damage = value > tickDamageMinValue ? tickDamage : 0;
        if (damage > 0)
        {
            for (int i = 0; i < neighbors.Count; i++)
            {
                neighbors[i].TickDamage(element, damage);
            }
        }
    }
    public (Element, float) Score()
    {
        return (element, value);
    }

    public void TickDamage(Element e, float amount)
    {
        TickEffect.Add((e, amount));
    }

    /// <summary>
    /// Replacing the list after the loop clears the queue so each tick's damage lands once.
    /// </summary>
    public void ResolveTick()
    {
        foreach((Element,float) tick in TickEffect)
        {
            Apply(tick.Item1, tick.Item2);
        }
        TickEffect = new List<(Element, float)>();
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Redraw();
    }

    public void MakeObstacle()
    {
        type = TileType.OBSTACLE;
        if (tileDrawer)
        {
            value = tileDrawer.RandomObstacle();
        }
        Redraw();
    }

    public bool StopShot()
    {
        // Only obstacles whose value, used as the obstacle visual index, is 0 block shots.
        return type == TileType.OBSTACLE && value == 0;
    }

    public bool Modifiable()
    {
        return !(type == TileType.OBSTACLE);
    }
}
public enum TileType
{
    TERRAIN,
    OBSTACLE
}
