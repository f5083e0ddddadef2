/*
 * Starts legacy Animation components across the loaded scenes as they appear. While enabled, a
 * coroutine rescans every scanInterval seconds, including inactive objects. For each component not
 * yet handled, it applies the speed and wrap settings to every clip state, then plays the default
 * clip or else the first clip found. Components that play are remembered and skipped on later
 * scans, while those that fail are tried again on every scan.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CityBuildingAnimationAutoPlayer : MonoBehaviour
{
    [Header("Animation Settings")]
    [Range(0.1f, 3f)]
    public float animationSpeed = 1f;

    public bool loopAnimations = true;

    [Header("Search Settings")]
    public float scanInterval = 0.5f;

    private Coroutine scanCoroutine;

    /// <summary>
    /// This set survives disable and enable, so re-enabling restarts scanning without replaying
    /// components that were already started.
    /// </summary>
    private readonly HashSet<Animation> controlledAnimations =
        new HashSet<Animation>();

    private void OnEnable()
    {
        scanCoroutine = StartCoroutine(ScanCityForAnimations());
    }

    private IEnumerator ScanCityForAnimations()
    {
        while (true)
        {
            ScanForAnimations();
            yield return new WaitForSeconds(scanInterval);
        }
    }

    private void ScanForAnimations()
    {
        // Passing true includes components on inactive objects, and the whole search repeats on
        // every scan.
        Animation[] allAnimations =
            FindObjectsOfType<Animation>(true);

        if (allAnimations == null || allAnimations.Length == 0)
            return;

        foreach (Animation anim in allAnimations)
        {
            if (anim == null)
                continue;

            if (controlledAnimations.Contains(anim))
                continue;

            if (TryPlayAnimation(anim))
            {
                controlledAnimations.Add(anim);
            }
        }
    }

    private bool TryPlayAnimation(Animation animationComponent)
    {
        if (animationComponent == null)
            return false;

        List<string> validClipNames = new List<string>();

        foreach (AnimationState state in animationComponent)
        {
            // States without a clip are skipped and do not count toward having something to play.
            if (state == null || state.clip == null)
                continue;

            validClipNames.Add(state.name);

            state.speed = animationSpeed;

            if (loopAnimations)
                state.wrapMode = WrapMode.Loop;
            else
                state.wrapMode = WrapMode.Once;
        }

        if (validClipNames.Count == 0)
        {
            Debug.LogWarning(
                "CITY ANIMATION: No valid Animation Clip found on " +
                animationComponent.gameObject.name
            );

            return false;
        }

        string clipToPlay = null;

        // The default clip is used only if a state with the same name exists; otherwise the first
        // valid state in enumeration order is played.
        if (animationComponent.clip != null)
        {
            foreach (string clipName in validClipNames)
            {
                if (clipName == animationComponent.clip.name)
                {
                    clipToPlay = clipName;
                    break;
                }
            }
        }

        if (string.IsNullOrEmpty(clipToPlay))
        {
            clipToPlay = validClipNames[0];

            Debug.Log(
                "CITY ANIMATION: Default clip missing. Using first valid clip → " +
                clipToPlay + " on " +
                animationComponent.gameObject.name
            );
        }

        AnimationState targetState = animationComponent[clipToPlay];

        if (targetState != null)
        {
            targetState.speed = animationSpeed;
            targetState.wrapMode =
                loopAnimations ? WrapMode.Loop : WrapMode.Once;
        }

        // When Play returns false, the component stays out of the set, so it is tried and warned
        // about again on the next scan.
        if (animationComponent.Play(clipToPlay))
        {
            Debug.Log(
                "CITY ANIMATION PLAY: " +
                animationComponent.gameObject.name +
                " → " + clipToPlay
            );

            return true;
        }

        Debug.LogWarning(
            "CITY ANIMATION: Failed to play " +
            clipToPlay +
            " on " +
            animationComponent.gameObject.name
        );

        return false;
    }

    private void OnDisable()
    {
        if (scanCoroutine != null)
        {
            StopCoroutine(scanCoroutine);
            scanCoroutine = null;
        }
    }
}
