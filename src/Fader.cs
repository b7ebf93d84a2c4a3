/*
 * Fades a CanvasGroup's alpha between 0 and 1 over FadeDuration seconds and reports the end
 * through a callback. StartFadeIn or StartFadeOut sets the direction and stores the callback,
 * Update steps FadeAlpha each frame until it reaches a bound, and FadeFinished calls the callback
 * with true and clears it. Starting a new fade first calls the pending callback with false.
 */
using UnityEngine;

public class Fader : MonoBehaviour {
    private static Fader _instance;
    public static Fader Instance {
        get {
            // Found lazily and cached: only a Fader on a GameObject named "FadeCanvas" qualifies.
            // If none exists, the error is logged, null is returned, and the search repeats on the
            // next access.
            if (_instance == null) {
                var faders = FindObjectsOfType<Fader>();

                foreach (Fader f in faders) {
                    if (f.gameObject.name.Equals("FadeCanvas")) {
                        _instance = f;
                        break;
                    }
                }

                if (_instance == null) {
                    TordelinPlugin.LogError("screen fader not found!");
                }
            }

            return _instance;
        }
    }

    public CanvasGroup Group;
    public eFadeState FadeState;

    public float StartAlpha = 1f;
    public float FadeAlpha = 1f;
    public float FadeDuration = 0.25f;

    private FadingDelegate callback;

    public enum eFadeState {
        FADE_NONE = 0,
        FADE_PAUSED,
        FADE_IN,
        FADE_OUT,
        FADE_MAX
    }

    public delegate void FadingDelegate(Fader fader, bool finish);

    public void StartFadeIn(FadingDelegate d) {
        if (callback != null) {
            callback(this, false);
        }
        callback = d;

        FadeState = eFadeState.FADE_IN;
    }

    public void StartFadeOut(FadingDelegate d) {
        if (callback != null) {
            callback(this, false);
        }
        callback = d;

        FadeState = eFadeState.FADE_OUT;
    }
    public void Reset() {
        FadeAlpha = StartAlpha;
    }

    public void ForceFinish() {
        // Snaps to the end of the current direction; any state other than FADE_IN snaps to 0.
        FadeAlpha = (FadeState == eFadeState.FADE_IN) ? 1f : 0f;
        FadeState = eFadeState.FADE_NONE;
        Group.alpha = FadeAlpha;
        FadeFinished();
    }

    public string GetFadeStateName(eFadeState state) {
        string[] mStateList = { "FADE_NONE", "FADE_PAUSED", "FADE_IN", "FADE_OUT" };
        return mStateList[(int)state];
    }

    private void FadeFinished() {
        if (callback != null) {
            callback(this, true);
            callback = null;
        }
    }

    private void Update() {
        // Steps only while fading in or out, and a zero deltaTime freezes the fade. With deltaTime
        // 0.05 and FadeDuration 0.25, alpha moves 0.2 per frame, so a full fade takes five frames.
        if ((int)FadeState > ((int)eFadeState.FADE_PAUSED) && Time.deltaTime > 0f) {
            float delta = Time.deltaTime / FadeDuration *
                            (FadeState == eFadeState.FADE_IN ? 1f : -1f);

            FadeAlpha += delta;

            if (FadeAlpha <= 0f) {
                FadeAlpha = 0f;
                FadeState = eFadeState.FADE_NONE;
                FadeFinished();
                TordelinPlugin.LogDebug("FadeState = FADE_NONE");
            } else if (FadeAlpha >= 1f) {
                FadeAlpha = 1f;
                FadeState = eFadeState.FADE_NONE;
                FadeFinished();
                TordelinPlugin.LogDebug("FadeState = FADE_NONE");
            }

            Group.alpha = FadeAlpha;
        }
    }
}
