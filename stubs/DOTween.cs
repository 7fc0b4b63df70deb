// Stand-in of the DOTween plug-in: DOMove moves a transform to a point over the duration, frame by frame.
using System.Collections;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener { }
}

namespace DG.Tweening
{
    public class Tweener { }

    public static class ShortcutExtensions
    {
        static Runner m_runner;

        class Runner : MonoBehaviour { }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            if (m_runner == null) m_runner = new GameObject("[DOTween]").AddComponent<Runner>();
            var tween = new TweenerCore<Vector3, Vector3, VectorOptions>();
            m_runner.StartCoroutine(Move(target, endValue, duration, tween));
            return tween;
        }

        static IEnumerator Move(Transform target, Vector3 end, float duration, Tweener tween)
        {
            Vector3 start = target.position;
            float began = Time.time;
            while (target != null)
            {
                float t = duration <= 0 ? 1 : (Time.time - began) / duration;
                if (t >= 1) { target.position = end; yield break; }
                // The move is linear; DOTween eases by default (OutQuad).
                target.position = start + (end - start) * t;
                yield return null;
            }
        }
    }
}
