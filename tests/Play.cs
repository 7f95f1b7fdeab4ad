// The test fixture: each test gets a fresh world from the start's Scene, with the plug-in loaded
// as the loader loads it into a new config folder, and drives it through the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Steamworks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Play : IDisposable
{
    protected readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "hudaddons-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Log = new();
    protected readonly Scene S;
    readonly TextWriter _console = Console.Out;

    protected Play()
    {
        Engine.Reset();
        Chainloader.PluginInfos.Clear();
        SteamStandIn.Reset();
        OtherInput.lockCamera = false;
        Engine.Frame(10f);   // an empty frame: the last test's timed rows and prompts run out
        Console.SetOut(Log);
        S = Scene.Load(ConfigDir);
        Frames(2);
    }

    public void Dispose()
    {
        if (HUDAddons.SettingsWindow.IsOpen) HUDAddons.SettingsWindow.Close();
        if (MuckModsShared.KeybindHub.IsOpen) MuckModsShared.KeybindHub.Toggle();
        HUDAddons.WaypointManager.ListOpen = false;
        Engine.Reset();
        Console.SetOut(_console);
        Directory.Delete(ConfigDir, true);
    }

    protected static void Frames(int n = 1, float dt = 1f / 60f)
    {
        for (int i = 0; i < n; i++) Engine.Frame(dt);
    }

    protected static void Press(KeyCode key)
    {
        Engine.Press(key);
        Engine.Frame();
    }

    // The labels drawn in colour: Ob.Outlined draws each text four times in black first.
    protected static List<DrawCall> Labels =>
        Engine.Drawn.Where(c => c.Kind == "label" && c.Color.a > 0.05f && c.Color.r + c.Color.g + c.Color.b > 0.05f).ToList();

    protected static bool Shows(string text) => Labels.Any(c => c.Text == text);

    protected static DrawCall Label(string text) => Labels.Last(c => c.Text == text);

    protected static DrawCall Button(string text) => Engine.Drawn.Last(c => c.Kind == "button" && c.Text == text);

    protected static void Click(string button)
    {
        Engine.Click(Button(button).Rect.center);
        Engine.Frame();
    }

    protected static void ClickAt(Rect r)
    {
        Engine.Click(r.center);
        Engine.Frame();
    }

    protected string Cfg => File.ReadAllText(Path.Combine(ConfigDir, "com.hudaddons.muck.cfg"));

    protected AudioSource Audio => S.Plugin.GetComponent<AudioSource>();
}
