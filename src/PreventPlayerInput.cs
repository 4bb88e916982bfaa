/*
 * Blocks UI clicks for three seconds by making this object's image catch raycasts, and lets clicks
 * through again at any other time. A caller has to run PreventInput as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PreventPlayerInput : MonoBehaviour
{
    private Image prevention;
    // Start is called before the first frame update
    void Start()
    {
        prevention = GetComponent<Image>();
        prevention.raycastTarget = false;
    }

    public IEnumerator PreventInput()
    {
        prevention.raycastTarget = true;

        yield return new WaitForSeconds(3f);

        prevention.raycastTarget = false;
    }
}
