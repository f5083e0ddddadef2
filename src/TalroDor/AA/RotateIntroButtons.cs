/*
 * Spins this object around the z axis while it is enabled: after a 0.1 second delay, a DOTween
 * rotation turns it -360 degrees every 10 seconds and loops incrementally. Disabling stops the
 * pending coroutine and kills the tween, so re-enabling starts a fresh one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace TalroDor.AA
{
    public class RotateIntroButtons : MonoBehaviour
    {
        private Tween rotateTween;

        private void OnEnable()
        {
            StartCoroutine(DoRotate());
        }
        private void OnDisable()
        {
            StopAllCoroutines();

            if (rotateTween != null)
            {
                rotateTween.Kill();
                rotateTween = null;
            }
        }

        IEnumerator DoRotate()
        {
            yield return new WaitForSeconds(0.1f);
            rotateTween = transform.DORotate(Vector3.back * 360, 10, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
        }
    }
}
