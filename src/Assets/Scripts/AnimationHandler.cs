/*
 * Shows one cell of a sprite sheet on a single quad mesh that it builds in Start and assigns to
 * the Target's child MeshFilter. The sheet is treated as four columns, one per Direction, and
 * Frames rows, one per frame. Switching animation swaps the material texture and recomputes the
 * cell size. Changing direction or frame only rewrites the quad's vertices and UVs. Start must run
 * before SetState, SetDir or SetFrame, since they rely on the material, mesh and current animation
 * it sets up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SelectionBase]
public class AnimationHandler : MonoBehaviour
{
    public float PixelScale = .1f;
    public AnimationInfo[] Animations;
    public GameObject Target;
    private Material mat;
    private Mesh mesh;
    private AnimationInfo animationInfo;
    private Vector3 spriteSize = new Vector3();
    /// <summary>
    /// Corner order is top-right, bottom-right, bottom-left, top-left, matching the triangles 0,1,2
    /// and 0,2,3; UpdateMesh overwrites these values but keeps the order.
    /// </summary>
    private List<Vector3> verts = new List<Vector3>
    {
        new Vector3(1, 1, 0),
        new Vector3(1, -1, 0),
        new Vector3(-1, -1, 0),
        new Vector3(-1, 1, 0)
    };
    private List<Vector2> uvs = new List<Vector2>
    {
        new Vector2(1, 1),
        new Vector2(1, 0),
        new Vector2(0, 0),
        new Vector2(0, 1)
    };

    public enum Direction
    {
        DownRight,
        UpRight,
        UpLeft,
        DownLeft
    }

    public Direction Dir;
    public int Frame;

    void Start()
    {
        var filter = Target.GetComponentInChildren<MeshFilter>();
        var meshRenderer = Target.GetComponentInChildren<MeshRenderer>();
        mat = meshRenderer.material;
        animationInfo = Animations[0];
        UpdateMat();
        mesh = new Mesh();
        mesh.SetVertices(verts);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(new int[] { 0, 1, 2, 0, 2, 3 }, 0);
        UpdateMesh();
        filter.sharedMesh = mesh;
    }

    void UpdateMat()
    {
        // Each cell is a quarter of the sheet width, for the four direction columns, and height
        // divided by Frames; a 256x512 sheet with 8 frames gives 64x64 cells.
        spriteSize = new Vector3(animationInfo.Sheet.width * .25f, animationInfo.Sheet.height / animationInfo.Frames, 1);
        mat.SetTexture("_MainTex", animationInfo.Sheet);
    }

    void UpdateMesh()
    {
        // Offset is counted from the cell's top-left, so flipping y against the cell height puts
        // that point at the mesh origin; PixelScale then turns pixels into local units.
        Vector3 offset = new Vector3(animationInfo.Offset.x, spriteSize.y - animationInfo.Offset.y, 0);
        verts[0] = (Vector3.Scale(new Vector3(1, 1, 0), spriteSize) - offset) * PixelScale;
        verts[1] = (Vector3.Scale(new Vector3(1, 0, 0), spriteSize) - offset) * PixelScale;
        verts[2] = (Vector3.Scale(new Vector3(0, 0, 0), spriteSize) - offset) * PixelScale;
        verts[3] = (Vector3.Scale(new Vector3(0, 1, 0), spriteSize) - offset) * PixelScale;
        mesh.SetVertices(verts);

        // The column is the Direction index: UpLeft (2) with 64-wide cells on a 256 sheet gives
        // left 0.5 and right 0.75.
        float left = (int)Dir * spriteSize.x / animationInfo.Sheet.width;
        float right = left + spriteSize.x / animationInfo.Sheet.width;
        // V runs bottom-up, so frame 0 is the top row: with 8 frames, frame 0 gives bottom 7/8 and
        // top 1.
        float bottom = (animationInfo.Frames - Frame - 1) * spriteSize.y / animationInfo.Sheet.height;
        float top = bottom + spriteSize.y / animationInfo.Sheet.height;
        uvs[0] = new Vector2(right, top);
        uvs[1] = new Vector2(right, bottom);
        uvs[2] = new Vector2(left, bottom);
        uvs[3] = new Vector2(left, top);
        mesh.SetUVs(0, uvs);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    public void SetState(string animationName, Direction dir, int frame)
    {
        bool changed = false;
        // Enumerable.First throws if no entry has the requested name.
        if (animationName != animationInfo.Name)
        {
            changed = true;
            animationInfo = Animations.First(a => a.Name == animationName);
            UpdateMat();
        }
        if (Dir != dir)
        {
            changed = true;
            Dir = dir;
        }
        if (Frame != frame)
        {
            changed = true;
            Frame = frame;
        }
        // Any mix of changes costs a single mesh rebuild.
        if (changed)
        {
            UpdateMesh();
        }
    }

    public void SetDir(Direction dir)
    {
        if (Dir != dir)
        {
            Dir = dir;
            UpdateMesh();
        }
    }

    public void SetFrame(int frame)
    {
        if (Frame != frame)
        {
            Frame = frame;
            UpdateMesh();
        }
    }

    void Update()
    {
    }
}
