/*
 * Keeps a character's health and one pending order, and reports its creation, death and
 * destruction to the GameManager by message. OrderInteraction sends the NavMeshAgent to the spot
 * the interaction picks. Update carries the order out once the agent has neither a pending path
 * nor a current one.
 */
using UnityEngine;
using UnityEngine.AI;

public class CharacterControl : MonoBehaviour
{
    public int health = 100;

    [HideInInspector]
    public bool ragdolled;

    private NavMeshAgent _agent;
    private ObjectInteraction _order;

    void Start()
    {
        _agent = GetComponent<NavMeshAgent>();
        GameManager.instance.gameObject.SendMessage("OnCharacterCreate", this);
    }

    void Update()
    {
        //carry out the order once arrived
        if (_order != null && !_agent.pathPending && !_agent.hasPath)
        {
            var order = _order;
            // The order is cleared before Interact runs, so an order given during Interact is not
            // wiped afterwards.
            _order = null;
            order.Interact(gameObject);
        }
    }

    void OnDestroy()
    {
        if (GameManager.instance)
        {
            GameManager.instance.gameObject.SendMessage("OnCharacterDestroy", this);
        }
    }

    void OnWeaponHit(int damage)
    {
        health -= damage;
        if (health <= 0)
        {
            Die();
        }
    }

    public void Die()
    {
        // Repeat deaths are ignored, so OnCharacterDie is sent only once.
        if (ragdolled)
        {
            return;
        }
        health = 0;
        ragdolled = true;
        OrderCancel(true);
        GameManager.instance.gameObject.SendMessage("OnCharacterDie", this);
    }

    public bool IsAlive()
    {
        return !ragdolled;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public void OrderInteraction(ObjectInteraction interaction, Vector3 pos)
    {
        _order = interaction;
        _agent.SetDestination(interaction.GetDestination(gameObject, pos));
    }

    public void OrderCancel(bool stop)
    {
        _order = null;
        if (stop)
        {
            _agent.ResetPath();
        }
    }
}
