// Stand-in for MEC (More Effective Coroutines): its global extension methods CancelWith and Delay.
using System.Collections.Generic;
using MEC;
using UnityEngine;

public static class MECExtensionMethods
{
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
    {
        while (gameObject != null && gameObject.activeInHierarchy && coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
    }

    public static IEnumerator<float> Delay(this IEnumerator<float> coroutine, float timeToDelay)
    {
        yield return Timing.WaitForSeconds(timeToDelay);
        while (coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
    }
}
