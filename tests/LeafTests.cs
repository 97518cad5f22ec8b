using System.Linq;
using UnityEngine;
using Xunit;

public class LeafTests
{
    static LeafPhysics[] LeavesNear(Vector3 center) =>
        Physics.OverlapSphere(center, 30, LayerMask.GetMask("leaf")).Select(c => c.GetComponent<LeafPhysics>()).ToArray();

    [Fact]
    public void GeneratorScattersItsLeavesJustAboveTheGroundWithinRadius()
    {
        Scene.Clear();
        Yard.BuildGround(4);
        var generator = new GameObject("LeafGenerator").AddComponent<LeafGenerator>();
        generator.Leafs = new[] { Yard.BuildLeafPrefab() };
        // A kinematic body skips Rigidbody.Step, so every leaf stays at the height where the
        // generator placed it.
        generator.Leafs[0].GetComponent<Rigidbody>().isKinematic = true;
        generator.Num = 20;

        Scene.RunFrame(1 / 60f);

        var leaves = LeavesNear(Vector3.zero);
        Assert.Equal(20, leaves.Length);
        foreach (var leaf in leaves)
        {
            var position = leaf.transform.position;
            Assert.Equal(.07f, position.y, 4);
            // the circle of radius 6 overhangs the ground's edge at 2: no leaf there
            Assert.InRange(System.Math.Max(System.Math.Abs(position.x), System.Math.Abs(position.z)), 0, 2);
            Assert.InRange(leaf.transform.localScale.x, .9f, 1.3f);
        }
    }

    [Fact]
    public void SpawnerDropsRateLeavesASecondWithinRadius()
    {
        Scene.Clear();
        var spawner = new GameObject("LeafSpawner").AddComponent<LeafSpawner>();
        spawner.Leafs = new[] { Yard.BuildLeafPrefab() };
        spawner.transform.position = new Vector3(1, 5, 1);

        // 120 frames of 1/60 make two seconds, and 9 to 10 leaves are expected in that time. With
        // no ground here, the leaves fall freely; even a bare body falls only about 20 units in
        // two seconds, which is inside the search radius of 30.
        for (int i = 0; i < 120; i++)
        {
            Scene.RunFrame(1 / 60f);
        }

        var leaves = LeavesNear(spawner.transform.position);
        Assert.InRange(leaves.Length, 9, 10);
        foreach (var leaf in leaves)
        {
            var offset = leaf.transform.position - spawner.transform.position;
            // Only the horizontal offset is checked against Radius, with .1 of slack, since the
            // leaves have been falling.
            Assert.InRange(new Vector3(offset.x, 0, offset.z).magnitude, 0, spawner.Radius + .1f);
        }
    }

    [Fact]
    public void LeafFallsMoreSlowlyThanABareBodyAndStopsBelowTheYard()
    {
        Scene.Clear();
        var leaf = Object.Instantiate(Yard.BuildLeafPrefab());
        leaf.transform.position = new Vector3(0, 10, 0);
        var bare = new GameObject("Stone").AddComponent<Rigidbody>();
        bare.transform.position = new Vector3(2, 10, 0);

        // After 30 frames (.5 s), a bare body with no collider has fallen by 9.81 * (1 + ... + 30)
        // / 3600, about 1.27, to near y 8.73. The leaf must still be more than 1 above that, and
        // below 10.
        for (int i = 0; i < 30; i++)
        {
            Scene.RunFrame(1 / 60f);
        }
        Assert.True(leaf.transform.position.y < 10);
        Assert.True(leaf.transform.position.y > bare.transform.position.y + 1);

        leaf.transform.position = new Vector3(0, -6, 0);
        Scene.RunFrame(1 / 60f);
        // One frame below the yard removes the leaf, so it compares equal to null. Its Body is
        // still readable afterwards.
        Assert.True(leaf == null);
        Assert.NotNull(leaf.Body);
    }
}
