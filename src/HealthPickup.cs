/*
 * On the player touching its trigger, heals the player's PlayerBase by a set amount, plays a
 * sound, hides the child sprite and disables the box collider, then destroys itself after the clip
 * length.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class HealthPickup : MonoBehaviour
{
    [SerializeField] float healAmmount;
    [SerializeField] AudioClip healSound;
    [SerializeField] AudioSource source;

    public virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            source = GetComponent<AudioSource>();
            other.GetComponent<PlayerBase>().ApplyHealthChange(healAmmount);
            source.PlayOneShot(healSound);
            StartCoroutine(Colorless());
            Destroy(gameObject, healSound.length);
        }
    }

    IEnumerator Colorless()
    {
        float time = 0f;
        Color color = Color.white;
        color.a = 0f;
        var sprite = GetComponentInChildren<SpriteRenderer>();
        // With the collider disabled, OnTriggerEnter2D cannot fire again, so the player is not
        // healed twice while destruction waits for the sound.
        if (GetComponent<BoxCollider2D>() != null)
            GetComponent<BoxCollider2D>().enabled = false;

        while (time <= healSound.length + 0.1f)
        {
            sprite.color = color;
            yield return null;
            time += Time.deltaTime;
        }
    }
}
