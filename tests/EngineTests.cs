using PlayerInput;
using UnityEngine;
using XboxCtrlrInput;
using Xunit;

public class EngineTests
{
    [Fact]
    public void AnimationHandlerPicksTheSheetsCell()
    {
        Scene.Clear();
        var target = new GameObject("Image");
        var filter = target.AddComponent<MeshFilter>();
        var renderer = target.AddComponent<MeshRenderer>();
        var anim = new GameObject("Gardener").AddComponent<AnimationHandler>();
        // The handler's image is a child object; the asserts read Target's MeshFilter and
        // MeshRenderer, not the handler's own.
        target.transform.parent = anim.transform;
        anim.Target = target;
        var stand = new Texture2D(64, 64);
        var rake = new Texture2D(64, 32);
        anim.Animations = new[]
        {
            new AnimationInfo { Name = "Stand", Frames = 2, Sheet = stand },
            new AnimationInfo { Name = "Rake", Frames = 1, Sheet = rake }
        };

        // One frame runs before the first assert; the first entry in Animations, Stand, is the
        // sheet that appears on the material.
        Scene.RunFrame(1 / 60f);
        Assert.Same(stand, renderer.material.GetTexture("_MainTex"));
        Assert.Equal(4, filter.sharedMesh.vertices.Length);
        // 4 directions across, Frames rows: DownRight, frame 0 is the top row's first cell
        Assert.Equal(new Vector2(.25f, 1), filter.sharedMesh.uv[0]);
        Assert.Equal(new Vector2(0, .5f), filter.sharedMesh.uv[2]);

        // On the Stand sheet a cell is .25 wide and .5 high. UpLeft is the third column, x .5 to
        // .75, and frame 1 is the lower row, y 0 to .5. The checked corners therefore move to
        // (.75, .5) and (.5, 0), with no frame run in between.
        anim.SetDir(AnimationHandler.Direction.UpLeft);
        anim.SetFrame(1);
        Assert.Equal(new Vector2(.75f, .5f), filter.sharedMesh.uv[0]);
        Assert.Equal(new Vector2(.5f, 0), filter.sharedMesh.uv[2]);

        // Rake has one frame, so a cell covers the whole height. DownLeft is the fourth column, x
        // .75 to 1, which gives corners (1, 1) and (.75, 0). The sheet on the material also
        // changes to rake at once.
        anim.SetState("Rake", AnimationHandler.Direction.DownLeft, 0);
        Assert.Same(rake, renderer.material.GetTexture("_MainTex"));
        Assert.Equal(new Vector2(1, 1), filter.sharedMesh.uv[0]);
        Assert.Equal(new Vector2(.75f, 0), filter.sharedMesh.uv[2]);
    }

    /// <summary>
    /// Builds a sprite on the leaf layer at depth z, with a unit BoxCollider and an IsoItem of
    /// IsoRadius 1. Its LinkedImage is a separate object, and the tests read that image's z to see
    /// where the handler put it.
    /// </summary>
    static IsoItem Sprite(string name, float z)
    {
        var sprite = new GameObject(name) { layer = LayerMask.NameToLayer("leaf") };
        sprite.transform.position = new Vector3(0, 0, z);
        sprite.AddComponent<BoxCollider>();
        var item = sprite.AddComponent<IsoItem>();
        item.IsoRadius = 1;
        item.LinkedImage = new GameObject(name + " Image");
        return item;
    }

    [Fact]
    public void IsoHandlerPutsTheNearerSpriteInFront()
    {
        Scene.Clear();
        // The camera sits at z -10 with no rotation, so it looks along +z. Smaller z is nearer the
        // camera.
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        new GameObject("IsoHandler").AddComponent<IsoHandler>();
        var far = Sprite("Far", 3);
        var near = Sprite("Near", 0);

        Scene.RunFrame(1 / 60f);
        Assert.True(near.SetDepth < far.SetDepth);
        // The image is placed SetDepth in front of the camera: here at z -10 + SetDepth.
        Assert.Equal(-10 + near.SetDepth, near.LinkedImage.transform.position.z, 4);
        Assert.Equal(-10 + far.SetDepth, far.LinkedImage.transform.position.z, 4);

        // the far one, first in the handler's list, would be placed first if it stayed
        Object.Destroy(far.gameObject);
        Scene.RunFrame(1 / 60f);
        Scene.RunFrame(1 / 60f);
        // With only the near sprite left, its depth of 10 matches its distance from the camera at
        // z -10 to its own z of 0.
        Assert.Equal(10, near.SetDepth);

        // a capsule or sphere item beside two sprites between it and the camera sits behind the nearer one, whatever the hits' order
        foreach (var custom in new[] { IsoItem.CustomSort.Capsule, IsoItem.CustomSort.Sphere })
        {
            Scene.Clear();
            new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
            new GameObject("IsoHandler").AddComponent<IsoHandler>();
            var gardener = Sprite("Gardener", 0);
            // At x .8, the gardener's unit box spans x .3 to 1.3. That overlaps the boxes of the
            // other two sprites, which span x -.5 to .5.
            gardener.transform.position = new Vector3(.8f, 0, 0);
            gardener.Custom = custom;
            Sprite("Far", -2.6f);
            // Far, at z -2.6, and Between, at z -2, both lie between the gardener and the camera.
            // Far is made first but is farther from the gardener.
            var between = Sprite("Between", -2);

            Scene.RunFrame(1 / 60f);
            Assert.True(between.SetDepth < gardener.SetDepth);
        }
    }

    /// <summary>
    /// W and A held give MoveY 1 and MoveX -1. Return stands for MenuSelect. A press shows for one
    /// frame only, while the button still reads as down in later frames. A release likewise shows
    /// only in the first frame after the key goes up.
    /// </summary>
    [Fact]
    public void KeyboardGivesTheMoveAxesAndButtonEdges()
    {
        Scene.Clear();
        var source = new KeyboardMouseInputSource<PlayerController>();
        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.A, true);
        Input.SetKey(KeyCode.Return, true);
        Scene.RunFrame(1 / 60f);
        Assert.Equal(-1, source.Axis(InputSource<PlayerController>.InputAxis.MoveX));
        Assert.Equal(1, source.Axis(InputSource<PlayerController>.InputAxis.MoveY));
        Assert.True(source.ButtonPressedThisFrame(InputSource<PlayerController>.InputButton.MenuSelect));

        Scene.RunFrame(1 / 60f);
        Assert.False(source.ButtonPressedThisFrame(InputSource<PlayerController>.InputButton.MenuSelect));
        Assert.True(source.ButtonDown(InputSource<PlayerController>.InputButton.MenuSelect));

        Input.SetKey(KeyCode.Return, false);
        Scene.RunFrame(1 / 60f);
        Assert.True(source.ButtonReleasedThisFrame(InputSource<PlayerController>.InputButton.MenuSelect));
        Assert.False(source.ButtonDown(InputSource<PlayerController>.InputButton.MenuSelect));
        Scene.RunFrame(1 / 60f);
        Assert.False(source.ButtonReleasedThisFrame(InputSource<PlayerController>.InputButton.MenuSelect));
    }

    [Fact]
    public void PadInputFollowsItsPadAndVibratesForItsTime()
    {
        Scene.Clear();
        new GameObject("EnterFrameManager").AddComponent<EnterFrameManager>();
        // Each source reads only its own pad. Input on the second pad leaves the first one's axis
        // at 0 and its button up.
        var second = new XboxControllerInputSource<PlayerController>(XboxController.Second);
        var first = new XboxControllerInputSource<PlayerController>(XboxController.First);
        XCI.SetAxis(XboxController.Second, XboxAxis.RightStickX, .5f);
        XCI.SetButton(XboxController.Second, XboxButton.A, true);
        Scene.RunFrame(.25f);
        Assert.Equal(.5f, second.Axis(InputSource<PlayerController>.InputAxis.RakeX));
        Assert.True(second.ButtonPressedThisFrame(InputSource<PlayerController>.InputButton.MenuSelect));
        Assert.Equal(0, first.Axis(InputSource<PlayerController>.InputAxis.RakeX));
        Assert.False(first.ButtonDown(InputSource<PlayerController>.InputButton.MenuSelect));

        // The motors take the given strengths at once. Two .25 frames make the .5 seconds, yet the
        // vibration stops only after the third frame, the same count a .5 second SimpleTimer takes
        // in FrameLoopTests.
        second.Vibrate(.5f, .2f, .8f);
        Assert.Equal((.2f, .8f), XCI.GetVibration(XboxController.Second));
        Scene.RunFrame(.25f);
        Scene.RunFrame(.25f);
        Assert.Equal((.2f, .8f), XCI.GetVibration(XboxController.Second));
        Scene.RunFrame(.25f);
        Assert.Equal((0f, 0f), XCI.GetVibration(XboxController.Second));
    }
}
