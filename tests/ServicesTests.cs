/*
 * Runs the MainMenu scene on EngineHost and checks each service against the in-memory records of
 * PlayGamesStandIn, FacebookStandIn and AppsFlyerStandIn, while web requests go to a LocalServer
 * on loopback. Launch resets the engine, seeds prefs and cloud saves, then loads the scene, so the
 * seeded data is already there when the scene starts. The URLs on MainMenuScene are static, so
 * tests point them at their own server and Dispose puts them back. WaitFor pumps frames against a
 * real-time clock because HTTP answers arrive on other threads while the engine only moves when
 * frames run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Unity;
using UnityEngine;
using Xunit;

/// <summary>
/// The services as the MainMenu scene wires them: saved progress and its reset, cloud save, the sign-in
/// message, leaderboard and achievements, the Facebook share, the REST record and analytics. Web requests
/// go to a server on 127.0.0.1 started by the test.
/// </summary>
public class ServicesTests : IDisposable
{
    /// <summary>
    /// Read once when the type is initialized, before any test changes them; xUnit calls Dispose
    /// after each test, so the next test always starts with these values.
    /// </summary>
    static readonly string DefaultRestServerURL = MainMenuScene.RestServerURL;
    static readonly string DefaultImageUploadURL = MainMenuScene.ImageUploadURL;

    public void Dispose()
    {
        MainMenuScene.RestServerURL = DefaultRestServerURL;
        MainMenuScene.ImageUploadURL = DefaultImageUploadURL;
    }

    // ------------------------------------------------------------------------ helpers

    /// <summary>
    /// A fresh launch of MainMenu with the stand-ins and prefs set by setup before the scene loads.
    /// </summary>
    static void Launch(Action setup)
    {
        // The order matters. Reset wipes what TestApp.Start left, setup then writes prefs and
        // saves, and only after that are the scenes registered and MainMenu loaded. Half a second
        // lets start-up, including sign-in and the cloud merge, finish before the test asserts.
        TestApp.Start();
        EngineHost.Reset();
        setup();
        Scenes.Register();
        EngineHost.LoadScene(MainMenuScene.SceneName);
        EngineHost.RunSeconds(0.5f);
    }

    static PlayerProgress Progress(int coins, int best, double playTime, params string[] characters)
    {
        // The four fields are overwritten on a copy of the default, and the characters array is
        // replaced wholesale, so callers must list every character, "Sausage" included.
        PlayerProgress progress = PlayerProgress.DefaultProgress;
        progress.coins = coins;
        progress.bestScore = best;
        progress.totalPlayTime = playTime;
        progress.characters = characters;
        return progress;
    }

    static void SaveToCloud(PlayerProgress progress)
    {
        // Stored under playerProgressTag, the key the game uses, so the game finds this save when
        // it reads the cloud.
        PlayGamesStandIn.Saves[PlayerProgress.playerProgressTag] = new PlayGamesStandIn.SavedFile { data = progress.ToBytes() };
    }

    static string CloudText()
    {
        PlayGamesStandIn.SavedFile file;
        // Gives null when no file exists under the tag, so a before-and-after comparison still
        // works when nothing was ever saved.
        return PlayGamesStandIn.Saves.TryGetValue(PlayerProgress.playerProgressTag, out file) ? Encoding.Default.GetString(file.data) : null;
    }

    static string Shown(string textName)
    {
        // If no Text has that name, Find returns null and reading text throws, which fails the
        // test.
        return MainMenuScene.Texts.Find(t => t != null && t.gameObject.name == textName).text;
    }

    static void Press(string button)
    {
        // Listeners are invoked directly, then one frame runs so that work the click schedules for
        // later frames has started before the test asserts.
        MainMenuScene.Buttons[button].onClick.Invoke();
        EngineHost.Frame();
    }

    static bool Logged(string part)
    {
        return EngineHost.Log.Exists(line => line.Contains(part));
    }

    /// <summary>
    /// Runs frames until the condition holds or the real time runs out (web answers come in real time).
    /// </summary>
    static bool WaitFor(Func<bool> condition, double seconds = 5)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // Each pass runs one frame and sleeps 1 ms so server threads get time. The condition is
        // checked once more after the loop, so a result that lands on the last frame still counts;
        // after 5 s without it, the result is false.
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
        {
            EngineHost.Frame();
            Thread.Sleep(1);
        }
        return condition();
    }

    /// <summary>
    /// The progress controller goes as at the app's end; the UI that reads it is closed first.
    /// </summary>
    static void DestroyProgressController()
    {
        // The UI's parent is deactivated first so nothing reads progress after the controller is
        // gone. The five frames let Destroy and the save it triggers run, and any exception on
        // that path fails the test.
        MainMenuScene.UI.transform.parent.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(MainMenuScene.Progress.gameObject);
        EngineHost.RunFrames(5);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 at a free port: answers every request with answer(request number, path),
    /// records what it got and stops on Dispose or after 60 s.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        public class Request
        {
            public string method;
            public string path;
            public string authorization;
            public byte[] body;
        }

        readonly HttpListener listener = new HttpListener();
        readonly Func<int, string, KeyValuePair<int, string>> answer;
        readonly Timer stopTimer;
        readonly List<Request> requests = new List<Request>();
        public readonly string Url;

        public LocalServer(Func<int, string, KeyValuePair<int, string>> answer)
        {
            this.answer = answer;
            // Port 0 lets the system pick a free port, which is read back and released so
            // HttpListener can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A single shot after 60000 ms with an infinite period, so the server stops even if a
            // test never disposes it.
            stopTimer = new Timer(_ => Dispose(), null, 60000, Timeout.Infinite);
            Task.Run(Serve);
        }

        public Request[] Requests
        {
            // Serve adds requests on another thread, so readers get a copy taken under the same
            // lock.
            get { lock (requests) { return requests.ToArray(); } }
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // Closing the listener makes GetContextAsync throw, and that is the loop's
                    // only exit.
                    return;
                }
                MemoryStream body = new MemoryStream();
                // The whole body is copied out before the request is recorded, so tests can
                // inspect it after the response is closed.
                context.Request.InputStream.CopyTo(body);
                int number;
                lock (requests)
                {
                    requests.Add(new Request
                    {
                        method = context.Request.HttpMethod,
                        path = context.Request.Url.AbsolutePath,
                        authorization = context.Request.Headers["Authorization"],
                        body = body.ToArray()
                    });
                    // Taken inside the lock, so numbers run from 1 in arrival order; the first
                    // request gets 1, which is why the first upload link ends in shot1.png. The
                    // answer function is called outside the lock.
                    number = requests.Count;
                }
                KeyValuePair<int, string> reply = answer(number, context.Request.Url.AbsolutePath);
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Value);
                // The status code has to be set before any body bytes are written to the output
                // stream.
                context.Response.StatusCode = reply.Key;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Dispose can run twice, from the timer and from using, so a second Close that throws
            // ObjectDisposedException is ignored.
            stopTimer.Dispose();
            try
            {
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    static KeyValuePair<int, string> Reply(int status, string body)
    {
        return new KeyValuePair<int, string>(status, body);
    }

    // ------------------------------------------------------------------------ progress

    [Fact]
    public void ProgressLoadsFromPrefsAndIsSavedWithPlayTimeOnDestroy()
    {
        Launch(() => Progress(300, 40, 100, "Sausage", "Tomato").SaveToDisk());

        // The coins and best score shown come from the prefs written in setup.
        Assert.Equal("300", Shown("TotalCoins"));
        Assert.Equal("BEST: 40", Shown("BestScore"));

        // Prefs are wiped before the controller is destroyed, so whatever LoadFromDisk finds
        // afterwards can only come from the save made on destroy. Play time above 100 shows that
        // the session's time was added.
        PlayerPrefs.DeleteAll();
        DestroyProgressController();

        PlayerProgress saved = PlayerProgress.LoadFromDisk();
        Assert.Equal(300, saved.coins);
        Assert.Equal(new[] { "Sausage", "Tomato" }, saved.characters);
        Assert.True(saved.totalPlayTime > 100);
    }

    [Fact]
    public void ResetProgressDeletesPrefsRestoresDefaultAndReloads()
    {
        Launch(() =>
        {
            Progress(300, 40, 100, "Sausage", "Tomato").SaveToDisk();
            // This key is unrelated to progress; its absence afterwards shows that the reset
            // deletes every pref.
            PlayerPrefs.SetInt("disable_ads", 1);
        });
        GameControllerSingletone before = MainMenuScene.GameController;

        Press("Settings");
        Press("ResetProgress");
        EngineHost.RunSeconds(0.5f);

        // Unity's overloaded == reports a destroyed object as null even though the reference
        // itself is not null, so Assert.Null would not see that the old controller was destroyed.
        Assert.True(before == null);
        Assert.NotNull(MainMenuScene.GameController);
        Assert.False(PlayerPrefs.HasKey("disable_ads"));
        Assert.Equal("0", Shown("TotalCoins"));
        Assert.Equal(new[] { "Sausage" }, MainMenuScene.Progress.playerProgress.characters);
    }

    // ------------------------------------------------------------------------ cloud

    [Fact]
    public void CloudProgressIsMergedOnceSignedInAndWrittenBackOnDestroy()
    {
        // Local worth 150 + 2 * 100; the cloud's 100 + 3 * 100 is richer, so its coins win.
        Launch(() =>
        {
            Progress(150, 20, 10, "Sausage", "Tomato").SaveToDisk();
            PlayerProgress richer = Progress(100, 500, 1000, "Sausage", "Watermelon", "Pineapple");
            richer.SetLastOpenedStage(0, 2);
            richer.SetStageCompleted("Fruit Stand");
            SaveToCloud(richer);
        });

        // The merge takes coins, best score and stage data from the cloud. Characters become a
        // union that keeps the local order, adds the cloud's new ones after it and lists "Sausage"
        // once.
        Assert.Equal("100", Shown("TotalCoins"));
        Assert.Equal(2, MainMenuScene.Progress.playerProgress.GetLastOpenedStage(0));
        Assert.True(MainMenuScene.Progress.playerProgress.IsStageCompleted("Fruit Stand"));
        Assert.Equal("BEST: 500", Shown("BestScore"));
        Assert.Equal(new[] { "Sausage", "Tomato", "Watermelon", "Pineapple" }, MainMenuScene.Progress.playerProgress.characters);

        DestroyProgressController();

        // After destroy, the cloud holds the merged progress, and play time above 1000 shows that
        // the cloud's time plus the session was written back.
        PlayerProgress cloud = PlayerProgress.FromString(CloudText());
        Assert.Equal(100, cloud.coins);
        Assert.Equal(500, cloud.bestScore);
        Assert.Equal(4, cloud.characters.Length);
        Assert.True(cloud.totalPlayTime > 1000);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FailedCloudOpenOrReadKeepsLocalProgressAndWritesNothing(bool openFails)
    {
        // The cloud text is captured in setup, before the failure flag is set. Either failure
        // still leaves sign-in working, but the local values stay, and destroy must leave that
        // text unchanged.
        string cloudBefore = null;
        Launch(() =>
        {
            Progress(150, 20, 10, "Sausage").SaveToDisk();
            SaveToCloud(Progress(100, 500, 1000, "Sausage", "Watermelon", "Pineapple"));
            cloudBefore = CloudText();
            PlayGamesStandIn.OpenFails = openFails;
            PlayGamesStandIn.ReadFails = !openFails;
        });

        Assert.True(MainMenuScene.PlayServices.IsAuthenticated());
        Assert.Equal("150", Shown("TotalCoins"));
        Assert.Equal("BEST: 20", Shown("BestScore"));
        Assert.Equal(new[] { "Sausage" }, MainMenuScene.Progress.playerProgress.characters);

        DestroyProgressController();

        Assert.Equal(cloudBefore, CloudText());
    }

    // ------------------------------------------------------------------------ sign-in, leaderboard, achievements

    [Fact]
    public void SignInShowsTheSignedInMessageForASecond()
    {
        TestApp.Start();
        // Only TestApp.Start is used here: sign-in succeeds and the message appears with mainLook.
        // The assertions place the hide between 0.45 s and 0.6 s of further run time.
        SwitchingVisualsButton message = MainMenuScene.Progress.playServicesAuthMessage;

        Assert.True(message.gameObject.activeSelf);
        Assert.Same(message.mainLook, message.visuals.sprite);

        EngineHost.RunSeconds(0.45f);
        Assert.True(message.gameObject.activeSelf);
        EngineHost.RunSeconds(0.15f);
        Assert.False(message.gameObject.activeSelf);
    }

    [Fact]
    public void FailedSignInShowsTheFailedMessageAndRefusesScores()
    {
        // A failed sign-in shows alterLook, which is hidden within a second. Reporting a score is
        // then refused: nothing reaches the Scores list, and the refusal is logged.
        Launch(() => PlayGamesStandIn.SignInFails = true);
        SwitchingVisualsButton message = MainMenuScene.Progress.playServicesAuthMessage;

        Assert.True(message.gameObject.activeSelf);
        Assert.Same(message.alterLook, message.visuals.sprite);
        EngineHost.RunSeconds(1f);
        Assert.False(message.gameObject.activeSelf);

        MainMenuScene.PlayServices.ReportHighScore(1234);
        EngineHost.Frame();

        Assert.Empty(PlayGamesStandIn.Scores);
        Assert.True(Logged("Can't report high score!"));
    }

    [Fact]
    public void SignedInScoresAndAchievementsReachThePlatform()
    {
        TestApp.Start();

        // The score is recorded once and logged. The known achievement gets its 3 steps, while the
        // unknown id is only logged. The leaderboard shown is the one the score went to, and
        // achievements are shown once.
        MainMenuScene.PlayServices.ReportHighScore(1234);
        MainMenuScene.PlayServices.IncrementAchievement("ACHIEVEMENT_RUNNER", 3);
        MainMenuScene.PlayServices.IncrementAchievement("NO_SUCH_ACHIEVEMENT", 1);
        Press("Leaderboard");
        Press("Achievements");

        Assert.Single(PlayGamesStandIn.Scores);
        Assert.Equal(1234, PlayGamesStandIn.Scores[0].score);
        Assert.True(Logged("High score successfully saved"));
        Assert.Equal(new Dictionary<string, int> { { "ACHIEVEMENT_RUNNER", 3 } }, PlayGamesStandIn.AchievementSteps);
        Assert.True(Logged("Can't find achievement data for an achievement with id 'NO_SUCH_ACHIEVEMENT'"));
        Assert.Equal(new[] { PlayGamesStandIn.Scores[0].leaderboardId }, PlayGamesStandIn.LeaderboardsShown);
        Assert.Equal(1, PlayGamesStandIn.AchievementsShown);
    }

    // ------------------------------------------------------------------------ Facebook share

    static LocalServer ImageHost(int status)
    {
        // server is declared first so the lambda can capture it and read Url once it exists.
        // Non-200 statuses get an XML error body. For 200, the link embeds the request number n,
        // so the first upload yields i/shot1.png.
        LocalServer server = null;
        server = new LocalServer((n, path) => status != 200 ? Reply(status, "<data><error>bad</error></data>")
            : Reply(200, "<data><link>" + server.Url + "i/shot" + n + ".png</link></data>"));
        MainMenuScene.ImageUploadURL = server.Url + "3/image.xml";
        return server;
    }

    static void LogInToFacebook()
    {
        Press("Settings");
        Press("Facebook");
        // Three frames give the login time to complete before the check.
        EngineHost.RunFrames(3);
        Assert.True(FB.IsLoggedIn);
    }

    [Fact]
    public void ShareWhenLoggedInUploadsTheScreenshotAndSharesItsLink()
    {
        using (LocalServer server = ImageHost(200))
        {
            TestApp.Start();
            LogInToFacebook();

            Press("Share");

            Assert.True(WaitFor(() => FacebookStandIn.Shares.Count == 1));
            LocalServer.Request upload = server.Requests[0];
            Assert.Equal("POST", upload.method);
            Assert.Equal("/3/image.xml", upload.path);
            Assert.Equal("Client-ID 000000000000000", upload.authorization);
            string body = Encoding.Latin1.GetString(upload.body);
            Assert.Contains("name=\"image\"; filename=\"screenshot.png\"", body);
            Assert.Contains("\u0089PNG", body);
            Assert.Equal(new Uri(server.Url + "i/shot1.png"), FacebookStandIn.Shares[0].photoURL);
            Assert.Contains("play.google.com", FacebookStandIn.Shares[0].contentURL.ToString());
        }
    }

    [Fact]
    public void ShareWhenLoggedOutLogsInFirstAndSharesAfter()
    {
        using (LocalServer server = ImageHost(200))
        {
            TestApp.Start();

            // Invoked without running a frame: the login has been attempted but is not done yet.
            // Once it completes, the share goes ahead with exactly one upload.
            MainMenuScene.Buttons["Share"].onClick.Invoke();
            Assert.Equal(1, FacebookStandIn.LoginAttempts);
            Assert.False(FB.IsLoggedIn);

            Assert.True(WaitFor(() => FacebookStandIn.Shares.Count == 1));
            Assert.True(FB.IsLoggedIn);
            Assert.Single(server.Requests);
        }
    }

    [Fact]
    public void UploadErrorIsLoggedAndNothingIsShared()
    {
        using (LocalServer server = ImageHost(500))
        {
            TestApp.Start();
            LogInToFacebook();

            Press("Share");

            // The error reaches the log. The extra frames give a late share the chance to appear,
            // and the single request shows that the upload was not retried.
            Assert.True(WaitFor(() => Logged(" 500 Internal Server Error")));
            EngineHost.RunFrames(5);
            Assert.Single(server.Requests);
            Assert.Empty(FacebookStandIn.Shares);
        }
    }

    // ------------------------------------------------------------------------ REST record

    [Fact]
    public void LastRecordShowsTheAnswerAndKeepsItAfterAFailedRequest()
    {
        // Request 1 gets "RECORD 4321" and every later one gets 500. The scene fetches
        // /getLastRecord on start, and a second call fails, yet the text keeps the earlier answer.
        using (LocalServer server = new LocalServer((n, path) => n == 1 ? Reply(200, "RECORD 4321") : Reply(500, "down")))
        {
            MainMenuScene.RestServerURL = server.Url;
            TestApp.Start();

            Assert.True(WaitFor(() => MainMenuScene.LastRecord.text == "RECORD 4321"));
            Assert.Equal("/getLastRecord", server.Requests[0].path);

            MainMenuScene.LastRecord.GetComponent<RESTRequestController>().callRESTFunction("getLastRecord");

            Assert.True(WaitFor(() => Logged(" 500 Internal Server Error")));
            EngineHost.Frame();
            Assert.Equal(2, server.Requests.Length);
            Assert.Equal("RECORD 4321", MainMenuScene.LastRecord.text);
        }
    }

    // ------------------------------------------------------------------------ analytics

    static string LastEvent()
    {
        // The format is the event name followed by its parameters in braces, as the assertions
        // below compare.
        return AppsFlyerStandIn.Events[AppsFlyerStandIn.Events.Count - 1].ToString();
    }

    [Fact]
    public void AppsFlyerRecordsSessionDurationOnPauseAndQuit()
    {
        TestApp.Start();

        // 2.7 s of play before the pause is reported as af_quantity 3. Resuming adds no event, and
        // the quit reports 2 for the 2 s since the resume, so the timing starts again after a
        // pause.
        EngineHost.RunSeconds(2.7f);
        EngineHost.Pause(true);
        Assert.Equal("af_PlaySessionDuration {af_quantity=3}", LastEvent());

        int events = AppsFlyerStandIn.Events.Count;
        EngineHost.Pause(false);
        Assert.Equal(events, AppsFlyerStandIn.Events.Count);

        EngineHost.RunSeconds(2f);
        EngineHost.Quit();
        Assert.Equal("af_PlaySessionDuration {af_quantity=2}", LastEvent());
    }

    static void WinTheLevel()
    {
        Press("Play");
        // One second of run time after Play puts the level into play before the win is triggered.
        EngineHost.RunSeconds(1f);
        // What the star does when the player touches it.
        MainMenuScene.PlayerController.WinTheGame();
        EngineHost.Frame();
    }

    [Fact]
    public void StoreOpenAndCompletedTutorialAndLevelAreRecorded()
    {
        // The coins button on CharacterSelection records af_StoreOpen. On a fresh start, winning
        // the first level records the tutorial completion. With WorldId 1 and GameLoopId 0 set in
        // prefs and the scene reloaded, the win records a level event named after that world and
        // level.
        TestApp.Start("CharacterSelection");
        CharacterSelectionScene.Buttons["CoinsAmount"].onClick.Invoke();
        Assert.Equal("af_StoreOpen {}", LastEvent());

        TestApp.Start();
        WinTheLevel();
        Assert.Equal("af_tutorial_completion {}", LastEvent());

        PlayerPrefs.SetInt("WorldId", 1);
        PlayerPrefs.SetInt("GameLoopId", 0);
        EngineHost.LoadScene(MainMenuScene.SceneName);
        EngineHost.RunSeconds(0.5f);
        WinTheLevel();
        Assert.Equal("af_LevelCompleted_Cold Aisle_Milk Run {}", LastEvent());
    }
}
