/*
 * Drives a freshly built yard scene frame by frame with simulated pad input, then checks walking,
 * animation frames, leaf pushing, raking and adding players. Each test calls Yard.Build, sets axes
 * or buttons through XCI, advances time with RunFrames and asserts on transforms, leaf velocities,
 * the player's material texture and the input manager's player list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XboxCtrlrInput;
using Xunit;

public class YardTests
{
    /// <summary>
    /// Each frame advances the scene by 1/60 s, so 60 frames simulate one second.
    /// </summary>
    static void RunFrames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Scene.RunFrame(1 / 60f);
        }
    }

    /// <summary>
    /// Spawns a leaf from the yard's prefab at the given position and returns its LeafPhysics
    /// component.
    /// </summary>
    static LeafPhysics DropLeaf(Yard yard, Vector3 position)
    {
        var leaf = Object.Instantiate(yard.LeafPrefab);
        leaf.transform.position = position;
        return leaf;
    }

    [Fact]
    public void LeftStickWalksThePlayerOverTheGround()
    {
        var yard = Yard.Build();
        var player = Object.FindObjectOfType<PlayerController>();
        var anim = player.GetComponent<AnimationHandler>();
        // The player starts one unit up and must settle to y = 0 within one second.
        player.transform.position = new Vector3(-3, 1, -3);
        RunFrames(60);
        Assert.Equal(0, player.transform.position.y, 4);

        // Full right on the left stick for 30 frames must carry x from -3 past -1 without changing
        // y or z, while the animation shows only frames 1 and 0, with 1 appearing first.
        XCI.SetAxis(XboxController.First, XboxAxis.LeftStickX, 1);
        var frames = new List<int>();
        for (int i = 0; i < 30; i++)
        {
            RunFrames(1);
            frames.Add(anim.Frame);
        }
        Assert.True(player.transform.position.x > -1);
        Assert.Equal(0, player.transform.position.y, 4);
        Assert.Equal(-3, player.transform.position.z);
        Assert.Equal(AnimationHandler.Direction.UpRight, anim.Dir);
        Assert.Equal(new[] { 1, 0 }, frames.Distinct());

        // A deflection of 0.2 must stop the player within one frame and reset the animation to
        // frame 0.
        XCI.SetAxis(XboxController.First, XboxAxis.LeftStickX, .2f);
        RunFrames(1);
        var stopped = player.transform.position;
        RunFrames(10);
        Assert.Equal(stopped, player.transform.position);
        Assert.Equal(0, anim.Frame);
    }

    [Fact]
    public void WalkingPlayerPushesTheLeavesBesideIt()
    {
        var yard = Yard.Build();
        var leaf = DropLeaf(yard, new Vector3(-2.5f, .07f, -3));
        // The leaf must be at rest before walking starts, so any later speed comes from the
        // player.
        RunFrames(30);
        Assert.Equal(0, leaf.Body.velocity.magnitude);

        XCI.SetAxis(XboxController.First, XboxAxis.LeftStickX, 1);
        float fastest = 0;
        for (int i = 0; i < 10; i++)
        {
            RunFrames(1);
            fastest = System.Math.Max(fastest, leaf.Body.velocity.magnitude);
        }
        Assert.True(fastest > .3f);
    }

    [Fact]
    public void FlickOfTheRightStickRakesTheLeavesInReach()
    {
        var yard = Yard.Build();
        var player = Object.FindObjectOfType<PlayerController>();
        var material = player.GetComponentInChildren<MeshRenderer>().material;
        // Five leaves in a row at x = -2.4, with z from -3.2 to -2.8 in steps of 0.1.
        for (int i = 0; i < 5; i++)
        {
            DropLeaf(yard, new Vector3(-2.4f, .07f, -3.2f + i * .1f));
        }
        RunFrames(10);
        var standSheet = material.GetTexture("_MainTex");
        // the reach: RakeReachDist ahead of the player, against the stick
        var inReach = Physics.OverlapSphere(new Vector3(-2.4f, 0, -3), player.RakeReachRadius, LayerMask.GetMask("leaf"))
            .Select(c => c.GetComponent<LeafPhysics>()).ToList();
        // Start positions are kept by index, and a raked leaf may be destroyed, so the later check
        // accepts null.
        var before = inReach.Select(l => l.transform.position).ToList();
        Assert.True(inReach.Count >= 5);

        // A single frame of full-left right stick starts the rake, and the stick is released at
        // once. The texture swap and unchanged facing must show in that same frame.
        XCI.SetAxis(XboxController.First, XboxAxis.RightStickX, -1);
        RunFrames(1);
        XCI.SetAxis(XboxController.First, XboxAxis.RightStickX, 0);
        Assert.NotSame(standSheet, material.GetTexture("_MainTex"));
        Assert.Equal(AnimationHandler.Direction.UpRight, player.GetComponent<AnimationHandler>().Dir);
        RunFrames(45);

        for (int i = 0; i < inReach.Count; i++)
        {
            Assert.True(inReach[i] == null || (inReach[i].transform.position - before[i]).magnitude > 1);
        }
        // After 45 frames the player must end at x = -3 minus RakeBackDist, back on the standing
        // texture.
        Assert.Equal(-3 - player.RakeBackDist, player.transform.position.x, 4);
        Assert.Same(standSheet, material.GetTexture("_MainTex"));

        // Pushing the left stick up must then move the player past z = -2.5, so walking works
        // again after the rake.
        XCI.SetAxis(XboxController.First, XboxAxis.LeftStickY, 1);
        RunFrames(10);
        Assert.True(player.transform.position.z > -2.5f);
    }

    [Fact]
    public void StartOnAnotherPadAddsAPlayerOnce()
    {
        var yard = Yard.Build();
        int added = 0;
        // The first frame adds the first pad's player, so pressing Start on the second pad brings
        // the count to 2.
        yard.Input.OnPlayerAdded = () => added++;
        RunFrames(1);
        var first = yard.Input.ActivePlayers.Single();

        XCI.SetButton(XboxController.Second, XboxButton.Start, true);
        RunFrames(1);
        Assert.Equal(2, added);
        var second = yard.Input.ActivePlayers.Last();
        Assert.NotSame(first, second);
        Assert.NotSame(first.GetComponent<IsoItem>().LinkedImage, second.GetComponent<IsoItem>().LinkedImage);

        // Releasing Start and pressing it again, and pressing Start on the first pad, must add no
        // one.
        XCI.SetButton(XboxController.Second, XboxButton.Start, false);
        RunFrames(1);
        XCI.SetButton(XboxController.Second, XboxButton.Start, true);
        XCI.SetButton(XboxController.First, XboxButton.Start, true);
        RunFrames(1);
        Assert.Equal(2, added);
        Assert.Equal(2, yard.Input.ActivePlayers.Count());
    }
}
