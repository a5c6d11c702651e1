// Stand-in for the LeanTween tweening asset: the scale and text-colour tweens that UIHelper starts,
// moved over the frames by a hidden behaviour of its own until done or cancelled.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries only a target, a duration and a setter; the LeanTween library's LTDescr also offers
/// chained settings such as setEase, setDelay and setOnComplete, none of which this stub has.
/// </summary>
public class LTDescr
{
    internal GameObject target;
    internal float time, passed;
    internal System.Action<float> apply;
}

public static class LeanTween
{
    internal static readonly List<LTDescr> s_Tweens = new List<LTDescr>();
    static LeanTweenRunner s_Runner;

    public static bool isTweening(GameObject gameObject) => s_Tweens.Exists(t => t.target == gameObject);

    public static void cancel(GameObject gameObject) => s_Tweens.RemoveAll(t => t.target == gameObject);

    public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time)
    {
        Vector3 from = rectTransform.localScale;
        return Add(rectTransform.gameObject, time, k => rectTransform.localScale = Vector3.Lerp(from, to, k));
    }

    public static LTDescr colorText(RectTransform rectTransform, Color to, float time)
    {
        Text text = rectTransform.GetComponent<Text>();
        Color from = text.color;
        return Add(rectTransform.gameObject, time, k => text.color = Color.Lerp(from, to, k));
    }

    static LTDescr Add(GameObject target, float time, System.Action<float> apply)
    {
        if (!s_Runner) s_Runner = new GameObject("~LeanTween").AddComponent<LeanTweenRunner>();
        var tween = new LTDescr { target = target, time = time, apply = apply };
        s_Tweens.Add(tween);
        return tween;
    }
}

public class LeanTweenRunner : MonoBehaviour
{
    void Update()
    {
        foreach (var tween in LeanTween.s_Tweens.ToArray())
        {
            tween.passed += Time.deltaTime;
            tween.apply(tween.time > 0f ? tween.passed / tween.time : 1f);
            if (tween.passed >= tween.time) LeanTween.s_Tweens.Remove(tween);
        }
    }
}
