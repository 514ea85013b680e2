using System;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

/// <summary>
/// Starts the game as a fresh app launch: the engine is reset, the game's static state goes back to
/// its initial values (as a new process would have it), nothing is saved yet (or, for the same player,
/// what the last run saved is read back) and a scene is loaded as the example host does.
/// </summary>
public static class TestApp
{
    public static void Start(string scene = "MainMenu", int seed = 1, bool newPlayer = true)
    {
        EngineHost.Reset();
        if (newPlayer)
        {
            // A new player: nothing saved by an earlier run.
            PlayerPrefs.DeleteAll();
        }
        else
        {
            PlayerPrefs.Load();
        }
        ResetStatics(typeof(GameControllerSingletone).Assembly);
        UnityEngine.Random.InitState(seed);
        Scenes.Register();
        EngineHost.LoadScene(scene);
        EngineHost.RunSeconds(0.5f);
    }

    static void ResetStatics(Assembly assembly)
    {
        foreach (Type type in assembly.GetTypes())
        {
            if (type.IsGenericTypeDefinition)
            {
                continue;
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
            // The static initializer runs again, as at a new launch.
            if (type.TypeInitializer != null)
            {
                var rerun = new DynamicMethod("Rerun", null, Type.EmptyTypes, type.Module, true);
                ILGenerator il = rerun.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                rerun.Invoke(null, null);
            }
        }
    }

    /// <summary>
    /// Runs frames until the condition holds or the game time runs out; returns whether it held.
    /// </summary>
    public static bool RunUntil(Func<bool> condition, float maxSeconds)
    {
        float end = Time.time + maxSeconds;
        while (!condition() && Time.time < end)
        {
            EngineHost.Frame();
        }
        return condition();
    }
}
