// The example host: registers the scenes, loads MainMenu (or the scene named as the first argument),
// presses Play as the main menu's Play button would, drags between lanes as a finger would, runs
// frames until the restart or win menu shows (or 120 s of game time), printing each second the
// texts the active UI Text components show.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const float FrameTime = 1f / 60f;
    const float MaxGameTime = 120f;

    /// <summary>
    /// The finger's plan: at these seconds after Play, drag this many lanes (negative: left).
    /// </summary>
    static readonly float[] DragTimes = { 1.5f, 3.5f, 6f, 8.5f, 11f, 14f };
    static readonly int[] DragLanes = { 1, -2, 1, -1, 2, -1 };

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
        int nextDrag = 0;
        Queue<Touch[]> finger = new Queue<Touch[]>();
        string result = "time up";
        while (Time.time - playStart < MaxGameTime)
        {
            if (finger.Count == 0 && nextDrag < DragTimes.Length && Time.time - playStart >= DragTimes[nextDrag])
            {
                PlanDrag(finger, DragLanes[nextDrag]);
                nextDrag++;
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
