/*
 * Starts the first boss encounter when an object tagged Player enters this trigger: it closes
 * every listed door and tells the boss and its checker to start acting. BossHealth reports the
 * boss's health and, once the boss reference compares equal to null after the boss is destroyed,
 * shows the tutorial object and returns zero.
 */
using UnityEngine;

public class ActivateFight : MonoBehaviour
{
    public bool Activated { get; private set; }

    public Sprite bossIcon;

    [SerializeField] private Boss1Checker check;
    [SerializeField] private Boss1 boss;
    [SerializeField] private Door[] doors;
    [SerializeField] private GameObject tuto;

    private void Start()
    {
        Activated = false;
        tuto.SetActive(false);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            // Activated is never reset, so later entries into the trigger do nothing.
            if (!Activated)
            {
                Activated = true;
                foreach(Door door in doors)
                {
                    door.DoorClose();
                }
                boss.StartActing();
                check.StartActing();
            }
        }
    }

    public float BossHealth
    {
        get
        {
            if (boss == null)
            {
                tuto.SetActive(true);
                return 0.0f;
            }
            else
            {
                
                return boss.GetHealth;
            } 
                   
        }       
    }
}
