using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SelvoVik;
using UnityEngine;
using Xunit;

// One game for the whole run, as a Unity game has one SelvovikManager: the ad service stand-in on a free port,
// the SDK pointed at it through the setting, data folders of its own, and all that is printed kept.
static class Game
{
    internal static readonly AdServer.AdServer server;
    internal static readonly SelvovikManager manager;
    static readonly StringWriter output = new StringWriter();
    static readonly TextWriter console = TextWriter.Synchronized(output);

    static Game()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("SELVOVIK_API_URL", "http://127.0.0.1:" + port);
        Environment.SetEnvironmentVariable("SELVOVIK_CDN_URL", "http://127.0.0.1:" + port);
        var root = Path.Combine(Path.GetTempPath(), "selvovik-tests-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(root, "persistent")).FullName;
        Application.temporaryCachePath = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
        server = new AdServer.AdServer(port);
        server.Start();
        Console.SetOut(console);
        manager = new GameObject("game").AddComponent<SelvovikManager>();
        Host.Run(0);
    }

    internal static int Mark()
    {
        lock (console) return output.GetStringBuilder().Length;
    }

    internal static string Since(int mark)
    {
        lock (console) return output.ToString().Substring(mark);
    }

    internal static void RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++) Host.Run(0.05f);
        Assert.True(done(), "timed out");
    }

    internal static void Tap(float x, float y)
    {
        Host.Tap(x, y);
        Host.Run(0);
    }

    internal static bool AssetsSaved()
    {
        return Constants.ASSETS.Values.All(a => File.Exists(Path.Combine(Application.persistentDataPath, a.filename)));
    }

    internal static void StartSession()
    {
        if (!Session.sessionStarted) manager.StartSession("ios-key", "android-key");
        RunUntil(() => Session.sessionStarted && AssetsSaved());
    }

    internal static void EndSession()
    {
        Session.sessionStarted = false;
    }

    internal static int Count(string kind, string creative)
    {
        return server.Records(kind).Count(r => r == Session.sessionId + " " + creative);
    }
}
