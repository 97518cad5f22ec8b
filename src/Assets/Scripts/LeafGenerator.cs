/*
 * Scatters up to Num randomly chosen leaf prefabs on flat "iso_piece" ground within Radius of this
 * object, by casting down from 20 units above random points in a disc.
 */
using UnityEngine;

public class LeafGenerator : MonoBehaviour
{
    public LeafPhysics[] Leafs;
    public float Radius = 6;
    public float Num = 500;

    void Start()
    {
        int count = 0;
        Ray ray = new Ray();
        ray.direction = Vector3.down;
        RaycastHit hit = new RaycastHit();
        int layer = LayerMask.GetMask("iso_piece");
        // At most 1000 attempts, so fewer than Num leaves appear when casts miss or hit steep
        // ground.
        for (int a = 0; count < Num && a < 1000; a++)
        {
            var offset = UnityEngine.Random.insideUnitCircle;
            var pos = transform.position + new Vector3(offset.x * Radius, 20, offset.y * Radius);
            ray.origin = pos;
            bool success = Physics.Raycast(ray, out hit, 40, layer);
            // A normal y above 0.6 accepts slopes under about 53 degrees.
            if (success && hit.normal.y > .6f)
            {
                var leaf = Instantiate(Leafs[Random.Range(0, Leafs.Length)]);
                // Raised 0.07 above the hit point so the leaf rests on the surface rather than in
                // it.
                leaf.transform.position = hit.point + Vector3.up * .07f;
                leaf.transform.rotation = Quaternion.Euler(new Vector3(0, Random.value * 360, 0));
                float scale = Random.Range(.9f, 1.3f);
                leaf.transform.localScale = new Vector3(scale, scale, scale);
                count++;
            }
        }
    }

    void Update()
    {

    }
}
