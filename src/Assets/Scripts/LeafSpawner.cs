/*
 * Spawns randomly chosen leaf prefabs at Rate per second at random points within Radius of this
 * object. Each leaf gets a random yaw, a small random tilt and a random scale, and is kept in a
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeafSpawner : MonoBehaviour
{
    public LeafPhysics[] Leafs;
    private float time;
    private List<LeafPhysics> leaves = new List<LeafPhysics>();
    public float Radius = 3;
    public float Rate = 5;

	void Start ()
	{
	
	}

	void Update ()
	{
        // Time accumulates across frames: at Rate 5 one leaf comes every 0.2 s, so a 0.5 s frame
        // spawns two and carries 0.1 s over.
        float maxTime = 1f / Rate;
        time += Time.deltaTime;
        while (time > maxTime)
        {
            time -= maxTime;
            var position = Random.insideUnitCircle;
            var pos = transform.position + new Vector3(position.x * Radius, 0, position.y * Radius);
            var leaf = Instantiate(Leafs[Random.Range(0, Leafs.Length)]);
            leaves.Add(leaf);
            leaf.transform.position = pos;
            // Tilt on x and z stays within plus or minus 12.5 degrees; yaw is any angle.
            leaf.transform.rotation = Quaternion.Euler(new Vector3(
                (Random.value - .5f) * 25, Random.value * 360, (Random.value - .5f) * 25));
            float scale = Random.Range(.9f, 1.3f);
            leaf.transform.localScale = new Vector3(scale, scale, scale);
        }
	}
}
