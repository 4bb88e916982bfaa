/*
 * On the player touching its trigger, adds a fixed amount to a shared FloatVariable, plays a
 * pickup sound, makes the sprite transparent and disables its box collider, then destroys the
 * object once the clip has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Collectables : MonoBehaviour
{
    [SerializeField] FloatVariable collectableType;
    [SerializeField] int amount;
    [SerializeField] AudioClip sound;
    [SerializeField] AudioSource source;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            source = GetComponent<AudioSource>();
            collectableType.ApplyChange(amount);
            source.PlayOneShot(sound);
            StartCoroutine(Colorless());
            // Destruction waits for the clip length so the one-shot sound on this object's own
            // AudioSource is not cut off.
            Destroy(gameObject, sound.length);
        }
    }

    IEnumerator Colorless()
    {
        float time = 0f;
        Color color = Color.white;
        color.a = 0f;
        var sprite = GetComponent<SpriteRenderer>();
        if (GetComponent<BoxCollider2D>() != null)
            GetComponent<BoxCollider2D>().enabled = false;

        // The sprite is held transparent each frame until 0.1 s past the clip length.
        while (time <= sound.length + 0.1f)
        {
            sprite.color = color;
            yield return null;
            time += Time.deltaTime;
        }
    }
}
