// Test helpers: each test gets a fresh home folder (so PlayerPrefs start empty), a reset engine with the
// player's scenes, and the output that the console would print. ServerFixture runs the server stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play
{
    private static bool registered;
    protected readonly StringWriter Output = new StringWriter();

    protected Play()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
        Engine.Out = Output;
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
        Relaunch();
        UnityEngine.Random.InitState(7);
        if (!registered)
            Player.Scenes.Register();
        registered = true;
    }

    protected const string NextYear = "Canvas/MainManager/NextYearContainer/NextYearButton";
    protected const string OK = "Canvas/AlertDialog(Clone)/ButtonOK";
    protected const string Confirm = "Canvas/ConfirmDialog(Clone)/ButtonConfirm";

    protected static GameData Data => GameData.Instance;

    protected static void Tab(string button) => Click("Canvas/MainManager/TabButtons/" + button);

    /// <summary>Ends the run (the game saves on quit) and forgets everything but what was saved.</summary>
    protected static void Relaunch()
    {
        Engine.Quit();
        Engine.Reset();
        typeof(Achievements).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        GameData.Instance = null;
        StealManager.SelectMapIndex = 0;
    }

    protected static string Look(string path = null) => Engine.Look(path);

    protected static void Click(string path) => Engine.Click(path);

    protected static void Wait(float seconds) => Engine.Wait(seconds);

    /// <summary>A returning player's launch: straight to Main, with the life that the test then shapes.</summary>
    protected static void StartMain(Action<GameData> setUp = null)
    {
        Achievements.Instance.NotFirstPlay = true;
        Game.Create();
        setUp?.Invoke(Data);
        Engine.Start("Main");
    }

    /// <summary>The path of the first object whose line in look contains text.</summary>
    protected static string PathOf(string text) =>
        Look().Split('\n').First(l => l.Contains(text)).Split(' ')[0];

    protected static void ClickText(string text) => Click(PathOf(text));
}

public sealed class ServerFixture : IDisposable
{
    private readonly WebApplication app = GameServer.GameServerHost.Build("http://127.0.0.1:0");

    public ServerFixture() => app.StartAsync().Wait();

    public IWebProxy Proxy => new WebProxy(app.Urls.First());

    public void Dispose() => app.StopAsync().Wait();
}
