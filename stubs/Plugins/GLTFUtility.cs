// Stand-in for the GLTFUtility plug-in: a small replacement over SharpGLTF, not GLTFUtility.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpGLTF.Schema2;
using UnityEngine;
using GltfMesh = SharpGLTF.Schema2.Mesh;
using GltfNode = SharpGLTF.Schema2.Node;
using Mesh = UnityEngine.Mesh;

namespace Siccity.GLTFUtility
{
    /// <summary>
    /// LoadFromFile reads the model with SharpGLTF, from a stream for GLB and by path otherwise,
    /// then hands each root node to AddNode, which recurses through the children; ReadMesh merges
    /// every primitive of a node's mesh into one Unity mesh.
    /// </summary>
    public enum Format { AUTO, GLTF, GLB }

    /// <summary>
    /// Builds a scene object from a glTF file: a child per node with its local pose, and the
    /// positions and triangles of a node's mesh. glTF is right-handed: x is negated (positions,
    /// translations, rotations) and triangle winding flipped for Unity's left-handed space.
    /// An unreadable file throws.
    /// </summary>
    public static class Importer
    {
        public static GameObject LoadFromFile(string path) { return LoadFromFile(path, Format.AUTO); }

        public static GameObject LoadFromFile(string path, Format format)
        {
            ModelRoot model;
            if (format == Format.GLB)
            {
                using (FileStream stream = File.OpenRead(path)) model = ModelRoot.ReadGLB(stream);
            }
            else model = ModelRoot.Load(path);

            IEnumerable<GltfNode> nodes = model.DefaultScene != null
                ? model.DefaultScene.VisualChildren
                : model.LogicalNodes.Where(n => n.VisualParent == null);
            GameObject root = new GameObject(Path.GetFileNameWithoutExtension(path));
            foreach (GltfNode node in nodes) AddNode(node, root.transform);
            return root;
        }

        private static void AddNode(GltfNode node, Transform parent)
        {
            GameObject go = new GameObject(string.IsNullOrEmpty(node.Name) ? "Node" + node.LogicalIndex : node.Name);
            go.transform.SetParent(parent, false);
            SharpGLTF.Transforms.AffineTransform pose = node.LocalTransform.GetDecomposed();
            go.transform.localPosition = new Vector3(Flip(pose.Translation.X), pose.Translation.Y, pose.Translation.Z);
            go.transform.localRotation = new Quaternion(pose.Rotation.X, Flip(pose.Rotation.Y), Flip(pose.Rotation.Z), pose.Rotation.W);
            go.transform.localScale = new Vector3(pose.Scale.X, pose.Scale.Y, pose.Scale.Z);
            if (node.Mesh != null)
            {
                go.AddComponent<MeshFilter>().sharedMesh = ReadMesh(node.Mesh);
                go.AddComponent<MeshRenderer>();
            }
            foreach (GltfNode child in node.VisualChildren) AddNode(child, go.transform);
        }

        /// <summary>
        /// Unlike the plug-in, which also imports normals, UVs and materials, this stub keeps only
        /// positions and triangles.
        /// </summary>
        private static Mesh ReadMesh(GltfMesh source)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            foreach (MeshPrimitive primitive in source.Primitives)
            {
                Accessor positions = primitive.GetVertexAccessor("POSITION");
                if (positions == null) continue;
                int offset = vertices.Count;
                foreach (System.Numerics.Vector3 p in positions.AsVector3Array()) vertices.Add(new Vector3(Flip(p.X), p.Y, p.Z));
                foreach (var (a, b, c) in primitive.GetTriangleIndices())
                {
                    triangles.Add(offset + a);
                    triangles.Add(offset + c);
                    triangles.Add(offset + b);
                }
            }
            Mesh mesh = new Mesh { name = source.Name ?? "", vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Negates without making -0 (which would print as "-0.00").</summary>
        private static float Flip(float v) { return 0f - v; }
    }
}
