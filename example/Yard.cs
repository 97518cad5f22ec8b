/*
 * Assembles the demo scene in code. It resets the scene and seeds Random, places an isometric
 * camera and the game's manager objects, and builds player and leaf prefabs that are kept out of
 * the scene. It then wires the leaf prefab into the generator and spawner, lays a ground box and
 * clones one player into the scene. Build has to run before any frame, because the Scene.Clear
 * inside it drops whatever objects existed before.
 */
using PlayerInput;
using System.Collections.Generic;
using UnityEngine;

// The host's part: builds the yard in code, as the game's missing scene would hold it.
public class Yard
{
    public InputManager Input;
    public LeafPhysics LeafPrefab;

    public static Yard Build()
    {
        Scene.Clear();
        // A fixed seed makes the sequence of Random draws the same on every run.
        Random.InitState(1);

        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.orthographicSize = 8;
        camera.transform.rotation = Quaternion.Euler(30, 45, 0);
        // Backing 40 units along the view direction keeps the origin centred straight ahead of the
        // camera.
        camera.transform.position = camera.transform.forward * -40;
        // IsoWorld gets the same 30 and 45 degree rotation as the camera.
        new GameObject("IsoWorld").transform.rotation = camera.transform.rotation;

        new GameObject("EnterFrameManager").AddComponent<EnterFrameManager>();
        new GameObject("IsoHandler").AddComponent<IsoHandler>();
        var yard = new Yard { Input = new GameObject("InputManager").AddComponent<InputManager>(), LeafPrefab = BuildLeafPrefab() };
        yard.Input.PlayerPrefab = BuildPlayerPrefab();
        var generator = new GameObject("LeafGenerator").AddComponent<LeafGenerator>();
        var spawner = new GameObject("LeafSpawner").AddComponent<LeafSpawner>();
        spawner.transform.position = new Vector3(4, 6, 4);
        // The generator and the spawner share one array that holds only the leaf prefab.
        generator.Leafs = spawner.Leafs = new[] { yard.LeafPrefab };
        BuildGround(20);

        // The prefab is out of the scene, so only this clone runs; it starts at (-3, 0, -3), on
        // the ground's top.
        var player = Object.Instantiate(yard.Input.PlayerPrefab);
        player.transform.position = new Vector3(-3, 0, -3);
        return yard;
    }

    // a square of the given side, its top at y = 0
    public static GameObject BuildGround(float size)
    {
        var ground = new GameObject("Ground") { layer = LayerMask.NameToLayer("iso_piece") };
        var box = ground.AddComponent<BoxCollider>();
        // A centre at y -.5 with height 1 spans y -1 to 0, so anything resting on the box stands
        // at y 0.
        box.center = new Vector3(0, -.5f, 0);
        box.size = new Vector3(size, 1, size);
        var item = ground.AddComponent<IsoItem>();
        item.IsoType = IsoItem.IsoTypes.Object;
        item.LinkedImage = Child(ground, "Ground Image");
        return ground;
    }

    static PlayerController BuildPlayerPrefab()
    {
        var player = new GameObject("Player") { layer = LayerMask.NameToLayer("player_controller") };
        var controller = player.AddComponent<CharacterController>();
        // A centre of .7 and a height of 1.4 put the capsule's box from y 0 to 1.4, so the
        // transform sits at the feet.
        controller.center = new Vector3(0, .7f, 0);
        controller.radius = .3f;
        controller.height = 1.4f;
        var anim = player.AddComponent<AnimationHandler>();
        anim.Animations = new[]
        {
            new AnimationInfo { Name = "Stand", Frames = 2, Sheet = new Texture2D(64, 64), Offset = new Vector2(8, 32) },
            new AnimationInfo { Name = "Rake", Frames = 1, Sheet = new Texture2D(64, 32), Offset = new Vector2(8, 32) }
        };
        // The same child is handed to the IsoItem as its linked image further down.
        anim.Target = Child(player, "Image");
        anim.Target.AddComponent<MeshFilter>();
        anim.Target.AddComponent<MeshRenderer>();
        var prefab = player.AddComponent<PlayerController>();
        var item = player.AddComponent<IsoItem>();
        item.Custom = IsoItem.CustomSort.Capsule;
        item.IsoPerspective = true;
        item.LinkedImage = anim.Target;
        // Once taken out of the scene here, the prefab itself never gets Start or Update;
        // Instantiate clones it back in.
        Scene.MakePrefab(player);
        return prefab;
    }

    public static LeafPhysics BuildLeafPrefab()
    {
        // The leaf layer is the one selected by the OverlapSphere mask in Program.
        var leaf = new GameObject("Leaf") { layer = LayerMask.NameToLayer("leaf") };
        leaf.AddComponent<Rigidbody>();
        leaf.AddComponent<BoxCollider>().size = new Vector3(.3f, .04f, .3f);
        var prefab = leaf.AddComponent<LeafPhysics>();
        var quad = new Mesh();
        // A .4 by .4 square in the local xy plane, a little larger than the .3 collider.
        quad.SetVertices(new List<Vector3> { new Vector3(-.2f, -.2f, 0), new Vector3(.2f, -.2f, 0), new Vector3(.2f, .2f, 0), new Vector3(-.2f, .2f, 0) });
        var image = Child(leaf, "Image");
        image.AddComponent<MeshFilter>().sharedMesh = quad;
        leaf.AddComponent<IsoItem>().LinkedImage = image;
        Scene.MakePrefab(leaf);
        return prefab;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}
