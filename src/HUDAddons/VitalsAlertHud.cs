using HarmonyLib;
using UnityEngine;

namespace HUDAddons;

// Low-health / hungry warning. The stats are read straight off PlayerStatus. The edge washes and the chip both
// follow the same design as the boss banner (rounded frame, chamfered panel, accent stripe), so they belong to the
// same HUD as the other addons.
// Sounds are paired with the same conditions: a heartbeat while hurt, speeding up as HP drops, and a hungry rumble
// every so often while the food bar stays low.
internal static class VitalsAlertHud
{
    private static float _hpLevel, _hungerLevel;      // 0 when fine, otherwise 0.4-1 by severity
    private static float _hpPct, _hungerPct;
    private static float _nextHpSound, _nextHungerSound;
    private static bool _wasLowHp, _wasHungry;        // so a sound lands when a threshold is crossed, then on a timer after that
    public static void OnUpdate()
    {
        // Both levels are cleared first, so every early return below leaves Draw with nothing to
        // show.
        _hpLevel = _hungerLevel = 0;
        if (!Plugin.VitalsAlert.Value || !Hud.InGame() || PlayerStatus.Instance == null) return;
        PlayerStatus status = PlayerStatus.Instance;
        // Clearing the crossing flags on death means the first low or hungry frame after respawn
        // sounds at once instead of waiting on an old timer.
        if (status.IsPlayerDead()) { _wasLowHp = _wasHungry = false; return; }

        float hp = status.GetHpRatio() * 100f;
        float hunger = status.GetHungerRatio() * 100f;
        _hpPct = hp; _hungerPct = hunger;
        float hpThreshold = Plugin.LowHpThreshold.Value;
        float hungerThreshold = Plugin.LowHungerThreshold.Value;
        bool lowHp = hp > 0 && hp < hpThreshold;   // hp == 0 is already the death screen
        // Unlike HP, a food bar at 0 still counts, because hunger reaching 0 does not bring up the
        // death screen.
        bool hungry = hunger < hungerThreshold;
        // Maps the band from threshold down to 0 onto 0.4 to 1. For example, with a threshold of
        // 30 and 15 HP: 1 - 0.5 = 0.5, and 0.5 × 0.6 + 0.4 = 0.7.
        _hpLevel = lowHp ? Mathf.Clamp01(1f - hp / hpThreshold) * 0.6f + 0.4f : 0;
        _hungerLevel = hungry ? Mathf.Clamp01(1f - hunger / hungerThreshold) * 0.6f + 0.4f : 0;

        float now = Time.unscaledTime;
        if (Plugin.VitalsSound.Value)
        {
            // Heartbeat: on the crossing, then every 2.2s near the threshold easing down to 0.9s near 0. _wasLowHp carries
            // the state across frames so the beat doesn't restart all the time.
            if (lowHp && (!_wasLowHp || now >= _nextHpSound)) { Sounds.Play(Sounds.LowHealth, 0.9f); _nextHpSound = now + Mathf.Lerp(2.2f, 0.9f, _hpLevel); }
            // Hunger: on the crossing, then again every 12s while the food bar stays low.
            if (hungry && (!_wasHungry || now >= _nextHungerSound)) { Sounds.Play(Sounds.Hunger, 0.7f); _nextHungerSound = now + 12f; }
        }
        // Stored only after the sound checks, so the next frame compares against this frame's
        // state to spot a crossing.
        _wasLowHp = lowHp;
        _wasHungry = hungry;
    }

    public static void Draw()
    {
        // OnUpdate zeroes both levels when the alert is off, out of game or dead, so this one
        // check covers all of those cases.
        if (Event.current.type != EventType.Repaint || (_hpLevel <= 0 && _hungerLevel <= 0)) return;
        Hud.EnsureTextures();
        MuckModsShared.Ob.Ensure();
        Rect screenRect = new(0, 0, Screen.width, Screen.height);
        float t = Time.unscaledTime;
        // Chips start at 78% of screen height. The health chip's returned height pushes the hunger
        // chip below it.
        float y = Screen.height * 0.78f;
        if (_hpLevel > 0)
        {
            // A pulse rather than a flat wash: it's the same beat as the chip below, so the two read as one alert.
            float pulse = 0.55f + 0.45f * Mathf.Sin(t * Mathf.Lerp(4f, 9f, _hpLevel));
            // Vignette around the screen edge, leaving the middle of the picture clear.
            Hud.DrawTinted(screenRect, Hud.Vignette, new Color(0.85f, 0.05f, 0.05f, 0.55f * _hpLevel * pulse));
            y += Chip(y, "LOW HEALTH · " + Mathf.RoundToInt(_hpPct) + "%", MuckModsShared.Ob.Danger, MuckModsShared.Ob.DangerText, 0.7f + 0.3f * pulse);
        }
        if (_hungerLevel > 0)
        {
            float pulse = 0.6f + 0.4f * Mathf.Sin(t * 2.5f);
            // Only when hunger is the ONLY thing wrong — otherwise this second wash lands on top of the red one
            // above and the pair muddies into a brown instead of a readable "is my health or my food the problem".
            if (_hpLevel <= 0) Hud.DrawTinted(screenRect, Hud.Vignette, new Color(0.95f, 0.55f, 0.05f, 0.35f * _hungerLevel * pulse));
            Chip(y, "HUNGRY · " + Mathf.RoundToInt(_hungerPct) + "%", MuckModsShared.Ob.Ember, new Color32(255, 184, 112, 255), 0.75f + 0.25f * pulse);
        }
    }

    // One warning chip in the boss banner's style — lit chamfered panel, a hard accent stripe, and a diamond —
    // so it belongs to this HUD. Returns the height used so the two chips stack if both are active.
    private static float Chip(float y, string text, Color accent, Color textColor, float alpha)
    {
        float k = Hud.Scale;
        GUIStyle style = MuckModsShared.Ob.HudText(true, Hud.Font(15), TextAnchor.MiddleLeft, FontStyle.Bold);
        float textWidth = style.CalcSize(new GUIContent(text)).x;
        float height = 32f * k, framePad = 12f * k, gap = 6f * k;
        float diamond = 10f * k;        // drawn smaller than the boss banner's, so the chip's the same family without elbowing for room
        // For example, at scale 1 with 150px of text: 12 + 10 + 8 + 150 + 12 = 192px wide, centred
        // on the screen.
        float width = framePad + diamond + 8f * k + textWidth + framePad;
        Rect r = new((Screen.width - width) * 0.5f, y, width, height);
        MuckModsShared.Ob.Panel9(r, MuckModsShared.Ob.Chamfer(new Color(0.047f, 0.059f, 0.078f, 0.8f), 6), 8, alpha);
        MuckModsShared.Ob.Tint(new Rect(r.x, r.yMax - 2 * k, r.width, 2 * k), Hud.White, new Color(accent.r, accent.g, accent.b, alpha));
        MuckModsShared.Ob.Tint(new Rect(r.x + framePad, r.y + (height - diamond) * 0.5f, diamond, diamond), MuckModsShared.Ob.Diamond(false), new Color(accent.r, accent.g, accent.b, alpha));
        MuckModsShared.Ob.Outlined(new Rect(r.x + framePad + diamond + 8f * k, r.y, textWidth + 4f, height), text, style, textColor, alpha);
        return height + gap;
    }
}
