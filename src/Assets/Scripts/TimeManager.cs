/*
 * Counts down a match and sends periodic ticks through serialized UnityEvents. StartGame resets
 * both timers and unpauses; while unpaused, Update subtracts frame time, fires OnTick when the
 * tick timer runs out, and when the match time runs out pauses the game and fires OnOutOfTime.
 * Because Update returns early once paused, OnOutOfTime fires once per StartGame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class TimeManager : MonoBehaviour
{
    public static TimeManager instance;

    public int MaxTime = 60;
    private float currentTime;
    public float TickRate = 1.0f;
    private float tickTime;
    /// <summary>
    /// Starts true so nothing runs before StartGame; GameManager and Player also read it.
    /// </summary>
    public bool paused = true;

    [SerializeField]
    private UnityEvent OnTick;
    [SerializeField]
    private UnityEvent OnOutOfTime;
    [SerializeField]
    private TextMeshProUGUI timerDisplay;

    private void Awake()
    {
        instance = this;
    }

    [ContextMenu("StartGame")]
    public void StartGame()
    {
        tickTime = TickRate;
        currentTime = MaxTime;
        UnPause();
    }

    public void Pause()
    {
        // A time scale of 0 stops deltaTime-driven motion and physics steps as well as this
        // countdown.
        Time.timeScale = 0.0f;
        paused = true;
    }

    public void UnPause()
    {
        Time.timeScale = 1.0f;
        paused = false;
    }

    // Update is called once per frame
    void Update()
    {
        if(paused)
        {
            return;
        }
        tickTime -= Time.deltaTime;
        currentTime -= Time.deltaTime;
        Draw();
        // At most one tick fires per frame.
        if(tickTime <= 0)
        {
            Tick();
        }
        if (currentTime <= 0)
        {
            ResolveOutOfTime();
        }
    }


    void Tick()
    {
        // Adding rather than resetting keeps the overshoot, e.g. -0.05 becomes 0.95, so the
        // average rate stays at one tick per TickRate seconds.
        tickTime += TickRate;
        OnTick.Invoke();
        Debug.Log("Tick");
    }

    void ResolveOutOfTime()
    {
        Pause();
        OnOutOfTime.Invoke();
        Debug.Log("Out Of Time");
    }

    void Draw()
    {
        if(timerDisplay)
            timerDisplay.text = ((int)currentTime).ToString();
    }
}
/// <summary>
/// Its values double as indices for scores, win messages, character models, shoot effects and
/// gradients.
/// </summary>
public enum Element
{
    Fire,
    Plant
}
