/*
 * Shows seconds elapsed since the level manager's start time on a TextMeshPro label each frame
 * while counting is enabled; turning it off freezes the last value.
 */
using TMPro;
using UnityEngine;

public class Timer : MonoBehaviour
{
    public bool shouldCountUp = true;
    public float currentTime;
    private TextMeshProUGUI text;

    private LevelManager levelManager;


    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        levelManager = FindObjectOfType<LevelManager>();
    }


    void Update()
    {
        if (shouldCountUp == true)
        {
            currentTime = Time.time - levelManager.TimerStartTime;
            // F1 gives one decimal place, so 10.34 seconds shows as 10.3.
            text.text = currentTime.ToString("F1");
        }
    }
}
