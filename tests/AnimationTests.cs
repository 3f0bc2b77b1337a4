/*
 * Runs BossAnimation.Neutral, a one-second timeline, frame by frame and checks its keyframe
 * interpolation, its timed events and a transition blended in before time starts. Neutral can swap
 * in its own head keys so that positions are easy to trace.
 */
using System.Collections.Generic;
using Celeste.Mod.BonkersCave.Boss;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

namespace BonkersCave.Tests;

/// <summary>
/// The boss's keyframe animation, on its one-second neutral pose with the head's keys replaced.
/// </summary>
public class AnimationTests
{
    /// <summary>
    /// Sets TimeRate back to 1 so the frame counts below hold whatever an earlier test set.
    /// </summary>
    private static BossAnimation Neutral(params AnimKeyframe[] head)
    {
        Engine.TimeRate = 1f;
        BossAnimation anim = BossAnimation.Neutral;
        if (head.Length > 0)
            anim.keys["head"] = new List<AnimKeyframe>(head);
        return anim;
    }

    [Fact]
    public void KeysInterpolateWithTheDestinationsEasingAndHoldTheirEnds()
    {
        BossAnimation anim = Neutral(
            new AnimKeyframe { Pos = new(0, 0), Time = 0f },
            new AnimKeyframe { Pos = new(100, 0), Time = 0.5f, Easer = Ease.QuadIn },
            new AnimKeyframe { Pos = new(100, 80), Time = 1f });
        anim.Update();
        Assert.Equal(new Vector2(0, 0), anim.GetPosAtTime("head", -1f));
        // At 0.25 s the head is halfway to the second key, and that key's QuadIn turns 0.5 into
        // 0.25 of 100, which gives 25. The third key has no easer, so 0.75 s gives the plain
        // midpoint, 40. Times outside 0..1 hold the end keys.
        Assert.Equal(new Vector2(25, 0), anim.GetPosAtTime("head", 0.25f));
        Assert.Equal(new Vector2(100, 40), anim.GetPosAtTime("head", 0.75f));
        Assert.Equal(new Vector2(100, 80), anim.GetPosAtTime("head", 2f));
    }

    [Fact]
    public void EachEventFiresOnceInOrderOnTheFrameThatReachesIt()
    {
        BossAnimation anim = Neutral();
        var fired = new List<(string Name, float At)>();
        foreach (var (name, time) in new[] { ("start", 0f), ("half", 0.5f), ("half again", 0.5f), ("end", 1f) })
            anim.Events.Add(new AnimEvent { Time = time, Action = () => fired.Add((name, anim.CurrentTime)) });

        int frames = 1;
        while (!anim.Update())
            frames++;
        // There are 61 calls up to the first one that returns true, so a frame is about 1/60 s.
        // Events sharing a time fire on the same frame, in the order they were added.
        Assert.Equal(61, frames);
        Assert.Equal(new[] { "start", "half", "half again", "end" }, fired.ConvertAll(f => f.Name));
        Assert.InRange(fired[1].At, 0.5f, 0.5f + Engine.DeltaTime);
        Assert.Equal(fired[1].At, fired[2].At);
        Assert.True(anim.Update());
        Assert.Equal(4, fired.Count);
    }

    [Fact]
    public void ATransitionBlendsFromTheGivenPoseBeforeTheTimelineStarts()
    {
        BossAnimation anim = Neutral(new AnimKeyframe { Pos = new(0, 0), Time = 0f }, new AnimKeyframe { Pos = new(0, 0), Time = 1f });
        bool started = false;
        anim.Events.Add(new AnimEvent { Time = 0f, Action = () => started = true });
        anim.AddTransition(0.5f, new Dictionary<string, Vector2> { ["head"] = new(60, 0) });
        Assert.Equal(new Vector2(60, 0), anim.GetPos("head"));

        for (int i = 0; i < 15; i++)
            anim.Update();
        // After 15 frames, a quarter second or half of the transition, the head is near 30. handL,
        // which is not in the dictionary, keeps its neutral (-120, 48). The time-0 event waits
        // until the 0.5 s transition is over.
        Assert.Equal(30, anim.GetPos("head").X, 0.5f);
        Assert.Equal(new Vector2(-120, 48), anim.GetPos("handL"));
        Assert.False(started);
        for (int i = 0; i < 16; i++)
            anim.Update();
        Assert.True(started);

        BossAnimation tooShort = Neutral();
        tooShort.AddTransition(0.01f, new Dictionary<string, Vector2> { ["head"] = new(60, 0) });
        // 0.01 s is under one frame, so there is no blend: the head is at its keyed (0, 0) at
        // once.
        Assert.Equal(Vector2.Zero, tooShort.GetPos("head"));
        tooShort.Update();
        Assert.True(tooShort.CurrentTime > 0);
    }
}
