/*
 * Shows a timed warning banner for a newly shown boss. OnBossShown stores the boss and sets a
 * six-second deadline in _until, and Draw reads both each GUI pass. Nothing appears until
 * OnBossShown has armed a boss. Draw only paints on Repaint and only before the deadline, slides
 * the panel in and out, and builds the boss name plus direction and distance from the local
 * position. The gradient textures are cached and rebuilt only when the side setting changes.
 */
using HarmonyLib;
using UnityEngine;

namespace HUDAddons;

// The "a boss is coming" warning, shown when the boss's own bar appears (HudPatches.AfterSetBoss).
// A banner slides in from the configured screen edge with the boss's name, direction and distance.
//
// Distance uses Hud.MyPosition.
internal static class BossAlertHud
{
    /// <summary>
    /// Sets the length of the visible window and anchors the slide timing, because Draw works out
    /// elapsed time as Duration minus the time remaining.
    /// </summary>
    private const float Duration = 6f;

    /// <summary>
    /// Compared by reference and not cleared when the banner expires, so the same Mob instance
    /// cannot re-trigger it. Only a different boss re-arms the banner.
    /// </summary>
    private static Mob _alertedBoss;
    /// <summary>
    /// Deadline in unscaled seconds, so the timing is not affected by Time.timeScale.
    /// </summary>
    private static float _until;
    private static Texture2D _panel, _edge;
    /// <summary>
    /// Side the cached _panel was built for. A mismatch with the current setting forces a rebuild.
    /// </summary>
    private static bool _panelLeft;

    public static void OnBossShown(Mob boss)
    {
        if (!Plugin.BossAlert.Value || boss == null || boss == _alertedBoss) return;
        _alertedBoss = boss;
        _until = Time.unscaledTime + Duration;
        if (Plugin.BossSound.Value) Sounds.Play(Sounds.Boss, 1f); // one sound, on announcement
    }

    public static void Draw()
    {
        // Draw on Repaint only.
        if (Event.current.type != EventType.Repaint || _alertedBoss == null) return;
        float now = Time.unscaledTime;
        if (now > _until) return;

        bool onLeft = Plugin.BossAlertOnLeft.Value;
        if (_panel == null || _panelLeft != onLeft)
        {
            // The red end of the gradient sits on the side the panel slides in from.
            Color bossWash = new(0.27f, 0.04f, 0.055f, 0.92f);
            Color dim = new(0.047f, 0.059f, 0.078f, 0.82f);
            _panel = onLeft
                ? MuckModsShared.Ob.Gradient(bossWash, dim)
                : MuckModsShared.Ob.Gradient(dim, bossWash);
            _edge = MuckModsShared.Ob.Solid(MuckModsShared.Ob.Danger);
            _panelLeft = onLeft;
        }
        Hud.EnsureTextures();
        MuckModsShared.Ob.Ensure();

        float k = Hud.Scale;
        float width = 440f * k, height = 132f * k, stripe = 6f * k;
        // The slide eases in over the first 0.25 s and out over the last 0.35 s. At 0.1 s elapsed
        // it is 0.4 × 1 = 0.4, and with the panel on the left and k = 1, x = Lerp(-440, 0, 0.4) =
        // -264.
        float slide = Mathf.Clamp01((Duration - (_until - now)) / 0.25f) * Mathf.Clamp01((_until - now) / 0.35f);
        float x = onLeft
            ? Mathf.Lerp(-width, 0, slide)                       // slides in from its screen edge
            : Mathf.Lerp(Screen.width, Screen.width - width, slide);
        float y = Screen.height * 0.3f;
        Rect r = new(x, y, width, height);
        // Oscillates between 0.3 and 1.0 about every 0.63 s. The stripe, diamond and tag line all
        // use it so they flash together.
        float pulse = 0.65f + 0.35f * Mathf.Sin(now * 10f);

        GUI.DrawTexture(r, _panel);
        // Hard accent stripe on the outer edge.
        MuckModsShared.Ob.Tint(new Rect(onLeft ? r.x : r.xMax - stripe, r.y, stripe, r.height), _edge, new Color(1, 1, 1, 0.75f + 0.25f * pulse));

        // Warning diamond with an exclamation mark.
        float diamond = 66f * k;
        // On the left the stripe sits at the panel's left edge, so the diamond is pushed past it.
        float diamondX = onLeft ? r.x + stripe + 20f * k : r.x + 20f * k;
        Rect diamondR = new(diamondX, r.y + (height - diamond) * 0.5f, diamond, diamond);
        MuckModsShared.Ob.Tint(diamondR, MuckModsShared.Ob.Diamond(true), new Color(MuckModsShared.Ob.Danger.r, MuckModsShared.Ob.Danger.g, MuckModsShared.Ob.Danger.b, 0.7f + 0.3f * pulse));
        MuckModsShared.Ob.Outlined(diamondR, "!", MuckModsShared.Ob.HudText(true, Hud.Font(26), TextAnchor.MiddleCenter, FontStyle.Bold), new Color32(255, 107, 94, 255), 1f);

        string title = BossTracker.NameOf(_alertedBoss);
        string detail = "";
        if (_alertedBoss != null)
        {
            Vector3 pos = _alertedBoss.transform.position;
            detail = LongDirection(Hud.Direction8(Hud.Heading(Hud.MyPosition, pos))) + " · " + Hud.FormatDistance(Vector3.Distance(Hud.MyPosition, pos));
        }

        float textX = diamondR.xMax + 18f * k;
        // Leaves the right margin, plus the stripe's width when the stripe is on the right edge.
        float textW = r.xMax - textX - (onLeft ? 16f * k : stripe + 16f * k);
        GUIStyle tag = MuckModsShared.Ob.HudText(true, Hud.Font(13), TextAnchor.MiddleLeft, FontStyle.Bold);
        GUIStyle big = MuckModsShared.Ob.HudText(true, Hud.Font(32), TextAnchor.MiddleLeft, FontStyle.Bold);
        GUIStyle minor = MuckModsShared.Ob.HudText(true, Hud.Font(15), TextAnchor.MiddleLeft);
        MuckModsShared.Ob.Outlined(new Rect(textX, r.y + 22 * k, textW, 16 * k), "WARNING · BOSS APPROACHING", tag, MuckModsShared.Ob.DangerText, 0.75f + 0.25f * pulse);
        MuckModsShared.Ob.Outlined(new Rect(textX, r.y + 42 * k, textW, 40 * k), MuckModsShared.Ob.Caps(title), big, MuckModsShared.Ob.Text, 1f);
        MuckModsShared.Ob.Outlined(new Rect(textX, r.y + 88 * k, textW, 20 * k), MuckModsShared.Ob.Caps(detail), minor, new Color32(231, 210, 204, 255), 1f);
    }

    // Expands Hud.Direction8's compass letters into words.
    private static string LongDirection(string d)
    {
        // Any other string comes back unchanged.
        switch (d)
        {
            case "N": return "North"; case "NE": return "North-east"; case "E": return "East"; case "SE": return "South-east";
            case "S": return "South"; case "SW": return "South-west"; case "W": return "West"; case "NW": return "North-west";
            default: return d;
        }
    }
}
