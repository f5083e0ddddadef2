/*
 * On enable, including in edit mode, starts a 2-second DOTween move of each target to world x = 5,
 * and keeps the tweens so OnDisable can kill them without completing them.
 */
using DG.Tweening;
using UnityEngine;

[ExecuteInEditMode]
public class TweenManager : MonoBehaviour
{

    [SerializeField] private Transform[] targets;

    Tween[] tweens;

    private void OnEnable()
    {
        if (targets == null)
        {
            return;
        }

        tweens = new Tween[targets.Length];

        for (int i = 0; i < targets.Length; i++)
        {
            // The false argument turns off snapping to whole values.
            tweens[i] = targets[i].DOMoveX(5f, 2f, false);
        }
    }

    void OnDisable()
    {
        foreach (Tween tween in tweens)
        {
            tween.Kill(false);
        }
        tweens = null;
    }
}
