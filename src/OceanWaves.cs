/*
 * Animates a mesh as a water surface by adding three sine waves to the height of each vertex every
 * frame. Start takes the filter's mesh and keeps a copy of its vertex positions as the base.
 * Update rebuilds every height from that base, writes the vertices back and recalculates normals.
 * Each wave's phase uses the vertex's local X/Z plus the object's position, ignoring rotation and
 * scale.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class OceanWaves : MonoBehaviour
{
    [Header("Wave 1")]
    public float waveHeight = 1.2f;
    public float waveLength = 35f;
    public float waveSpeed = 1.5f;

    [Header("Wave 2")]
    public float waveHeight2 = 0.5f;
    public float waveLength2 = 18f;
    public float waveSpeed2 = 0.9f;

    [Header("Wave 3")]
    public float waveHeight3 = 0.25f;
    public float waveLength3 = 8f;
    public float waveSpeed3 = 1.8f;

    [Header("Direction")]
    public Vector2 waveDirection = new Vector2(1f, 0.35f);

    private Mesh mesh;
    private Vector3[] originalVertices;
    private Vector3[] animatedVertices;

    void Start()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();

        // Reading MeshFilter.mesh gives this renderer its own mesh instance, so the vertex edits
        // below do not change the shared mesh asset.
        mesh = meshFilter.mesh;
        originalVertices = mesh.vertices;
        // This buffer is reused every frame, so Update allocates no new vertex array.
        animatedVertices = new Vector3[originalVertices.Length];

        System.Array.Copy(originalVertices, animatedVertices, originalVertices.Length);
    }

    void Update()
    {
        if (mesh == null)
            return;

        float time = Time.time;
        // Normalising makes the direction set only the wave orientation, not its frequency. A zero
        // vector stays zero, and then waves 1 and 2 depend on time alone.
        Vector2 dir = waveDirection.normalized;

        for (int i = 0; i < originalVertices.Length; i++)
        {
            Vector3 v = originalVertices[i];

            float worldX = v.x + transform.position.x;
            float worldZ = v.z + transform.position.z;

            // The phase is the distance along dir divided by waveLength, so one full cycle spans
            // 2π·waveLength units. With 35, that is about 220 units.
            float wave1 = Mathf.Sin((worldX * dir.x + worldZ * dir.y) / waveLength + time * waveSpeed) * waveHeight;

            // Uses the perpendicular (-dir.y, dir.x), so the second wave crosses the first at a
            // right angle.
            float wave2 = Mathf.Sin((worldX * -dir.y + worldZ * dir.x) / waveLength2 + time * waveSpeed2) * waveHeight2;

            // Runs along the fixed X+Z diagonal and ignores waveDirection.
            float wave3 = Mathf.Sin((worldX + worldZ) / waveLength3 + time * waveSpeed3) * waveHeight3;

            // The height is always built from the untouched base, so offsets never build up from
            // frame to frame.
            v.y = originalVertices[i].y + wave1 + wave2 + wave3;

            animatedVertices[i] = v;
        }

        mesh.vertices = animatedVertices;
        // Without recalculated normals, lighting would still follow the flat, unmoved surface.
        mesh.RecalculateNormals();
    }
}
