// Stand-in for Unity's player loop and scene loading (Unity can't run here): EngineHost keeps every live
// object, sends the lifecycle messages (found by name via reflection), runs frames (fixed steps, Update,
// coroutines, LateUpdate, end of frame), destroys objects and builds the scenes the host registered.
// This file is CORE's part of the partial class; other stub files add their own host controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // ---- registry: live objects in creation order (destroyed ones are dropped at the end of a frame)
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Component> s_Components = new List<Component>();
        private static long s_NextOrder;
        private static bool s_NeedsCompact;

        // While a scene builder runs (s_Building) or Instantiate assembles a clone (s_Suspended), no message
        // is sent; afterwards the state is brought up to date in creation order.
        private static int s_Building;
        private static int s_Suspended;
        private static bool s_InFrame;

        private static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        private static string s_ActiveScene = "";
        private static string s_PendingScene;

        private static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
        private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        private static readonly List<Action> s_Later = new List<Action>();

        // Exceptions thrown by messages, coroutines, callbacks and builders (caught, printed, counted).
        public static int ExceptionCount { get; set; }

        // The last such exception as "Type: message" plus its stack trace.
        public static string LastException { get; private set; }

        internal static event Action Resetting;

        // Raised once per fixed step after the FixedUpdate messages; the argument is the fixed delta.
        internal static event Action<float> PhysicsStep;

        internal static string ActiveSceneName
        {
            get { return s_ActiveScene; }
        }

        private static bool MessagesBlocked
        {
            get { return s_Building > 0 || s_Suspended > 0; }
        }

        // ================================================================ host controls

        public static void RegisterScene(string name, Action build)
        {
            s_Scenes[name] = build;
        }

        // Loads now: destroys every object not kept by DontDestroyOnLoad (OnDisable/OnDestroy run), runs the
        // builder with messages held back, then Awake and OnEnable for every built object in creation order.
        public static void LoadScene(string name)
        {
            Action build;
            if (name == null || !s_Scenes.TryGetValue(name, out build))
            {
                LogUnknownScene(name);
                return;
            }
            DestroyRoots(false);
            s_ActiveScene = name;
            Time.s_LevelLoadTime = Time.s_Time;
            s_Building++;
            try
            {
                build();
            }
            catch (Exception e)
            {
                ReportException(e);
            }
            finally
            {
                s_Building--;
            }
            if (!MessagesBlocked)
            {
                foreach (Component c in s_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Refresh(mb);
                    }
                }
            }
        }

        // One frame: time advances by dt (scaled by Time.timeScale); Later actions; pending Starts; fixed
        // steps (FixedUpdate, then physics) for the scaled time accumulated; Update; coroutines; LateUpdate;
        // end of frame (WaitForEndOfFrame coroutines, due destroys, a pending scene load).
        public static void Frame(float dt = 1f / 60f)
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("EngineHost.Frame called from inside a frame.");
            }
            s_InFrame = true;
            try
            {
                Time.frameCount++;
                float scaled = dt * Time.timeScale;
                Time.s_DeltaTime = scaled;
                Time.s_Time += scaled;

                RunLater();
                RunStarts();

                double fixedDt = Time.fixedDeltaTime;
                while (fixedDt > 0 && Time.s_FixedTime + fixedDt <= Time.s_Time + 1e-7)
                {
                    Time.s_FixedTime += fixedDt;
                    RunStarts();
                    Time.s_InFixedStep = true;
                    try
                    {
                        SendToAll("FixedUpdate");
                        Action<float> step = PhysicsStep;
                        if (step != null)
                        {
                            try
                            {
                                step((float)fixedDt);
                            }
                            catch (Exception e)
                            {
                                ReportException(e);
                            }
                        }
                    }
                    finally
                    {
                        Time.s_InFixedStep = false;
                    }
                }

                RunStarts();
                SendToAll("Update");
                RunCoroutines();
                SendToAll("LateUpdate");

                RunEndOfFrameCoroutines();
                RunDueDestroys();
                if (s_PendingScene != null)
                {
                    string scene = s_PendingScene;
                    s_PendingScene = null;
                    LoadScene(scene);
                }
                Compact();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Frame();
            }
        }

        // Frames of 1/60 s until at least this many (unscaled) seconds have been played.
        public static void RunSeconds(float seconds)
        {
            RunFrames((int)Math.Ceiling(seconds * 60.0 - 1e-4));
        }

        // Makes the object (a root, usually) an asset such as a prefab: it and everything under it, now or
        // parented later, never gets messages and is not found by any scene query. Instantiate clones are live.
        public static void MakeAsset(GameObject go)
        {
            go.m_AssetRoot = true;
            HierarchyChanged(go);
        }

        // Destroys every object (DontDestroyOnLoad ones too) without messages, drops pending work and
        // coroutines, puts Time back to 0 and the exception count to 0, raises Resetting. Scenes stay registered.
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            s_GameObjects.Clear();
            s_Components.Clear();
            foreach (Coroutine co in s_Coroutines)
            {
                co.m_Done = true;
            }
            s_Coroutines.Clear();
            s_StartQueue.Clear();
            s_Destroys.Clear();
            lock (s_Later)
            {
                s_Later.Clear();
            }
            s_PendingScene = null;
            s_ActiveScene = "";
            s_Building = 0;
            s_Suspended = 0;
            Time.ResetClock();
            ExceptionCount = 0;
            LastException = null;
            Action resetting = Resetting;
            if (resetting != null)
            {
                resetting();
            }
        }

        // As the app quits: OnApplicationQuit, then every object is destroyed as at a scene unload (OnDisable/OnDestroy
        // run), then PlayerPrefs are written.
        public static void Quit()
        {
            Broadcast("OnApplicationQuit", null, false);
            DestroyRoots(true);
            PlayerPrefs.Save();
        }

        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused, true);
        }

        // ================================================================ for other stubs

        // Runs at the start of the next frame (may be called from any thread).
        internal static void Later(Action action)
        {
            lock (s_Later)
            {
                s_Later.Add(action);
            }
        }

        // Components of type T (class or interface) on live scene objects: not assets, not destroyed; active
        // or not (the caller filters). A snapshot, so the caller may change objects while walking it.
        internal static IEnumerable<T> Live<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in s_Components)
            {
                if (!c.m_Destroyed && c is T found && !c.m_GameObject.IsAsset)
                {
                    result.Add(found);
                }
            }
            return result;
        }

        internal static List<GameObject> LiveGameObjects()
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in s_GameObjects)
            {
                if (!go.m_Destroyed && !go.IsAsset)
                {
                    result.Add(go);
                }
            }
            return result;
        }

        // Calls the message on every (awoken) MonoBehaviour of go, enabled or not, like Unity's physics
        // messages, if go is a live scene object active in the hierarchy. arg goes to a one-parameter method.
        internal static void Send(GameObject go, string message, object arg)
        {
            if (ReferenceEquals(go, null) || go.m_Destroyed || MessagesBlocked || !go.activeInHierarchy || go.IsAsset)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && mb.m_Awoken)
                {
                    Invoke(mb, message, arg, true);
                }
            }
        }

        // ================================================================ objects and lifecycle

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            c.m_Order = ++s_NextOrder;
            go.m_Components.Add(c);
            s_Components.Add(c);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (ReferenceEquals(go, null) || go.m_Destroyed)
            {
                Debug.LogError("AddComponent on a destroyed GameObject.");
                return null;
            }
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract
                || type.IsInterface || type == typeof(Transform))
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            Component c = (Component)CreateObject(type);
            if (c == null)
            {
                return null;
            }
            Attach(go, c);
            try
            {
                c.OnComponentAdded();
            }
            catch (Exception e)
            {
                ReportException(e);
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Refresh(mb);
            }
            return c;
        }

        // Brings one script's lifecycle up to date with its object's state: Awake when first active in the
        // hierarchy, OnEnable/OnDisable when "active and enabled" changes; the first OnEnable queues Start.
        internal static void Refresh(MonoBehaviour mb)
        {
            GameObject go = mb.m_GameObject;
            if (mb.m_Destroyed || ReferenceEquals(go, null) || go.m_Destroyed)
            {
                return;
            }
            if (go.IsAsset)
            {
                mb.m_OnEnableSent = false; // assets never run
                return;
            }
            if (MessagesBlocked)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Invoke(mb, "Awake", null, false);
                if (mb.m_Destroyed || go.m_Destroyed)
                {
                    return;
                }
                active = go.activeInHierarchy;
            }
            bool wanted = active && mb.m_Enabled;
            if (wanted && !mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = true;
                Invoke(mb, "OnEnable", null, false);
                if (!mb.m_Started && !mb.m_StartQueued)
                {
                    mb.m_StartQueued = true;
                    s_StartQueue.Add(mb);
                }
            }
            else if (!wanted && mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = false;
                Invoke(mb, "OnDisable", null, false);
            }
        }

        // After SetActive or SetParent: updates the scripts under go, and stops the coroutines of scripts
        // that are no longer active.
        internal static void HierarchyChanged(GameObject go)
        {
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            CollectScripts(go, scripts);
            foreach (MonoBehaviour mb in scripts)
            {
                Refresh(mb);
            }
            if (s_Coroutines.Count > 0)
            {
                StopInactiveCoroutines();
            }
        }

        private static void CollectScripts(GameObject go, List<MonoBehaviour> into)
        {
            foreach (Component c in go.m_Components)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    into.Add(mb);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                CollectScripts(child.m_GameObject, into);
            }
        }

        private static void CollectObjects(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                CollectObjects(child.m_GameObject, into);
            }
        }

        internal static void AwakeScriptableObject(ScriptableObject so)
        {
            so.m_Awoken = true;
            Invoke(so, "Awake", null, false);
            Invoke(so, "OnEnable", null, false);
        }

        // Start for every queued script that is still active and enabled, in creation order (scripts queued
        // by those Starts run in the same checkpoint).
        private static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                Array.Sort(batch, (a, b) => a.m_Order.CompareTo(b.m_Order));
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_OnEnableSent)
                    {
                        continue; // a disabled one is queued again by its next OnEnable
                    }
                    mb.m_Started = true;
                    Invoke(mb, "Start", null, false);
                }
            }
        }

        // Update / LateUpdate / FixedUpdate to every started, active and enabled script in creation order.
        private static void SendToAll(string message)
        {
            foreach (Component c in s_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.m_Started && mb.m_OnEnableSent && !mb.m_Destroyed)
                {
                    Invoke(mb, message, null, false);
                }
            }
        }

        private static void Broadcast(string message, object arg, bool withArg)
        {
            foreach (Component c in s_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && mb.m_Awoken && mb.m_GameObject.activeInHierarchy
                    && !mb.m_GameObject.IsAsset)
                {
                    Invoke(mb, message, arg, withArg);
                }
            }
        }

        private static void RunLater()
        {
            Action[] actions;
            lock (s_Later)
            {
                actions = s_Later.ToArray();
                s_Later.Clear();
            }
            foreach (Action a in actions)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    ReportException(e);
                }
            }
        }

        // ================================================================ messages

        private sealed class Message
        {
            public MethodInfo withoutArg;
            public MethodInfo withArg;
        }

        private static readonly Dictionary<Type, Dictionary<string, Message>> s_Messages =
            new Dictionary<Type, Dictionary<string, Message>>();

        // The method named message on the most derived class that declares one (private or public).
        private static Message FindMessage(Type type, string message)
        {
            Dictionary<string, Message> byName;
            if (!s_Messages.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, Message>();
                s_Messages[type] = byName;
            }
            Message found;
            if (byName.TryGetValue(message, out found))
            {
                return found;
            }
            found = new Message();
            for (Type t = type; t != null && !IsCoreBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != message || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    int count = m.GetParameters().Length;
                    if (count == 0 && found.withoutArg == null)
                    {
                        found.withoutArg = m;
                    }
                    else if (count == 1 && found.withArg == null)
                    {
                        found.withArg = m;
                    }
                }
                if (found.withoutArg != null || found.withArg != null)
                {
                    break;
                }
            }
            byName[message] = found;
            return found;
        }

        // Calls the message if the object's class has it; an exception is printed and counted, then the
        // caller goes on with the next message. A message returning IEnumerator starts as a coroutine.
        private static void Invoke(Object target, string message, object arg, bool withArg)
        {
            Message found = FindMessage(target.GetType(), message);
            MethodInfo method = null;
            object[] args = null;
            if (withArg && found.withArg != null
                && (arg == null ? !found.withArg.GetParameters()[0].ParameterType.IsValueType
                    : found.withArg.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
            {
                method = found.withArg;
                args = new object[] { arg };
            }
            else if (found.withoutArg != null)
            {
                method = found.withoutArg;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                IEnumerator routine = result as IEnumerator;
                MonoBehaviour mb = target as MonoBehaviour;
                if (routine != null && mb != null)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (Exception e)
            {
                ReportException(e);
            }
        }

        private static bool IsCoreBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(GameObject)
                || t == typeof(Transform);
        }

        // Prints like Unity's Debug.LogException ("NullReferenceException: ..." and the stack) and counts it.
        internal static void ReportException(Exception e)
        {
            ExceptionCount++;
            LastException = e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace;
            Console.Error.WriteLine(LastException);
        }

        // ================================================================ destroy

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_Destroys.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + Math.Max(0f, delay)));
        }

        private static void RunDueDestroys()
        {
            if (s_Destroys.Count == 0)
            {
                return;
            }
            List<Object> due = new List<Object>();
            for (int i = 0; i < s_Destroys.Count; i++)
            {
                if (s_Destroys[i].Value <= Time.s_Time + 1e-7)
                {
                    due.Add(s_Destroys[i].Key);
                    s_Destroys.RemoveAt(i);
                    i--;
                }
            }
            foreach (Object obj in due)
            {
                DestroyNow(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            ScriptableObject so = obj as ScriptableObject;
            if (go != null)
            {
                DestroyGameObject(go, true);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name
                    + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            }
            else if (c != null)
            {
                DestroyComponent(c);
            }
            else if (so != null)
            {
                if (so.m_Awoken)
                {
                    Invoke(so, "OnDisable", null, false);
                    Invoke(so, "OnDestroy", null, false);
                }
                so.m_Destroyed = true;
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !c.m_GameObject.IsAsset)
            {
                if (mb.m_OnEnableSent)
                {
                    mb.m_OnEnableSent = false;
                    Invoke(mb, "OnDisable", null, false);
                }
                StopCoroutines(mb);
                if (mb.m_Awoken)
                {
                    Invoke(mb, "OnDestroy", null, false);
                }
            }
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
            if (mb != null)
            {
                StopCoroutines(mb);
            }
            s_NeedsCompact = true;
        }

        // The object and everything under it: OnDisable (where enabled), OnDestroy (where awoken), then gone.
        // Destroys every live scene root with messages; DontDestroyOnLoad ones only when all is true.
        private static void DestroyRoots(bool all)
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && ReferenceEquals(go.m_Transform.m_Parent, null)
                    && (all || !go.m_DontDestroyOnLoad) && !go.m_AssetRoot)
                {
                    DestroyGameObject(go, true);
                }
            }
        }

        private static void DestroyGameObject(GameObject go, bool messages)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            List<GameObject> objects = new List<GameObject>();
            CollectObjects(go, objects);
            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            CollectScripts(go, scripts);
            if (messages && !go.IsAsset)
            {
                foreach (MonoBehaviour mb in scripts)
                {
                    if (!mb.m_Destroyed && mb.m_OnEnableSent)
                    {
                        mb.m_OnEnableSent = false;
                        Invoke(mb, "OnDisable", null, false);
                    }
                }
                foreach (MonoBehaviour mb in scripts)
                {
                    if (!mb.m_Destroyed && mb.m_Awoken)
                    {
                        Invoke(mb, "OnDestroy", null, false);
                    }
                }
            }
            go.m_Transform.SetParentRaw(null);
            foreach (GameObject g in objects)
            {
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                }
            }
            if (s_Coroutines.Count > 0)
            {
                StopInactiveCoroutines();
            }
            s_NeedsCompact = true;
        }

        private static void Compact()
        {
            if (!s_NeedsCompact)
            {
                return;
            }
            s_NeedsCompact = false;
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Components.RemoveAll(c => c.m_Destroyed);
        }

        // ================================================================ scenes

        internal static void RequestSceneLoad(string name)
        {
            if (name == null || !s_Scenes.ContainsKey(name))
            {
                LogUnknownScene(name);
                return;
            }
            s_PendingScene = name;
        }

        private static void LogUnknownScene(string name)
        {
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"
                + " or the AssetBundle has not been loaded.");
        }
    }
}
