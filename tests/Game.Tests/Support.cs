/*
 * Provides test fixtures. SessionFolder writes a fresh set of session files to a temp folder,
 * optionally serves them, and deletes everything on Dispose, while Printed captures what a call
 * writes to the console. GameRun runs a delegate in a new AppDomain so the game's statics start
 * fresh, returns what it prints and what it Puts, and offers frame-stepping and reflection helpers
 * for code inside that domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>A session folder for the IRC stand-in, written by the test.</summary>
public sealed class SessionFolder : IDisposable
{
    /// <summary>
    /// The GUID gives each instance a folder of its own under the temp path.
    /// </summary>
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "session-" + Guid.NewGuid().ToString("N"));
    IRCServer.Server _server;

    public SessionFolder(string language = "en-US", string gender = "MALE", string profile = "", string tracking = "", string keys = "")
    {
        Directory.CreateDirectory(Path);
        // All five files are written every time, empty when no text is given.
        System.IO.File.WriteAllText(File("Config.xml"), "<?xml version=\"1.0\"?><GameSettings><Language>" + language + "</Language><ScreenWidth>800</ScreenWidth><ScreenHeight>600</ScreenHeight></GameSettings>");
        System.IO.File.WriteAllText(File("session.txt"), "gender=" + gender + "\npareticSide=RIGHT\ntrackingMode=UPPER_BODY\nnickname=tester\ngameID=42\n");
        System.IO.File.WriteAllText(File("profile.txt"), profile);
        System.IO.File.WriteAllText(File("tracking.txt"), tracking);
        System.IO.File.WriteAllText(File("keys.txt"), keys);
    }

    public string File(string name) => System.IO.Path.Combine(Path, name);
    /// <summary>
    /// A missing file reads as an empty string.
    /// </summary>
    public string Read(string name) => System.IO.File.Exists(File(name)) ? System.IO.File.ReadAllText(File(name)) : "";

    public SessionFolder Serve()
    {
        // Returns this so it chains onto the constructor inside a using.
        _server = new IRCServer.Server(Path);
        return this;
    }

    public void Dispose()
    {
        // _server is null when Serve was never called; the recursive delete also removes anything
        // the game wrote.
        _server?.Dispose();
        Directory.Delete(Path, true);
    }

    /// <summary>What the code run in this AppDomain prints.</summary>
    public static string Printed(Action action)
    {
        // The finally restores the previous writer even when the action throws, in which case the
        // captured text is lost.
        var previous = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(previous); }
        return output.ToString();
    }
}

/// <summary>
/// Runs code in an AppDomain of its own (the game's statics are per AppDomain), with what it
/// prints captured and the values it puts handed back.
/// </summary>
public class GameRun
{
    public string Out;
    public Dictionary<string, object> Values;
    public T Get<T>(string key) => (T)Values[key];

    public static GameRun In(SessionFolder session, CrossAppDomainDelegate body)
    {
        var domain = AppDomain.CreateDomain("game", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
        try
        {
            // Data passed with SetData must be able to cross the domain boundary, and so must
            // every value given to Put.
            domain.SetData("session", session.Path);
            domain.SetData("body", body);
            domain.DoCallBack(Enter);
            // Both values are read before the finally unloads the domain.
            return new GameRun { Out = (string)domain.GetData("out"), Values = (Dictionary<string, object>)domain.GetData("values") };
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    static void Enter()
    {
        AppDomain.CurrentDomain.SetData("values", new Dictionary<string, object>());
        AppDomain.CurrentDomain.SetData("out", SessionFolder.Printed(() =>
        {
            // An exception is printed with an "[exception]" prefix instead of crossing back, so
            // failures show only in Out.
            try { ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))(); }
            catch (Exception e) { Console.WriteLine("[exception] " + e); }
        }));
    }

    public static string Session => (string)AppDomain.CurrentDomain.GetData("session");
    public static void Put(string key, object value) => ((Dictionary<string, object>)AppDomain.CurrentDomain.GetData("values"))[key] = value;

    public static T Field<T>(object target, string name)
    {
        // Walks the base types because GetField does not return private fields declared on a base
        // class.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(name);
    }

    public static void Frames(float seconds)
    {
        // The 0.001 margin keeps float rounding in Time.time from adding an extra frame.
        float end = Time.time + seconds;
        while (Time.time < end - 0.001f && !Application.HasQuit) EngineLoop.Frame(Breakout.Program.FrameTime);
    }

    /// <summary>Presses Next through the level's tips, as the tip panel's button does.</summary>
    public static void StartPlaying()
    {
        while (GameMgr.Instance._State == GameMgr.GAME_STATE.INSTRUCTIONS) UIHelper.Instance.NextTip();
    }

    public static string Sound => UnityEngine.Object.FindObjectOfType<AudioController>().GetComponent<AudioSource>().clip?.name;

    /// <summary>Builds the host's scene on the session and runs frames until the game clock reaches the time.</summary>
    public static void Play(float until)
    {
        // until is an absolute game time, unlike the relative seconds that Frames takes.
        Breakout.Program.Build(Session);
        while (Time.time < until && !Application.HasQuit) EngineLoop.Frame(Breakout.Program.FrameTime);
    }
}
