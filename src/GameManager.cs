/*
 * Keeps one manager across scene loads and counts player deaths in PlayerPrefs. After a death it
 * reloads the current scene two seconds later. After each scene load it finds the player again and
 * resets the shotgun ammo, grenade and overheat values.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    private static GameManager _instance;

    /// <summary>
    /// Static so that other components, such as Turret in its Awake, can read the player without
    /// holding a reference to the manager. It is refreshed on every scene load.
    /// </summary>
    public static PlayerBase PlayerInstance;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }

        else if (_instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);

        PlayerInstance = FindObjectOfType<PlayerBase>();
    }

    [SerializeField] FloatVariable shotgunAmmo;
    [SerializeField] FloatVariable grenades;
    [SerializeField] FloatVariable overheat;

    public void PlayerDied()
    {
        int deaths = PlayerPrefs.GetInt("Deaths", 0);
        deaths = deaths + 1;
        PlayerPrefs.SetInt("Deaths", deaths);

        StartCoroutine(WaitAndRespawn());
    }

    IEnumerator WaitAndRespawn()
    {
        yield return new WaitForSeconds(2f);
        // Reloading by build index raises sceneLoaded, which runs RefreshReferences.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode) => RefreshReferences();

    void RefreshReferences()
    {
        PlayerInstance = FindObjectOfType<PlayerBase>();
        shotgunAmmo.SetValue(100);
        grenades.SetValue(50);
        overheat.SetValue(0);
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
