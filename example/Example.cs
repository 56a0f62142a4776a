// The start: does the engine's part (the scenes, the frame loop, the input and a text screen).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the menu and game scenes in code, wiring private fields by reflection. It then plays the
/// game as text: each command line becomes input, a button press or a number of frames, and the
/// screen is printed back as text.
/// </summary>
public static class Example
{
    /// <summary>
    /// Tiles get this layer, and the player's tileLayer mask is built from it (1 &lt;&lt; 6 = 64),
    /// so the two always match.
    /// </summary>
    const int TileLayer = 6;
    /// <summary>
    /// Maps each button object to the action it runs. Each scene builder clears and refills it.
    /// Command and Screen use only the entries whose object is active in the hierarchy, so a button
    /// under a hidden panel cannot be pressed.
    /// </summary>
    static Dictionary<GameObject, Action> buttons = new Dictionary<GameObject, Action>();
    /// <summary>
    /// Set by Game and cleared by Menu, so "join" only works in the game scene.
    /// </summary>
    static GameObject playerPrefab;

    /// <summary>
    /// Runs one frame after loading, so Awake and Start have run before the first screen is
    /// printed. It then loops until input ends or Application.quitting fires, echoing each command
    /// with its result and the new screen.
    /// </summary>
    public static void Main()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Register();
        SceneManager.LoadScene(0);
        Engine.Frame();
        Console.Write(Screen());
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line + "\n" + Command(line) + "\n" + Screen());
        }
    }

    public static void Register()
    {
        // A builder's index in this list is its build index: 0 builds the menu and 1 the game.
        // LoadScene calls the builder at the index it is given.
        SceneManager.scenes = new List<Action> { Menu, Game };
    }

    /// <summary>
    /// Runs one command and then advances frames. "join" spawns a player, "wait S" runs S seconds
    /// of fixed frames, "N Name V" sends OnName with value V to player N, and any other word
    /// presses the active button of that name. Every command except wait runs exactly one frame;
    /// "wait 0.5" with fixedDeltaTime 0.02 runs 25.
    /// </summary>
    public static string Command(string line)
    {
        string[] words = line.Split(' ');
        List<Player> players = Players();
        string said = line;
        int frames = 1;
        if (words[0] == "join")
        {
            // At most four players. The list was taken before the clone exists, so the first
            // joiner is reported as "player 0".
            said = "no player can join";
            if (playerPrefab && players.Count < 4)
            {
                // The clone starts at the origin with no parent; the stub's Instantiate makes it
                // active even though the prefab is inactive.
                UnityEngine.Object.Instantiate(playerPrefab, new Vector3(), Quaternion.identity, null);
                said = "player " + players.Count + " joins";
            }
        }
        else if (words[0] == "wait")
        {
            // Needs a second word; "wait" alone throws IndexOutOfRangeException. Example: 0.48 /
            // 0.02 = 24 frames.
            frames = (int)Math.Round(Number(words[1]) / Time.fixedDeltaTime);
        }
        else if (words.Length == 3)
        {
            // An out-of-range player index makes ElementAtOrDefault return null, so nothing is
            // sent. The number reaches the handler boxed as a float inside InputValue.
            players.ElementAtOrDefault(int.Parse(words[0]))?.gameObject.SendMessage("On" + words[1], new InputValue(Number(words[2])));
        }
        else
        {
            GameObject button = buttons.Keys.FirstOrDefault(b => b.name == words[0] && b.activeInHierarchy);
            said = button ? "pressed " + line : "no button " + line + " on screen";
            if (button)
            {
                buttons[button]();
            }
        }
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame();
        }
        return said;
    }

    /// <summary>
    /// In the game scene, the grid is printed from the top row down, so y grows upward on screen.
    /// Each player line follows.
    /// </summary>
    public static string Screen()
    {
        string screen = "buttons: " + string.Join(" ", buttons.Keys.Where(b => b.activeInHierarchy).Select(b => b.name)) + "\n";
        if (SceneManager.GetActiveScene().buildIndex == 0)
        {
            return "menu, " + screen;
        }
        screen = $"game, {screen}time {Text("Timer")}, Fire {Text("FireScore")}, Plant {Text("PlantScore")}, slider {Find<Slider>("Slider").value:0.000}\n";
        if (Find<Transform>("PostGame").gameObject.activeSelf)
        {
            screen += Text("WinMessage") + "\n";
        }
        GridManager grid = GridManager.instance;
        for (int y = grid.gridSize.y - 1; y >= 0; y--)
        {
            screen += string.Join(" ", Enumerable.Range(0, grid.gridSize.x).Select(x => Visual(grid.GetTileAtLocation(new Vector2Int(x, y))))) + "\n";
        }
        foreach (Player p in Players())
        {
            Vector3 at = p.transform.position;
            // Position is shown on the ground plane (x, z). Facing is rounded per axis, so forward
            // (-0.9, 0, 0.4) prints (-1, 0).
            screen += $"player {p.element} at ({at.x:0.00}, {at.z:0.00}) facing ({Mathf.RoundToInt(p.transform.forward.x)}, {Mathf.RoundToInt(p.transform.forward.z)})\n";
        }
        return screen;
    }

    /// <summary>
    /// Names a tile by its first active child other than Ground, such as "P2". First throws if no
    /// such child is active.
    /// </summary>
    public static string Visual(Tile tile)
    {
        return tile.transform.children.Select(c => c.gameObject).First(o => o.activeSelf && o.name != "Ground").name;
    }

    public static List<Player> Players()
    {
        // Includes every active object carrying Player, in the order the objects were created, so
        // index 0 is the first joiner.
        return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Player>()).Where(p => p).ToList();
    }

    /// <summary>
    /// Takes the first object with that name, active or not, and throws if there is none.
    /// </summary>
    public static T Find<T>(string name) => Engine.objects.First(o => o.name == name).GetComponent<T>();

    public static string Text(string name) => Find<TextMeshProUGUI>(name).text;

    /// <summary>
    /// Parses with the invariant culture, so "0.5" reads the same under any locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static void Menu()
    {
        buttons.Clear();
        playerPrefab = null;
        MainMenuManager menu = Add<MainMenuManager>("MainMenu");
        buttons[Make("start")] = menu.StartGame;
        buttons[Make("quit")] = menu.QuitGame;
    }

    /// <summary>
    /// Builds scene 1: a GameManager with its panels, score texts, slider and win texts; a
    /// TimeManager whose tick and time-out events call the GameManager; an 8 by 8 GridManager with
    /// tile and wall prototypes; and the player prefab.
    /// </summary>
    static void Game()
    {
        buttons.Clear();
        GameManager game = Add<GameManager>("GameManager");
        GameObject preGame = Make("PreGame");
        GameObject postGame = Make("PostGame");
        // "play" sits under PreGame, and "restart" and "menu" sit under PostGame, so each button
        // is only usable while its panel shows.
        buttons[Make("play", preGame.transform)] = game.StartGame;
        buttons[Make("restart", postGame.transform)] = game.RestartGame;
        buttons[Make("menu", postGame.transform)] = game.MainMenu;
        Set(game, "ScoreTextBoxes", new List<TextMeshProUGUI> { Add<TextMeshProUGUI>("FireScore"), Add<TextMeshProUGUI>("PlantScore") });
        Set(game, "scoreSlider", Add<Slider>("Slider"));
        Set(game, "PreGameObjects", new List<GameObject> { preGame });
        Set(game, "PostGameObjects", new List<GameObject> { postGame });
        Set(game, "WinMessageBox", Add<TextMeshProUGUI>("WinMessage", postGame.transform));
        // Listed Fire first, then Plant, matching the order of the score boxes and of the drawer's
        // gradients.
        Set(game, "WinMessages", new List<string> { "Fire wins!", "Plant wins!" });

        TimeManager time = Add<TimeManager>("TimeManager");
        Set(time, "timerDisplay", Add<TextMeshProUGUI>("Timer"));
        Set(time, "OnTick", Event(game.Tick));
        Set(time, "OnOutOfTime", Event(game.EndGame));

        GridManager grid = Add<GridManager>("Grid");
        grid.gridSize = new Vector2Int(8, 8);
        Set(grid, "grid", grid.gameObject.AddComponent<Grid>());
        Set(grid, "tilePrefab", TilePrefab());
        Tile wall = Add<Tile>("Wall");
        wall.type = TileType.OBSTACLE;
        // Hidden, so the wall prototype is never listed on screen and its scripts never run. The
        // same holds for the tile and player prototypes.
        wall.gameObject.SetActive(false);
        Set(grid, "wallTile", wall);
        playerPrefab = PlayerPrefab();
    }

    /// <summary>
    /// The tile prototype has a thin 1 by 0.2 by 1 collider on TileLayer and a TileDrawer. The
    /// drawer gets soil-to-fire and soil-to-plant gradients, a grey obstacle gradient, visuals F0
    /// to F3 and P0 to P3, and obstacle visuals O0 to O2.
    /// </summary>
    static Tile TilePrefab()
    {
        Tile tile = Add<Tile>("Tile");
        tile.gameObject.layer = TileLayer;
        tile.gameObject.AddComponent<Collider>().size = new Vector3(1, 0.2f, 1);
        TileDrawer drawer = tile.gameObject.AddComponent<TileDrawer>();
        Set(tile, "tileDrawer", drawer);
        drawer.ground = Add<MeshRenderer>("Ground", tile.transform);
        Color soil = new Color(0.4f, 0.3f, 0.2f);
        drawer.gradients = new List<Gradient> { new Gradient(soil, new Color(1, 0.3f, 0)), new Gradient(soil, new Color(0, 0.8f, 0.2f)) };
        drawer.ObstaclesGradient = new Gradient(new Color(0.6f, 0.6f, 0.6f), new Color(0.2f, 0.2f, 0.2f));
        drawer.TileTypes = new List<TileGroup>
        {
            new TileGroup { element = Element.Fire, tiles = Visuals("F", 4, tile) },
            new TileGroup { element = Element.Plant, tiles = Visuals("P", 4, tile) }
        };
        drawer.Obstacles = Visuals("O", 3, tile);
        tile.gameObject.SetActive(false);
        return tile;
    }

    /// <summary>
    /// The player prototype has a CharacterController body with Player, Fire and Plant animators
    /// and shot effects in that order, and a trigger ForceArea. The ForceArea is inactive and
    /// centred half a unit ahead of the body.
    /// </summary>
    static GameObject PlayerPrefab()
    {
        CharacterController body = Add<CharacterController>("Player");
        body.center = new Vector3(0, 0.5f, 0);
        body.size = new Vector3(0.8f, 1, 0.8f);
        Player player = body.gameObject.AddComponent<Player>();
        Set(player, "controller", body);
        Set(player, "moveSpeed", 2f);
        Set(player, "tileLayer", new LayerMask { value = 1 << TileLayer });
        Set(player, "characters", new List<Animator> { Add<Animator>("FireCharacter", body.transform), Add<Animator>("PlantCharacter", body.transform) });
        Set(player, "shootEffect", new List<Transform> { Add<Transform>("FireShot", body.transform), Add<Transform>("PlantShot", body.transform) });
        Collider force = Add<Collider>("ForceArea", body.transform);
        force.isTrigger = true;
        force.center = new Vector3(0, 0.5f, 0.5f);
        Set(force.gameObject.AddComponent<ForceArea>(), "moveSpeed", 2f);
        force.gameObject.SetActive(false);
        Set(player, "forceArea", force.transform);
        body.gameObject.SetActive(false);
        return body.gameObject;
    }

    static List<GameObject> Visuals(string prefix, int count, Tile tile)
    {
        return Enumerable.Range(0, count).Select(i => Make(prefix + i, tile.transform)).ToList();
    }

    /// <summary>
    /// Reuses a component already on the new object instead of adding another. Add&lt;Transform&gt;
    /// therefore returns the Transform every GameObject is made with.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        GameObject made = Make(name, parent);
        return made.GetComponent<T>() ?? made.AddComponent<T>();
    }

    static GameObject Make(string name, Transform parent = null)
    {
        GameObject made = new GameObject(name);
        made.transform.parent = parent;
        return made;
    }

    static UnityEvent Event(Action call)
    {
        UnityEvent e = new UnityEvent();
        e.AddListener(call);
        return e;
    }

    /// <summary>
    /// Writes a field by name, public or private. A misspelt name makes GetField return null, and
    /// the call then throws NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
