/*
 * Builds a flat ring of water between innerRadius and outerRadius at waterLevel and assigns it to
 * the MeshFilter, both in the editor and in play mode. The vertices form rings+1 circles of
 * segments+1 points each. The triangle pass joins each circle to the next one outward with two
 * triangles per segment. The previous mesh is destroyed whenever a new one is built.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteAlways]
public class OceanGenerator : MonoBehaviour
{
    [Header("Ocean")]
    public float innerRadius = 1000f;
    public float outerRadius = 7500f;

    [Header("Height")]
    public float waterLevel = 0f;

    [Header("Mesh")]
    [Range(32, 256)]
    public int segments = 128;

    [Range(2, 20)]
    public int rings = 8;

    [Header("Material")]
    public Material oceanMaterial;

    private Mesh mesh;

    public void GenerateOcean()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();

        // The previous ring is released before a new one replaces it; DestroyImmediate also works
        // in the editor, where ExecuteAlways runs this.
        if (mesh != null)
        {
            DestroyImmediate(mesh);
        }

        mesh = new Mesh();
        mesh.name = "MetaGlobal Ocean";

        // The extra column repeats the vertex at angle 0 at 2π, so U can run from 0 to 1 without
        // wrapping. With the defaults this gives 129 x 9 = 1161 vertices and 128 x 8 x 6 = 6144
        // triangle indices.
        int vertexCount = (segments + 1) * (rings + 1);

        Vector3[] vertices = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];

        int[] triangles =
            new int[segments * rings * 6];

        int vertex = 0;

        for (int ring = 0; ring <= rings; ring++)
        {
            float t = (float)ring / rings;

            // Rings are evenly spaced in radius: with 8 rings, ring 2 has t = 0.25 and a radius of
            // 1000 + 0.25 x 6500 = 2625.
            float radius =
                Mathf.Lerp(innerRadius, outerRadius, t);

            for (int seg = 0; seg <= segments; seg++)
            {
                float angle =
                    ((float)seg / segments) *
                    Mathf.PI *
                    2f;

                // One row per ring, laid out row by row: with 128 segments, ring 1 segment 0 is
                // index 129. The triangle pass below relies on this layout.
                int index =
                    ring * (segments + 1) + seg;

                float x =
                    Mathf.Cos(angle) * radius;

                float z =
                    Mathf.Sin(angle) * radius;

                vertices[index] =
                    new Vector3(x, waterLevel, z);

                // U follows the angle and V the ring fraction, so a texture wraps once around the
                // ring and stretches once from the inner edge to the outer edge.
                uv[index] =
                    new Vector2(
                        (float)seg / segments,
                        t
                    );
            }
        }

        int tri = 0;

        for (int ring = 0; ring < rings; ring++)
        {
            for (int seg = 0; seg < segments; seg++)
            {
                int current =
                    ring * (segments + 1) + seg;

                // The vertex at the same angle on the next ring outward; each quad uses two
                // triangles, wound clockwise as seen from above so they face up.
                int next =
                    current + segments + 1;

                triangles[tri++] = current;
                triangles[tri++] = current + 1;
                triangles[tri++] = next;

                triangles[tri++] = current + 1;
                triangles[tri++] = next + 1;
                triangles[tri++] = next;
            }
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;

        // Normals are recomputed from the triangles, so with the winding described above they all
        // point up on this flat ring.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        // Hands over this generated mesh instance, which the component keeps and later destroys.
        meshFilter.sharedMesh = mesh;

        // With no material set, the renderer keeps whatever material it already has.
        if (oceanMaterial != null)
        {
            meshRenderer.sharedMaterial = oceanMaterial;
        }
    }

    /// <summary>
    /// Each call creates a new Mesh and releases the previous one.
    /// </summary>
    private void OnEnable()
    {
        GenerateOcean();
    }

    private void Start()
    {
        GenerateOcean();
    }
}
