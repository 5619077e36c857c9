// Stand-in for the Unity engine: the player loop (life cycle, frames, coroutines, plain 2D
// physics) and EngineHost, which is not Unity API: it lets a host program or a test run frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>For the host only: runs frames, holds keys and clears the scene.</summary>
    public static class EngineHost
    {
        public const float FrameSeconds = 0.02f;

        public static void Frame() { Runtime.Frame(FrameSeconds); }

        /// <summary>Runs frames for this many real (unscaled) seconds.</summary>
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameSeconds); i > 0; i--) Runtime.Frame(FrameSeconds);
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.held.Add(key); else Input.held.Remove(key);
        }

        /// <summary>Destroys every object (OnDestroy runs) and resets time and keys.</summary>
        public static void Clear()
        {
            foreach (GameObject go in Runtime.objects.ToArray())
            {
                if (go.transform.parent == null) Runtime.Destroy(go);
            }
            Runtime.objects.Clear();
            Runtime.coroutines.Clear();
            Runtime.contacts.Clear();
            Runtime.triggers.Clear();
            Input.held.Clear();
            Runtime.fixedAccumulator = 0;
            Time.Reset();
        }
    }

    internal static class Runtime
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly Dictionary<(Collider2D, Collider2D), Vector2> contacts = new Dictionary<(Collider2D, Collider2D), Vector2>();
        internal static readonly HashSet<(Collider2D, Collider2D)> triggers = new HashSet<(Collider2D, Collider2D)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static bool inEndOfFrame;
        internal static float fixedAccumulator;

        private static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                }
                methods[(type, name)] = method;
            }
            return method;
        }

        /// <summary>Calls a script's message method if it has one; an exception is logged, as Unity does.</summary>
        internal static void Send(Component target, string message, object argument = null)
        {
            if (!(target is MonoBehaviour) || target.destroyed) return;
            MethodInfo method = Method(target.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static IEnumerable<GameObject> Tree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToArray())
            {
                if (!child.gameObject.activeSelf) continue;
                foreach (GameObject go in Tree(child.gameObject)) yield return go;
            }
        }

        internal static void AwakeAndEnable(Component component)
        {
            if (!component.awakened)
            {
                component.awakened = true;
                Send(component, "Awake");
            }
            if (component is Behaviour behaviour && behaviour.enabled && component.gameObject.activeInHierarchy) Send(component, "OnEnable");
        }

        internal static void Activated(GameObject root)
        {
            foreach (GameObject go in Tree(root).ToList())
            {
                foreach (Component component in go.components.ToArray())
                {
                    if (!component.destroyed && go.activeInHierarchy) AwakeAndEnable(component);
                }
            }
        }

        internal static void Deactivated(GameObject root)
        {
            var tree = new HashSet<GameObject>(Tree(root));
            foreach (Coroutine routine in coroutines)
            {
                if (tree.Contains(routine.owner.gameObject)) routine.done = true;
            }
            foreach (GameObject go in tree)
            {
                foreach (Component component in go.components.ToArray())
                {
                    if (component.awakened && component is Behaviour behaviour && behaviour.enabled) Send(component, "OnDisable");
                }
            }
        }

        internal static void Destroy(Object target)
        {
            if (target == null) return;
            if (target is GameObject go)
            {
                if (go.activeInHierarchy) Deactivated(go);
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (Component component in go.components.ToArray())
                {
                    if (component.awakened) Send(component, "OnDestroy");
                    component.destroyed = true;
                }
                go.transform.Link(null);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (target is Component component)
            {
                if (component.awakened && component is Behaviour behaviour && behaviour.enabled && component.gameObject.activeInHierarchy) Send(component, "OnDisable");
                if (component.awakened) Send(component, "OnDestroy");
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                target.destroyed = true;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner, routine = routine };
            Step(coroutine);
            if (!coroutine.done) coroutines.Add(coroutine);
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                coroutine.done = true;
                return;
            }
            coroutine.wait = coroutine.routine.Current;
            coroutine.yieldFrame = Time.frameCount;
            coroutine.yieldedAtEndOfFrame = inEndOfFrame;
            if (coroutine.wait is WaitForSeconds seconds) coroutine.resumeTime = Time.time + seconds.seconds;
        }

        private static bool Ready(Coroutine coroutine, bool endOfFrame)
        {
            if (coroutine.wait is WaitForEndOfFrame)
            {
                return endOfFrame && (Time.frameCount > coroutine.yieldFrame || !coroutine.yieldedAtEndOfFrame);
            }
            if (endOfFrame || Time.frameCount <= coroutine.yieldFrame) return false;
            if (coroutine.wait is WaitForSeconds) return Time.time >= coroutine.resumeTime;
            if (coroutine.wait is WWW request) return request.isDone;
            return true;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && Ready(coroutine, endOfFrame)) Step(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
            inEndOfFrame = false;
        }

        private static IEnumerable<Behaviour> ActiveBehaviours()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component component in go.components.ToArray())
                {
                    if (component is MonoBehaviour behaviour && behaviour.awakened && behaviour.isActiveAndEnabled) yield return behaviour;
                }
            }
        }

        private static void Call(string message)
        {
            foreach (Behaviour behaviour in ActiveBehaviours())
            {
                if (!behaviour.isActiveAndEnabled) continue;
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
                if (message != null && behaviour.isActiveAndEnabled) Send(behaviour, message);
            }
        }

        internal static void Frame(float seconds)
        {
            Time.frameCount++;
            Time.unscaledTime += seconds;
            float scaled = seconds * Time.timeScale;
            Time.time += scaled;
            Call(null);
            fixedAccumulator += scaled;
            // Catch-up is capped at ten fixed steps per frame here, whereas Unity limits it
            // through Time.maximumDeltaTime, which this stub's Time does not have.
            for (int steps = 0; Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime * 0.999f && steps < 10; steps++)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                // Only deltaTime switches to the fixed step, so Time.time keeps the frame's value
                // during FixedUpdate. Unity returns the fixed-step time there.
                Time.deltaTime = Time.fixedDeltaTime;
                Call("FixedUpdate");
                PhysicsStep(Time.fixedDeltaTime);
            }
            if (Time.timeScale == 0) fixedAccumulator = 0;
            Time.deltaTime = scaled;
            // Update is the last message sent, because this stub never sends LateUpdate. Unity
            // sends LateUpdate after Update and after coroutines that yielded null or
            // WaitForSeconds have resumed.
            Call("Update");
            RunCoroutines(false);
            RunCoroutines(true);
        }

        private static void SendAll(GameObject go, string message, object argument)
        {
            foreach (Component component in go.components.ToArray()) Send(component, message, argument);
        }

        private static void PhysicsStep(float dt)
        {
            // Each collider with the body it belongs to (null for none), found once a step.
            var colliders = new Dictionary<Collider2D, Rigidbody2D>();
            foreach (GameObject go in objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component component in go.components)
                {
                    if (component is Rigidbody2D body)
                    {
                        body.velocity += (Physics2D.gravity * body.gravityScale + body.force / body.mass) * dt;
                        body.force = Vector2.zero;
                        body.transform.position += (Vector3)(body.velocity * dt);
                    }
                    else if (component is Collider2D collider && collider.enabled)
                    {
                        colliders.Add(collider, collider.attachedRigidbody);
                    }
                }
            }

            // Solid contacts: a body's collider against a collider with no body.
            var touching = new HashSet<(Collider2D, Collider2D)>();
            foreach (var (moving, body) in colliders)
            {
                if (body == null || moving.isTrigger) continue;
                foreach (var (solid, solidBody) in colliders)
                {
                    // Only a body's collider against a collider without a body is resolved, so two
                    // Rigidbody2D objects pass through each other. Unity's 2D physics makes
                    // dynamic bodies collide.
                    if (solid.isTrigger || solidBody != null) continue;
                    Overlap(moving, solid, out float overlapX, out float overlapY, out Vector2 delta);
                    var pair = (moving, solid);
                    if (overlapX > 0 && overlapY > 0)
                    {
                        Vector2 normal = overlapX < overlapY ? new Vector2(Mathf.Sign(delta.x), 0) : new Vector2(0, Mathf.Sign(delta.y));
                        body.transform.position += (Vector3)(normal * (overlapX < overlapY ? overlapX : overlapY));
                        Vector2 velocity = body.velocity;
                        if (normal.x * velocity.x < 0) velocity.x = 0;
                        if (normal.y * velocity.y < 0) velocity.y = 0;
                        body.velocity = velocity;
                        touching.Add(pair);
                        if (!contacts.ContainsKey(pair))
                        {
                            contacts[pair] = normal;
                            // OnCollisionEnter2D goes only to the moving side's scripts, and
                            // OnCollisionStay2D is never sent. Unity sends collision enter, stay
                            // and exit messages to both objects in the contact.
                            SendAll(moving.gameObject, "OnCollisionEnter2D", new Collision2D(solid, normal));
                        }
                    }
                    else if (contacts.ContainsKey(pair) && overlapX > -0.01f && overlapY > -0.01f)
                    {
                        touching.Add(pair);
                    }
                }
            }
            foreach (var pair in contacts.Keys.ToList())
            {
                if (touching.Contains(pair)) continue;
                Vector2 normal = contacts[pair];
                contacts.Remove(pair);
                if (pair.Item1.isActiveAndEnabled && pair.Item2.isActiveAndEnabled)
                {
                    SendAll(pair.Item1.gameObject, "OnCollisionExit2D", new Collision2D(pair.Item2, normal));
                }
            }

            // Triggers: one enter per overlap, sent to the scripts on both sides.
            var overlapping = new HashSet<(Collider2D, Collider2D)>();
            var all = colliders.Keys.ToList();
            for (int i = 0; i < all.Count; i++)
            {
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    Rigidbody2D bodyA = colliders[a], bodyB = colliders[b];
                    if ((bodyA == null && bodyB == null) || bodyA == bodyB) continue;
                    Overlap(a, b, out float overlapX, out float overlapY, out _);
                    if (overlapX <= 0 || overlapY <= 0) continue;
                    overlapping.Add((a, b));
                    if (!triggers.Add((a, b))) continue;
                    if (a.isActiveAndEnabled && b.isActiveAndEnabled) SendAll(a.gameObject, "OnTriggerEnter2D", b);
                    if (a.isActiveAndEnabled && b.isActiveAndEnabled) SendAll(b.gameObject, "OnTriggerEnter2D", a);
                }
            }
            // Trigger pairs that stop overlapping are dropped without a message, and
            // OnTriggerStay2D is never sent. Unity sends both OnTriggerExit2D and OnTriggerStay2D.
            triggers.IntersectWith(overlapping);
        }

        private static void Overlap(Collider2D a, Collider2D b, out float overlapX, out float overlapY, out Vector2 delta)
        {
            Vector2 centerA = a.Center, centerB = b.Center;
            Vector2 halfA = a.HalfSize, halfB = b.HalfSize;
            delta = centerA - centerB;
            overlapX = halfA.x + halfB.x - Mathf.Abs(delta.x);
            overlapY = halfA.y + halfB.y - Mathf.Abs(delta.y);
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float resumeTime;
        internal int yieldFrame;
        internal bool yieldedAtEndOfFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = 0;
            frameCount = 0;
            timeScale = 1;
            fixedDeltaTime = 0.02f;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Space = 32
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
    }
}
