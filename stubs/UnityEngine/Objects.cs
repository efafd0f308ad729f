// Stand-in for Unity's Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and Transform,
// written for this project: the lifecycle, hierarchy, Instantiate and Destroy semantics that the scripts rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>
        /// Prints the short type name, as in "Player (Rigidbody)"; Unity's ToString puts the
        /// namespace-qualified type name in the parentheses, as in "Player
        /// (UnityEngine.Rigidbody)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>
        /// A Transform passed here is scheduled and later destroyed like any other component, while
        /// Unity refuses to destroy a Transform and logs an error instead.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
            {
                return;
            }
            Engine.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                Engine.MoveToScene(go.transform.root.gameObject, Engine.DontDestroyScene);
            }
        }

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent, null, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Only components on active objects are searched, so asking for GameObject itself gives an
        /// empty array here, unlike Unity, which returns the active GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.LiveObjects().SelectMany(go => go.components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Engine.SceneData scene;
        private bool _activeSelf = true;

        /// <summary>
        /// Any string is accepted as a tag here; Unity throws a UnityException when the tag is not
        /// defined in the Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            this.components.Add(new Transform { gameObject = this });
            scene = Engine.SceneForNew;
            scene?.roots.Add(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            List<GameObject> before = value ? null : Engine.Hierarchy(this).Where(g => g.activeInHierarchy).ToList();
            _activeSelf = value;
            if (scene == null || Engine.IsBuilding(scene))
            {
                return;
            }
            if (value)
            {
                Engine.Awaken(this);
            }
            else
            {
                foreach (GameObject g in before)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Engine.Deactivate(c);
                    }
                    Engine.StopCoroutines(g);
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Engine.FillSerializedFields(component);
            if (component is Transform newTransform)
            {
                Engine.ReplaceTransform(this, newTransform);
                return newTransform;
            }
            components.Add(component);
            if (scene != null && activeInHierarchy && !Engine.IsBuilding(scene))
            {
                Engine.Activate(component);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Engine.Hierarchy(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// An undefined tag simply matches nothing and gives an empty array here, while Unity
        /// throws a UnityException for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.LiveObjects().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject gameObjectField;
        internal bool awoken;

        public GameObject gameObject
        {
            get => gameObjectField;
            internal set => gameObjectField = value;
        }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string tag) => gameObject.tag == tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        /// <summary>What the host's `where` command prints for this component, or null.</summary>
        internal virtual string Describe() => null;
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool live;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value)
                {
                    return;
                }
                enabledField = value;
                if (!awoken || destroyed)
                {
                    return;
                }
                if (value)
                {
                    Engine.Activate(this);
                }
                else
                {
                    Engine.Deactivate(this);
                }
            }
        }

        public bool isActiveAndEnabled => live && enabledField;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.coroutines.Where(c => c.owner == this && c.stack.LastOrDefault() == routine))
            {
                c.done = true;
            }
        }


        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.PendingInvoke { owner = this, method = methodName, due = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            Engine.FillSerializedFields(instance);
            // While a scene is being built, Awake and OnEnable wait until BuildScene has run the
            // scene code and then go out to the pending assets; Unity calls both inside
            // CreateInstance itself, before it returns.
            if (Engine.building != null)
            {
                Engine.pendingAssets.Add(instance);
            }
            else
            {
                Engine.SendMessage(instance, "Awake");
                Engine.SendMessage(instance, "OnEnable");
            }
            return instance;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => _parent == null ? this : _parent.root;

        /// <summary>
        /// Scales are multiplied component by component, ignoring rotation; Unity's lossyScale
        /// takes a rotated parent into account, so a parent scaled (2,1,1) with a child turned 90°
        /// about z gives about (1,2,1) in Unity but (2,1,1) here, and TransformPoint and
        /// InverseTransformPoint inherit this.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }


        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// Reparenting sends no OnTransformParentChanged and runs no OnEnable or OnDisable when the
        /// move changes activeInHierarchy; Unity does both, for example calling OnDisable on the
        /// components of an active object moved under an inactive parent.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (_parent != null)
            {
                _parent.children.Remove(this);
            }
            else
            {
                gameObject.scene?.roots.Remove(gameObject);
            }
            _parent = parent;
            if (parent != null)
            {
                parent.children.Add(this);
                Engine.SetScene(gameObject, parent.gameObject.scene);
            }
            else
            {
                gameObject.scene?.roots.Add(gameObject);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }

        internal void AdoptFrom(Transform old)
        {
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            _parent = old._parent;
            if (_parent != null)
            {
                _parent.children[_parent.children.IndexOf(old)] = this;
            }
            foreach (Transform child in old.children)
            {
                child._parent = this;
                children.Add(child);
            }
            old.children.Clear();
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal object waitingOn;
        internal float resumeTime;
        internal int resumeFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    /// <summary>The stand-in's world: scenes, objects, lifecycle messages, coroutines, invokes, destruction and cloning.</summary>
    internal static class Engine
    {
        internal sealed class SceneData
        {
            public string name;
            public int buildIndex;
            public readonly List<GameObject> roots = new List<GameObject>();
        }

        internal sealed class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
        }

        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData active;
        internal static SceneData building;
        internal static SceneData dontDestroy;
        internal static readonly List<ScriptableObject> pendingAssets = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<(Object target, float due)> destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static SceneData SceneForNew => building ?? active;

        internal static SceneData DontDestroyScene
        {
            get
            {
                if (dontDestroy == null)
                {
                    dontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
                    scenes.Add(dontDestroy);
                }
                return dontDestroy;
            }
        }

        internal static bool IsBuilding(SceneData scene) => building != null && scene == building;

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
            {
                foreach (GameObject g in Hierarchy(child.gameObject))
                {
                    yield return g;
                }
            }
        }

        /// <summary>Every object in the loaded scenes, in hierarchy order.</summary>
        internal static IEnumerable<GameObject> AllObjects() => scenes.ToList().SelectMany(s => s.roots.ToList()).SelectMany(Hierarchy).Where(g => !g.destroyed);

        internal static IEnumerable<GameObject> LiveObjects() => AllObjects().Where(g => g.activeInHierarchy);

        internal static T[] Live<T>() => LiveObjects().SelectMany(g => g.components).OfType<T>().ToArray();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && !m.IsGenericMethod);
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static void SendMessage(Object target, string message, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), message);
            if (method == null || method.GetParameters().Length != args.Length)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, args);
                // Any message whose method returns an IEnumerator is started as a coroutine, Awake
                // included; Unity does not accept Awake as a coroutine and reports a script error
                // instead.
                if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Activate(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                SendMessage(c, "Awake");
            }
            if (c is Behaviour b && b.enabledField && !b.live && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                SendMessage(b, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (c is Behaviour b && b.live)
            {
                b.live = false;
                SendMessage(b, "OnDisable");
            }
        }

        /// <summary>Runs Awake and OnEnable for every component that is now active under the object.</summary>
        internal static void Awaken(GameObject root)
        {
            foreach (GameObject g in Hierarchy(root).ToList())
            {
                if (g.scene == null || !g.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in g.components.ToArray())
                {
                    if (!c.destroyed && g.activeInHierarchy)
                    {
                        Activate(c);
                    }
                }
            }
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            foreach (GameObject g in Hierarchy(go))
            {
                g.scene = scene;
            }
        }

        internal static void MoveToScene(GameObject root, SceneData scene)
        {
            root.scene?.roots.Remove(root);
            SetScene(root, scene);
            scene.roots.Add(root);
        }

        internal static void ReplaceTransform(GameObject go, Transform replacement)
        {
            Transform old = go.transform;
            replacement.AdoptFrom(old);
            go.components[0] = replacement;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Add(routine);
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(GameObject go)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner.gameObject == go))
            {
                c.done = true;
            }
        }

        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack[c.stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done)
                {
                    return;
                }
                if (!more)
                {
                    c.stack.RemoveAt(c.stack.Count - 1);
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Add(nested);
                    continue;
                }
                c.waitingOn = current;
                c.resumeFrame = Time.frameCount + 1;
                if (current is WaitForSeconds wait)
                {
                    c.resumeTime = Time.time + wait.seconds;
                }
                else if (current is WaitForSecondsRealtime realtime)
                {
                    c.resumeTime = Time.realtimeSinceStartup + realtime.seconds;
                }
                return;
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= c.resumeTime;
                case WaitForSecondsRealtime _:
                    return Time.realtimeSinceStartup >= c.resumeTime;
                case Coroutine other:
                    return other.done;
                case AsyncOperation operation:
                    return operation.isDone;
                default:
                    return Time.frameCount >= c.resumeFrame;
            }
        }

        /// <summary>Runs the due Invokes and resumes the coroutines whose wait is over.</summary>
        internal static void RunCoroutinesAndInvokes()
        {
            foreach (PendingInvoke invoke in invokes.Where(i => Time.time >= i.due).ToList())
            {
                invokes.Remove(invoke);
                if (invoke.owner != null)
                {
                    SendMessage(invoke.owner, invoke.method);
                }
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && (c.owner == null || !c.owner.gameObject.activeInHierarchy))
                {
                    c.done = true;
                }
                if (!c.done && Ready(c))
                {
                    Advance(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void ScheduleDestroy(Object target, float due)
        {
            if (!destroys.Any(d => ReferenceEquals(d.target, target)))
            {
                destroys.Add((target, due));
            }
        }

        /// <summary>The end of the frame: the destroys that are due.</summary>
        internal static void RunDestroys()
        {
            foreach (var pending in destroys.Where(d => Time.time >= d.due).ToList())
            {
                destroys.Remove(pending);
                if (!Object.IsNull(pending.target))
                {
                    DestroyNow(pending.target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    List<GameObject> all = Hierarchy(go).ToList();
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.components.ToArray())
                        {
                            Deactivate(c);
                        }
                        StopCoroutines(g);
                    }
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.components.ToArray())
                        {
                            if (c.awoken)
                            {
                                SendMessage(c, "OnDestroy");
                            }
                            c.destroyed = true;
                        }
                        g.destroyed = true;
                    }
                    if (go.transform.parent != null)
                    {
                        go.transform.parent.children.Remove(go.transform);
                    }
                    else
                    {
                        go.scene?.roots.Remove(go);
                    }
                    break;
                case Component c:
                    Deactivate(c);
                    if (c.awoken)
                    {
                        SendMessage(c, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    SendMessage(target, "OnDestroy");
                    target.destroyed = true;
                    break;
            }
        }

        /// <summary>Builds a registered scene; its objects and assets awaken after the scene code returns.</summary>
        internal static SceneData BuildScene(string name, int buildIndex, Action build, bool additive)
        {
            if (!additive)
            {
                foreach (SceneData old in scenes.Where(s => s != dontDestroy).ToList())
                {
                    UnloadScene(old);
                }
            }
            var scene = new SceneData { name = name, buildIndex = buildIndex };
            scenes.Add(scene);
            if (!additive || active == null)
            {
                active = scene;
            }
            building = scene;
            try
            {
                build();
            }
            finally
            {
                building = null;
            }
            foreach (ScriptableObject asset in pendingAssets.ToList())
            {
                SendMessage(asset, "Awake");
                SendMessage(asset, "OnEnable");
            }
            pendingAssets.Clear();
            foreach (GameObject root in scene.roots.ToList())
            {
                Awaken(root);
            }
            return scene;
        }

        internal static void UnloadScene(SceneData scene)
        {
            foreach (GameObject root in scene.roots.ToList())
            {
                DestroyNow(root);
            }
            scenes.Remove(scene);
            if (active == scene)
            {
                active = scenes.FirstOrDefault(s => s != dontDestroy);
            }
        }

        internal static void Clear()
        {
            foreach (SceneData scene in scenes.ToList())
            {
                UnloadScene(scene);
            }
            dontDestroy = null;
            active = null;
            building = null;
            pendingAssets.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
        }

        /// <summary>Instantiate: fresh components, serialized fields copied deep, references into the copy pointing at the copy.</summary>
        internal static GameObject Clone(GameObject source, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<object, object>();
            SceneData target = parent != null ? parent.gameObject.scene : SceneForNew;
            GameObject clone = CloneObject(source, map, target);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, map);
                }
            }
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            if (clone.scene != null && !IsBuilding(clone.scene))
            {
                Awaken(clone);
            }
            return clone;
        }

        private static GameObject CloneObject(GameObject source, Dictionary<object, object> map, SceneData scene)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.scene?.roots.Remove(copy);
            copy.scene = scene;
            scene?.roots.Add(copy);
            if (!source.activeSelf)
            {
                copy.SetActive(false);
            }
            map[source] = copy;
            foreach (Component c in source.components)
            {
                Component fresh;
                if (c is Transform t)
                {
                    if (t.GetType() != typeof(Transform))
                    {
                        Transform replacement = (Transform)Activator.CreateInstance(t.GetType(), true);
                        replacement.gameObject = copy;
                        ReplaceTransform(copy, replacement);
                        CopyFields(t, replacement, map);
                    }
                    fresh = copy.transform;
                    fresh.transform.localPosition = t.localPosition;
                    fresh.transform.localRotation = t.localRotation;
                    fresh.transform.localScale = t.localScale;
                }
                else
                {
                    fresh = (Component)Activator.CreateInstance(c.GetType(), true);
                    fresh.gameObject = copy;
                    if (fresh is Behaviour b)
                    {
                        b.enabledField = ((Behaviour)c).enabledField;
                    }
                    copy.components.Add(fresh);
                }
                map[c] = fresh;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneObject(child.gameObject, map, scene);
                scene?.roots.Remove(childCopy);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Transform) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !IsEngineType(t))
                    {
                        continue;
                    }
                    if (IsEngineType(t) || f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    {
                        yield return f;
                    }
                }
            }
        }

        /// <summary>As Unity's serializer does, a serialized field of a serializable class, list or array is never null.</summary>
        internal static void FillSerializedFields(Object target)
        {
            if (IsEngineType(target.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type type = f.FieldType;
                if (f.GetValue(target) != null || f.IsInitOnly)
                {
                    continue;
                }
                if (type.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (typeof(UnityEventBase).IsAssignableFrom(type) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
                    || type.IsClass && !typeof(Object).IsAssignableFrom(type) && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract)
                {
                    f.SetValue(target, Activator.CreateInstance(type));
                }
            }
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                if (f.IsInitOnly)
                {
                    object existing = f.GetValue(to);
                    if (existing is IList list && f.GetValue(from) is IList sourceList && !existing.GetType().IsArray)
                    {
                        list.Clear();
                        foreach (object item in sourceList)
                        {
                            list.Add(CopyValue(item, map));
                        }
                    }
                    continue;
                }
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case Object unityObject:
                    return map.TryGetValue(unityObject, out object mapped) ? mapped : unityObject;
                // Delegate fields are copied with their targets remapped into the clone; Unity
                // does not serialize delegates, so in a Unity clone such a field holds only what
                // the new component's field initializers give it.
                case Delegate d:
                    return RemapDelegate(d, map);
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CopyValue(item, map));
                    }
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType)
            {
                return value;
            }
            // Framework types marked serializable, Dictionary among them, are deep copied here;
            // Unity's serializer skips dictionaries, so in a Unity clone that field keeps the
            // value its initializer set.
            if (value is UnityEventBase || type.IsSerializable || IsEngineType(type))
            {
                if (map.TryGetValue(value, out object done))
                {
                    return done;
                }
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                map[value] = copy;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(copy, CopyValue(f.GetValue(value), map));
                    }
                }
                return copy;
            }
            return value;
        }

        private static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate copy = single.Target != null && map.TryGetValue(single.Target, out object target)
                    ? Delegate.CreateDelegate(single.GetType(), target, single.Method)
                    : single;
                result = Delegate.Combine(result, copy);
            }
            return result;
        }
    }
}
