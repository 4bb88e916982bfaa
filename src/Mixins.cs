/*
 * Builds weapon behaviour from small components: a CallMixinActions passes only when active and
 * every check mixin passes, then runs its action mixins in list order. CheckAmmo is one such
 * piece, gating a shot on ammo left and spending it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class CallMixinActions : MixinBase {
    public bool isActive;
    public List<MixinBase> actionMixins;
    public List<MixinBase> checkMixins;

    public override bool Check() {
        if (isActive == false) return false;
        // Stops at the first failure, so later checks and their side effects don't run; an empty
        // list passes.
        for (int i = 0; i < checkMixins.Count; i++) {
            if (checkMixins[i].Check() == false) {
                return false;
            }
        }

        return true;
    }

    public override void Action() {
        if (isActive == false) return;

        for (int i = 0; i < actionMixins.Count; i++) {
            actionMixins[i].Action();
        }
    }
}

public class CheckAmmo : MixinActionable {
    public FloatVariable clip;
    public float ammoPerShot;
    [SerializeField] private AudioClip click;
    private AudioSource source;
    private bool ready;

    private void Awake() {
        ready = true;
        source = GetComponent<AudioSource>();
    }

    public override bool Check() {
        // Passes when a shot leaves zero or more: clip 1 at 1 per shot passes, clip 0.5 fails.
        if (clip.Value - ammoPerShot >= 0) {
            return true;
        }
        else {
            // The ready flag limits the click to once per length of the click sound; the linked
            // mixin runs on every failed check.
            if (source != null && click != null && ready) {
                source.PlayOneShot(click);
                StartCoroutine(Cooldown());
            }

            if (actionMixin != null) {
                actionMixin.CheckAndAction();
            }

            return false;
        }
    }

    public override void Action() {
        clip.ApplyChange(-ammoPerShot);
    }

    IEnumerator Cooldown() {
        ready = false;
        yield return new WaitForSeconds(click.length);
        ready = true;
    }
}

/// <summary>
/// Base of the weapon logic pieces: Check passes by default and Action does nothing.
/// </summary>
public class MixinBase : MonoBehaviour {
    public virtual bool Check() {
        return true;
    }

    public virtual void Action() {
    }

    public void CheckAndAction() {
        if (Check()) {
            Action();
        }
    }
}

/// <summary>
/// A mixin that links to another mixin it can run.
/// </summary>
public class MixinActionable : MixinBase {
    public MixinBase actionMixin;
}
