/*
 * Orders all registered IsoItems every LateUpdate and moves each LinkedImage to a new distance
 * from the camera so that transparency sorting draws them in that order. Sprites gain "Behind"
 * links from casts toward and away from the camera. Objects are chained by descending
 * ObjectManualDepth. A depth-first Visit then places the items in an item's Behind set first, at
 * smaller depths and so nearer the camera, before the item itself. IsoItem adds itself in its
 * Start and removes itself in OnDestroy, so the three lists always hold the same items as the set.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class IsoHandler : MonoBehaviour
{
    /// <summary>
    /// The set guards against duplicates; the lists keep iteration order and split items by
    /// IsoType.
    /// </summary>
    HashSet<IsoItem> items = new HashSet<IsoItem>();
    List<IsoItem> spriteList = new List<IsoItem>();
    List<IsoItem> objectList = new List<IsoItem>();
    List<IsoItem> allList = new List<IsoItem>();

    private Camera mainCamera;
    public int ChunksX = 40;
    public int ChunksY = 40;
    int numChunks;

    List<List<IsoItem>> chunks;
    List<IsoItem> ordered = new List<IsoItem>();

    /// <summary>
    /// Running viewport distance for the next item placed during one LateUpdate pass.
    /// </summary>
    float nextDepth;

    private Vector3 camForward, camRight, camUp;
    private Vector3 camPos;

    /// <summary>
    /// Shared by the single Raycast in DepthHitCheck so no new hit struct is made per call.
    /// </summary>
    RaycastHit hitInfo = new RaycastHit();

    void Start () {
        numChunks = ChunksX * ChunksY;
        mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
        // Orthographic sorting orders transparent renderers by distance along the view direction,
        // which is what the depths written by Visit control.
        mainCamera.transparencySortMode = TransparencySortMode.Orthographic;

        chunks = new List<List<IsoItem>>();
        for (int a = 0; a < numChunks; a++)
        {
            chunks.Add(new List<IsoItem>());
        }
    }
    /// <summary>
    /// Items already registered are ignored, so repeat calls add nothing.
    /// </summary>
    public void AddIsoItem(IsoItem item)
    {
        if (items.Add(item))
        {
            if (item.IsoType == IsoItem.IsoTypes.Sprite)
            {
                spriteList.Add(item);
            }
            else
            {
                objectList.Add(item);
            }
            allList.Add(item);
        }
    }
    public void RemoveIsoItem(IsoItem item)
    {
        if (items.Remove(item))
        {
            if (item.IsoType == IsoItem.IsoTypes.Sprite)
            {
                spriteList.Remove(item);
            }
            else
            {
                objectList.Remove(item);
            }
            allList.Remove(item);
        }
    }
    /// <summary>
    /// Returns 1 when b is farther from the camera in viewport z than a, giving a far-to-near
    /// order.
    /// </summary>
    int ItemSort(IsoItem a, IsoItem b)
    {
        float d = b.CameraSpace.z - a.CameraSpace.z;
        if (d > 0)
            return 1;
        if (d < 0)
            return -1;
        return 0;
    }
    void LateUpdate()
    {
        camForward = mainCamera.transform.forward;
        camRight = mainCamera.transform.right;
        camUp = mainCamera.transform.up;
        camPos = mainCamera.transform.position;

        ordered.Clear();
        // Depths start 10 units from the camera and grow as items are placed.
        nextDepth = 10;

        // Links and visit marks are rebuilt from scratch each frame, so stale edges from moved
        // items never survive.
        for (int a = 0; a < spriteList.Count; a++)
        {
            spriteList[a].Behind.Clear();
            spriteList[a].MarkTemp = false;
            spriteList[a].MarkPerm = false;
        }
        for (int a = 0; a < objectList.Count; a++)
        {
            objectList[a].Behind.Clear();
            objectList[a].MarkTemp = false;
            objectList[a].MarkPerm = false;
        }
        Ray awayFromCamera = new Ray();
        awayFromCamera.direction = camForward;
        Ray towardCamera = new Ray();
        towardCamera.direction = -camForward;

        int layer = LayerMask.GetMask("iso_piece", "leaf", "player_controller", "iso_piece_no_collide");

        for (int a = spriteList.Count, i = 0; i < a; i++)
        {
            var sprite = spriteList[i];
            sprite.CameraSpace = mainCamera.WorldToViewportPoint(sprite.transform.position);

            Vector3 pos = sprite.transform.position;
            towardCamera.origin = pos;
            awayFromCamera.origin = pos;

            // Toward the camera the cast length is the sprite's own viewport distance, so it stops
            // at the camera; away from it, the cast reaches 50 units.
            DepthHitCheck(sprite, towardCamera, sprite.CameraSpace.z, layer, false);
            DepthHitCheck(sprite, awayFromCamera, 50, layer, true);
        }

        for (int a = objectList.Count, i = 0; i < a; i++)
        {
            var obj = objectList[i];
            obj.CameraSpace = mainCamera.WorldToViewportPoint(obj.LinkedImage.transform.position);
        }
        // Higher ObjectManualDepth comes first, and each object links the next, lower one, which
        // Visit then places nearer the camera.
        objectList.Sort((a, b) => b.ObjectManualDepth - a.ObjectManualDepth);
        for (int i = 0; i < objectList.Count - 1; i++)
        {
            objectList[i].Behind.Add(objectList[i + 1]);
        }


        // Each item starts a depth-first visit unless an earlier visit already placed it; Visit
        // itself also returns at once on placed items.
        int index = 0;
        int count = allList.Count;
        while (index < count)
        {
            var item = allList[index];
            Visit(item);
            index++;
            while (index < count && allList[index].MarkPerm)
                index++;
        }
    }
    /// <summary>
    /// Adds Behind links between item and what the cast meets. Sprite hits are reduced to the
    /// nearest one along the ray with positive projection; object hits are linked at once. When
    /// itemInFront is true or the hit has ObjectManualDepth 100, the hit gets item in its Behind
    /// set, so item goes nearer the camera; otherwise item gets the hit. Each Contains check skips
    /// the link that would form a direct two-item loop.
    /// </summary>
    void DepthHitCheck(IsoItem item, Ray ray, float dist, int layer, bool itemInFront)
    {
        IsoItem closestHit = null;
        switch (item.Custom)
        {
            case IsoItem.CustomSort.None:
                // Plain mode uses only the first collider hit; a hit without an IsoItem parent
                // adds no link.
                var any = Physics.Raycast(ray, out hitInfo, dist, layer);
                if (any)
                {
                    var hitItem = hitInfo.collider.GetComponentInParent<IsoItem>();
                    if (hitItem != null)
                    {
                        closestHit = hitItem;
                    }
                }
                break;
            case IsoItem.CustomSort.Capsule:
                // The capsule spans the item's full height: with height 1.4 the end centres are at
                // 0.35 and 1.05, and the radius of 0.35 reaches from 0 to 1.4.
                Vector3 point0 = ray.origin + Vector3.up * item.CustomCapsuleHeight * .25f;
                Vector3 point1 = ray.origin + Vector3.up * item.CustomCapsuleHeight * .75f;
                RaycastHit[] hits = Physics.CapsuleCastAll(point0, point1, item.CustomCapsuleHeight * .25f, ray.direction, dist, layer);
                float closestDot = 0;
                foreach (var hit in hits)
                {
                    var hitItem = hit.collider.GetComponentInParent<IsoItem>();
                    if (hitItem != null)
                    {
                        if (hitItem != item)
                        {
                            if (hitItem.IsoType == IsoItem.IsoTypes.Sprite)
                            {
                                // Distance of the hit along the ray; hits at or behind the origin
                                // are ignored.
                                float newDot = Vector3.Dot(hitItem.transform.position - ray.origin, ray.direction);
                                if (newDot > 0)
                                {
                                    if (closestHit == null || newDot < closestDot)
                                    {
                                        closestDot = newDot;
                                        closestHit = hitItem;
                                    }
                                }
                            }
                            else
                            {
                                if (itemInFront || hitItem.ObjectManualDepth == 100)
                                {
                                    if (!item.Behind.Contains(hitItem))
                                        hitItem.Behind.Add(item);
                                }
                                else
                                {
                                    if (!hitItem.Behind.Contains(item))
                                        item.Behind.Add(hitItem);
                                }
                            }
                        }
                    }
                }
                break;
            case IsoItem.CustomSort.Sphere:
                // The sphere is centred CustomSphereHeight above the item's position.
                Vector3 sphereMid = ray.origin + Vector3.up * item.CustomSphereHeight;
                RaycastHit[] sphereHits = Physics.SphereCastAll(sphereMid, item.CustomSphereRadius, ray.direction, dist, layer);
                float closestSphereDot = 0;
                foreach (var hit in sphereHits)
                {
                    var hitItem = hit.collider.GetComponentInParent<IsoItem>();
                    if (hitItem != null)
                    {
                        if (hitItem != item)
                        {
                            if (hitItem.IsoType == IsoItem.IsoTypes.Sprite)
                            {
                                float newDot = Vector3.Dot(hitItem.transform.position - ray.origin, ray.direction);
                                if (newDot > 0)
                                {
                                    if (closestHit == null || newDot < closestSphereDot)
                                    {
                                        closestSphereDot = newDot;
                                        closestHit = hitItem;
                                    }
                                }
                            }
                            else
                            {
                                if (itemInFront || hitItem.ObjectManualDepth == 100)
                                {
                                    if (!item.Behind.Contains(hitItem))
                                        hitItem.Behind.Add(item);
                                }
                                else
                                {
                                    if (!hitItem.Behind.Contains(item))
                                        item.Behind.Add(hitItem);
                                }
                            }
                        }
                    }
                }
                break;
        }

        // The nearest sprite found is linked by the same rule as object hits.
        if (closestHit != null)
        {
            if (itemInFront || closestHit.ObjectManualDepth == 100)
            {
                if (!item.Behind.Contains(closestHit))
                    closestHit.Behind.Add(item);
            }
            else
            {
                if (!closestHit.Behind.Contains(item))
                    item.Behind.Add(closestHit);
            }
        }
    }
    /// <summary>
    /// Depth-first visit with temporary and permanent marks. On a loop the revisit only returns,
    /// and the first frame for that item still places it after its Behind set.
    /// </summary>
    void Visit(IsoItem item)
    {
        if (item.MarkPerm)
            return;
        if (item.MarkTemp)
        {
            item.MarkTemp = false;
            item.MarkPerm = true;
            return;
        }

        item.MarkTemp = true;

        foreach (var obj in item.Behind)
            Visit(obj);

        item.MarkTemp = false;
        item.MarkPerm = true;

        // The item takes a slot 2 x Thickness deep plus a 0.01 gap and sits in its middle:
        // thickness 0.1 at nextDepth 10 gives depth 10.1, and the next slot starts at 10.21.
        item.SetDepth = nextDepth + item.Thickness;
        Vector3 viewportPos = item.CameraSpace;
        viewportPos.z = nextDepth + item.Thickness;
        // Viewport x and y are kept, so the image stays on the same screen point while only its
        // distance from the camera changes.
        item.LinkedImage.transform.position = mainCamera.ViewportToWorldPoint(viewportPos);
        nextDepth += .01f + item.Thickness * 2;
    }
}
