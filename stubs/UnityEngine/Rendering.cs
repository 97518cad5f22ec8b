// Stand-in for the Unity engine (not Unity's code): an orthographic camera's projection, meshes and materials kept as data.
// Nothing is drawn: there is no renderer here, and a Texture2D is a blank placeholder of a given size.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TransparencySortMode
    {
        Orthographic
    }

    public class Camera : Component
    {
        public float orthographicSize = 5;
        /// <summary>
        /// Fixed 16:9, unlike Unity, where a camera's aspect follows its screen or target.
        /// </summary>
        const float aspect = 16f / 9;
        public TransparencySortMode transparencySortMode;

        /// <summary>
        /// Any camera here; Unity's Camera.main picks one tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        // x and y across the orthographic view from 0 to 1, z the distance along the camera's forward
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (orthographicSize * 2 * aspect) + .5f, local.y / (orthographicSize * 2) + .5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var local = new Vector3((position.x - .5f) * orthographicSize * 2 * aspect, (position.y - .5f) * orthographicSize * 2, position.z);
            return transform.position + transform.rotation * local;
        }

        // on a screen 1080 pixels high
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * 1080 * aspect, viewport.y * 1080, viewport.z);
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }

    public class Material : Object
    {
        Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        public void SetTexture(string name, Texture2D texture)
        {
            textures[name] = texture;
        }

        public Texture2D GetTexture(string name) => textures.GetValueOrDefault(name);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public Vector2[] uv { get; private set; } = new Vector2[0];
        public Bounds bounds { get; private set; }

        public void SetVertices(List<Vector3> vertices)
        {
            this.vertices = vertices.ToArray();
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // The channel is ignored and always fills uv; Unity fills the given channel.
            uv = uvs.ToArray();
        }

        // the triangles only draw the mesh, and nothing is drawn here
        public void SetTriangles(int[] triangles, int submesh)
        {
        }

        public void RecalculateBounds()
        {
            var min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z));
            var max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z));
            bounds = new Bounds((min + max) * .5f, max - min);
        }

        // normals only light the drawn mesh, and nothing is drawn here
        public void RecalculateNormals()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        Material instance;

        // made on first use, one for each renderer
        public Material material => instance ??= new Material();
    }
}
