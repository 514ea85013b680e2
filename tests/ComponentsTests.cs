/*
 * Builds small scenes with EngineHost.RegisterScene and LoadScene, one per test, each holding one
 * group of components. The tests then step frames, one or many at a time, and check positions,
 * rotations, counts and text. WorldZMovement.WorldSpeed and ObstacleMovementSpeedController.Speed
 * are static, so their values carry from one test to the next. The constructor sets them to 0 and
 * 10 before each test, and Dispose sets them to -20 and 50 afterwards; Random is seeded with 8 so
 * random picks repeat. Prefab, MakePattern and Lanes build pooled prefabs, patterns and tagged
 * spawn lines for the generator tests. RunUntil and NewlyActive track when objects first appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Characters.AnimatorControllers;
using Characters.Base;
using ObjectPooling;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Random = UnityEngine.Random;

/// <summary>
/// The other generators, cameras, visual effects, character colours, the FPS readout and the
/// pointer-down button, each run on its own messages in a small scene.
/// </summary>
public class ComponentsTests : IDisposable
{
    public ComponentsTests()
    {
        EngineHost.Reset();
        WorldZMovement.WorldSpeed = 0f;
        // At speed 10, 10 units of pattern distance take 1 s, which the generator timings below
        // rely on.
        ObstacleMovementSpeedController.Speed = 10f;
        Random.InitState(8);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        WorldZMovement.WorldSpeed = -20f;
        ObstacleMovementSpeedController.Speed = 50f;
    }

    // Builds the scene as a load would: Awake and OnEnable run once the builder returns.
    static void Scene(Action build)
    {
        EngineHost.RegisterScene("ComponentsTests", build);
        EngineHost.LoadScene("ComponentsTests");
    }

    static Vector3 V(float x, float y, float z)
    {
        return new Vector3(x, y, z);
    }

    static GameObject Make(Vector3 position, Transform parent = null, string name = "Object")
    {
        GameObject go = new GameObject(name);
        // The position is set before SetParent, which keeps world position by default, so the
        // given position is in world space.
        go.transform.position = position;
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        return go;
    }

    static T Add<T>(Vector3 position, Transform parent = null) where T : Component
    {
        return Make(position, parent, typeof(T).Name).AddComponent<T>();
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        // Fails with both vectors in the message; the default tolerance is 0.001.
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, expected + " != " + actual);
    }

    // Runs frames until the condition holds (at most maxSeconds); returns the time it first held.
    static float RunUntil(Func<bool> condition, float maxSeconds)
    {
        // The deadline is fixed from Time.time at entry, e.g. at time 3 with maxSeconds 2 frames
        // run until time 5. The final assert fails the test on a timeout. Otherwise the return is
        // the frame time at which the condition first held.
        float end = Time.time + maxSeconds;
        while (!condition() && Time.time < end)
        {
            EngineHost.Frame();
        }
        Assert.True(condition());
        return Time.time;
    }

    static GameObject Prefab(string tag, ObstacleAnchor anchor = ObstacleAnchor.Middle, int width = 0)
    {
        GameObject prefab = new GameObject(tag);
        // The tag doubles as the name, so spawned copies are found by tag. ObstacleInfo is added
        // only when width > 0, so plain prefabs carry no anchor or width.
        EngineHost.MakeAsset(prefab);
        prefab.tag = tag;
        prefab.AddComponent<PooledObject>();
        if (width > 0)
        {
            ObstacleInfo info = prefab.AddComponent<ObstacleInfo>();
            info.anchor = anchor;
            info.width = width;
        }
        return prefab;
    }

    static Pattern MakePattern(Pattern.Difficulty difficulty, params (GameObject prefab, int line, float distance, float height)[] rows)
    {
        Pattern pattern = ScriptableObject.CreateInstance<Pattern>();
        pattern.difficulty = difficulty;
        foreach (var row in rows)
        {
            // Each row places the prefab on lane index line at the given distance and height; the
            // last argument is always 0.
            pattern.Add(new Pattern.PatternObject { prefab = row.prefab, spawnLineId = row.line }, row.distance, row.height, 0f);
        }
        return pattern;
    }

    static void Lanes(params float[] xs)
    {
        foreach (float x in xs)
        {
            // Markers stand at z 50. The generator test creates them out of x order (3, 0, 2, 1)
            // and expects lane ids to follow x, so lane 0 is at x 0 and lane 3 at x 3.
            Make(V(x, 0f, 50f)).tag = "SpawnLine";
        }
    }

    // Active objects with these tags not seen before.
    static List<GameObject> NewlyActive(HashSet<GameObject> seen, params string[] tags)
    {
        // FindGameObjectsWithTag returns active objects only. seen.Add is false for one already
        // recorded, so the filter keeps new objects and records them at once, and a pooled object
        // seen before isn't counted again.
        return tags.SelectMany(GameObject.FindGameObjectsWithTag).Where(seen.Add).ToList();
    }

    [Fact]
    public void GeneratorPlaysRowsThenFillsTheGapInsideTheLanesAndClearOfTheNextPattern()
    {
        GameObject block = Prefab("Block"), crate = Prefab("Crate");
        GameObject left = Prefab("Left", ObstacleAnchor.Left, 2), right = Prefab("Right", ObstacleAnchor.Right, 2);
        GameObject middle = Prefab("Middle", ObstacleAnchor.Middle, 3);
        Generator generator = null;
        Scene(() =>
        {
            Lanes(3f, 0f, 2f, 1f);
            generator = new GameObject("Generator").AddComponent<Generator>();
            generator.playAreaAnchor1 = Make(V(-5f, 0f, 100f)).transform;
            generator.playAreaAnchor2 = Make(V(5f, 4f, -10f)).transform;
            generator.distanceBetweenPatterns = 100f;
            generator.minNonPatterDistanceToPattern = 30f;
            generator.minNonPaternDistance = 2f;
            generator.maxNonPaternDistance = 4f;
            generator.patterns = new Pattern[]
            {
                MakePattern(Pattern.Difficulty.Easy, (block, 0, 0f, 0f), (block, 3, 0f, 1f), (crate, 1, 10f, 0f)),
                MakePattern(Pattern.Difficulty.Hard, (block, 2, 0f, 0f), (left, 0, 0f, 0f), (right, 0, 0f, 0f), (middle, 0, 0f, 0f)),
            };
        });
        // The anchors (-5, 0, 100) and (5, 4, -10) give a centre of (0, 2, 45) and a size of (10,
        // 4, 110).
        Near(V(0f, 2f, 45f), OutOfPlayAreaPooledObjectRecycler.playAreaBounds.center);
        Near(V(10f, 4f, 110f), OutOfPlayAreaPooledObjectRecycler.playAreaBounds.size);

        EngineHost.Frame();
        // Block is in both patterns: five prefabs, five pools. The first row comes in one frame.
        Assert.Equal(5, generator.GetComponentsInChildren<SpawnPool>().Length);
        Vector3[] row = GameObject.FindGameObjectsWithTag("Block").Select(go => go.transform.position).OrderBy(p => p.x).ToArray();
        // Lane 0 at height 0 and lane 3 at height 1, both at the markers' z of 50.
        Assert.Equal(new[] { V(0f, 0f, 50f), V(3f, 1f, 50f) }, row);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Crate"));

        // The next row is 10 units on at speed 10: one second later, on lane 1.
        float gapStart = RunUntil(() => GameObject.FindGameObjectsWithTag("Crate").Length == 1, 2f);
        Assert.InRange(gapStart, 0.99f, 1.05f);
        Assert.Equal(1f, GameObject.FindGameObjectsWithTag("Crate")[0].transform.position.x);

        HashSet<GameObject> seen = new HashSet<GameObject>();
        float lastFiller = 0f;
        // Notes the time of each newly active filler; stops once a third Block appears, the first
        // row of the next pattern.
        float nextPattern = RunUntil(() =>
        {
            if (NewlyActive(seen, "Left", "Right", "Middle").Count > 0)
            {
                lastFiller = Time.time;
            }
            return GameObject.FindGameObjectsWithTag("Block").Length > 2;
        }, 12f);
        // Lanes sit at whole x, so the int cast gives the lane number.
        int[] LanesOf(string tag) => seen.Where(go => go.tag == tag).Select(go => (int)go.transform.position.x).Distinct().ToArray();

        Assert.True(seen.Count >= 10, seen.Count + " fillers");
        // Four lanes: 2 wide anchored left starts on lane 0..2, anchored right on 1..3; 3 wide in the middle on 1..2.
        Assert.InRange(LanesOf("Left").Max(), 0, 2);
        Assert.InRange(LanesOf("Right").Min(), 1, 3);
        Assert.Equal(new[] { 1, 2 }, LanesOf("Middle").OrderBy(lane => lane));
        // The gap lasts 100 / 10 s and its last 30 units stay clear.
        Assert.InRange(nextPattern - gapStart, 9.95f, 10.05f);
        // 30 units at speed 10 is 3 s; 2.98 leaves room for frame steps.
        Assert.True(nextPattern - lastFiller >= 2.98f, "last filler at " + lastFiller);
    }

    static ProgressiveGenerator.DifficultyLevel Level(int min, int max, GameObject prefab, bool mirror, int nulls)
    {
        var patterns = new List<ProgressiveGenerator.PatternInfo>();
        // Entries with no pattern come before the real one; the test expects them to throw
        // nothing.
        patterns.AddRange(Enumerable.Range(0, nulls).Select(i => new ProgressiveGenerator.PatternInfo()));
        patterns.Add(new ProgressiveGenerator.PatternInfo { pattern = MakePattern(Pattern.Difficulty.Easy, (prefab, 0, 0f, 0f)), enableMirror = mirror });
        return new ProgressiveGenerator.DifficultyLevel { minLength = min, maxLength = max, patterns = patterns.ToArray() };
    }

    [Fact]
    public void ProgressiveGeneratorClimbsLevelsRepeatsTheLastMirrorsAndSpeedsUp()
    {
        GameObject easy = Prefab("Easy"), medium = Prefab("Medium"), hard = Prefab("Hard");
        Scene(() =>
        {
            Lanes(0f, 1f, 2f);
            new GameObject("Pools").AddComponent<SpawnPoolsController>().presetPooledObjects = new PooledObject[0];
            ProgressiveGenerator generator = new GameObject("Generator").AddComponent<ProgressiveGenerator>();
            generator.distanceBetweenPatterns = 10f;
            generator.maxSpeed = 13f;
            generator.difficultyLevels = new[]
            {
                Level(1, 3, easy, false, 3), Level(1, 1, medium, false, 2), Level(1, 1, hard, true, 0)
            };
        });
        EngineHost.Frame();
        // The first frame already raises Speed from the constructor's 10 to 11.
        Assert.Equal(11f, ObstacleMovementSpeedController.Speed);

        HashSet<GameObject> seen = new HashSet<GameObject>();
        List<GameObject> order = new List<GameObject>();
        RunUntil(() =>
        {
            order.AddRange(NewlyActive(seen, "Easy", "Medium", "Hard"));
            return order.Count >= 14;
        }, 15f);

        Assert.Equal(0, EngineHost.ExceptionCount);
        // One to three easy patterns, one medium, then hard repeated, e.g. "E E M H H H".
        Assert.Matches("^(E ){1,3}M( H)+$", string.Join(" ", order.Select(go => go.tag[0])));
        Assert.All(order.Where(go => go.tag != "Hard"), go => Assert.Equal(0f, go.transform.position.x));
        float[] hardLanes = order.Where(go => go.tag == "Hard").Select(go => go.transform.position.x).ToArray();
        // The hard pattern is set on lane 0; mirrored across three lanes it also shows on lane 2,
        // at x 2.
        Assert.Contains(0f, hardLanes);
        Assert.Contains(2f, hardLanes);
        // By then Speed has reached maxSpeed, 13, and goes no higher.
        Assert.Equal(13f, ObstacleMovementSpeedController.Speed);
    }

    [Fact]
    public void VolumeSpawnerWaitsForItsDelayAndAFreeSpot()
    {
        Transform parent = null;
        BoxCollider blocker = null;
        GameObject crate = new GameObject("Crate");
        EngineHost.MakeAsset(crate);
        Scene(() =>
        {
            VolumeSpawner spawner = Add<VolumeSpawner>(Vector3.zero);
            spawner.anchor1 = Make(V(-4f, 0f, 10f)).transform;
            spawner.anchor2 = Make(V(4f, 0f, 30f)).transform;
            spawner.parent = parent = Make(Vector3.zero).transform;
            spawner.prefabs = new Transform[] { crate.transform };
            spawner.spawnIntervalMean = 0.5f;
            spawner.spawnIntervalDispersion = 0.05f;
            // The box spans x -10..10, y 0..2 and z 0..40, covering the whole spawn area of x
            // -4..4 and z 10..30, so while enabled no free spot exists.
            blocker = Add<BoxCollider>(V(0f, 1f, 20f));
            blocker.size = V(20f, 2f, 40f);
            blocker.enabled = false;
        });
        EngineHost.RunSeconds(0.95f);
        Assert.Equal(0, parent.childCount);
        EngineHost.RunSeconds(0.1f);
        Assert.Equal(1, parent.childCount);
        Vector3 spot = parent.GetChild(0).position;
        Assert.InRange(spot.x, -4f, 4f);
        Assert.InRange(spot.z, 10f, 30f);
        Assert.Equal(0f, spot.y);

        blocker.enabled = true;
        // Blocked for 2 s, nothing new spawns. A spawn happens the frame the blocker goes off.
        // About 2.1 s at 0.45 to 0.55 s intervals then adds three or four more, within 5..7.
        EngineHost.RunSeconds(2f);
        Assert.Equal(1, parent.childCount);
        blocker.enabled = false;
        EngineHost.Frame();
        Assert.Equal(2, parent.childCount);
        EngineHost.RunSeconds(2.1f);
        Assert.InRange(parent.childCount, 5, 7);
    }

    [Fact]
    public void CameraControllerBlendsFromWhereItIsAndReportsStableOnArrival()
    {
        CameraController controller = null;
        Transform far = null;
        Scene(() =>
        {
            far = Make(V(0f, 10f, -20f)).transform;
            far.rotation = Quaternion.Euler(30f, 0f, 0f);
            controller = Add<CameraController>(Vector3.zero);
            controller.cams = new Transform[] { Make(Vector3.zero).transform, far };
        });
        EngineHost.Frame();
        Assert.True(controller.stable);

        controller.CurrentCamId = 1;
        // Sixteen frames reach the midpoint (0, 5, -10) between the origin and (0, 10, -20).
        EngineHost.RunFrames(16);
        Near(V(0f, 5f, -10f), controller.transform.position);
        Assert.False(controller.stable);
        controller.CurrentCamId = 0;
        // Switching back mid-way starts from where the camera is, so the first frame leaves it at
        // the midpoint; 30 frames later it reports stable.
        EngineHost.Frame();
        Near(V(0f, 5f, -10f), controller.transform.position);
        EngineHost.RunFrames(30);
        Assert.True(controller.stable);

        controller.CurrentCamId = 1;
        // Blending from the origin to the far camera takes 31 frames, ending with its forward
        // direction.
        EngineHost.RunFrames(31);
        Assert.True(controller.stable);
        Near(far.forward, controller.transform.forward);
    }

    [Fact]
    public void TrackingCameraFollowsPerAxisAndShakes()
    {
        TrackingCamera tracking = null;
        Transform target = null;
        Scene(() =>
        {
            target = Make(Vector3.zero).transform;
            tracking = Add<TrackingCamera>(V(0f, 5f, -10f));
            Placeholders.SetField(tracking, "objectToTrack", target);
            tracking.trackAmountX = 1f;
            tracking.trackAmountY = 0f;
            tracking.screenShakeAmount = 0f;
        });
        EngineHost.Frame();
        target.position = V(4f, 2f, 6f);
        EngineHost.Frame();
        // trackAmountX 1 makes x follow fully (0 to 4) and trackAmountY 0 keeps y at 5, while z
        // moves from -10 to -7.
        Near(V(4f, 5f, -7f), tracking.transform.position);

        tracking.screenShakeAmount = 0.1f;
        List<float> shake = new List<float>();
        for (int i = 0; i < 200; i++)
        {
            EngineHost.Frame();
            shake.Add(tracking.transform.position.y - 5f);
        }
        // Over 200 frames the shake on y must average about 0 (within 0.03) with a
        // root-mean-square of 0.07..0.13, near screenShakeAmount 0.1.
        Assert.InRange(shake.Average(), -0.03f, 0.03f);
        Assert.InRange(Mathf.Sqrt(shake.Average(d => d * d)), 0.07f, 0.13f);
    }

    [Fact]
    public void PlanarReflectionMirrorsTheMainCameraAndRemovesItselfFromIt()
    {
        Camera main = null, mirror = null;
        Scene(() =>
        {
            main = Add<Camera>(V(1f, 3f, -10f));
            main.gameObject.tag = "MainCamera";
            main.transform.rotation = Quaternion.Euler(20f, 10f, 0f);
            main.gameObject.AddComponent<PlanarReflection>();
            mirror = Add<Camera>(Vector3.zero);
            mirror.gameObject.AddComponent<PlanarReflection>();
        });
        EngineHost.Frame();
        // After one frame the component is gone from the main camera and kept on the other. The
        // mirror's m00 is the negative of the main camera's, a sideways flip.
        Assert.Null(main.GetComponent<PlanarReflection>());
        Assert.NotNull(mirror.GetComponent<PlanarReflection>());
        Assert.Equal(-main.projectionMatrix.m00, mirror.projectionMatrix.m00, 5);

        main.transform.position = V(2f, 4f, -8f);
        EngineHost.Frame();
        // Reflected across y = 0: (2, 4, -8) becomes (2, -4, -8), and forward and up have their y
        // negated.
        Near(V(2f, -4f, -8f), mirror.transform.position);
        Vector3 forward = main.transform.forward, up = main.transform.up;
        Near(V(forward.x, -forward.y, forward.z), mirror.transform.forward);
        Near(V(up.x, -up.y, up.z), mirror.transform.up);
    }

    static bool Inside(Camera camera, Vector3 point)
    {
        // After the culling matrix, a point is inside when its x, y and z all lie within -w..w.
        Vector4 p = camera.cullingMatrix * new Vector4(point.x, point.y, point.z, 1f);
        return Mathf.Abs(p.x) <= p.w && Mathf.Abs(p.y) <= p.w && Mathf.Abs(p.z) <= p.w;
    }

    [Fact]
    public void CameraEffectsWidenCullingUntilDisabledAndBlitThroughTheirMaterial()
    {
        Camera camera = null;
        Material material = new Material(Shader.Find("Hidden/Effect"));
        Scene(() =>
        {
            camera = Add<Camera>(V(0f, 2f, -5f));
            camera.gameObject.AddComponent<DisableFrustumCulling>();
            camera.gameObject.AddComponent<ImageEffect>().material = material;
        });
        EngineHost.Frame();
        // Far outside an ordinary frustum; it counts as inside while DisableFrustumCulling is
        // enabled and outside once it is disabled.
        Vector3 aside = V(5000f, 2f, -3000f);

        EngineHost.Render();
        Assert.True(Inside(camera, aside));
        // Rendering blits through the ImageEffect's material, the same instance.
        Assert.Same(material, EngineHost.LastBlitMaterial);
        camera.GetComponent<DisableFrustumCulling>().enabled = false;
        Assert.False(Inside(camera, aside));
    }

    [Fact]
    public void ClockEffectsBlinkPulseSpinAndWarp()
    {
        Renderer body = null;
        Pulse pulse = null;
        Spin spin = null;
        Warp warp = null;
        Scene(() =>
        {
            Blink blink = Add<Blink>(Vector3.zero);
            body = Add<MeshRenderer>(Vector3.zero, blink.transform);
            pulse = Add<Pulse>(Vector3.zero);
            pulse.transform.localScale = Vector3.one * 2f;
            pulse.ui = false;
            pulse.pulseAmount = 0.5f;
            pulse.sharp = true;
            spin = Add<Spin>(Vector3.zero);
            warp = Add<Warp>(Vector3.zero);
            warp.warpMode = Warp.WarpMode.X | Warp.WarpMode.Z;
            warp.warpMin = Vector3.one * -10f;
            warp.warpMax = Vector3.one * 10f;
        });
        EngineHost.Frame();
        // Starting from scale 2, the first frame gives 0.1..0.2, and 0.5 s later the pulse reaches
        // 3.
        Assert.InRange(pulse.transform.localScale.x, 0.1f, 0.2f);
        // Warp wraps x and z into -10..10, a span of 20: x -12 becomes 8 and z 13 becomes -7,
        // while y 30 is left alone since Y isn't in the mode.
        warp.transform.position = V(-12f, 30f, 13f);

        EngineHost.RunSeconds(0.5f);
        Assert.True(body.enabled);
        Near(Vector3.one * 3f, pulse.transform.localScale, 0.01f);
        Near(V(8f, 30f, -7f), warp.transform.position);
        // 90 degrees in 0.5 s is a spin of 180 degrees a second.
        Assert.Equal(90f, spin.transform.rotation.eulerAngles.z, 0);
        // From 1 s to 2 s the sine is below the border: hidden; the sharp pulse swells on the negative half too.
        EngineHost.RunSeconds(1f);
        Assert.False(body.enabled);
        Near(Vector3.one * 3f, pulse.transform.localScale, 0.01f);
        EngineHost.RunSeconds(1f);
        Assert.True(body.enabled);
    }

    [Fact]
    public void PulseOnTextChangePlaysItsCurveOnlyWhenTheTextChanges()
    {
        Text text = null;
        Scene(() =>
        {
            text = Add<Text>(Vector3.zero);
            text.text = "1";
            PulseOnTextChange pulse = text.gameObject.AddComponent<PulseOnTextChange>();
            pulse.pulseCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
            pulse.pulseTime = 0.5f;
        });
        EngineHost.RunSeconds(0.5f);
        // While the text stays "1" the scale stays 1.
        Near(Vector3.one, text.transform.localScale);
        text.text = "2";
        EngineHost.RunSeconds(0.25f);
        // A quarter second after the change is half of pulseTime 0.5, where the curve peaks at 1,
        // giving scale 2; after the pulse it is back to 1.
        Near(Vector3.one * 2f, text.transform.localScale, 0.1f);
        EngineHost.RunSeconds(0.5f);
        Near(Vector3.one, text.transform.localScale);
    }

    [Fact]
    public void BouncingAndRollingObjectsMoveBetweenTheirEnds()
    {
        BouncingObject ball = null;
        RollingObject[] rollers = new RollingObject[3];
        RollingObject backward = null;
        Scene(() =>
        {
            ball = Add<BouncingObject>(V(0f, 1f, 0f));
            // Starting at y 1, a bounceHeight of 2 keeps the ball between 1 and 3.
            ball.bounceHeight = 2f;
            for (int i = 0; i < 3; i++)
            {
                rollers[i] = Add<RollingObject>(V(0f, 0f, i));
                rollers[i].rollAmount = 2f;
                rollers[i].rollType = (RollingObject.RollType)i;
            }
            // Turned 180 degrees about y, this roller faces -x.
            backward = Make(V(0f, 0f, 3f)).AddComponent<RollingObject>();
            backward.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            backward.rollAmount = 2f;
            backward.rollType = RollingObject.RollType.Linear;
        });
        List<float> heights = new List<float>();
        List<float> backwardX = new List<float>();
        List<(int roller, float x, float step)> steps = new List<(int, float, float)>();
        float halfwayX = 0f;
        Vector3 halfwayUp = Vector3.zero;
        for (int frame = 0; frame < 600; frame++)
        {
            // Positions before the frame give each roller's step for that frame.
            float[] before = rollers.Select(r => r.transform.position.x).ToArray();
            EngineHost.Frame();
            heights.Add(ball.transform.position.y);
            backwardX.Add(backward.transform.position.x);
            if (frame == 30)
            {
                halfwayX = rollers[0].transform.position.x;
                halfwayUp = rollers[0].transform.up;
            }
            for (int i = 0; i < 3; i++)
            {
                steps.Add((i, rollers[i].transform.position.x, rollers[i].transform.position.x - before[i]));
            }
        }
        // Mean step while going one way (sign) through x in [from, from + 0.4].
        float Mean(int roller, float from, int sign)
        {
            // NaN when no step matches, so a missing range fails the comparisons rather than
            // passing.
            return steps.Where(s => s.roller == roller && s.x >= from && s.x <= from + 0.4f && Math.Sign(s.step) == sign)
                .Select(s => Mathf.Abs(s.step)).DefaultIfEmpty(float.NaN).Average();
        }

        Assert.InRange(heights.Max(), 2.9f, 3.1f);
        Assert.InRange(heights.Min(), 0.9f, 1f);
        for (int i = 0; i < 3; i++)
        {
            // Each roller moves between x 0 and its rollAmount of 2.
            Assert.InRange(steps.Where(s => s.roller == i).Min(s => s.x), -0.1f, 0f);
            Assert.InRange(steps.Where(s => s.roller == i).Max(s => s.x), 1.9f, 2.2f);
            Near(Vector3.forward, rollers[i].transform.forward);
        }
        // Linear: one speed both ways. EaseIn: fast from each end, slowing. EaseInOut: fastest mid-way.
        Assert.Equal(Mean(0, 0.3f, 1), Mean(0, 1.3f, 1), 4);
        Assert.Equal(Mean(0, 0.3f, 1), Mean(0, 1.3f, -1), 4);
        Assert.True(Mean(1, 0.3f, 1) > 1.4f * Mean(1, 1.3f, 1));
        Assert.True(Mean(1, 1.3f, -1) > 1.4f * Mean(1, 0.3f, -1));
        Assert.True(Mean(2, 0.8f, 1) > 1.1f * Mean(2, 0.3f, 1));
        Assert.NotEqual(0f, rollers[2].transform.rotation.eulerAngles.z);
        // Rolling without slipping: 360 degrees about z per circumference (2 pi at scale 1) travelled.
        Near(Quaternion.AngleAxis(halfwayX * 360f / (2f * Mathf.PI), Vector3.forward) * Vector3.up, halfwayUp, 0.01f);
        // Facing back, it rolls toward -x from where it stands and back.
        Assert.InRange(backwardX.Min(), -2.1f, -1.9f);
        Assert.InRange(backwardX.Max(), -0.1f, 0.1f);
    }

    [Fact]
    public void BodyVisualsSpinTurnWiggleRollAndKeepTheShadowFlat()
    {
        Transform runner = null, spinning = null, turning = null, wiggling = null, rolling = null, shadow = null;
        Scene(() =>
        {
            runner = Make(Vector3.zero).transform;
            runner.rotation = Quaternion.Euler(0f, 45f, 0f);
            VisualsSpinning spin = runner.gameObject.AddComponent<VisualsSpinning>();
            spin.visuals = spinning = Make(V(1f, 0f, 0f), runner).transform;
            spin.spinRate = 180f;
            turning = Make(Vector3.zero, runner).transform;
            turning.forward = Vector3.right;
            runner.gameObject.AddComponent<VisualsTurning>().visuals = turning;
            runner.gameObject.AddComponent<VisualsWiggling>().visuals = wiggling = Make(Vector3.zero, runner).transform;
            shadow = Add<BlobShadow>(V(0f, 1f, 0f), runner).transform;
            shadow.localRotation = Quaternion.Euler(10f, 0f, 5f);

            BoxCollider hitbox = Add<BoxCollider>(V(5f, 0f, 0f));
            hitbox.center = V(0f, 1f, 0f);
            VisualsRolling roll = hitbox.gameObject.AddComponent<VisualsRolling>();
            roll.visuals = rolling = Make(V(5f, 1f, 1f), hitbox.transform).transform;
            roll.hitbox = hitbox;
        });
        // Set after the scene is built; VisualsRolling reads it when the world passes by.
        WorldZMovement.WorldSpeed = -10f;
        EngineHost.Frame();
        runner.position = V(0.5f, 0.5f, 0f);
        runner.rotation = Quaternion.Euler(-30f, 90f, 0f);
        EngineHost.Frame();

        // A sudden sideways step of 0.5 tilts the wiggling visuals by 30 * 0.5 degrees about z.
        Near(Quaternion.AngleAxis(15f, Vector3.forward) * Quaternion.Euler(0f, 45f, 0f) * Vector3.up, wiggling.up);
        // The shadow stays on the ground, flat, keeping only its yaw as the runner pitches and turns.
        Assert.Equal(BlobShadow.height, shadow.position.y, 5);
        Near(Vector3.down, shadow.forward);
        Near(Vector3.right, shadow.up);
        // The world passing by rolls the ball's visuals backwards about x round the hitbox centre.
        Vector3 arm = rolling.position - V(5f, 1f, 0f);
        Assert.Equal(1f, arm.magnitude, 3);
        Assert.Equal(0f, arm.x, 4);
        Assert.True(arm.y > 0.01f, "rolled " + arm);
        // Each physics step the world passes by 10 * 0.02, which rolls a radius 1 by 360 * 0.2 / 2 pi degrees.
        double rolledSteps = Math.Acos(arm.z) * 180.0 / Math.PI / (360.0 * 0.2 / (2.0 * Math.PI));
        Assert.True(rolledSteps > 0.99 && Math.Abs(rolledSteps - Math.Round(rolledSteps)) < 0.01, "steps " + rolledSteps);

        Vector3 spinArm = spinning.position - runner.position;
        EngineHost.RunSeconds(0.5f);
        // At spinRate 180, half a second turns the visuals 90 degrees about up.
        Near(Quaternion.AngleAxis(90f, Vector3.up) * spinArm, spinning.position - runner.position, 0.05f);
        // Standing still, the turning visuals come round to face -z.
        Near(Vector3.back, turning.forward, 0.01f);
    }

    [Fact]
    public void AnimatorParametersFollowTheCharacterAndNamedBools()
    {
        Animator animator = null, door = null;
        BasicCharacter3D character = null;
        Scene(() =>
        {
            character = Add<Rigidbody>(Vector3.zero).gameObject.AddComponent<BasicCharacter3D>();
            character.gameObject.AddComponent<CapsuleCollider>();
            animator = Add<Animator>(Vector3.zero, character.transform);
            Character3DAnimatorController controller = animator.gameObject.AddComponent<Character3DAnimatorController>();
            controller.animator = animator;
            controller.character = character;
            controller.animSpeedMultiplier_Walk = 2f;
            door = Add<Animator>(Vector3.zero);
            door.gameObject.AddComponent<AnimatorSetBool>();
        });
        EngineHost.Frame();
        character.Body.velocity = V(0f, 40f, 0f);
        EngineHost.RunFrames(10);
        // After 10 frames of upward velocity both speed parameters read 1 and the character is off
        // the ground.
        Assert.Equal(1f, animator.GetFloat("HorizontalSpeed"), 3);
        Assert.Equal(1f, animator.GetFloat("VerticalSpeed"), 3);
        Assert.False(animator.GetBool("OnGround"));
        Assert.Equal(2f, animator.GetFloat("AnimSpeedMultiplier_Walk"), 3);
        character.transform.position += V(10f, 0f, 0f);
        EngineHost.Frame();
        // Moving the character 10 units in one frame raises the walk multiplier from its set 2 to
        // 3.
        Assert.Equal(3f, animator.GetFloat("AnimSpeedMultiplier_Walk"), 3);

        AnimatorSetBool setter = door.GetComponent<AnimatorSetBool>();
        // AnimatorSetBool sets the named bool on the Animator at once, with no frame needed.
        setter.SetTrue("Open");
        Assert.True(door.GetBool("Open"));
        setter.SetFalse("Open");
        Assert.False(door.GetBool("Open"));
    }

    [Fact]
    public void OneShotEffectsPickAMeshAndWidenBounds()
    {
        Mesh shared = Placeholders.BoxMesh("Box", Vector3.one);
        Mesh[] library = { Placeholders.EmptyMesh("A"), Placeholders.EmptyMesh("B"), Placeholders.EmptyMesh("C") };
        MeshFilter picked = null, widened = null;
        Scene(() =>
        {
            picked = Add<MeshFilter>(Vector3.zero);
            PickRandomMesh pick = picked.gameObject.AddComponent<PickRandomMesh>();
            pick.meshFilter = picked;
            pick.meshLibrary = library;
            widened = Add<MeshFilter>(V(0f, 0f, 40f));
            widened.sharedMesh = shared;
            widened.gameObject.AddComponent<ExpandObjectBounds>().newBoundsValue = 500f;
        });
        EngineHost.Frame();
        // One mesh from the library is chosen, then the picker removes itself.
        Assert.Contains(picked.sharedMesh, library);
        Assert.Null(picked.GetComponent<PickRandomMesh>());
        // Mesh bounds are local: centred on the object's origin wherever it stands.
        Near(Vector3.zero, widened.sharedMesh.bounds.center);
        // The bounds become a cube of side 500 in local space.
        Near(Vector3.one * 500f, widened.sharedMesh.bounds.size);
    }

    [Fact]
    public void ImageSwitcherShowsTheChosenSpriteAndColour()
    {
        Sprite off = Placeholders.Sprite("Off"), on = Placeholders.Sprite("On");
        ImageSwitcher switcher = null;
        Scene(() =>
        {
            switcher = Add<Image>(Vector3.zero).gameObject.AddComponent<ImageSwitcher>();
            switcher.states = new[]
            {
                new ImageSwitcher.ImageSwitcherEntry { sprite = on },
                new ImageSwitcher.ImageSwitcherEntry { sprite = off, color = Color.blue },
            };
        });
        EngineHost.Frame();
        Image image = switcher.GetComponent<Image>();
        // Entry 1's sprite and colour are both applied.
        switcher.SwitchTo(1);
        Assert.Equal((off, Color.blue), (image.sprite, image.color));
    }

    [Fact]
    public void DeathScoreFliesToTheGameOverCameraThenShowsTheSplatter()
    {
        GameObject splatter = null;
        PlayerDeathScoreSplatterController score = null;
        Transform gameOver = null;
        Scene(() =>
        {
            Camera camera = Add<Camera>(Vector3.zero);
            camera.gameObject.tag = "MainCamera";
            camera.nearClipPlane = 0.5f;
            gameOver = Make(V(0f, 6f, -8f)).transform;
            camera.gameObject.AddComponent<CameraController>().cams = new[] { camera.transform, camera.transform, gameOver };
            score = Add<PlayerDeathScoreSplatterController>(V(0f, 1f, 10f));
            score.duration = 1f;
            score.renderer = score.gameObject.AddComponent<MeshRenderer>();
            score.splatterImage = splatter = Make(Vector3.zero);
            splatter.SetActive(false);
        });
        // Kept aside because score itself is destroyed at the end.
        MeshRenderer renderer = score.renderer;
        EngineHost.Frame();
        EngineHost.RunSeconds(0.5f);
        // Halfway the arc lifts it by about arcHeight (2) above the straight path, near y 4 there.
        Assert.True(score.transform.position.y > 5.5f);
        Assert.False(splatter.activeSelf);

        EngineHost.RunSeconds(0.4f);
        // 90% of the way to (0, 7, -6.4) (anchor + up + (near + 1.1 radius) ahead) plus the arc's rest.
        Vector3 position = score.transform.position;
        Near(V(0f, 7.018f, -4.142f), position, 0.02f);
        Near((gameOver.position - position).normalized, score.transform.forward);
        EngineHost.RunSeconds(0.1f);
        // After duration 1 s the object is destroyed, its renderer disabled first, and the
        // splatter shown.
        Assert.True(score == null);
        Assert.False(renderer.enabled);
        Assert.True(splatter.activeSelf);
    }

    static TUse Colour<TGraphic, TUse>(int colorId) where TGraphic : Component where TUse : MonoBehaviour
    {
        TUse use = Add<TGraphic>(Vector3.zero).gameObject.AddComponent<TUse>();
        // characterColorId is set by reflection on the public field before the first frame reads
        // it.
        typeof(TUse).GetField("characterColorId").SetValue(use, colorId);
        return use;
    }

    [Fact]
    public void CharacterColoursComeFromTheSelectedCharacterAndPlayTimeSpinWaitsForPlay()
    {
        // Launched into CharacterSelection, so the colours come from Sausage; the objects below
        // are added to that running scene.
        TestApp.Start(CharacterSelectionScene.SceneName);
        Color[] colors = CharacterSelectionScene.Content.Sausage.characterColors;
        Material shared = Placeholders.Material("Shared");
        // Each call adds a renderer sharing one material, set to colour through a property block,
        // its own material or the shared material.
        Renderer Body(bool block, bool sharedMaterial)
        {
            UseCharacterColorRenderer use = Colour<MeshRenderer, UseCharacterColorRenderer>(1);
            use.useMaterialPropertyBlock = block;
            use.useSharedMaterial = sharedMaterial;
            use.GetComponent<Renderer>().sharedMaterial = shared;
            return use.GetComponent<Renderer>();
        }
        Renderer blocked = Body(true, false), own = Body(false, false);
        Image image = Colour<Image, UseCharacterColorsImage>(1).GetComponent<Image>();
        UseCharacterColorsImage withMaterial = Colour<Image, UseCharacterColorsImage>(0);
        withMaterial.useImageMaterial = true;
        Image materialImage = withMaterial.GetComponent<Image>();
        materialImage.material = Placeholders.Material("ImageMaterial");
        Outline outline = Colour<Outline, UseCharacterColorsOutline>(1).GetComponent<Outline>();
        Shadow shadow = Colour<Shadow, UseCharacterColorsShadow>(0).GetComponent<Shadow>();
        Text text = Colour<Text, UseCharacterColorsText>(1).GetComponent<Text>();
        Spin realTime = Add<Spin>(Vector3.zero), playTime = Add<Spin>(Vector3.zero);
        playTime.playTime = true;
        EngineHost.Frame();

        MaterialPropertyBlock block = new MaterialPropertyBlock();
        blocked.GetPropertyBlock(block);
        Assert.Equal(colors[1], block.GetColor("_Color"));
        Assert.Equal(colors[1], own.material.GetColor("_Color"));
        // Until a renderer using the shared material exists, that material stays white; the one
        // added next sets it within a frame.
        Assert.Equal(Color.white, shared.GetColor("_Color"));
        Body(false, true);
        EngineHost.Frame();
        Assert.Equal(colors[1], shared.GetColor("_Color"));
        Assert.Equal(colors[1], image.color);
        // With useImageMaterial the colour goes into the image's material and the image's own
        // colour stays white.
        Assert.Equal((colors[0], Color.white), (materialImage.material.GetColor("_Color"), materialImage.color));
        Assert.Equal(colors[1], outline.effectColor);
        Assert.Equal(colors[0], shadow.effectColor);
        Assert.Equal(colors[1], text.color);

        // Real time turns it 180 degrees a second; the play time stands still outside a run.
        float turned = realTime.transform.rotation.eulerAngles.z;
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(turned + 90f, realTime.transform.rotation.eulerAngles.z, 1);
        // playTime stays still because no run is going on in this scene.
        Assert.Equal(0f, playTime.transform.rotation.eulerAngles.z, 3);
    }

    [Fact]
    public void FpsReadoutsShowTheSmoothedFrameTime()
    {
        Text text = null;
        Scene(() =>
        {
            text = Add<Text>(Vector3.zero);
            text.gameObject.AddComponent<FPSDisplayUIText>();
            Add<FPSDisplay>(Vector3.zero);
        });
        for (int i = 0; i < 120; i++)
        {
            EngineHost.Frame(1f / 30f);
        }
        // 120 frames of 1/30 s settle at 1000 / 30 = 33.3 ms and 30 fps, in both the Text and the
        // GUI readout.
        Assert.Equal("33.3 ms (30 fps)", text.text);
        Assert.Equal(new[] { "33.3 ms (30 fps)" }, EngineHost.DrawGUI());
    }

    [Fact]
    public void PointerDownButtonInvokesOnPress()
    {
        OnPointerDownButtonHandler handler = null;
        Scene(() => handler = Add<OnPointerDownButtonHandler>(Vector3.zero));
        int pressed = 0;
        handler.OnPress.AddListener(() => pressed++);
        EngineHost.Frame();
        // One pointer-down runs the OnPress listener once.
        Assert.Equal(1, EngineHost.PointerDown(handler.gameObject));
        Assert.Equal(1, pressed);
    }
}
