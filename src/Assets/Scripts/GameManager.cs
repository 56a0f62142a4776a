/*
 * Runs a match between the two teams and keeps the score display current. Every frame it has each
 * non-obstacle tile apply its queued tick damage, then sums tile values per team, writes the score
 * texts and moves a slider toward team 0's share of the total. Tick only queues damage between
 * neighbouring tiles; that damage lands on the next frame's CalculateScore. Players get a team in
 * turn as they register and are placed on random corner cells. PreGame, StartGame and EndGame
 * switch between the pre-game and post-game object sets, and EndGame shows the message for the
 * highest-scoring team.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it exists before any Player.Start calls RegisterPlayer.
    /// </summary>
    public static GameManager instance;
    private List<Player> players;
    [SerializeField]
    private int teamCount = 2;

    [SerializeField]
    private List<TextMeshProUGUI> ScoreTextBoxes;
    [SerializeField]
    private float scoreLerpSpeed = 0.1f;
    [SerializeField]
    private Slider scoreSlider;
    float totalScore;

    [SerializeField]
    private List<GameObject> PreGameObjects;
    [SerializeField]
    private List<GameObject> PostGameObjects;
    [SerializeField]
    private TextMeshProUGUI WinMessageBox;
    [SerializeField]
    private List<string> WinMessages;

    private void Awake()
    {
        instance = this;
        players = new List<Player>();

        PreGame();
    }

    private void Update()
    {
        CalculateScore();
        // With no score at all the slider snaps to the middle instead of dividing by zero.
        if(totalScore > 0)
        {
            float current = scoreSlider.value;
            // Team 0's share of all points, e.g. scores 30 and 10 give 0.75; the slider moves
            // toward it by at most scoreLerpSpeed per second.
            float target = scores[0] / totalScore;
            scoreSlider?.SetValueWithoutNotify(Mathf.MoveTowards(current, target, scoreLerpSpeed * Time.deltaTime));
        }
        else
        {
            scoreSlider.value = 0.5f;
        }
    }

    List<float> scores;
    /// <summary>
    /// Rebuilds scores from scratch every frame; checkWinner reads the last result.
    /// </summary>
    void CalculateScore()
    {
        scores = new List<float>();
        for (int i = 0; i < teamCount; i++)
        {
            scores.Add(0);
        }
        foreach(Tile t  in GridManager.instance.tiles.Values)
        {
            if(t.type != TileType.OBSTACLE)
            {
                t.ResolveTick();
                var scoreData = t.Score();
                // Item1 is the tile's Element cast to an index, so teamCount has to cover every
                // Element value; each tile adds between 0 and its maxValue.
                scores[(int)scoreData.Item1] += scoreData.Item2;
            }
        }
        
        totalScore = 0;
        for (int i = 0; i < scores.Count; i++)
        {
            if (ScoreTextBoxes.Count > i)
            {
                ScoreTextBoxes[i].text = ((int)scores[i]).ToString();
            }
            totalScore += scores[i];
        }
    }

    /// <summary>
    /// Each tile only queues damage on its neighbours here, so the spread depends on values from
    /// before this tick and not on dictionary order.
    /// </summary>
    public void Tick()
    {
        foreach(Tile t  in GridManager.instance.tiles.Values)
        {
            t.ApplyTickEffect();
        }
    }

    public void RegisterPlayer(Player p)
    {
        // Teams alternate by join order: first player Fire (0), second Plant (1), third Fire
        // again.
        p.element = (Element)(players.Count % teamCount);
        players.Add(p);
        // Before the match starts, every player is placed again each time one joins.
        if (TimeManager.instance.paused)
        {
            DistributePlayers();
        }
    }

    public void DistributePlayers()
    {
        List<Vector2Int> availablePositions = new List<Vector2Int>();
        Vector2Int gridSize = GridManager.instance.gridSize;
        // The four spawn cells sit one cell in from each corner of the board.
        if(players.Count <= 4)
        {
            availablePositions.Add(new Vector2Int(1, 1));
            availablePositions.Add(new Vector2Int(1, gridSize.y - 2));
            availablePositions.Add(new Vector2Int(gridSize.x - 2, 1));
            availablePositions.Add(new Vector2Int(gridSize.x - 2, gridSize.y - 2));
        }

        for (int i = 0; i < players.Count; i++)
        {
            int index = UnityEngine.Random.Range(0, availablePositions.Count);
            Vector2Int pos = availablePositions[index];
            // Removing the drawn cell keeps two players from sharing a spawn.
            availablePositions.RemoveAt(index);
            players[i].SetPosition(GridManager.instance.GetTileAtLocation(pos).transform.position);
        }
    }

    public void PreGame()
    {
        foreach(GameObject o in PreGameObjects)
        {
            o.gameObject.SetActive(true);
        }
        foreach (GameObject o in PostGameObjects)
        {
            o.gameObject.SetActive(false);
        }
    }

    public void StartGame()
    {

        foreach (GameObject o in PreGameObjects)
        {
            o.gameObject.SetActive(false);
        }
        foreach (GameObject o in PostGameObjects)
        {
            o.gameObject.SetActive(false);
        }
        TimeManager.instance.StartGame();
    }

    public void EndGame()
    {
        foreach (GameObject o in PreGameObjects)
        {
            o.gameObject.SetActive(false);
        }
        foreach (GameObject o in PostGameObjects)
        {
            o.gameObject.SetActive(true);
        }
        // WinMessages is indexed by team, using the scores from the last CalculateScore.
        WinMessageBox.text = WinMessages[checkWinner()];
    }

    /// <summary>
    /// Only a strictly higher score replaces the leader, so ties go to the lower team index and
    /// all-zero scores give team 0.
    /// </summary>
    int checkWinner()
    {
        float maxScore = 0;
        int winner = 0;
        for (int i = 0; i < scores.Count; i++)
        {
            if(scores[i] > maxScore)
            {
                winner = i;
                maxScore = scores[i];
            }
        }
        return winner;
    }

    public void RestartGame()
    {
        // Reloading the active scene resets all state, including the static instances set on load.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void MainMenu()
    {
        SceneManager.LoadScene(0);
    }
}
