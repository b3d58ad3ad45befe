// Stand-in for the iTween asset-store plugin: Hash, ScaleFrom, MoveTo, MoveBy and ShakePosition.
// Each call adds an iTween component to the target that tweens its transform frame by frame over
// "time" seconds (1 by default) with the "easeType" curve, then removes itself (or loops by "loopType").
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear, spring, easeOutQuart, easeOutExpo, easeOutBack, easeInOutBack }
    public enum LoopType { none, loop, pingPong }

    enum Kind { ScaleFrom, MoveTo, MoveBy, ShakePosition }

    static readonly System.Random random = new System.Random();

    bool running;           // false in a copy made by Instantiate: such a copy removes itself
    Kind kind;
    float time = 1f, elapsed, lastEased;
    EaseType easeType = EaseType.easeOutExpo;
    LoopType loopType = LoopType.none;
    bool isLocal, reverse;
    Vector3 from, to;       // ScaleFrom/MoveTo: start and end; MoveBy/ShakePosition: to is the amount, from the rest position

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    /// <summary>Sets the scale to the given x/y/z at once, then tweens back to the scale it had.</summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        Vector3 end = target.transform.localScale;
        Vector3 start = Axes(args, end);
        target.transform.localScale = start;
        Launch(target, args, Kind.ScaleFrom, start, end);
    }

    /// <summary>Tweens the position (local with "isLocal") to the given x/y/z; axes not given stay.</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        bool local = args.Contains("isLocal") && Convert.ToBoolean(args["isLocal"]);
        Vector3 start = local ? target.transform.localPosition : target.transform.position;
        Launch(target, args, Kind.MoveTo, start, Axes(args, start)).isLocal = local;
    }

    /// <summary>Moves by the given x/y/z amount with Translate.</summary>
    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveBy, Vector3.zero, Axes(args, Vector3.zero));
    }

    /// <summary>Shakes the position randomly by up to the given x/y/z, fading out, then puts it back.</summary>
    public static void ShakePosition(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ShakePosition, target.transform.position, Axes(args, Vector3.zero));
    }

    static Vector3 Axes(Hashtable args, Vector3 v)
    {
        return new Vector3(Num(args, "x", v.x), Num(args, "y", v.y), Num(args, "z", v.z));
    }

    static float Num(Hashtable args, string key, float fallback)
    {
        return args.Contains(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    static iTween Launch(GameObject target, Hashtable args, Kind kind, Vector3 from, Vector3 to)
    {
        // A new tween of a kind replaces the one of that kind already running on the target.
        foreach (iTween old in target.GetComponents<iTween>())
        {
            if (old.running && old.kind == kind)
            {
                old.running = false;
                Destroy(old);
            }
        }
        iTween t = target.AddComponent<iTween>();
        t.kind = kind;
        t.from = from;
        t.to = to;
        t.time = Num(args, "time", 1f);
        if (args.Contains("easeType")) t.easeType = (EaseType)args["easeType"];
        if (args.Contains("loopType")) t.loopType = (LoopType)args["loopType"];
        t.running = true;
        return t;
    }

    void Update()
    {
        if (!running)
        {
            Destroy(this);
            return;
        }
        elapsed += Time.deltaTime;
        float t = time > 0f ? Math.Min(elapsed / time, 1f) : 1f;
        Apply(reverse ? 1f - t : t);
        if (t < 1f) return;
        if (loopType == LoopType.none)
        {
            running = false;
            Destroy(this);
            return;
        }
        elapsed = 0f;
        if (loopType == LoopType.pingPong) reverse = !reverse;
    }

    void Apply(float p)
    {
        float e = Ease(easeType, p);
        switch (kind)
        {
            case Kind.ScaleFrom:
                transform.localScale = Lerp(from, to, e);
                break;
            case Kind.MoveTo:
                if (isLocal) transform.localPosition = Lerp(from, to, e);
                else transform.position = Lerp(from, to, e);
                break;
            case Kind.MoveBy:
                transform.Translate(Lerp(Vector3.zero, to, e - lastEased));
                lastEased = e;
                break;
            case Kind.ShakePosition:
                float left = p >= 1f ? 0f : 1f - p;
                transform.position = new Vector3(from.x + Shake(to.x) * left, from.y + Shake(to.y) * left, from.z + Shake(to.z) * left);
                break;
        }
    }

    static float Shake(float amount)
    {
        return (float)(random.NextDouble() * 2 - 1) * amount;
    }

    static Vector3 Lerp(Vector3 a, Vector3 b, float e)
    {
        return new Vector3(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.z + (b.z - a.z) * e);
    }

    static float Ease(EaseType type, float t)
    {
        const double s = 1.70158;
        double u = t - 1;
        switch (type)
        {
            case EaseType.spring:
                return (float)(1 - Math.Pow(1 - t, 2.2) * Math.Cos(t * Math.PI * 3.5));
            case EaseType.easeOutQuart:
                return (float)(1 - u * u * u * u);
            case EaseType.easeOutExpo:
                return t >= 1f ? 1f : (float)(1 - Math.Pow(2, -10 * t));
            case EaseType.easeOutBack:
                return (float)(1 + (s + 1) * u * u * u + s * u * u);
            case EaseType.easeInOutBack:
                const double s2 = s * 1.525;
                double v = 2 * t;
                if (v < 1) return (float)(v * v * ((s2 + 1) * v - s2) / 2);
                v -= 2;
                return (float)((v * v * ((s2 + 1) * v + s2) + 2) / 2);
            default:
                return t;
        }
    }
}
