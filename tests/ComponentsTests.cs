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
/// Issue 8: the other generators, cameras, visual effects, character colours, the FPS readout and the
/// pointer-down button, each run through its own messages in a small scene.
/// </summary>
public class ComponentsTests : IDisposable
{
    public ComponentsTests()
    {
        EngineHost.Reset();
        WorldZMovement.WorldSpeed = 0f;
        ObstacleMovementSpeedController.Speed = 10f;
        Random.InitState(8);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        WorldZMovement.WorldSpeed = -20f;
        ObstacleMovementSpeedController.Speed = 50f;
    }

    // ------------------------------------------------------------------------ helpers

    // Builds the scene as a load would: Awake and OnEnable run once the builder returns.
    static void Scene(Action build)
    {
        EngineHost.RegisterScene("ComponentsTests", build);
        EngineHost.LoadScene("ComponentsTests");
    }

    static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        return go;
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
    {
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", was " + actual);
    }

    // Runs frames until the condition holds (at most maxSeconds) and returns the time it first held.
    static float RunUntil(Func<bool> condition, float maxSeconds)
    {
        float end = Time.time + maxSeconds;
        while (!condition() && Time.time < end)
        {
            EngineHost.Frame();
        }
        Assert.True(condition(), "condition not reached in " + maxSeconds + " s");
        return Time.time;
    }

    static GameObject Prefab(string tag, ObstacleAnchor anchor = ObstacleAnchor.Middle, int width = 0)
    {
        GameObject prefab = new GameObject(tag);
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
            pattern.Add(new Pattern.PatternObject { prefab = row.prefab, spawnLineId = row.line }, row.distance, row.height, 0f);
        }
        return pattern;
    }

    // Spawn lines one unit apart from x = 0, made in the given order.
    static void Lanes(params float[] xs)
    {
        foreach (float x in xs)
        {
            Make("SpawnLine", new Vector3(x, 0f, 50f)).tag = "SpawnLine";
        }
    }

    static List<GameObject> NewlyActive(HashSet<GameObject> seen, params string[] tags)
    {
        List<GameObject> found = new List<GameObject>();
        foreach (string tag in tags)
        {
            foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag))
            {
                if (seen.Add(go))
                {
                    found.Add(go);
                }
            }
        }
        return found;
    }

    // ------------------------------------------------------------------------ generators

    [Fact]
    public void GeneratorPlaysPatternRowsThenFillsTheGapInsideTheLanesAndClearOfTheNextPattern()
    {
        GameObject block = Prefab("Block"), crate = Prefab("Crate");
        GameObject left = Prefab("Left", ObstacleAnchor.Left, 2);
        GameObject right = Prefab("Right", ObstacleAnchor.Right, 2);
        GameObject middle = Prefab("Middle", ObstacleAnchor.Middle, 3);
        Generator generator = null;
        Scene(() =>
        {
            Lanes(3f, 0f, 2f, 1f);
            generator = new GameObject("Generator").AddComponent<Generator>();
            generator.playAreaAnchor1 = Make("Anchor1", new Vector3(-5f, 0f, 100f)).transform;
            generator.playAreaAnchor2 = Make("Anchor2", new Vector3(5f, 4f, -10f)).transform;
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
        Near(new Vector3(0f, 2f, 45f), OutOfPlayAreaPooledObjectRecycler.playAreaBounds.center);
        Near(new Vector3(10f, 4f, 110f), OutOfPlayAreaPooledObjectRecycler.playAreaBounds.size);

        EngineHost.Frame();

        // Block is shared by both patterns: five prefabs, five pools.
        Assert.Equal(5, generator.GetComponentsInChildren<SpawnPool>().Length);
        GameObject[] firstRow = GameObject.FindGameObjectsWithTag("Block");
        Assert.Equal(2, firstRow.Length);
        Assert.Contains(firstRow, go => go.transform.position == new Vector3(0f, 0f, 50f));
        Assert.Contains(firstRow, go => go.transform.position == new Vector3(3f, 1f, 50f));
        Assert.Empty(GameObject.FindGameObjectsWithTag("Crate"));

        // The next row is 10 units on at speed 10: one second later, on lane 1.
        float gapStart = RunUntil(() => GameObject.FindGameObjectsWithTag("Crate").Length == 1, 2f);
        Assert.InRange(gapStart, 0.99f, 1.05f);
        Assert.Equal(1f, GameObject.FindGameObjectsWithTag("Crate")[0].transform.position.x);

        HashSet<GameObject> seen = new HashSet<GameObject>();
        Dictionary<string, HashSet<int>> lanes = new Dictionary<string, HashSet<int>>
        {
            { "Left", new HashSet<int>() }, { "Right", new HashSet<int>() }, { "Middle", new HashSet<int>() }
        };
        float lastFiller = 0f;
        float nextPattern = RunUntil(() =>
        {
            foreach (GameObject go in NewlyActive(seen, "Left", "Right", "Middle"))
            {
                lanes[go.tag].Add(Mathf.RoundToInt(go.transform.position.x));
                lastFiller = Time.time;
            }
            return GameObject.FindGameObjectsWithTag("Block").Length > 2;
        }, 12f);

        Assert.True(seen.Count >= 10, seen.Count + " fillers");
        // Four lanes: a 2-wide obstacle anchored left starts at most on lane 2, anchored right at least
        // on lane 1; a 3-wide one in the middle sits on lane 1 or 2.
        Assert.All(lanes["Left"], lane => Assert.InRange(lane, 0, 2));
        Assert.All(lanes["Right"], lane => Assert.InRange(lane, 1, 3));
        Assert.Equal(new HashSet<int> { 1, 2 }, lanes["Middle"]);
        Assert.NotEmpty(lanes["Left"]);
        Assert.NotEmpty(lanes["Right"]);
        // The gap lasts 100 / 10 s and its last 30 units stay clear.
        Assert.InRange(nextPattern - gapStart, 9.95f, 10.05f);
        Assert.True(nextPattern - lastFiller >= 3f - 0.02f, "last filler at " + lastFiller);
    }

    static ProgressiveGenerator.PatternInfo Info(Pattern pattern, bool mirror = false)
    {
        return new ProgressiveGenerator.PatternInfo { pattern = pattern, enableMirror = mirror };
    }

    static ProgressiveGenerator.DifficultyLevel Level(int min, int max, params ProgressiveGenerator.PatternInfo[] patterns)
    {
        return new ProgressiveGenerator.DifficultyLevel { minLength = min, maxLength = max, patterns = patterns };
    }

    [Fact]
    public void ProgressiveGeneratorClimbsLevelsRepeatsTheLastMirrorsAndSpeedsUp()
    {
        GameObject easy = Prefab("Easy"), medium = Prefab("Medium"), hard = Prefab("Hard");
        ProgressiveGenerator generator = null;
        Scene(() =>
        {
            Lanes(0f, 1f, 2f);
            new GameObject("Pools").AddComponent<SpawnPoolsController>().presetPooledObjects = new PooledObject[0];
            generator = new GameObject("Generator").AddComponent<ProgressiveGenerator>();
            generator.distanceBetweenPatterns = 10f;
            generator.maxSpeed = 13f;
            generator.difficultyLevels = new ProgressiveGenerator.DifficultyLevel[]
            {
                Level(1, 3, Info(null), Info(MakePattern(Pattern.Difficulty.Easy, (easy, 0, 0f, 0f))), Info(null)),
                Level(1, 1, Info(null), Info(MakePattern(Pattern.Difficulty.Medium, (medium, 0, 0f, 0f)))),
                Level(1, 1, Info(MakePattern(Pattern.Difficulty.Hard, (hard, 0, 0f, 0f)), true)),
            };
        });

        EngineHost.Frame();
        Assert.Equal(11f, ObstacleMovementSpeedController.Speed);

        HashSet<GameObject> seen = new HashSet<GameObject>();
        List<GameObject> order = new List<GameObject>();
        RunUntil(() =>
        {
            order.AddRange(NewlyActive(seen, "Easy", "Medium", "Hard"));
            return order.Count >= 14;
        }, 15f);

        Assert.Equal(0, EngineHost.ExceptionCount);
        string tags = string.Join(" ", order.ConvertAll(go => go.tag[0].ToString()));
        Assert.Matches("^(E ){1,3}M( H)+$", tags);
        Assert.All(order.FindAll(go => go.tag != "Hard"), go => Assert.Equal(0f, go.transform.position.x));
        List<float> hardLanes = order.FindAll(go => go.tag == "Hard").ConvertAll(go => go.transform.position.x);
        Assert.Contains(0f, hardLanes);
        Assert.Contains(2f, hardLanes);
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
            VolumeSpawner spawner = new GameObject("Spawner").AddComponent<VolumeSpawner>();
            spawner.anchor1 = Make("Anchor1", new Vector3(-4f, 0f, 10f)).transform;
            spawner.anchor2 = Make("Anchor2", new Vector3(4f, 0f, 30f)).transform;
            parent = Make("Parent", Vector3.zero).transform;
            spawner.parent = parent;
            spawner.prefabs = new Transform[] { crate.transform };
            spawner.spawnIntervalMean = 0.5f;
            spawner.spawnIntervalDispersion = 0.05f;
            blocker = Make("Blocker", new Vector3(0f, 1f, 20f)).AddComponent<BoxCollider>();
            blocker.size = new Vector3(20f, 2f, 40f);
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
        EngineHost.RunSeconds(2f);
        Assert.Equal(1, parent.childCount);
        blocker.enabled = false;
        EngineHost.Frame();
        Assert.Equal(2, parent.childCount);
        EngineHost.RunSeconds(2.1f);
        Assert.InRange(parent.childCount, 5, 7);
    }

    // ------------------------------------------------------------------------ cameras

    [Fact]
    public void CameraControllerBlendsFromWhereItIsAndReportsStableOnArrival()
    {
        CameraController controller = null;
        Transform far = null;
        Scene(() =>
        {
            Transform near = Make("Near", Vector3.zero).transform;
            far = Make("Far", new Vector3(0f, 10f, -20f)).transform;
            far.rotation = Quaternion.Euler(30f, 0f, 0f);
            controller = Make("Camera", Vector3.zero).AddComponent<CameraController>();
            controller.cams = new Transform[] { near, far };
            controller.camSwitchDuration = 0.5f;
        });
        EngineHost.Frame();
        Assert.True(controller.stable);

        controller.CurrentCamId = 1;
        EngineHost.RunFrames(16);
        Near(new Vector3(0f, 5f, -10f), controller.transform.position);
        Assert.False(controller.stable);

        controller.CurrentCamId = 0;
        EngineHost.Frame();
        Near(new Vector3(0f, 5f, -10f), controller.transform.position);
        EngineHost.RunFrames(30);
        Assert.True(controller.stable);

        controller.CurrentCamId = 1;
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
            target = Make("Player", Vector3.zero).transform;
            tracking = Make("Camera", new Vector3(0f, 5f, -10f)).AddComponent<TrackingCamera>();
            Placeholders.SetField(tracking, "objectToTrack", target);
            tracking.trackAmountX = 1f;
            tracking.trackAmountY = 0f;
            tracking.trackAmountZ = 0.5f;
            tracking.screenShakeAmount = 0f;
        });
        EngineHost.Frame();
        target.position = new Vector3(4f, 2f, 6f);
        EngineHost.Frame();
        Near(new Vector3(4f, 5f, -7f), tracking.transform.position);

        tracking.screenShakeAmount = 0.1f;
        float sum = 0f, squares = 0f;
        for (int i = 0; i < 200; i++)
        {
            EngineHost.Frame();
            float dy = tracking.transform.position.y - 5f;
            sum += dy;
            squares += dy * dy;
        }
        Assert.InRange(sum / 200f, -0.03f, 0.03f);
        Assert.InRange(Mathf.Sqrt(squares / 200f), 0.07f, 0.13f);
    }

    [Fact]
    public void PlanarReflectionMirrorsTheMainCameraAndLeavesTheMainCameraAlone()
    {
        Camera main = null, mirror = null;
        Scene(() =>
        {
            GameObject mainObject = Make("Main Camera", new Vector3(1f, 3f, -10f));
            mainObject.tag = "MainCamera";
            mainObject.transform.rotation = Quaternion.Euler(20f, 10f, 0f);
            main = mainObject.AddComponent<Camera>();
            mainObject.AddComponent<PlanarReflection>();
            GameObject mirrorObject = Make("Reflection Camera", Vector3.zero);
            mirror = mirrorObject.AddComponent<Camera>();
            mirrorObject.AddComponent<PlanarReflection>();
        });
        EngineHost.Frame();

        Assert.Null(main.GetComponent<PlanarReflection>());
        Assert.NotNull(mirror.GetComponent<PlanarReflection>());
        Matrix4x4 projection = main.projectionMatrix;
        Assert.Equal(-projection.m00, mirror.projectionMatrix.m00, 5);
        Assert.Equal(projection.m11, mirror.projectionMatrix.m11, 5);

        main.transform.position = new Vector3(2f, 4f, -8f);
        EngineHost.Frame();
        Near(new Vector3(2f, -4f, -8f), mirror.transform.position);
        Vector3 forward = main.transform.forward, up = main.transform.up;
        Near(new Vector3(forward.x, -forward.y, forward.z), mirror.transform.forward);
        Near(new Vector3(up.x, -up.y, up.z), mirror.transform.up);
    }

    [Fact]
    public void CameraEffectsWidenCullingUntilDisabledAndBlitThroughTheirMaterial()
    {
        Camera camera = null;
        DisableFrustumCulling culling = null;
        Material material = new Material(Shader.Find("Hidden/Effect"));
        Scene(() =>
        {
            GameObject go = Make("Camera", new Vector3(0f, 2f, -5f));
            camera = go.AddComponent<Camera>();
            culling = go.AddComponent<DisableFrustumCulling>();
            go.AddComponent<ImageEffect>().material = material;
        });
        EngineHost.Frame();
        // Far to the side and behind the camera: outside its frustum.
        Vector3 aside = new Vector3(5000f, 2f, -3000f);
        Assert.False(Inside(camera.cullingMatrix, aside));

        EngineHost.Render();
        Assert.True(Inside(camera.cullingMatrix, aside));
        Assert.True(Inside(camera.cullingMatrix, new Vector3(0f, 2f, 50f)));
        Assert.Equal(1, EngineHost.BlitCount);
        Assert.Same(material, EngineHost.LastBlitMaterial);

        culling.enabled = false;
        Assert.False(Inside(camera.cullingMatrix, aside));
    }

    static bool Inside(Matrix4x4 clip, Vector3 point)
    {
        Vector4 p = clip * new Vector4(point.x, point.y, point.z, 1f);
        return Mathf.Abs(p.x) <= p.w && Mathf.Abs(p.y) <= p.w && Mathf.Abs(p.z) <= p.w;
    }

    // ------------------------------------------------------------------------ visual effects

    [Fact]
    public void ClockEffectsBlinkPulseSpinAndWarp()
    {
        Renderer body = null;
        Pulse pulse = null;
        Spin spin = null;
        Warp warp = null;
        Scene(() =>
        {
            GameObject blinking = Make("Blinking", Vector3.zero);
            blinking.AddComponent<Blink>().blinkRate = 1f;
            body = Make("Body", Vector3.zero, blinking.transform).AddComponent<MeshRenderer>();
            GameObject pulsing = Make("Pulsing", Vector3.zero);
            pulsing.transform.localScale = Vector3.one * 2f;
            pulse = pulsing.AddComponent<Pulse>();
            pulse.ui = false;
            pulse.pulseAmount = 0.5f;
            pulse.sharp = true;
            spin = Make("Spinning", Vector3.zero).AddComponent<Spin>();
            warp = Make("Warping", Vector3.zero).AddComponent<Warp>();
            warp.warpMode = Warp.WarpMode.X | Warp.WarpMode.Z;
            warp.warpMin = new Vector3(-10f, -10f, -10f);
            warp.warpMax = new Vector3(10f, 10f, 10f);
        });
        EngineHost.Frame();
        Assert.InRange(pulse.transform.localScale.x, 0.1f, 0.2f);
        warp.transform.position = new Vector3(-12f, 30f, 13f);

        EngineHost.RunSeconds(0.5f);
        Assert.True(body.enabled);
        Near(Vector3.one * 3f, pulse.transform.localScale, 0.01f);
        Near(new Vector3(8f, 30f, -7f), warp.transform.position);
        Assert.Equal(90f, spin.transform.rotation.eulerAngles.z, 0);

        // Between 1 s and 2 s the sine is below the border: hidden, and the sharp pulse still swells.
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
            text = Make("Score", Vector3.zero).AddComponent<Text>();
            text.text = "1";
            PulseOnTextChange pulse = text.gameObject.AddComponent<PulseOnTextChange>();
            pulse.pulseCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
            pulse.pulseTime = 0.5f;
        });
        EngineHost.RunSeconds(0.5f);
        Near(Vector3.one, text.transform.localScale);

        text.text = "2";
        EngineHost.RunSeconds(0.25f);
        Near(Vector3.one * 2f, text.transform.localScale, 0.1f);
        EngineHost.RunSeconds(0.5f);
        Near(Vector3.one, text.transform.localScale);
    }

    [Fact]
    public void BouncingAndRollingObjectsMoveBetweenTheirEnds()
    {
        BouncingObject ball = null;
        RollingObject[] rollers = new RollingObject[3];
        Scene(() =>
        {
            ball = Make("Ball", new Vector3(0f, 1f, 0f)).AddComponent<BouncingObject>();
            ball.bounceHeight = 2f;
            for (int i = 0; i < 3; i++)
            {
                rollers[i] = Make("Roller", new Vector3(0f, 0f, i)).AddComponent<RollingObject>();
                rollers[i].rollAmount = 2f;
                rollers[i].rollType = (RollingObject.RollType)i;
            }
        });
        float top = 1f, bottom = 1f;
        float[] min = { 0f, 0f, 0f }, max = { 0f, 0f, 0f };
        List<(int roller, float x, float step)> steps = new List<(int, float, float)>();
        for (int frame = 0; frame < 600; frame++)
        {
            float[] before = Array.ConvertAll(rollers, r => r.transform.position.x);
            EngineHost.Frame();
            top = Mathf.Max(top, ball.transform.position.y);
            bottom = Mathf.Min(bottom, ball.transform.position.y);
            for (int i = 0; i < 3; i++)
            {
                float x = rollers[i].transform.position.x;
                min[i] = Mathf.Min(min[i], x);
                max[i] = Mathf.Max(max[i], x);
                steps.Add((i, x, x - before[i]));
            }
        }
        // Mean step length while going one way (sign) through x in [from, from + 0.4].
        float Mean(int roller, float from, int sign)
        {
            List<float> found = steps.FindAll(s => s.roller == roller && s.x >= from && s.x <= from + 0.4f
                && Math.Sign(s.step) == sign).ConvertAll(s => Mathf.Abs(s.step));
            Assert.NotEmpty(found);
            return found.Sum() / found.Count;
        }

        Assert.InRange(top, 2.9f, 3.1f);
        Assert.InRange(bottom, 0.9f, 1f);
        for (int i = 0; i < 3; i++)
        {
            Assert.InRange(min[i], -0.1f, 0f);
            Assert.InRange(max[i], 1.9f, 2.2f);
            Near(Vector3.forward, rollers[i].transform.forward);
        }
        // Linear: one speed both ways. EaseIn: fast from each end, slowing towards the other.
        // EaseInOut: fastest in the middle.
        Assert.Equal(Mean(0, 0.3f, 1), Mean(0, 1.3f, 1), 4);
        Assert.Equal(Mean(0, 0.3f, 1), Mean(0, 1.3f, -1), 4);
        Assert.True(Mean(1, 0.3f, 1) > 1.4f * Mean(1, 1.3f, 1));
        Assert.True(Mean(1, 1.3f, -1) > 1.4f * Mean(1, 0.3f, -1));
        Assert.True(Mean(2, 0.8f, 1) > 1.1f * Mean(2, 0.3f, 1));
        Assert.True(rollers[2].transform.rotation.eulerAngles.z != 0f);
    }

    [Fact]
    public void BodyVisualsSpinTurnWiggleRollAndKeepTheShadowFlat()
    {
        Transform spinning = null, turning = null, wiggling = null, rolling = null, shadow = null;
        GameObject runner = null;
        Scene(() =>
        {
            runner = Make("Runner", Vector3.zero);
            runner.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
            spinning = Make("SpinVisuals", new Vector3(1f, 0f, 0f), runner.transform).transform;
            VisualsSpinning spin = runner.AddComponent<VisualsSpinning>();
            spin.visuals = spinning;
            spin.spinRate = 180f;
            turning = Make("TurnVisuals", Vector3.zero, runner.transform).transform;
            turning.forward = Vector3.right;
            runner.AddComponent<VisualsTurning>().visuals = turning;
            wiggling = Make("WiggleVisuals", Vector3.zero, runner.transform).transform;
            runner.AddComponent<VisualsWiggling>().visuals = wiggling;
            shadow = Make("Shadow", new Vector3(0f, 1f, 0f), runner.transform).transform;
            shadow.localRotation = Quaternion.Euler(10f, 0f, 5f);
            shadow.gameObject.AddComponent<BlobShadow>();

            GameObject ball = Make("Ball", new Vector3(5f, 0f, 0f));
            BoxCollider hitbox = ball.AddComponent<BoxCollider>();
            hitbox.center = new Vector3(0f, 1f, 0f);
            rolling = Make("RollVisuals", new Vector3(5f, 1f, 1f), ball.transform).transform;
            VisualsRolling roll = ball.AddComponent<VisualsRolling>();
            roll.visuals = rolling;
            roll.hitbox = hitbox;
        });
        WorldZMovement.WorldSpeed = -10f;
        EngineHost.Frame();

        // A sudden sideways step of 0.5 tilts the wiggling visuals by 30 * 0.5 degrees about z.
        runner.transform.position = new Vector3(0.5f, 0.5f, 0f);
        runner.transform.rotation = Quaternion.Euler(-30f, 90f, 0f);
        EngineHost.Frame();
        Near(Quaternion.AngleAxis(15f, Vector3.forward) * Quaternion.Euler(0f, 45f, 0f) * Vector3.up, wiggling.up);
        // The shadow stays on the ground, flat, keeping only its yaw as the runner pitches and turns.
        Assert.Equal(BlobShadow.height, shadow.position.y, 5);
        Near(Vector3.down, shadow.forward);
        Near(Vector3.right, shadow.up);

        // Half a second: the spin visuals go 90 degrees round the runner's pivot.
        Vector3 spinArm = spinning.position - runner.transform.position;
        EngineHost.RunSeconds(0.5f);
        Near(Quaternion.AngleAxis(90f, Vector3.up) * spinArm, spinning.position - runner.transform.position, 0.05f);
        // Standing still, the turning visuals come round to face -z.
        Near(Vector3.back, turning.forward, 0.01f);
        // The world passing by rolls the ball's visuals backwards about x round the hitbox centre.
        Vector3 arm = rolling.position - new Vector3(5f, 1f, 0f);
        Assert.Equal(1f, arm.magnitude, 3);
        Assert.Equal(0f, arm.x, 4);
        Assert.True(arm.y > 0.2f, "rolled " + arm);
    }

    [Fact]
    public void AnimatorParametersFollowTheCharacterAndNamedBools()
    {
        Animator animator = null, door = null;
        Transform player = null;
        BasicCharacter3D character = null;
        AnimatorSetBool setter = null;
        Scene(() =>
        {
            player = Make("Player", Vector3.zero).transform;
            player.gameObject.AddComponent<Rigidbody>();
            player.gameObject.AddComponent<CapsuleCollider>();
            character = player.gameObject.AddComponent<BasicCharacter3D>();
            GameObject visuals = Make("Visuals", Vector3.zero, player);
            animator = visuals.AddComponent<Animator>();
            Character3DAnimatorController controller = visuals.AddComponent<Character3DAnimatorController>();
            controller.animator = animator;
            controller.character = character;
            controller.animSpeedMultiplier_Walk = 2f;
            door = Make("Door", Vector3.zero).AddComponent<Animator>();
            setter = door.gameObject.AddComponent<AnimatorSetBool>();
        });
        EngineHost.Frame();
        character.Body.velocity = new Vector3(0f, 40f, 0f);
        EngineHost.RunFrames(10);

        Assert.Equal(1f, animator.GetFloat("HorizontalSpeed"), 3);
        Assert.Equal(1f, animator.GetFloat("VerticalSpeed"), 3);
        Assert.False(animator.GetBool("OnGround"));
        Assert.Equal(2f, animator.GetFloat("AnimSpeedMultiplier_Walk"), 3);
        player.position += new Vector3(10f, 0f, 0f);
        EngineHost.Frame();
        Assert.Equal(3f, animator.GetFloat("AnimSpeedMultiplier_Walk"), 3);

        setter.SetTrue("Open");
        Assert.True(door.GetBool("Open"));
        setter.SetFalse("Open");
        Assert.False(door.GetBool("Open"));
    }

    [Fact]
    public void OneShotEffectsPickAMeshWidenBoundsAndExpire()
    {
        Mesh shared = Placeholders.BoxMesh("Box", Vector3.one);
        Mesh[] library = { Placeholders.EmptyMesh("A"), Placeholders.EmptyMesh("B"), Placeholders.EmptyMesh("C") };
        MeshFilter picked = null, widened = null;
        GameObject effect = null;
        Scene(() =>
        {
            picked = Make("Product", Vector3.zero).AddComponent<MeshFilter>();
            PickRandomMesh pick = picked.gameObject.AddComponent<PickRandomMesh>();
            pick.meshFilter = picked;
            pick.meshLibrary = library;
            widened = Make("Floor", new Vector3(0f, 0f, 40f)).AddComponent<MeshFilter>();
            widened.sharedMesh = shared;
            widened.gameObject.AddComponent<ExpandObjectBounds>().newBoundsValue = 500f;
            effect = Make("Burst", Vector3.zero);
            ParticleSystem particles = effect.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule main = particles.main;
            main.duration = 1f;
            effect.AddComponent<OneTimeEffect>().particleSystemComponent = particles;
        });
        EngineHost.Frame();

        Assert.Contains(picked.sharedMesh, library);
        Assert.Null(picked.GetComponent<PickRandomMesh>());
        Near(new Vector3(0f, 0f, 40f), widened.sharedMesh.bounds.center);
        Near(Vector3.one * 500f, widened.sharedMesh.bounds.size);
        Near(Vector3.one, shared.bounds.size);
        EngineHost.RunSeconds(0.95f);
        Assert.True(effect != null);
        EngineHost.RunSeconds(0.1f);
        Assert.True(effect == null);
    }

    [Fact]
    public void BlackFadeFadesInStaysBlackThenFadesOutAndHidesTheFiller()
    {
        Image filler = null;
        BlackFadeTransition fade = null;
        Scene(() =>
        {
            filler = Make("Filler", Vector3.zero).AddComponent<Image>();
            filler.color = Color.black;
            fade = filler.gameObject.AddComponent<BlackFadeTransition>();
            fade.blackFiller = filler;
        });
        EngineHost.Frame();
        Assert.False(filler.enabled);

        fade.Fade();
        EngineHost.RunSeconds(0.25f);
        Assert.True(filler.enabled);
        Assert.InRange(filler.color.a, 0.4f, 0.6f);
        EngineHost.RunSeconds(0.5f);
        Assert.True(filler.enabled);
        Assert.InRange(filler.color.a, 0.95f, 1f);

        fade.UnFade();
        EngineHost.RunSeconds(0.25f);
        Assert.InRange(filler.color.a, 0.4f, 0.6f);
        EngineHost.RunSeconds(0.5f);
        Assert.False(filler.enabled);
        Assert.InRange(filler.color.a, 0f, 0.05f);
    }

    [Fact]
    public void CountdownShowsDigitsThenGoThenHidesItself()
    {
        Countdown countdown = null;
        Scene(() =>
        {
            Text text = Make("Countdown", Vector3.zero).AddComponent<Text>();
            countdown = text.gameObject.AddComponent<Countdown>();
            countdown.countdownText = text;
        });
        EngineHost.Frame();
        Assert.False(countdown.gameObject.activeSelf);

        countdown.StartCountdown(3.5f);
        List<string> shown = new List<string>();
        RunUntil(() =>
        {
            string text = countdown.countdownText.text;
            if (countdown.IsActive() && text != "" && (shown.Count == 0 || shown[shown.Count - 1] != text))
            {
                shown.Add(text);
            }
            return !countdown.IsActive();
        }, 4f);
        Assert.Equal(new[] { "3", "2", "1", "GO!" }, shown);
        Assert.InRange(Time.time, 3.5f, 3.6f);
    }

    [Fact]
    public void ImageSwitchersShowTheChosenSpriteAndColour()
    {
        Sprite off = Placeholders.Sprite("Off"), on = Placeholders.Sprite("On");
        ImageSwitcher switcher = null;
        SwitchingVisualsButton button = null;
        Scene(() =>
        {
            GameObject sound = Make("Sound", Vector3.zero);
            sound.AddComponent<Image>();
            switcher = sound.AddComponent<ImageSwitcher>();
            switcher.states = new ImageSwitcher.ImageSwitcherEntry[]
            {
                new ImageSwitcher.ImageSwitcherEntry { sprite = on, color = Color.white },
                new ImageSwitcher.ImageSwitcherEntry { sprite = off, color = Color.blue },
            };
            button = Make("Music", Vector3.zero).AddComponent<SwitchingVisualsButton>();
            button.visuals = button.gameObject.AddComponent<Image>();
            button.mainLook = on;
            button.alterLook = off;
            button.alterColor = Color.black;
        });
        EngineHost.Frame();

        switcher.SwitchTo(1);
        Assert.Same(off, switcher.GetComponent<Image>().sprite);
        Assert.Equal(Color.blue, switcher.GetComponent<Image>().color);
        switcher.SwitchTo(0);
        Assert.Same(on, switcher.GetComponent<Image>().sprite);
        button.SwitchVisuals(false);
        Assert.Same(off, button.visuals.sprite);
        Assert.Equal(Color.black, button.visuals.color);
        button.SwitchVisuals(true);
        Assert.Same(on, button.visuals.sprite);
        Assert.Equal(Color.white, button.visuals.color);
    }

    [Fact]
    public void DeathScoreFliesToTheGameOverCameraThenShowsTheSplatter()
    {
        GameObject score = null, splatter = null;
        MeshRenderer renderer = null;
        Transform gameOver = null;
        Scene(() =>
        {
            GameObject camera = Make("Main Camera", Vector3.zero);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>().nearClipPlane = 0.5f;
            gameOver = Make("GameOverAnchor", new Vector3(0f, 6f, -8f)).transform;
            camera.AddComponent<CameraController>().cams = new Transform[] { camera.transform, camera.transform, gameOver };
            score = Make("Score", new Vector3(0f, 1f, 10f));
            renderer = score.AddComponent<MeshRenderer>();
            splatter = Make("Splatter", Vector3.zero);
            splatter.SetActive(false);
            PlayerDeathScoreSplatterController flight = score.AddComponent<PlayerDeathScoreSplatterController>();
            flight.duration = 1f;
            flight.renderer = renderer;
            flight.splatterImage = splatter;
        });
        EngineHost.Frame();
        EngineHost.RunSeconds(0.5f);
        // Halfway the arc lifts it above both ends.
        Assert.True(score.transform.position.y > 6f, "at " + score.transform.position);
        Assert.False(splatter.activeSelf);

        EngineHost.RunSeconds(0.4f);
        // 90% of the way to the anchor's point one unit up and near plane + 1.1 radius ahead (0, 7, -6.4),
        // plus what is left of the arc; looking at the anchor.
        Vector3 position = score.transform.position;
        Near(new Vector3(0f, 7.018f, -4.142f), position, 0.02f);
        Near((gameOver.position - position).normalized, score.transform.forward);
        EngineHost.RunSeconds(0.1f);
        Assert.True(score == null);
        Assert.False(renderer.enabled);
        Assert.True(splatter.activeSelf);
    }

    // ------------------------------------------------------------------------ character colours

    [Fact]
    public void CharacterColoursComeFromTheSelectedCharacterAndPlayTimeSpinWaitsForPlay()
    {
        TestApp.Start(CharacterSelectionScene.SceneName);
        Color[] colors = CharacterSelectionScene.Content.Sausage.characterColors;
        Material shared = Placeholders.Material("Shared");
        Renderer Body(string name, bool block, bool sharedMaterial)
        {
            GameObject go = new GameObject(name);
            MeshRenderer renderer = go.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = shared;
            UseCharacterColorRenderer use = go.AddComponent<UseCharacterColorRenderer>();
            use.characterColorId = 1;
            use.useMaterialPropertyBlock = block;
            use.useSharedMaterial = sharedMaterial;
            return renderer;
        }
        T Ui<T, TUse>(int colorId) where T : Component where TUse : MonoBehaviour
        {
            GameObject go = new GameObject(typeof(TUse).Name);
            T graphic = go.AddComponent<T>();
            go.AddComponent<TUse>().GetType().GetField("characterColorId").SetValue(go.GetComponent<TUse>(), colorId);
            return graphic;
        }
        Renderer blocked = Body("Blocked", true, false);
        Renderer own = Body("Own", false, false);
        Image image = Ui<Image, UseCharacterColorsImage>(1);
        Image materialImage = Ui<Image, UseCharacterColorsImage>(0);
        materialImage.material = Placeholders.Material("ImageMaterial");
        materialImage.GetComponent<UseCharacterColorsImage>().useImageMaterial = true;
        Outline outline = Ui<Outline, UseCharacterColorsOutline>(1);
        Shadow shadow = Ui<Shadow, UseCharacterColorsShadow>(0);
        Text text = Ui<Text, UseCharacterColorsText>(1);
        Spin realTime = new GameObject("RealTime").AddComponent<Spin>();
        Spin playTime = new GameObject("PlayTime").AddComponent<Spin>();
        playTime.playTime = true;
        EngineHost.Frame();

        MaterialPropertyBlock block = new MaterialPropertyBlock();
        blocked.GetPropertyBlock(block);
        Assert.Equal(colors[1], block.GetColor("_Color"));
        Assert.Equal(colors[1], own.material.GetColor("_Color"));
        Assert.Equal(Color.white, shared.GetColor("_Color"));
        Body("Shared", false, true);
        EngineHost.Frame();
        Assert.Equal(colors[1], shared.GetColor("_Color"));
        Assert.Equal(colors[1], image.color);
        Assert.Equal(colors[0], materialImage.material.GetColor("_Color"));
        Assert.Equal(Color.white, materialImage.color);
        Assert.Equal(colors[1], outline.effectColor);
        Assert.Equal(colors[0], shadow.effectColor);
        Assert.Equal(colors[1], text.color);

        float turned = realTime.transform.rotation.eulerAngles.z;
        EngineHost.RunSeconds(0.5f);
        Assert.Equal(turned + 90f, realTime.transform.rotation.eulerAngles.z, 1);
        Assert.Equal(0f, playTime.transform.rotation.eulerAngles.z, 3);
    }

    // ------------------------------------------------------------------------ FPS and pointer

    [Fact]
    public void FpsReadoutsShowTheSmoothedFrameTime()
    {
        Text text = null;
        Scene(() =>
        {
            text = new GameObject("Fps").AddComponent<Text>();
            text.gameObject.AddComponent<FPSDisplayUIText>();
            new GameObject("FpsGui").AddComponent<FPSDisplay>();
        });
        for (int i = 0; i < 120; i++)
        {
            EngineHost.Frame(1f / 30f);
        }
        Assert.Equal("33.3 ms (30 fps)", text.text);
        Assert.Equal(new[] { "33.3 ms (30 fps)" }, EngineHost.DrawGUI());
        EngineHost.Frame(0.1f);
        Assert.Equal("40.0 ms (25 fps)", text.text);
    }

    [Fact]
    public void PointerDownButtonInvokesOnPress()
    {
        OnPointerDownButtonHandler handler = null;
        Scene(() => handler = new GameObject("Jump").AddComponent<OnPointerDownButtonHandler>());
        int pressed = 0;
        handler.OnPress.AddListener(() => pressed++);
        EngineHost.Frame();

        Assert.Equal(1, EngineHost.PointerDown(handler.gameObject));
        Assert.Equal(1, pressed);
    }
}
