using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityGameEngine.Utilities;
using Xunit;

// the scene is static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrameLoopTests
{
    static EnterFrameManager NewScene()
    {
        Scene.Clear();
        return new GameObject("EnterFrameManager").AddComponent<EnterFrameManager>();
    }

    static void RunFrames(int count, float deltaTime = .25f)
    {
        for (int i = 0; i < count; i++)
        {
            Scene.RunFrame(deltaTime);
        }
    }

    [Fact]
    public void EnterFrameManagerCallsEachCallbackEveryFrameAndQueuesRemoves()
    {
        var efm = NewScene();
        var times = new List<float>();
        int selfRemoving = 0;
        // Each callback receives the frame's delta time, .25 here.
        efm.Add("every frame", t => times.Add(t));
        // The callback removes itself while the manager is calling callbacks, and it runs only
        // once. The other callbacks still run in every frame.
        efm.Add("self removing", t => { selfRemoving++; efm.Remove("self removing"); });
        efm.Add("thrower", t => throw new InvalidOperationException("boom"));
        var caught = new List<Exception>();
        // The thrower fails in every one of the 3 frames and each exception reaches OnException.
        // It neither stops the other callbacks nor drops the thrower.
        efm.OnException = caught.Add;

        RunFrames(3);

        Assert.Equal(new[] { .25f, .25f, .25f }, times);
        Assert.Equal(1, selfRemoving);
        Assert.Equal(3, caught.Count);
        Assert.Equal("boom", caught[0].Message);
    }

    [Fact]
    public void TimerFinishesAfterItsTimeIgnoringTheFirstUpdate()
    {
        NewScene();
        int finished = 0;
        var timer = new SimpleTimer(.5f, () => finished++);

        // The first frame does not count. With .5 to go, the second frame leaves .25 and the third
        // frame finishes the timer. A timer that is not looping then stays inactive and never
        // fires again.
        RunFrames(2);
        Assert.Equal(0, finished);
        Assert.Equal(.25f, timer.TimeLeft);
        RunFrames(1);
        Assert.Equal(1, finished);
        Assert.False(timer.Active);
        RunFrames(4);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void LoopingTimerRepeatsAndAPausedTimerStandsStill()
    {
        NewScene();
        int ticks = 0;
        var timer = new SimpleTimer(.5f, () => ticks++, true);
        // With the first frame skipped, the ticks fall on frames 3 and 5, one every two .25
        // frames.
        RunFrames(5);
        Assert.Equal(2, ticks);
        Assert.True(timer.Active);

        timer.Pause();
        RunFrames(4);
        Assert.Equal(2, ticks);
        // After the tick on frame 5, TimeLeft is back at .5, and pausing holds it there.
        Assert.Equal(.5f, timer.TimeLeft);
        timer.Resume();
        // After Resume no frame is skipped: two frames reach the third tick.
        RunFrames(2);
        Assert.Equal(3, ticks);
    }

    [Fact]
    public void TweenEasesToItsEndValueAndFinishes()
    {
        NewScene();
        var values = new List<float>();
        bool finished = false;
        var tween = new SimpleTween(v => values.Add(v), SimpleTween.TweenType.QuadEaseIn, 0, 10, 1);
        tween.OnFinish = () => finished = true;
        var rounded = new List<float>();
        new SimpleTween(v => rounded.Add(v), SimpleTween.TweenType.EaseLinear, 0, 10, 1, true);

        RunFrames(6);

        // QuadEaseIn gives 10 * t² at t = .25, .5, .75 and 1. Only four values come out of six
        // frames, and the tween ends at its end value.
        Assert.Equal(new[] { .625f, 2.5f, 5.625f, 10 }, values);
        Assert.True(finished);
        Assert.False(tween.Active);
        // The linear values would be 2.5, 5, 7.5 and 10. With the rounding flag, 2.5 and 7.5 come
        // out as 2 and 7.
        Assert.Equal(new float[] { 2, 5, 7, 10 }, rounded);
    }

    [Fact]
    public void PoolHandsOutReturnedObjectsAgainAndCountsThem()
    {
        var pool = new ObjectPool<List<int>>();
        var first = pool.GetNextObject();
        pool.GetNextObject();
        pool.ReturnObject(first);
        // ObjectsCreated counts objects made and not removed; InUse plus Available equals it.
        Assert.Equal(2, pool.ObjectsCreated);
        Assert.Equal(1, pool.InUse);
        Assert.Equal(1, pool.Available);

        Assert.Same(first, pool.GetNextObject());
        Assert.Equal(2, pool.ObjectsCreated);
        pool.ReturnObject(first);
        // RemoveAvailable takes a returned object out of the pool for good, which lowers
        // ObjectsCreated to 1.
        Assert.Same(first, pool.RemoveAvailable());
        Assert.Equal(1, pool.ObjectsCreated);
        Assert.Equal(0, pool.Available);

        var withArgument = new ObjectPool<List<int>, int>();
        var made = withArgument.GetNextObject(8);
        withArgument.ReturnObject(made);
        // The argument is used only when a new object is made. The reused list keeps the capacity
        // 8 it was built with, and 99 is ignored.
        Assert.Same(made, withArgument.GetNextObject(99));
        Assert.Equal(8, made.Capacity);
    }

    [Fact]
    public void PoolForAMissingConstructorOrWrongArgumentsLogsAnErrorAndGivesDefault()
    {
        var errors = new StringWriter();
        var stderr = Console.Error;
        // The pool writes its errors to Console.Error. The test points that stream at a
        // StringWriter and restores it in finally, so later tests write to the real stream even if
        // an assert fails.
        Console.SetError(errors);
        try
        {
            var missing = new ObjectPool<List<int>, DateTime>();
            // List<int> has no constructor that takes a DateTime, so the pool gives null.
            Assert.Null(missing.GetNextObject(DateTime.Now));
            var wrong = new ObjectPool<List<int>, int>();
            // List<int> throws for a negative capacity. The pool logs this and also gives null.
            Assert.Null(wrong.GetNextObject(-1));
        }
        finally
        {
            Console.SetError(stderr);
        }
        Assert.Contains("No such constructor exists!", errors.ToString());
        Assert.Contains("Incorrect constructor parameters", errors.ToString());
    }
}
