// Stand-in for the Unity engine's world parts (meshes, renderers, colliders, physics, cameras, lights, audio, animation, navigation, video): not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        /// <summary>
        /// Setting triangles here leaves bounds as they were until RecalculateBounds is called.
        /// Unity recomputes the bounds when a triangle array is assigned.
        /// </summary>
        public Bounds bounds { get; set; }
        public int vertexCount { get { return vertices.Length; } }
        /// <summary>
        /// Every normal is set to straight up in this stub. Unity derives each normal from the
        /// triangles around the vertex.
        /// </summary>
        public void RecalculateNormals() { normals = vertices.Select(v => Vector3.up).ToArray(); }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; normals = new Vector3[0]; }
        internal Mesh Copy()
        {
            return new Mesh { name = name, vertices = (Vector3[])vertices.Clone(), triangles = (int[])triangles.Clone(), uv = (Vector2[])uv.Clone(), normals = (Vector3[])normals.Clone(), bounds = bounds };
        }

        /// <summary>A unit cube centred on its origin: the blank placeholder for art.</summary>
        public static Mesh Cube()
        {
            List<Vector3> v = new List<Vector3>();
            for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
            Mesh m = new Mesh { name = "Cube", vertices = v.ToArray() };
            m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            m.RecalculateBounds();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh shared;
        private bool ownCopy;
        public Mesh sharedMesh { get { return shared; } set { shared = value; ownCopy = false; } }
        public Mesh mesh
        {
            get
            {
                if (shared != null && !ownCopy) { shared = shared.Copy(); ownCopy = true; }
                return shared;
            }
            set { shared = value; ownCopy = true; }
        }
    }

    public static class Boxes
    {
        /// <summary>The world box around a local box under a transform.</summary>
        public static Bounds World(Transform t, Bounds local)
        {
            Vector3 mn = local.min, mx = local.max;
            Bounds b = new Bounds(t.TransformPoint(mn), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z)));
            return b;
        }
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public virtual Bounds bounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f == null || f.sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : Boxes.World(transform, f.sharedMesh.bounds);
            }
        }
    }
    public sealed class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public byte[] data { get; set; }
        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            // Only PNG data is accepted here, and only its width and height are read from the
            // header, with no pixels decoded. Unity's LoadImage also takes JPG data and fills the
            // texture.
            if (bytes == null || bytes.Length < 24 || bytes[0] != 0x89 || bytes[1] != (byte)'P') return false;
            width = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
            height = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
            return true;
        }
        public void Apply() { }
    }
    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Default = 7 }
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public bool Create() { return true; }
        public void Release() { }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return Engine.SceneObjects(false).Where(g => g.CompareTag("MainCamera")).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Renders nothing in this stub, so a targetTexture is never drawn into. In Unity this
        /// renders the camera's view at once.
        /// </summary>
        public void Render() { }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = transform.InverseTransformPoint(p);
            // Orthographic views map one world unit to one pixel from the screen centre here. This
            // ignores the orthographic size that Unity scales them by.
            if (orthographic || v.z <= 0f) return new Vector3(Screen.width / 2f + v.x, Screen.height / 2f + v.y, v.z);
            float f = Screen.height / 2f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Vector3(Screen.width / 2f + v.x / v.z * f, Screen.height / 2f + v.y / v.z * f, v.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// No sound plays, and isPlaying stays true until Stop or Pause. In Unity it turns false
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
    }
    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float length { get { return clip == null ? 0f : clip.length; } }
        public WrapMode wrapMode { get; set; }
        public bool enabled { get; set; }
        internal Animation owner;
    }
    public sealed class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> list = new List<AnimationState>();
        /// <summary>The states of this component: a clone gets its own copies of the source's states.</summary>
        private List<AnimationState> states
        {
            get
            {
                if (list.Count > 0 && !ReferenceEquals(list[0].owner, this))
                    list = list.Select(s => new AnimationState { owner = this, clip = s.clip, name = s.name, speed = s.speed, wrapMode = s.wrapMode }).ToList();
                return list;
            }
        }
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
        public void AddClip(AnimationClip c, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { owner = this, clip = c, name = newName, wrapMode = c.wrapMode });
        }
        public int GetClipCount() { return states.Count; }
        public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }
        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null) return false;
            foreach (AnimationState o in states) o.enabled = false;
            s.enabled = true;
            return true;
        }
        public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0f; } }
        /// <summary>
        /// Does nothing here, since clips in this stub only advance their times and never move the
        /// object. Unity's Sample applies the animations' current state to the object.
        /// </summary>
        public void Sample() { }
        internal void Advance(float dt)
        {
            foreach (AnimationState s in states.Where(s => s.enabled))
            {
                s.time += dt * s.speed;
                WrapMode w = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
                if (s.clip != null && s.time > s.clip.length && (w == WrapMode.Once || w == WrapMode.Default)) { s.enabled = false; s.time = 0f; }
            }
        }
        internal override void OnAttached() { Engine.AfterUpdate += Tick; }
        internal override void OnRemoved() { Engine.AfterUpdate -= Tick; }
        private void Tick() { if (!destroyed && isActiveAndEnabled && gameObject.InScene) Advance(Time.deltaTime); }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        private bool on = true;
        public bool enabled { get { return on; } set { on = value; } }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        internal virtual Bounds LocalBox { get { return new Bounds(Vector3.zero, Vector3.one); } }
        public Bounds bounds { get { return Boxes.World(transform, LocalBox); } }
    }
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override void OnAttached()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            if (f != null && f.sharedMesh != null) { center = f.sharedMesh.bounds.center; size = f.sharedMesh.bounds.size; }
        }
        internal override Bounds LocalBox { get { return new Bounds(center, size); } }
    }
    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override Bounds LocalBox { get { return new Bounds(center, new Vector3(radius * 2f, height, radius * 2f)); } }
    }
    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override void OnAttached() { sharedMesh = GetComponent<MeshFilter>()?.sharedMesh; }
        internal override Bounds LocalBox { get { return sharedMesh == null ? new Bounds() : sharedMesh.bounds; } }
    }

    public class Rigidbody : Component
    {
        private Vector3 pos;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; } set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; } }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        /// <summary>
        /// The transform moves at once here. Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Velocity changes at once in every mode here, even for kinematic bodies. In Unity
            // forces take effect in the physics step and do nothing to a kinematic body.
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                default: velocity += force / mass * Time.fixedDeltaTime; break;
            }
        }
        internal override void OnAttached() { PhysicsWorld.Ensure(); }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) { return Raycast(origin, direction, out _, maxDistance, layerMask, q); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Engine.SceneComponents(false).OfType<Collider>())
            {
                if (!c.enabled || (c.isTrigger && q == QueryTriggerInteraction.Ignore) || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                // Each collider is hit as the axis-aligned box around it, whatever its shape or
                // rotation. Unity tests the collider's real shape.
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                if (Slab(origin, dir, b, out float d, out Vector3 n) && d <= best)
                {
                    best = d;
                    found = true;
                    hitInfo = new RaycastHit { point = origin + dir * d, normal = n, distance = d, collider = c };
                }
            }
            return found;
        }

        private static bool Slab(Vector3 o, Vector3 d, Bounds b, out float dist, out Vector3 normal)
        {
            float tmin = 0f, tmax = float.MaxValue;
            normal = Vector3.zero;
            dist = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < b.min[i] || o[i] > b.max[i]) return false;
                    continue;
                }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                float sign = -1f;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1f; }
                if (t1 > tmin) { tmin = t1; normal = Vector3.zero; normal[i] = sign; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            dist = tmin;
            return true;
        }

    }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }
    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }
    public static class NavMesh
    {
        public const int AllAreas = -1;
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // Always succeeds at the given point here, ignoring maxDistance and the area mask.
            // Unity's SamplePosition looks for the nearest navmesh point and returns false if none
            // is in range.
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
            return true;
        }
        public static bool CalculatePath(Vector3 source, Vector3 target, int areaMask, NavMeshPath path)
        {
            // Every path is reported complete here, and no corners are computed. Unity searches
            // the navmesh and may report a partial or invalid path.
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
    public class NavMeshAgent : Behaviour
    {
        private Vector3? destination;
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;
        public bool pathPending { get { return false; } }
        public bool hasPath { get { return destination.HasValue; } }
        public NavMeshPathStatus pathStatus { get { return destination.HasValue ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid; } }
        public Vector3 velocity { get; set; }
        public float remainingDistance { get { return destination.HasValue ? Vector3.Distance(transform.position, destination.Value) : 0f; } }
        public bool SetDestination(Vector3 target) { destination = target; return true; }
        public bool CalculatePath(Vector3 target, NavMeshPath path) { return NavMesh.CalculatePath(transform.position, target, NavMesh.AllAreas, path); }
        internal override void OnAttached() { Engine.AfterUpdate += Tick; }
        internal override void OnRemoved() { Engine.AfterUpdate -= Tick; }
        private void Tick()
        {
            if (destroyed || !isActiveAndEnabled || !gameObject.InScene || !destination.HasValue || isStopped) { velocity = Vector3.zero; return; }
            // The agent moves straight toward the destination on the horizontal plane, with no
            // navmesh, obstacles, acceleration or turning speed. A Unity agent follows a path
            // computed on the navmesh.
            Vector3 to = destination.Value - transform.position;
            to.y = 0f;
            if (to.magnitude <= Mathf.Max(stoppingDistance, 0.001f)) { velocity = Vector3.zero; return; }
            Vector3 step = Vector3.ClampMagnitude(to, speed * Time.deltaTime);
            velocity = Time.deltaTime > 0f ? step / Time.deltaTime : Vector3.zero;
            transform.position += step;
            if (updateRotation && step.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(step);
        }
    }
}

namespace UnityEngine.Video
{
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    public enum VideoSource { VideoClip, Url }
    public class VideoPlayer : Behaviour
    {
        private static readonly HttpClient client = new HttpClient();
        private string preparing;
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted;
        public event ErrorEventHandler errorReceived;
        public VideoSource source { get; set; }
        public string url { get; set; } = "";
        public RenderTexture targetTexture { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPrepared { get; protected set; }
        public bool isPlaying { get; protected set; }
        public double time { get; set; }
        public double length { get; protected set; }
        public void Prepare()
        {
            if (isPrepared || preparing == url) return;
            preparing = url;
            string from = url;
            SynchronizationContext main = SynchronizationContext.Current;
            Interlocked.Increment(ref Engine.PendingIO);
            Task.Run(async () =>
            {
                string error = null;
                double seconds = 0;
                try
                {
                    // The whole file is downloaded only to read its duration from the MP4 header.
                    // Unlike Unity's VideoPlayer, no frames are decoded or drawn into
                    // targetTexture.
                    using (HttpResponseMessage response = await client.GetAsync(Settings.Redirect(from)))
                    {
                        if (!response.IsSuccessStatusCode) error = "Can't play movie [" + from + "]: HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase;
                        else if (!Mp4Length(await response.Content.ReadAsByteArrayAsync(), out seconds)) error = "Can't play movie [" + from + "]: not an MP4 file";
                    }
                }
                catch (Exception e) { error = "Can't play movie [" + from + "]: " + e.Message; }
                finally
                {
                    main.Post(_ => Prepared(from, error, seconds), null);
                    Interlocked.Decrement(ref Engine.PendingIO);
                }
            });
        }
        private void Prepared(string from, string error, double seconds)
        {
            if (preparing == from) preparing = null;
            if (destroyed || from != url) return;
            if (error != null) { isPlaying = false; errorReceived?.Invoke(this, error); return; }
            length = seconds;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }
        /// <summary>The duration that the movie header (mvhd) gives: duration / timescale.</summary>
        private static bool Mp4Length(byte[] d, out double seconds)
        {
            seconds = 0;
            for (int i = 4; i + 32 <= d.Length; i++)
            {
                if (d[i] != 'm' || d[i + 1] != 'v' || d[i + 2] != 'h' || d[i + 3] != 'd') continue;
                int p = i + 4;
                bool v1 = d[p] == 1;
                p += v1 ? 20 : 12;
                long scale = U(d, p, 4), duration = U(d, p + 4, v1 ? 8 : 4);
                if (scale == 0) return false;
                seconds = (double)duration / scale;
                return true;
            }
            return false;
        }
        private static long U(byte[] d, int p, int n) { long v = 0; for (int i = 0; i < n; i++) v = v << 8 | d[p + i]; return v; }
        public void Play() { if (!isPrepared) Prepare(); isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; isPrepared = false; time = 0; }
        internal override void OnAttached() { Engine.AfterUpdate += Tick; }
        internal override void OnRemoved() { Engine.AfterUpdate -= Tick; }
        private void Tick()
        {
            if (destroyed || !isPrepared || !isPlaying || !isActiveAndEnabled || !gameObject.InScene) return;
            time += Time.deltaTime;
            if (time < length) return;
            time = length;
            isPlaying = false;
        }
    }
}
