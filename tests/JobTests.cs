// A test a job of the game, through the scene as the example builds it, then the rules they rest on.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test begins with Scene.Clear and an empty temp
    /// prefs file. Because Scene is static, parallel test runs are turned off.
    /// </summary>
    Example game = new Example(Path.GetTempFileName());

    Transform[] Sections => game.Level.Cast<Transform>().ToArray();
    Rigidbody2D Body => game.Player.GetComponent<Rigidbody2D>();
    string Trigger => game.Player.GetComponent<Animator>().lastTrigger;
    float Offset => game.Background.GetTextureOffset("_MainTex").x;

    void Do(params string[] commands) => commands.ToList().ForEach(c => game.Run(c));

    /// <summary>
    /// Measures one frame's travel of the oldest section: at 5 units a second it moves 0.1, and 0.1
    /// / 0.02 = 5.
    /// </summary>
    float Speed()
    {
        float x = Sections[0].position.x;
        game.Run("wait 0.02");
        return (x - Sections[0].position.x) / 0.02f;
    }

    [Fact]
    public void MenuShowsAtLaunchWithTheHighscore()
    {
        Assert.True(game.Canvas.activeSelf);
        Assert.Equal("Highscore: 0", game.Highscore.text);
    }

    [Fact]
    public void PlayStartsAFreshRun()
    {
        // The first run leaves a spawned section, a pushed player and two seconds of scrolling, so
        // the second play must undo each of these.
        Do("play", "trigger", "push 1", "wait 2", "play");
        Assert.False(game.Canvas.activeSelf);
        Assert.Equal(game.SpawnPoint.position, Sections.Single().position);
        Assert.Equal(0, game.Player.transform.position.x);
        Assert.Equal("StartGame", Trigger);
        Assert.Equal(0, Offset);
    }

    [Fact]
    public void RunningSlidesSectionsAndCountsPoints()
    {
        Do("play", "wait 1");
        // The section spawned at x 20 moves 5 units in one second at InitialSpeed, and 10 points a
        // second give 10.
        Assert.Equal(15, Sections[0].position.x, 3);
        Assert.Equal("10", game.Ingame.text);
    }

    [Fact]
    public void SpeedAndPointRateGrowEachMinuteUpToMaxSpeedGains()
    {
        // Play discards the first run's 30 seconds. Then 60 s at 10 points and 1 s at 15 give 615,
        // with speed 5 + 1 = 6. After 241 s, three gains cap the speed at 8, and play returns it
        // to 5.
        Do("play", "wait 30", "play", "wait 61");
        Assert.Equal("615", game.Ingame.text);
        Assert.Equal(6, Speed(), 1);
        game.Run("wait 180");
        Assert.Equal(8, Speed(), 1);
        game.Run("play");
        Assert.Equal(5, Speed(), 1);
    }

    [Fact]
    public void TriggerSpawnsCompatibleSectionsWithPowerUpsAndDestroyerRemovesOne()
    {
        // Play leaves one section and each trigger adds one, so 100 exist before the destroyer
        // removes the oldest.
        Do(Enumerable.Repeat("trigger", 99).Prepend("play").ToArray());
        LevelPrefab[] spawned = Sections.Select(s => s.GetComponent<LevelPrefab>()).ToArray();
        for (int i = 1; i < spawned.Length; i++) Assert.True(spawned[i].IsCompatible(spawned[i - 1].ID));
        foreach (LevelPrefab section in spawned)
        {
            Vector3[] points = section.transform.Cast<Transform>().Select(p => p.localPosition).ToArray();
            Assert.Equal(points.Length, points.Distinct().Count());
            Assert.All(points, p => Assert.Contains(p, section.PowerUpSpawnPoints));
        }
        // With at most two power-ups per section, 100 randomly filled sections are expected to
        // show the counts 0, 1 and 2.
        Assert.Equal(new[] { 0, 1, 2 }, Sections.Select(s => s.childCount).Distinct().Order());
        game.Run("destroyer");
        // The destroyed section compares equal to null through UnityEngine.Object's == operator.
        Assert.True(spawned[0] == null);
        Assert.Equal(99, Sections.Length);
    }

    [Fact]
    public void JumpsOnlyAfterLandingAndNeverInTheMenu()
    {
        Do("play", "space");
        Assert.Equal(0, Body.velocity.y);
        Do("land", "click");
        Assert.Equal(8, Body.velocity.y);
        Assert.Equal("Jump", Trigger);
        Body.velocity = default;
        Do("space");
        Assert.Equal(0, Body.velocity.y);
        Do("land", "escape", "space");
        Assert.Equal(0, Body.velocity.y);
    }

    [Fact]
    public void PowerUpAddsOneSecondOfPoints()
    {
        Do("play", "wait 1");
        while (Sections.Sum(s => s.childCount) == 0) game.Run("trigger");
        int left = Sections.Sum(s => s.childCount);
        game.Run("powerup");
        // One second at 10 points, plus one more second's worth from the power-up, gives 20.
        Assert.Equal("20", game.Ingame.text);
        Assert.Equal(left - 1, Sections.Sum(s => s.childCount));
    }

    [Fact]
    public void LaggingUpTo4Point4RecoversAndFurtherEndsTheRun()
    {
        // A lag of 4.3 units still recovers: horizontal speed becomes RecoverSpeed 1 while the
        // vertical 3 is kept. Another 0.2 makes 4.5 and ends the run.
        Do("play", "push 4.3");
        Body.velocity = new Vector2(0, 3);
        game.Run("wait 0.02");
        Assert.False(game.Canvas.activeSelf);
        Assert.Equal(new Vector2(1, 3), Body.velocity);
        game.Run("push 0.2");
        game.Run("wait 0.02");
        Assert.True(game.Canvas.activeSelf);
        Assert.Equal("StopGame", Trigger);
    }

    [Fact]
    public void EndOfRunShowsTheScoreAndSavesOnlyABetterOne()
    {
        // Stopping when no run has begun leaves the final score blank.
        game.Controller.StopRun();
        Assert.Equal("", game.Menu.text);
        Do("play", "wait 1", "escape");
        Assert.True(game.Canvas.activeSelf);
        Assert.Equal("Punkte: 10", game.Menu.text);
        Assert.Equal("StopGame", Trigger);
        Assert.Equal("Highscore: 10", game.Highscore.text);

        // A new example on the same file reads the saved 10. Half a second then scores 5, which is
        // not saved; the key is spelled Heighscore.
        game = new Example(PlayerPrefs.path);
        Assert.Equal("Highscore: 10", game.Highscore.text);
        Do("play", "wait 0.5", "escape");
        Assert.Equal("Highscore: 10", game.Highscore.text);
        Assert.Equal(10, PlayerPrefs.GetInt("Heighscore", 0));
    }

    [Fact]
    public void BackgroundScrollsOnlyDuringARun()
    {
        Do("play", "wait 2");
        Assert.Equal(0.1, Offset, 3);
        game.Run("escape");
        float held = Offset;
        game.Run("wait 1");
        Assert.Equal(held, Offset);
    }

    [Fact]
    public void CongratsShowsOnlyOn16March()
    {
        // The expected value depends on the day the test runs.
        Assert.Equal(DateTime.Today.Month == 3 && DateTime.Today.Day == 16, game.Birthday.activeSelf);
    }

    [Fact]
    public void QuitEndsTheExample()
    {
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader("play\nquit\nwait 1\n"));
        Example.Main(new[] { PlayerPrefs.path });
        // The initial status, play and quit give three lines; wait 1 is never read.
        Assert.Equal(3, output.ToString().Trim().Split('\n').Length);
    }

    [Fact]
    public void OneControllerServesTheScene()
    {
        Assert.Same(game.Controller, LevelController.Instance);
        // The scene is running, so AddComponent wakes the second controller at once and the check
        // sees the result right away.
        Assert.True(new GameObject("Second").AddComponent<LevelController>() == null);
        UnityEngine.Object.Destroy(game.Controller.gameObject);
        Assert.True(LevelController.Instance != null);
    }
}
