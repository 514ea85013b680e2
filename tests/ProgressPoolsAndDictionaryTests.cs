/*
 * Checks that PlayerProgress.FromString falls back to the default progress for empty or cut-off
 * JSON. It checks that SpawnPool either grows or recycles its oldest object depending on
 * poolSizeFixed, and that SpawnPoolsController keeps one pool per prefab and adds pools only while
 * lazySpawnPoolCreation is on. It also checks that StringStringDictionary rebuilds itself from its
 * key and value arrays. Pool tests build prefabs and pools through the helpers and run a frame so
 * the components set themselves up before use. The dictionary tests reach the private arrays by
 * reflection.
 */
using System.Reflection;
using ObjectPooling;
using UnityEngine;
using Xunit;

/// <summary>
/// Saved progress, pooling and the serializable dictionaries.
/// </summary>
public class ProgressPoolsAndDictionaryTests
{
    public ProgressPoolsAndDictionaryTests()
    {
        // xUnit builds a new instance for every test case, so this reset runs before each test and
        // no objects or log lines carry over from an earlier test.
        EngineHost.Reset();
    }

    /// <summary>
    /// Both the empty string and a JSON fragment cut off after its first member must give the
    /// default: zero coins and "Sausage" as the only character.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("{\"coins\": 5,")]
    public void EmptyOrBrokenProgressGivesDefault(string text)
    {
        PlayerProgress progress = PlayerProgress.FromString(text);

        Assert.Equal(0, progress.coins);
        Assert.Equal(new string[] { "Sausage" }, progress.characters);
    }

    static PooledObject MakePrefab(string name)
    {
        // The GameObject is registered with EngineHost as an asset before PooledObject is added,
        // and the returned component serves as the prefab in the pool tests.
        var prefab = new GameObject(name);
        EngineHost.MakeAsset(prefab);
        return prefab.AddComponent<PooledObject>();
    }

    static SpawnPool MakePool(bool fixedSize)
    {
        var pool = new GameObject("Pool").AddComponent<SpawnPool>();
        pool.prefab = MakePrefab("Coin");
        pool.poolSize = 2;
        pool.poolGrowthAmount = 3;
        pool.poolSizeFixed = fixedSize;
        // All settings are assigned before this frame, so they are already in place when the frame
        // runs the pool's set-up; the tests then see poolSize start at 2.
        EngineHost.Frame();
        return pool;
    }

    [Fact]
    public void GrowablePoolGrowsAndReusesReturnedObjects()
    {
        SpawnPool pool = MakePool(false);

        // The first two requests use up the starting size of two, so poolSize stays 2, and the
        // position passed to Pool is applied to the object.
        PooledObject first = pool.Pool();
        PooledObject second = pool.Pool(new Vector3(1, 2, 3), Quaternion.identity);
        Assert.Equal(2, pool.poolSize);
        Assert.Equal(new Vector3(1, 2, 3).y, second.transform.position.y);

        // A third request with every object in use makes the pool grow: poolSize becomes 3, and
        // the new object is bound to this pool and active.
        PooledObject third = pool.Pool();
        Assert.Equal(3, pool.poolSize);
        Assert.NotSame(first, third);
        Assert.Same(pool, third.spawnPool);
        Assert.True(third.gameObject.activeSelf);

        pool.Pool();
        pool.Pool();
        // After five objects are out, returning first deactivates it, and the next request hands
        // back that same object instead of making another.
        first.DestroyPooledObject();
        Assert.False(first.gameObject.activeSelf);

        Assert.Same(first, pool.Pool());
        Assert.True(first.gameObject.activeSelf);
    }

    [Fact]
    public void FixedPoolReusesOldestAfterItsDestroyCallback()
    {
        SpawnPool pool = MakePool(true);
        PooledObject first = pool.Pool();
        int destroyed = 0;
        // With a fixed size of two and both objects out, the third request takes back the oldest
        // one, first, and runs its destroy delegate exactly once, while poolSize stays 2.
        first.onPooledObjectDestroyDelegate = () => destroyed++;
        PooledObject second = pool.Pool();

        PooledObject third = pool.Pool();

        Assert.Same(first, third);
        Assert.NotSame(first, second);
        Assert.Equal(1, destroyed);
        Assert.Equal(2, pool.poolSize);
    }

    [Fact]
    public void ControllerPoolsByPrefabAndCreatesPoolsLazily()
    {
        // Two prefabs share the name "Coin" to show that pools are told apart by prefab and not by
        // name; only the preset one gets a pool on the first frame.
        PooledObject preset = MakePrefab("Coin");
        PooledObject sameName = MakePrefab("Coin");
        PooledObject box = MakePrefab("Box");
        PooledObject crate = MakePrefab("Crate");
        var controller = new GameObject("Pools").AddComponent<SpawnPoolsController>();
        controller.presetPooledObjects = new PooledObject[] { preset };
        EngineHost.Frame();
        Assert.Single(controller.GetComponentsInChildren<SpawnPool>());

        // The preset is spawned through its GameObject and box through its component; box has no
        // pool yet, so one is made lazily and the count rises to 2.
        PooledObject coin = SpawnPoolsController.Instance.SpawnPooledObject(preset.gameObject, Vector3.one, Quaternion.identity);
        PooledObject boxInstance = SpawnPoolsController.Instance.SpawnPooledObject(box);

        Assert.Same(preset, coin.spawnPool.prefab);
        Assert.Equal(1f, coin.transform.position.x);
        Assert.Same(box, boxInstance.spawnPool.prefab);
        Assert.Equal(2, controller.GetComponentsInChildren<SpawnPool>().Length);

        // A known name with another prefab gets a pool of its own.
        Assert.Same(sameName, SpawnPoolsController.Instance.SpawnPooledObject(sameName).spawnPool.prefab);
        Assert.Equal(3, controller.GetComponentsInChildren<SpawnPool>().Length);

        // With lazy creation off, an unknown prefab gets null, a "Couldn't find" log line and no
        // new pool. This holds even when the prefab's name matches an existing pool.
        controller.lazySpawnPoolCreation = false;
        Assert.Null(SpawnPoolsController.Instance.SpawnPooledObject(crate));
        Assert.Null(SpawnPoolsController.Instance.SpawnPooledObject(MakePrefab("Coin")));
        Assert.Contains(EngineHost.Log, line => line.Contains("Couldn't find"));
        Assert.Equal(3, controller.GetComponentsInChildren<SpawnPool>().Length);
    }

    static void SetStorage(object dictionary, object keys, object values)
    {
        System.Type type = dictionary.GetType();
        // GetField with NonPublic does not return private fields declared on a base class, so the
        // loop climbs the base types until it reaches the one that declares m_keys; m_values is
        // read from that same type.
        while (type.GetField("m_keys", BindingFlags.NonPublic | BindingFlags.Instance) == null)
        {
            type = type.BaseType;
        }
        type.GetField("m_keys", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, keys);
        type.GetField("m_values", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, values);
    }

    [Fact]
    public void DictionaryRoundTripsThroughItsArrays()
    {
        var dictionary = new StringStringDictionary();
        dictionary["a"] = "1";
        dictionary["b"] = "2";
        // OnBeforeSerialize copies a and b into the arrays. Clearing and adding c afterwards shows
        // that OnAfterDeserialize replaces the contents with the arrays: the count is 2 and c is
        // gone.
        dictionary.OnBeforeSerialize();
        dictionary.Clear();
        dictionary["c"] = "3";

        dictionary.OnAfterDeserialize();

        Assert.Equal(2, dictionary.Count);
        Assert.Equal("1", dictionary["a"]);
        Assert.Equal("2", dictionary["b"]);
    }

    [Fact]
    public void MismatchedArraysLeaveTheDictionaryUnchanged()
    {
        var dictionary = new StringStringDictionary();
        dictionary["a"] = "1";
        // Two keys against one value makes the lengths differ, and then OnAfterDeserialize must
        // leave the single entry "a" as it was.
        SetStorage(dictionary, new string[] { "x", "y" }, new string[] { "1" });

        dictionary.OnAfterDeserialize();

        Assert.Single(dictionary);
        Assert.Equal("1", dictionary["a"]);
    }
}
