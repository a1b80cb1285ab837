// Stand-in for the tweening package: local rotations about an axis, run each frame by a runner object.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    internal GameObject target;
    internal Vector3 axis;
    internal Quaternion start;
    internal float from, to, time, elapsed;
    internal int repeat;

    /// <summary>Number of runs; -1 repeats forever.</summary>
    public LTDescr setRepeat(int repeat)
    {
        this.repeat = repeat;
        return this;
    }

    public LTDescr setFrom(float from)
    {
        this.from = from;
        return this;
    }

    /// <summary>Advances the tween; false once it has finished or its object is gone.</summary>
    internal bool Step(float delta)
    {
        if (target == null)
            return false;
        elapsed += delta;
        var running = true;
        while (time > 0f && elapsed >= time && running)
        {
            if (repeat < 0 || --repeat > 0)
                elapsed -= time;
            else
                running = false;
        }
        var progress = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        target.transform.localRotation = Quaternion.AngleAxis(from + (to - from) * progress, axis) * start;
        return running;
    }
}

public class LeanTween : MonoBehaviour
{
    private static LeanTween runner;
    [NonSerialized] private readonly List<LTDescr> tweens = new List<LTDescr>();

    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float degrees, float time)
    {
        if (runner == null)
            runner = new GameObject("~LeanTween").AddComponent<LeanTween>();
        var tween = new LTDescr { target = gameObject, axis = axis, start = gameObject.transform.localRotation, to = degrees, time = time };
        runner.tweens.Add(tween);
        return tween;
    }

    private void Update() => tweens.RemoveAll(t => !t.Step(Time.deltaTime));
}
