/*
 * Shows a banner when a teammate dies, along with a countdown to that teammate's grave.
 * OnTeammateDied, called from the KillPlayer hook, ignores the local player, keeps one entry per
 * player with a six-second lifetime, and marks GraveTracker dirty. Draw prunes expired entries and
 * stacks one panel per death from the top down. Each panel asks GraveTracker.ForPlayer for that
 * player's grave every frame to fill the ring, the timer and the direction and distance. If no
 * grave is found yet, it shows a fallback hint instead.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace HUDAddons;

// The moment a teammate goes down. The prompt carries the grave's countdown and compass direction, so you're told
// once, at the moment it happens.
internal static class RevivePromptHud
{
    private sealed class Death
    {
        public int PlayerId;
        public string Name;
        /// <summary>
        /// Expiry in unscaled seconds.
        /// </summary>
        public float Until;
        public float MaxTime;       // longest countdown seen, so the ring drains from full
    }

    /// <summary>
    /// Drawn in insertion order, so the oldest death is at the top.
    /// </summary>
    private static readonly List<Death> Deaths = new();

    public static void OnTeammateDied(int playerId) // called from HudPatches.AfterKillPlayer
    {
        if (!Plugin.RevivePrompt.Value || playerId == Hud.MyId) return; // your own death has its own screen — don't restate it
        string name = "A teammate";
        // Keeps the "A teammate" placeholder when the player lookup fails or finds a null manager.
        if (GameManager.players != null && GameManager.players.TryGetValue(playerId, out PlayerManager manager) && manager != null)
            name = manager.username;
        Deaths.RemoveAll(d => d.PlayerId == playerId);      // fresh entry if the same player goes down again
        // The 6-second lifetime is repeated in Draw's fade-in formula, so the two must change
        // together.
        Deaths.Add(new Death { PlayerId = playerId, Name = name, Until = Time.unscaledTime + 6f });
        GraveTracker.MarkDirty();
        if (Plugin.ReviveSound.Value) Sounds.Play(Sounds.Death, 1f);
    }

    public static void Draw()
    {
        if (Deaths.Count == 0 || Event.current.type != EventType.Repaint) return;
        MuckModsShared.Ob.Ensure();
        float now = Time.unscaledTime;
        Deaths.RemoveAll(d => d.Until < now);

        float k = Hud.Scale;
        // Keeps a 40 px margin on narrow screens.
        float width = Mathf.Min(560f * k, Screen.width - 40f);
        float height = 78f * k, topY = 104f * k;
        GUIStyle label = MuckModsShared.Ob.HudText(true, Hud.Font(13), TextAnchor.MiddleLeft, FontStyle.Bold);
        GUIStyle name = MuckModsShared.Ob.HudText(true, Hud.Font(25), TextAnchor.MiddleLeft, FontStyle.Bold);
        GUIStyle hint = MuckModsShared.Ob.HudText(true, Hud.Font(13), TextAnchor.MiddleRight);
        GUIStyle compass = MuckModsShared.Ob.HudText(true, Hud.Font(19), TextAnchor.MiddleRight, FontStyle.Bold);
        GUIStyle clock = MuckModsShared.Ob.HudText(false, Hud.Font(14), TextAnchor.MiddleCenter, FontStyle.Bold);

        foreach (Death d in Deaths)
        {
            // The first factor fades out over the last 0.8 s. The second fades in over the first
            // 0.15 s after the death: with 5.95 s left, elapsed is 0.05 and the factor is 0.33.
            float alpha = Mathf.Clamp01((d.Until - now) / 0.8f) * Mathf.Clamp01((6f - (d.Until - now)) / 0.15f);
            Rect r = new((Screen.width - width) * 0.5f, topY, width, height);
            MuckModsShared.Ob.Panel9(r, MuckModsShared.Ob.Chamfer(new Color(0.047f, 0.059f, 0.078f, 0.86f), 9), 11, alpha);
            MuckModsShared.Ob.Tint(new Rect(r.x + 10 * k, r.y, r.width - 10 * k, 2 * k), Hud.White, new Color(MuckModsShared.Ob.Danger.r, MuckModsShared.Ob.Danger.g, MuckModsShared.Ob.Danger.b, alpha));

            // Countdown ring for the grave's remaining time.
            GraveTracker.Grave grave = GraveTracker.ForPlayer(d.PlayerId);
            // With no grave found, the remaining time counts as zero.
            float left = grave != null ? grave.TimeLeft : 0f;
            // MaxTime starts at 0, so the first frame that finds the grave sets it and the ring
            // starts full. If that first value was 30 and 15 is left now, frac is 0.5.
            if (left > d.MaxTime) d.MaxTime = left;
            float ringSize = 54f * k;
            Rect ringRect = new(r.x + 18 * k, r.y + (height - ringSize) * 0.5f, ringSize, ringSize);
            MuckModsShared.Ob.Tint(ringRect, MuckModsShared.Ob.Ring(1f, 5), new Color(1, 1, 1, 0.12f * alpha));
            // Guards against dividing by zero before any grave has been seen.
            float frac = d.MaxTime > 0 ? Mathf.Clamp01(left / d.MaxTime) : 0f;
            if (grave != null)
            {
                MuckModsShared.Ob.Tint(ringRect, MuckModsShared.Ob.Ring(frac, 5), new Color(MuckModsShared.Ob.Danger.r, MuckModsShared.Ob.Danger.g, MuckModsShared.Ob.Danger.b, alpha));
                // Seconds are rounded up, so 4.2 left shows as "0:05".
                MuckModsShared.Ob.Outlined(ringRect, string.Format("0:{0:00}", Mathf.CeilToInt(left)), clock, MuckModsShared.Ob.Text, alpha);
            }

            float textX = ringRect.xMax + 16 * k;
            const float compassWidth = 130f;
            // Leaves room for the compass column on the right and a gap between the columns.
            float wordWidth = r.xMax - textX - compassWidth * k - 16 * k;
            MuckModsShared.Ob.Outlined(new Rect(textX, r.y + 14 * k, wordWidth, 16 * k), "TEAMMATE DOWN", label, MuckModsShared.Ob.DangerText, alpha);
            MuckModsShared.Ob.Outlined(new Rect(textX, r.y + 32 * k, wordWidth, 30 * k), MuckModsShared.Ob.Caps(d.Name) + " NEEDS A REVIVE", name, MuckModsShared.Ob.Text, alpha);

            // The instruction and the way to the grave: hold the interact key at the marker.
            Rect compassRect = new(r.xMax - compassWidth * k - 18 * k, r.y, compassWidth * k, height);
            if (grave != null)
            {
                string dir = Hud.Direction8(Hud.Heading(Hud.MyPosition, grave.Position));
                string dist = Hud.FormatDistance(Vector3.Distance(Hud.MyPosition, grave.Position));
                // Builds the hint from the current interact binding at draw time.
                MuckModsShared.Ob.Outlined(new Rect(compassRect.x, r.y + 16 * k, compassWidth * k, 16 * k), "GRAVE · HOLD " + InputManager.interact, hint, MuckModsShared.Ob.Dim, alpha);
                MuckModsShared.Ob.Outlined(new Rect(compassRect.x, r.y + 36 * k, compassWidth * k, 24 * k), MuckModsShared.Ob.Caps(dir + " " + dist), compass, MuckModsShared.Ob.Text, alpha);
            }
            else
            {
                // Without a grave, the hint fills the whole column height.
                MuckModsShared.Ob.Outlined(new Rect(compassRect.x, r.y, compassWidth * k, height), "FOLLOW THE RED MARKER", hint, MuckModsShared.Ob.Dim, alpha);
            }
            // Each later death stacks below the previous panel.
            topY += height + 10 * k;
        }
    }
}
