// The example host: registers the scenes, loads MainMenu (or the scene named as the first argument),
// presses Play as the main menu's Play button would, drags between lanes as a finger would, runs
// frames until the restart or win menu shows (or 120 s of game time), printing each second the
// texts the active UI Text components show, then quits as the app would (the game saves its progress).
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float FrameTime = 1f / 60f;
    const float MaxGameTime = 120f;

    /// <summary>
    /// How far ahead of the player the finger's owner looks for obstacles and coins, in metres.
    /// </summary>
    const float LookAhead = 16f;

    public static int Main(string[] args)
    {
        Random.InitState(20240613);

        Scenes.Register();
        string scene = args.Length > 0 ? args[0] : MainMenuScene.SceneName;
        EngineHost.LoadScene(scene);

        // The first frames: every Start, the menus settle.
        RunFor(0.5f);
        PrintTexts();

        if (scene != MainMenuScene.SceneName)
        {
            // Another scene: just watch it for a few seconds.
            for (int second = 0; second < 5; second++)
            {
                RunFor(1f);
                PrintTexts();
            }
            return Finish("watched");
        }

        // Press Play.
        System.Console.WriteLine("--- Play");
        MainMenuScene.PlayButton.onClick.Invoke();

        float playStart = Time.time;
        float nextPrint = playStart + 1f;
        float lastDrag = playStart;
        Queue<Touch[]> finger = new Queue<Touch[]>();
        string result = "time up";
        while (Time.time - playStart < MaxGameTime)
        {
            if (finger.Count == 0)
            {
                int lanes = ChooseDrag(Time.time - lastDrag > 1f);
                if (lanes != 0)
                {
                    PlanDrag(finger, lanes);
                    lastDrag = Time.time;
                }
            }
            if (finger.Count > 0)
            {
                Touch[] touches = finger.Dequeue();
                if (touches != null)
                {
                    EngineHost.SetTouches(touches);
                }
            }

            EngineHost.Frame(FrameTime);

            if (Time.time >= nextPrint)
            {
                nextPrint += 1f;
                PrintTexts();
            }
            if (IsShown(MainMenuScene.GameOver))
            {
                result = "restart menu";
                break;
            }
            if (IsShown(MainMenuScene.Win))
            {
                result = "win menu";
                break;
            }
        }

        // Let the menu's texts settle, then show them.
        RunFor(0.5f);
        PrintTexts();
        return Finish(result);
    }

    static int Finish(string result)
    {
        GameControllerSingletone gc = GameControllerSingletone.Instance;
        System.Console.WriteLine("--- " + result);
        if (gc != null)
        {
            System.Console.WriteLine("score " + gc.GetCurrentScore() + ", best " + gc.BestScore
                + ", coins gained " + gc.CoinsGained + ", total coins " + gc.TotalCoins);
        }
        // The app quits: the game saves its progress and PlayerPrefs are written.
        EngineHost.Quit();
        System.Console.WriteLine("exceptions: " + EngineHost.ExceptionCount);
        return 0;
    }

    static bool IsShown(Component menu)
    {
        return menu != null && menu.gameObject.activeInHierarchy;
    }

    static void RunFor(float seconds)
    {
        int frames = Mathf.CeilToInt(seconds / FrameTime - 0.001f);
        for (int i = 0; i < frames; i++)
        {
            EngineHost.Frame(FrameTime);
        }
    }

    /// <summary>
    /// What a player looking down the lanes would do: leave a lane with an obstacle coming for the
    /// nearest free one, or (when `wander`) step to a neighbouring free lane with more coins ahead.
    /// Returns the lanes to drag (negative: left), 0 to stay.
    /// </summary>
    static int ChooseDrag(bool wander)
    {
        Characters.Controllers.PlayerController player = MainMenuScene.PlayerController;
        if (player == null || !player.isActiveAndEnabled || !player.Active)
        {
            return 0;
        }
        Vector3 p = player.transform.position;
        int current = NearestLane(p.x);
        int count = MainMenuScene.LaneX.Length;

        if (Blocked(current, p.z, LookAhead))
        {
            for (int distance = 1; distance < count; distance++)
            {
                foreach (int lane in new int[] { current - distance, current + distance })
                {
                    if (lane >= 0 && lane < count && PathFree(current, lane, p.z) && !Blocked(lane, p.z, LookAhead))
                    {
                        return lane - current;
                    }
                }
            }
            return 0;
        }

        if (wander)
        {
            int best = current;
            int bestCoins = CoinsAhead(current, p.z);
            foreach (int lane in new int[] { current - 1, current + 1 })
            {
                if (lane >= 0 && lane < count && !Blocked(lane, p.z, LookAhead))
                {
                    int coins = CoinsAhead(lane, p.z);
                    if (coins > bestCoins)
                    {
                        best = lane;
                        bestCoins = coins;
                    }
                }
            }
            return best - current;
        }
        return 0;
    }

    static int NearestLane(float x)
    {
        int nearest = 0;
        for (int i = 1; i < MainMenuScene.LaneX.Length; i++)
        {
            if (Mathf.Abs(MainMenuScene.LaneX[i] - x) < Mathf.Abs(MainMenuScene.LaneX[nearest] - x))
            {
                nearest = i;
            }
        }
        return nearest;
    }

    static bool Blocked(int lane, float z, float distance)
    {
        Vector3 center = new Vector3(MainMenuScene.LaneX[lane], 1f, z + 0.5f * distance);
        Vector3 half = new Vector3(1.4f, 0.9f, 0.5f * distance);
        return Physics.OverlapBox(center, half, Quaternion.identity, 1 << Placeholders.ObstacleLayer).Length > 0;
    }

    /// <summary>
    /// The lanes crossed on the way (not the target) are free just ahead.
    /// </summary>
    static bool PathFree(int from, int to, float z)
    {
        int step = to > from ? 1 : -1;
        for (int lane = from + step; lane != to; lane += step)
        {
            if (Blocked(lane, z, 5f))
            {
                return false;
            }
        }
        return true;
    }

    static int CoinsAhead(int lane, float z)
    {
        Vector3 center = new Vector3(MainMenuScene.LaneX[lane], 1f, z + 0.5f * LookAhead);
        Vector3 half = new Vector3(0.6f, 0.6f, 0.5f * LookAhead);
        int coins = 0;
        foreach (Collider collider in Physics.OverlapBox(center, half, Quaternion.identity, ~0))
        {
            if (collider.GetComponent<Pickup>() != null)
            {
                coins++;
            }
        }
        return coins;
    }

    /// <summary>
    /// A finger drag across the lower screen by `lanes` lanes, one entry per frame (null: no change):
    /// down, move over a few frames, hold, lift. The player follows the drag, then glides to the
    /// nearest lane.
    /// </summary>
    static void PlanDrag(Queue<Touch[]> finger, int lanes)
    {
        // The player moves 2 * playFieldWidth per screen width dragged; lanes are 3 apart.
        float laneWidth = MainMenuScene.LaneX[1] - MainMenuScene.LaneX[0];
        float dx = lanes * laneWidth / (2f * MainMenuScene.PlayerController.playFieldWidth) * Screen.width;
        Vector2 start = new Vector2(Screen.width * 0.5f, Screen.height * 0.25f);

        finger.Enqueue(new Touch[] { MakeTouch(start, Vector2.zero, TouchPhase.Began) });
        const int moveFrames = 6;
        Vector2 position = start;
        for (int i = 1; i <= moveFrames; i++)
        {
            Vector2 next = new Vector2(start.x + dx * i / moveFrames, start.y);
            Vector2 delta = new Vector2(next.x - position.x, 0f);
            finger.Enqueue(new Touch[] { MakeTouch(next, delta, TouchPhase.Moved) });
            position = next;
        }
        // Held still (the touch stays, as Stationary), then lifted.
        for (int i = 0; i < 10; i++)
        {
            finger.Enqueue(null);
        }
        finger.Enqueue(new Touch[] { MakeTouch(position, Vector2.zero, TouchPhase.Ended) });
    }

    static Touch MakeTouch(Vector2 position, Vector2 delta, TouchPhase phase)
    {
        Touch touch = new Touch();
        touch.fingerId = 0;
        touch.position = position;
        touch.deltaPosition = delta;
        touch.phase = phase;
        return touch;
    }

    /// <summary>
    /// One line: the game time and the texts of the active Text components, as "name: text".
    /// </summary>
    static void PrintTexts()
    {
        StringBuilder line = new StringBuilder();
        line.Append("[").Append(Time.time.ToString("0.0").PadLeft(5)).Append("s]");
        List<Text> texts = Placeholders.Texts;
        for (int i = 0; i < texts.Count; i++)
        {
            Text text = texts[i];
            if (text == null || !text.isActiveAndEnabled || string.IsNullOrEmpty(text.text))
            {
                continue;
            }
            string label = text.gameObject.name == "Caption" && text.transform.parent != null
                ? text.transform.parent.name
                : text.gameObject.name;
            line.Append(" | ").Append(label).Append(": ").Append(text.text.Replace("\n", " "));
        }
        System.Console.WriteLine(line.ToString());
    }
}
