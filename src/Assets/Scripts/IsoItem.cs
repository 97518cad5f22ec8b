/*
 * Marks a GameObject for IsoHandler's per-frame draw ordering and holds the per-item state that
 * the handler reads and writes: camera-space position, Behind links, visit marks, depth settings
 * and cast shapes. It registers with the scene's IsoHandler in Start and unregisters in OnDestroy.
 * It can also move its LinkedImage under the "IsoWorld" object, and it fills in IsoRadius from the
 * image's mesh bounds when that is left at 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class IsoItem : MonoBehaviour
{
    public Vector3 CameraSpace;
    public float SetDepth;
    public GameObject LinkedImage;
    public float IsoRadius;
    public bool IsoPerspective;
    /// <summary>
    /// Visit marks, reset by IsoHandler at the start of each LateUpdate.
    /// </summary>
    internal bool MarkTemp;
    internal bool MarkPerm;

    public bool AllowMovedFlag;
    internal HashSet<IsoItem> Behind = new HashSet<IsoItem>();

    public Vector3 lastPos = new Vector3();

    /// <summary>
    /// IsoHandler sorts objects by this value, and a value of 100 makes a hit object go behind the
    /// item that struck it.
    /// </summary>
    public int ObjectManualDepth;
    public float Thickness;

    public enum CustomSort
    {
        None,
        Capsule,
        Sphere
    }

    public enum IsoTypes
    {
        Sprite,
        Object
    }
    public CustomSort Custom;
    public IsoTypes IsoType;
    public float CustomCapsuleHeight = 1.4f;
    public float CustomSphereRadius = 1f;
    public float CustomSphereHeight = 1f;
    // Use this for initialization
    void Start()
    {
        var handler = FindObjectOfType<IsoHandler>();
        handler.AddIsoItem(this);
        if (IsoPerspective)
        {
            var iso = GameObject.Find("IsoWorld");
            LinkedImage.transform.parent = iso.transform;
            LinkedImage.transform.localRotation = Quaternion.identity;
        }
        if (IsoType == IsoTypes.Sprite && IsoRadius == 0)
        {
            var mesh = LinkedImage.GetComponent<MeshFilter>();
            if (mesh != null)
            {
                mesh.sharedMesh.RecalculateBounds();
                // Farthest reach of the bounds from the mesh origin on this axis: a centre of 0.5
                // with an extent of 0.5 gives 1.
                float x = Mathf.Abs(mesh.sharedMesh.bounds.center.x) + Mathf.Abs(mesh.sharedMesh.bounds.extents.x);
                float y = Mathf.Abs(mesh.sharedMesh.bounds.center.y) + Mathf.Abs(mesh.sharedMesh.bounds.extents.y);
                float z = Mathf.Abs(mesh.sharedMesh.bounds.center.z) + Mathf.Abs(mesh.sharedMesh.bounds.extents.z);
                IsoRadius = Mathf.Max(x, Mathf.Max(y, z));
            }
        }
    }
    void OnDestroy()
    {
        var handler = FindObjectOfType<IsoHandler>();
        if (handler != null)
        {
            handler.RemoveIsoItem(this);
        }
    }
    // Update is called once per frame
    void Update()
    {
    }
}
