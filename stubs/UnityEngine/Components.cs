// The Unity engine's plain stand-in (not Unity): the camera, rays against box colliders, textures
// and the components whose values are only kept (no renderer, no sound device, no physics).
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        /// <summary>The camera on the object tagged MainCamera.</summary>
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

        // Half the view's height and width at one unit ahead, for a 60° field of view; the camera
        // looks along its +z.
        static float TanY => MathF.Tan(MathF.PI / 6);
        static float TanX => TanY * Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 position)
        {
            var local = new Vector3((position.x / Screen.width * 2 - 1) * TanX, (position.y / Screen.height * 2 - 1) * TanY, 1);
            return new Ray(transform.position, transform.TransformDirection(local));
        }

        /// <summary>Screen pixels; z is the distance ahead of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.InverseTransformPoint(position);
            return new Vector3((p.x / p.z / TanX + 1) / 2 * Screen.width, (p.y / p.z / TanY + 1) / 2 * Screen.height, p.z);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
        /// <summary>Where the point lies across the box's local x and y, 0..1.</summary>
        public Vector2 textureCoord;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = new Vector3(1, 1, 1);

        /// <summary>Where the ray enters the box (centre and size in the object's local space), if it does within maxDistance.</summary>
        internal bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var o = transform.InverseTransformPoint(ray.origin) - center;
            var d = Quaternion.Inverse(transform.rotation) * ray.direction;
            float[] origin = { o.x, o.y, o.z }, dir = { d.x, d.y, d.z }, half = { size.x / 2, size.y / 2, size.z / 2 };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(dir[i]) < 1e-9f)
                {
                    if (MathF.Abs(origin[i]) > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - origin[i]) / dir[i], t2 = (half[i] - origin[i]) / dir[i];
                if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); axis = i; }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            // A ray that starts inside the box does not hit it.
            if (enter < 0 || enter > exit || enter > maxDistance) return false;
            var local = o + d * enter;
            var normal = new float[3];
            normal[axis] = -MathF.Sign(dir[axis]);
            hit.collider = this;
            hit.distance = enter;
            hit.point = ray.origin + ray.direction * enter;
            hit.normal = transform.TransformDirection(normal[0], normal[1], normal[2]);
            hit.textureCoord = new Vector2((local.x + half[0]) / size.x, (local.y + half[1]) / size.y);
            return true;
        }
    }

    public static class Physics
    {
        /// <summary>The nearest hit among the active box colliders whose layer is in the mask.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            var ray = new Ray(origin, direction);
            bool found = false;
            foreach (var box in Engine.scene.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                         .SelectMany(g => g.components.OfType<BoxCollider>()))
            {
                if (box.Raycast(ray, maxDistance, out var hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, ~0);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }

        /// <summary>The block's pixels row by row from the bottom; it must lie inside the texture.</summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
        {
            Check(x, y, blockWidth, blockHeight);
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
        {
            Check(x, y, blockWidth, blockHeight);
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
        }

        void Check(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture rectangle is out of bounds");
        }

        public void Apply() { }

        internal override Object Clone()
        {
            var copy = (Texture2D)base.Clone();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        internal override Component CloneFor(GameObject owner)
        {
            var copy = (Renderer)base.CloneFor(owner);
            copy.material = (Material)material.Clone();
            return copy;
        }
    }

    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public class HingeJoint : Component
    {
        public JointSpring spring { get; set; }
    }

    /// <summary>Keeps the velocity and adds up the forces and torques it is given; nothing moves.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity, force, torque;

        public void AddForceAtPosition(Vector3 force, Vector3 position) => this.force += force;
        public void AddRelativeTorque(float x, float y, float z) => torque += new Vector3(x, y, z);
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission;
        public Color startColor;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float pitch = 1, volume = 1;

        /// <summary>There is no sound device: playing writes one line naming the clip and the object.</summary>
        public void Play() => Debug.Log($"sound: {clip?.name} ({name})");
    }
}
