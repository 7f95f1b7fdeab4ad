// The start: builds the world, loads the plug-in as the loader would, runs a few frames and prints
// what the HUD drew on the last one. The first argument, if given, is the loader's config folder.
using System;
using System.IO;
using UnityEngine;

string config = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
Scene.Load(config);
for (int i = 0; i < 60; i++) Engine.Frame();

Console.WriteLine("What the HUD drew on the last frame:");
foreach (DrawCall call in Engine.Drawn)
    if (call.Kind == "label" && call.Color.a > 0.5f && call.Color.r + call.Color.g + call.Color.b > 0.3f)
        Console.WriteLine($"  {call.Text,-40} at ({call.Rect.x:0}, {call.Rect.y:0})");
