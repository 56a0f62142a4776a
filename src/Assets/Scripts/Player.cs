/*
 * Drives one player. Input callbacks store the latest axis and shoot values, and FixedUpdate turns
 * them into movement, facing and shooting, doing nothing while the match is paused. Facing snaps
 * to the stronger axis, so shots run along a grid row or column. While shooting, the player stands
 * still, the force area and the shoot effect of the player's element are shown, and each tile in
 * the line starting under the player gains or loses value for that element. The team, and with it
 * the visible character model, comes from GameManager on Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Player : MonoBehaviour
{
    public Element element;
    [SerializeField]
    private CharacterController controller;
    [SerializeField]
    float moveSpeed;
    [SerializeField]
    private float fireThreshold = 0.1f;
    [SerializeField]
    private int shootRange = 2;
    [SerializeField]
    private float shootEffectRotation = 1;
    [SerializeField]
    private List<Transform> shootEffect;
    [SerializeField]
    private Transform forceArea;
    [SerializeField]
    private float shootDamage = 1;
    [SerializeField]
    private List<Animator> characters;

    /// <summary>
    /// Facing kept on one axis with components -1, 0 or 1; starts at +z.
    /// </summary>
    Vector3 orthoDir;

    [SerializeField]
    LayerMask tileLayer;

    float moveX;
    float moveY;
    bool fire = false;

    // Start is called before the first frame update
    void Start()
    {
        GameManager.instance.RegisterPlayer(this);
        orthoDir = new Vector3(0, 0, 1);
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].gameObject.SetActive((int)element == i);
        }
    }

    /// <summary>
    /// The controller is switched off around the write so the teleport is not undone by it.
    /// </summary>
    public void SetPosition(Vector3 pos)
    {
        controller.enabled = false;
        this.transform.position = pos;
        controller.enabled = true;
    }

    private void FixedUpdate()
    {
        if(TimeManager.instance.paused)
        {
            return;
        }
        Vector3 move = new Vector3(moveX, 0, moveY);
        if (move.magnitude > 1)
        {
            move = move.normalized;
        }
        // E.g. input (0.6, -0.8) picks -z; equal magnitudes, including no input, keep the previous
        // facing.
        if (Mathf.Abs(move.x) > Mathf.Abs(move.z))
        {
            orthoDir.z = 0;
            orthoDir.x = Mathf.Sign(move.x);
        }
        else if (Mathf.Abs(move.z) > Mathf.Abs(move.x))
        {
            orthoDir.x = 0;
            orthoDir.z = Mathf.Sign(move.z);
        }
        controller.transform.forward = orthoDir;
        if (!fire)
        {
            controller.Move(move * moveSpeed * Time.fixedDeltaTime);
            // Keeps the player on the ground plane after each move.
            SetPosition(new Vector3(transform.position.x, 0, transform.position.z));
        }
        forceArea.localScale = new Vector3(1, 1, shootRange);
        forceArea.gameObject.SetActive(fire);
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].gameObject.SetActive((int)element == i);
            characters[i].SetBool("Move",!fire && move.magnitude > 0.1f );
        }
        for (int i = 0; i < shootEffect.Count; i++)
        {
            var ef = shootEffect[i];
            ef.gameObject.SetActive(i == (int)element && fire);
            // Spins the visible effect around its own axis at shootEffectRotation degrees per
            // second of game time.
            ef.transform.localRotation = Quaternion.Euler(0, 0, shootEffectRotation * Time.time);
            ef.localScale = new Vector3(1, 1, shootRange );
        }

        if (fire)
        {
            Debug.Log("firing");

            RaycastHit hit;
            // Finds the tile under the player by casting down from one unit above it against
            // tileLayer only.
            if(Physics.Raycast(transform.position + Vector3.up, Vector3.down,out hit,100.0f, tileLayer))
            {
                Debug.Log("Hit");
                Tile t = hit.collider.GetComponent<Tile>();
                // One more than shootRange because the line includes the tile under the player;
                // shootRange 2 covers that tile and the next two ahead.
                var tiles = GridManager.instance.GetTileLine(t.coordinates,new Vector2Int((int)orthoDir.x,(int)orthoDir.z), shootRange + 1);
                for (int i = 0; i < tiles.Count; i++)
                {
                    // In FixedUpdate Time.deltaTime reports the fixed step, so a tile shifts by
                    // shootDamage per second of shooting.
                    tiles[i].Apply(element, Time.deltaTime * shootDamage);
                }
            }

        }
    }

    public void OnVertical(InputValue value)
    {
        float axisPosition = value.Get<float>();
        moveY = axisPosition;
    }

    public void OnHorizontal(InputValue value)
    {
        float axisPosition = value.Get<float>();
        moveX = axisPosition;
    }
 
    public void OnShoot(InputValue value)
    {
        float axisPosition = value.Get<float>();
        // Analog input counts as firing only above fireThreshold.
        fire = axisPosition > fireThreshold;
    }
}
