/*
 * Plays a punch animation each time the object is enabled or DoAnimationRoutine is called: scale
 * grows from the base size to 10 over 0.7 seconds, then falls back over another 0.7 seconds.
 * Unscaled time keeps it running while the game is paused. Starting a new animation stops the
 * stored one, so only one runs at a time.
 */
using System.Collections;
using UnityEngine;

namespace Meltavio.CompletionistMap;

public class MarkerAnimation : MonoBehaviour
{
    private Coroutine? _activeAnimation;
    /// <summary>
    /// HUD pins use a base scale of 1 instead of the configured map pin size.
    /// </summary>
    public bool IsHUDPin = false;

    private void OnEnable()
    {
        _activeAnimation = StartCoroutine(DoAnimation());
    }

    private void OnDisable()
    {
        if (_activeAnimation is not null)
            StopCoroutine(_activeAnimation);
    }

    public void DoAnimationRoutine()
    {
        if (_activeAnimation is not null)
            StopCoroutine(_activeAnimation);

        _activeAnimation = StartCoroutine(DoAnimation());
    }

    private IEnumerator DoAnimation()
    {
        float duration1 = 0.7f;
        float duration2 = 0.7f;
        float time = 0f;

        float bigScale = 10f; // target scale at peak

        // Small -> big
        while (time < duration1)
        {
            time += Time.unscaledDeltaTime;
            float t = time / duration1;
            
            transform.localScale = Vector3.one * Mathf.Lerp(GetDesiredScale(), bigScale, PunchyFallEase(t));
            yield return null;
        }

        time = 0f;

        // Big -> small
        while (time < duration2)
        {
            time += Time.unscaledDeltaTime;
            float t = time / duration2;

            // The inverted ease makes the shrink fast at first: halfway through, scale is about 3%
            // of the way above base.
            transform.localScale = Vector3.one * Mathf.Lerp(GetDesiredScale(), bigScale,
                1f - PunchyFallEase(t));
            yield return null;
        }

        // Ensure end state  
        transform.localScale = Vector3.one * GetDesiredScale();
    }
    
    /// <summary>
    /// Quintic ease-out: t = 0.5 gives 1 - 0.5^5 ≈ 0.97, so most of the change happens early.
    /// </summary>
    float PunchyFallEase(float t)
    {
        t = Mathf.Clamp01(t);
        return 1f - Mathf.Pow(1f - t, 5.0f);
    }

    /// <summary>
    /// Stops any running animation and snaps to base scale.
    /// </summary>
    public void ClearAnimation()
    {
        if (_activeAnimation is not null)
            StopCoroutine(_activeAnimation);

        transform.localScale = Vector3.one * GetDesiredScale();
    }

    private float GetDesiredScale()
    {
        if (IsHUDPin)
            return 1f;
        return ModOptions.SizeForMapPins.Value;
    }
}
