// The Unity engine's plain stand-in (not Unity): objects, components, the transform hierarchy and
// messages sent by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum Space { World, Self }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        /// <summary>False for null or destroyed.</summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        internal virtual Object Clone() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => (T)original.Clone();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Instantiate(original);
            var t = clone is GameObject g ? g.transform : ((Component)(object)clone).transform;
            t.position = position;
            t.rotation = rotation;
            return clone;
        }

        /// <summary>Removes the object from the scene after that many seconds of game time.</summary>
        public static void Destroy(Object obj, float t = 0) => Engine.destroyAt.Add((Time.time + t, obj));
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        bool activeSelf = true;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        /// <summary>The object's own active flag; it also needs its parents active to run.</summary>
        public bool active { get => activeSelf; set => activeSelf = value; }

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActiveRecursively(bool state)
        {
            activeSelf = state;
            foreach (var child in transform.children) child.gameObject.SetActiveRecursively(state);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

        /// <summary>Calls the method of that name on every script of this object and its active children.</summary>
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            // options is ignored here, so RequireReceiver logs nothing when no script has the
            // method, whereas Unity logs an error.
            if (!activeInHierarchy) return;
            foreach (var script in components.OfType<MonoBehaviour>().ToList())
            {
                var method = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                if (method == null) continue;
                var result = Engine.Call(script, method, method.GetParameters().Length == 0 ? null : new[] { value });
                if (result is IEnumerator routine) script.StartCoroutine(routine);
            }
            foreach (var child in transform.children.ToList()) child.gameObject.BroadcastMessage(methodName, value, options);
        }

        /// <summary>"/Name" finds a root object by name.</summary>
        public static GameObject Find(string path) =>
            Engine.scene.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == path.TrimStart('/'));

        /// <summary>
        /// An undefined tag gives null here, whereas Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        /// <summary>Copies the object with its components and children into the scene.</summary>
        internal override Object Clone()
        {
            // The clone keeps the original's name here, whereas Unity's Instantiate adds (Clone)
            // to it.
            var clone = (GameObject)MemberwiseClone();
            clone.components = components.Select(c => c.CloneFor(clone)).ToList();
            Engine.scene.Add(clone);
            foreach (var child in transform.children)
                ((GameObject)child.gameObject.Clone()).transform.SetParent(clone.transform, false);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) =>
            gameObject.BroadcastMessage(methodName, value, options);

        internal virtual Component CloneFor(GameObject owner)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }

        /// <summary>The clone of a component is its counterpart on the cloned object.</summary>
        internal override Object Clone() =>
            ((GameObject)gameObject.Clone()).components[gameObject.components.IndexOf(this)];
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Nothing is returned here, whereas Unity's StartCoroutine returns a Coroutine that can
        /// later be stopped.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(new Engine.Routine { owner = this, body = routine });

        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>Position and rotation only, no scale.</summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3? eulerHint; // angles as last set, read back as they were set

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        internal void SetParent(Transform value, bool keepWorldPose)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            if (keepWorldPose) { position = p; rotation = r; }
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }

        public Quaternion localRotation
        {
            get => localRot;
            set { localRot = value; eulerHint = null; }
        }

        public Vector3 position
        {
            get => parent == null ? localPos : parent.position + parent.rotation * localPos;
            set => localPos = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRot : parent.rotation * localRot;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 localEulerAngles
        {
            get => eulerHint ?? localRot.eulerAngles;
            set
            {
                localRot = Quaternion.Euler(value);
                eulerHint = new Vector3(Quaternion.Wrap(value.x), Quaternion.Wrap(value.y), Quaternion.Wrap(value.z));
            }
        }

        public Vector3 eulerAngles
        {
            get => parent == null ? localEulerAngles : rotation.eulerAngles;
            set { if (parent == null) localEulerAngles = value; else rotation = Quaternion.Euler(value); }
        }

        /// <summary>Turns by z, x and y degrees, around the object's own axes or the world's.</summary>
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self)
        {
            var turn = Quaternion.Euler(x, y, z);
            if (relativeTo == Space.Self) localRotation = localRot * turn;
            else rotation = turn * rotation;
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);
        internal Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);

        /// <summary>True for this transform and for any below it.</summary>
        public bool IsChildOf(Transform other) => this == other || (parent != null && parent.IsChildOf(other));

        internal override Component CloneFor(GameObject owner)
        {
            var t = (Transform)base.CloneFor(owner);
            t.children = new List<Transform>();
            t.parentTransform = null;
            return t;
        }
    }
}
