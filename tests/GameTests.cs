/*
 * Drives the game without a display through Example's Command, Screen and Find helpers, and checks
 * the menu, board setup, joining, movement, shooting, spreading, scoring, the clock and tile
 * painting. Each test starts with Load, which resets timeScale, registers the scene builders,
 * loads a scene, runs one frame and then feeds commands, each of which advances at least one
 * frame. Some tests change tiles or the TimeManager directly between commands to set up a case.
 * All tests share the static engine state (Engine.objects, Time and the active scene), so they run
 * one at a time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static GridManager Grid => GridManager.instance;

    /// <summary>
    /// Resets timeScale because a finished game leaves it at 0, which would stop FixedUpdate in the
    /// next test.
    /// </summary>
    static void Load(int scene, params string[] commands)
    {
        Time.timeScale = 1;
        Register();
        SceneManager.LoadScene(scene);
        Engine.Frame();
        Run(commands);
    }

    static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Command(command);
        }
    }

    static GameObject Child(Component parent, string name) => parent.transform.children.First(c => c.gameObject.name == name).gameObject;

    /// <summary>
    /// Uses activeInHierarchy, so a child counts as hidden when its panel is hidden.
    /// </summary>
    static bool Shown(string name) => Find<Transform>(name).gameObject.activeInHierarchy;

    /// <summary>
    /// Zeroes every tile of one element, leaving only the other side's paint on the board.
    /// </summary>
    static void Clear(Element element)
    {
        foreach (Tile t in Grid.tiles.Values.Where(t => t.element == element))
        {
            t.value = 0;
        }
    }

    [Fact]
    public void MenuStartLoadsTheGameAndQuitQuits()
    {
        Load(0);
        bool quit = false;
        Application.quitting += () => quit = true;
        // Quit is pressed first because "start" replaces the menu, and its quit button with it.
        Run("quit");
        Assert.True(quit);
        Run("start");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void BoardIsWalledCentredAndSpicedAndShotsStopAtTheEdgeOrAStoppingObstacle()
    {
        Load(1);
        // 64 grid tiles plus 36 active walls make 100 tile objects, which is a 10 by 10 square
        // with a one-tile wall ring.
        Assert.Equal(64, Grid.tiles.Count);
        Assert.Equal(100, Engine.objects.Count(o => o.activeSelf && o.GetComponent<Tile>()));
        Assert.Equal(0, Grid.tiles.Values.Sum(t => t.transform.position.x + t.transform.position.z), 3);
        var spiced = Grid.tiles.Values.Where(t => t.type == TileType.OBSTACLE || t.value > 0).ToLookup(t => t.type == TileType.OBSTACLE ? "O" : t.element + "" + t.value);
        // The board starts with four obstacles, four Fire tiles at 3 and four Plant tiles at 3.
        Assert.Equal(new[] { 4, 4, 4 }, new[] { "O", "Fire3", "Plant3" }.Select(kind => spiced[kind].Count()));
        // None of them lies on row or column 1 or 6, where the join test expects players to start.
        Assert.DoesNotContain(spiced.SelectMany(t => t), t => new[] { 1, 6 }.Contains(t.coordinates.x) || new[] { 1, 6 }.Contains(t.coordinates.y));

        Tile tile = Grid.GetTileAtLocation(new Vector2Int(1, 1));
        Assert.Same(tile, Grid.TileAtWorldPosition(tile.transform.position));
        // A line of length 3 from x = 1 going right includes its start: x = 1, 2, 3.
        Assert.Equal(new[] { 1, 2, 3 }, Grid.GetTileLine(tile.coordinates, Vector2Int.right, 3).Select(t => t.coordinates.x));
        Assert.Equal(4, Grid.GetTileNeighbors(tile.coordinates).Count);
        // The point (-1, 1) is off the board and has a single neighbour on it, (0, 1).
        Assert.Single(Grid.GetTileNeighbors(new Vector2Int(-1, 1)));

        // An obstacle of value 1 at x = 3 is skipped but passed, and one of value 0 at x = 5 ends
        // the line. Rightward gives 1, 2, 4; leftward runs to the edge at 0.
        foreach (int x in new[] { 3, 5 })
        {
            Grid.GetTileAtLocation(new Vector2Int(x, 1)).type = TileType.OBSTACLE;
            Grid.GetTileAtLocation(new Vector2Int(x, 1)).value = x == 3 ? 1 : 0;
        }
        Assert.Equal(new[] { 1, 2, 4 }, Grid.GetTileLine(tile.coordinates, Vector2Int.right).Select(t => t.coordinates.x));
        Assert.Equal(new[] { 1, 0 }, Grid.GetTileLine(tile.coordinates, Vector2Int.left).Select(t => t.coordinates.x));
    }

    [Fact]
    public void PlayersTakeTurnsAndDistinctCornersUntilTheGameStarts()
    {
        // Three joins before play alternate Fire, Plant, Fire and take three different corner
        // tiles on rows and columns 1 and 6. A fourth join after play still gets the next element,
        // Plant, but stays at the origin where Command places it.
        Load(1, "join", "join", "join");
        var players = Players();
        Assert.Equal(new[] { Element.Fire, Element.Plant, Element.Fire }, players.Select(p => p.element));
        Assert.True(Child(players[1], "PlantCharacter").activeSelf);
        Assert.False(Child(players[1], "FireCharacter").activeSelf);
        var corners = players.Select(p => Grid.TileAtWorldPosition(p.transform.position).coordinates).Distinct();
        Assert.Equal(3, corners.Count(c => new[] { 1, 6 }.Contains(c.x) && new[] { 1, 6 }.Contains(c.y)));

        Run("play", "join");
        Assert.Equal(Element.Plant, Players()[3].element);
        Assert.Equal(new Vector3(), Players()[3].transform.position);
    }

    [Fact]
    public void PlayHidesThePanelsAndLetsPlayersAct()
    {
        Load(1, "join");
        Player player = Players()[0];
        Vector3 start = player.transform.position;
        Assert.True(Shown("PreGame"));
        Assert.False(Shown("PostGame"));
        // Held input does nothing before play. The same input moves the player on the single frame
        // that "play" runs.
        Run("0 Horizontal 1", "wait 0.5");
        Assert.Equal(start, player.transform.position);

        Run("play");
        Assert.False(Shown("PreGame") || Shown("PostGame") || TimeManager.instance.paused);
        Assert.NotEqual(start, player.transform.position);
    }

    [Fact]
    public void PlayerMovesAndFacesTheLargerAxisButNotWhileShooting()
    {
        // Input (-1, 0.5) over 50 frames at moveSpeed 2 covers 2 units with x = -2z. The player
        // faces -x, the larger axis.
        Load(1, "join", "play", "0 Vertical 0.5", "0 Horizontal -1");
        Player player = Players()[0];
        Animator animator = Child(player, "FireCharacter").GetComponent<Animator>();
        Vector3 from = player.transform.position;
        Run("wait 1");
        Vector3 moved = player.transform.position - from;
        Assert.Equal(2, moved.magnitude, 3);
        Assert.Equal(-2 * moved.z, moved.x, 3);
        Assert.Equal(-1, Mathf.RoundToInt(player.transform.forward.x));
        Assert.True(animator.GetBool("Move"));

        Run("0 Shoot 1");
        from = player.transform.position;
        Run("wait 0.5");
        Assert.Equal(from, player.transform.position);
        Assert.False(animator.GetBool("Move"));
    }

    [Fact]
    public void ShootingPaintsTheTileUnderAndShootRangeAhead()
    {
        Load(1, "join", "play");
        Player player = Players()[0];
        Tile under = Grid.TileAtWorldPosition(player.transform.position);
        // Points into the board from the starting row. A tiny vertical nudge then release turns
        // the player along that line of tiles.
        Vector2Int ahead = under.coordinates.y == 1 ? Vector2Int.up : Vector2Int.down;
        Run("0 Vertical " + ahead.y * 0.01f, "0 Vertical 0", "0 Shoot 0.05");
        Assert.False(Child(player, "ForceArea").activeSelf);
        Assert.Equal(0, under.value);

        // Shoot runs one frame and the wait runs 24, so after 25 frames (0.5 s) each of the first
        // three tiles holds 0.5.
        Run("0 Shoot 1", "wait 0.48");
        var line = Enumerable.Range(0, 4).Select(i => Grid.GetTileAtLocation(under.coordinates + ahead * i)).ToList();
        Assert.All(line.Take(3), t => Assert.Equal(0.5f, t.value, 3));
        Assert.Equal(0, line[3].value);
        Assert.Equal(new[] { true, true, false }, new[] { "ForceArea", "FireShot", "PlantShot" }.Select(name => Child(player, name).activeSelf));
        Assert.NotEqual(Quaternion.identity, Child(player, "FireShot").transform.localRotation);
    }

    [Fact]
    public void ForceAreaPushesThePlayerAheadAlongTheShot()
    {
        Load(1, "join", "join", "play");
        Player other = Players()[1];
        // Puts the second player one unit ahead in z. During 0.4 s of shooting it moves 0.8 in z,
        // which is the ForceArea's moveSpeed 2 times 0.4, and not at all in x.
        other.SetPosition(Players()[0].transform.position + new Vector3(0, 0, 1));
        Run("0 Shoot 1");
        Vector3 from = other.transform.position;
        Run("wait 0.4");
        Assert.Equal(from.z + 0.8f, other.transform.position.z, 3);
        Assert.Equal(from.x, other.transform.position.x);
    }

    [Fact]
    public void FullTilesSpreadToTheirNeighboursOnTicks()
    {
        Load(1);
        Clear(Element.Fire);
        Clear(Element.Plant);
        // A full Plant tile in a corner gives each of its four neighbours Plant 1 by the first
        // tick, after a little over a second. The diagonal (2, 2) gets nothing, and a tile at
        // tickDamageMinValue spreads nothing.
        Tile source = Grid.GetTileAtLocation(new Vector2Int(1, 1));
        source.element = Element.Plant;
        source.value = 3;
        Tile weak = Grid.GetTileAtLocation(new Vector2Int(6, 6));
        weak.value = weak.tickDamageMinValue;
        Run("play", "wait 1.04");
        Assert.All(Grid.GetTileNeighbors(source.coordinates), t => Assert.Equal((Element.Plant, 1f), t.Score()));
        Assert.Equal(0, Grid.GetTileAtLocation(new Vector2Int(2, 2)).value);
        Assert.All(Grid.GetTileNeighbors(weak.coordinates), t => Assert.Equal(0, t.value));
    }

    [Fact]
    public void ScoresShowAndTheSliderFollowsFiresShare()
    {
        Load(1);
        Clear(Element.Plant);
        Run("play");
        // With Plant cleared, Fire's score is its four starting tiles at 3 each, so 4 × 3 = 12.
        Assert.Equal("12", Text("FireScore"));
        Assert.Equal("0", Text("PlantScore"));
        Slider slider = Find<Slider>("Slider");
        float before = slider.value;
        Run("wait 0.5");
        // While Fire holds all the paint, the slider rises 0.05 in half a second. With no paint on
        // either side it reads 0.5.
        Assert.Equal(before + 0.05f, slider.value, 3);

        Clear(Element.Fire);
        Run("wait 0.02");
        Assert.Equal(0.5f, slider.value);
    }

    [Fact]
    public void ClockCountsDownThenPausesAndShowsTheWinner()
    {
        Load(1);
        // With MaxTime 2 the clock reaches 0, timeScale drops to 0, PostGame shows and Fire, the
        // only side with paint, wins.
        TimeManager.instance.MaxTime = 2;
        Clear(Element.Plant);
        Run("play", "wait 0.5");
        Assert.Equal("1", Text("Timer"));
        Run("wait 1.5");
        Assert.Equal("0", Text("Timer"));
        Assert.Equal(0, Time.timeScale);
        Assert.True(Shown("PostGame"));
        Assert.Equal("Fire wins!", Text("WinMessage"));
    }

    [Fact]
    public void RestartPlaysAFreshGameAndMenuLoadsTheMenu()
    {
        Load(1);
        TimeManager.instance.MaxTime = 1;
        // With Fire cleared, Plant wins. "restart" then brings back PreGame and Fire's starting
        // score of 12.
        Clear(Element.Fire);
        Run("play", "wait 1");
        Assert.Equal("Plant wins!", Text("WinMessage"));

        Run("restart");
        Assert.True(Shown("PreGame"));
        Assert.Equal("12", Text("FireScore"));
        TimeManager.instance.MaxTime = 1;
        Run("play", "wait 1", "menu");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void TilesShowTheirElementsVisualAndGradientColour()
    {
        // Plant at 1.6 is expected to show as level 2, with visual P2 and the Plant gradient at
        // 2/3. The untouched tile at (6, 6), at value 0, uses the Fire gradient at 0.
        Load(1);
        Tile tile = Grid.GetTileAtLocation(new Vector2Int(1, 1));
        tile.element = Element.Plant;
        tile.value = 1.6f;
        Tile obstacle = Grid.tiles.Values.First(t => t.type == TileType.OBSTACLE);
        // One frame lets the drawers repaint after the direct edits.
        Engine.Frame();
        TileDrawer drawer = tile.GetComponent<TileDrawer>();
        Color Ground(Tile t) => t.GetComponent<TileDrawer>().ground.material.color;
        Assert.Equal("P2", Visual(tile));
        Assert.Equal(drawer.gradients[1].Evaluate(2 / 3f), Ground(tile));
        Assert.Equal(drawer.gradients[0].Evaluate(0), Ground(Grid.GetTileAtLocation(new Vector2Int(6, 6))));
        Assert.Equal("O" + obstacle.value, Visual(obstacle));
        Assert.Equal(drawer.ObstaclesGradient.Evaluate(obstacle.value / 3), Ground(obstacle));
    }

    /// <summary>
    /// A bare tile in no grid. No frame runs on it, so its Awake and Start are never called.
    /// </summary>
    static Tile Tile(Element element, float value)
    {
        Tile tile = new GameObject("tile").AddComponent<Tile>();
        tile.element = element;
        tile.value = value;
        return tile;
    }

    [Fact]
    public void TilesTakePaintByElementWithinRangeButObstaclesTakeNone()
    {
        // Paint of the same element adds. The other element subtracts and takes over once it
        // passes zero: Fire 1.5 minus Plant 1 leaves Fire 0.5, and minus Plant 2 leaves Plant 1.5.
        // Values stop at maxValue.
        Tile tile = Tile(Element.Fire, 1);
        tile.Apply(Element.Fire, 0.5f);
        Assert.Equal((Element.Fire, 1.5f), tile.Score());
        tile.Apply(Element.Plant, 1);
        Assert.Equal((Element.Fire, 0.5f), tile.Score());
        tile.Apply(Element.Plant, 2);
        Assert.Equal((Element.Plant, 1.5f), tile.Score());
        tile.Apply(Element.Plant, 2);
        Assert.Equal((Element.Plant, tile.maxValue), tile.Score());
        tile.Apply(Element.Fire, 10);
        Assert.Equal((Element.Fire, tile.maxValue), tile.Score());

        Tile obstacle = Tile(Element.Fire, 0);
        // An obstacle ignores paint and reports itself as not modifiable.
        obstacle.MakeObstacle();
        obstacle.Apply(Element.Plant, 1);
        Assert.Equal((Element.Fire, 0f), obstacle.Score());
        Assert.False(obstacle.Modifiable());
    }
}
