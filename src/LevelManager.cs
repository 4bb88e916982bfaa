using UnityEngine;

public class LevelManager : MonoBehaviour {
    public float TimerStartTime;
    public Transform CurCheckPoint;

    private void Awake() {
        TimerStartTime = Time.time;
    }
}
