// Stand-in for UnityEngine.MonoBehaviour and UnityEngine.ScriptableObject (Unity can't run here): the base
// of the game's scripts. Their messages (Awake, OnEnable, Start, Update, ...) are found by name and called by
// EngineHost; coroutines run on EngineHost's scheduler (Coroutines.cs).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state kept by EngineHost.
        internal bool m_Awoken;          // Awake has run
        internal bool m_OnEnableSent;    // OnEnable ran and OnDisable has not run since
        internal bool m_Started;         // Start has run
        internal bool m_StartQueued;     // waiting for the next Start checkpoint

        // Runs the routine to its first yield now; the rest runs in later frames. Unity refuses (logs an
        // error, returns null) when the object is inactive.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineHost.StartCoroutine(this, routine);
        }

        // Stops the coroutine that was started with this enumerator.
        public void StopCoroutine(IEnumerator routine)
        {
            EngineHost.StopCoroutine(this, routine);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class ScriptableObject : Object
    {
        internal bool m_Awoken;

        // Creates the instance through its (possibly non-public) parameterless constructor, then Awake and
        // OnEnable run at once.
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created: not a concrete ScriptableObject type.");
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineHost.AwakeScriptableObject(so);
            return so;
        }
    }
}
