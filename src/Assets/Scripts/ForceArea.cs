/*
 * Pushes the CharacterController of each collider that stays inside this trigger along this
 * object's forward direction, at moveSpeed units per second.
 */
using UnityEngine;

public class ForceArea : MonoBehaviour
{
    [SerializeField]
    private float moveSpeed;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerStay(Collider other)
    {
        Debug.Log("STAY");
        other.GetComponent<CharacterController>().Move(this.transform.forward * Time.fixedDeltaTime*moveSpeed );
    }
}
