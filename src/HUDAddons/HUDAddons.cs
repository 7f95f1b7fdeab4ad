/*
 * Draws three immediate-mode GUI overlays: a band with collected gem progress and a day/night
 * countdown, a heading compass with markers across the top, and overhead or screen-edge indicators
 * for teammates. The boat band splits its work: OnUpdate recomputes cached strings, colors and gem
 * flags at most twice a second, and Draw only lays out and paints those cached values. The compass
 * and teammate indicators recompute everything on each repaint from teammates, grave, waypoint and
 * boss data. All three Draw methods return early unless the current GUI event is Repaint, so
 * layout passes paint nothing.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using MuckModsShared;

namespace HUDAddons
{
    //------------------------------------------------------------------
    // Boat progress HUD
    //------------------------------------------------------------------
    internal static class BoatProgressHud
    {
        /// <summary>
        /// Throttle period in unscaled seconds, so gem and clock text is rebuilt at most twice per
        /// second rather than every frame.
        /// </summary>
        private const float RefreshInterval = 0.5f;
        /// <summary>
        /// Starts at zero, so the first in-game OnUpdate refreshes immediately.
        /// </summary>
        private static float _nextRefresh;
        /// <summary>
        /// Capped total shown as "n/5"; Draw also uses it to switch the count to teal once it
        /// reaches 5.
        /// </summary>
        private static int _gemCount;

        /// <summary>
        /// Index-aligned with GemColors and GemsOwned. An item matches the first key contained in
        /// its name, compared case-insensitively, so key order decides which slot a name containing
        /// two keys fills.
        /// </summary>
        private static readonly string[] GemKeys = { "Blue", "Emerald", "Pink", "Red", "Yellow" };
        private static readonly Color[] GemColors = {
            new Color(0.35f, 0.72f, 1f, 1f),
            new Color(0.30f, 0.88f, 0.50f, 1f),
            new Color(0.95f, 0.48f, 0.82f, 1f),
            new Color(0.95f, 0.34f, 0.32f, 1f),
            new Color(0.98f, 0.84f, 0.28f, 1f)
        };
        /// <summary>
        /// Slot k is true when at least one gem item in the inventory names GemKeys[k]; cleared and
        /// rebuilt on each refresh.
        /// </summary>
        private static readonly bool[] GemsOwned = new bool[5];

        /// <summary>
        /// Placeholder text and color shown until the first refresh runs.
        /// </summary>
        private static string _gemCountText = "0/5";
        private static string _timeText = "DAY · Night in 0s";
        private static Color _timeColor = Ob.Gold;

        public static void OnUpdate()
        {
            if (Plugin.BoatProgressHud == null || !Plugin.BoatProgressHud.Value) return;
            if (!Hud.InGame()) return;

            // Unscaled time keeps the throttle advancing even when Time.timeScale is 0.
            float now = Time.unscaledTime;
            if (now < _nextRefresh) return;
            _nextRefresh = now + RefreshInterval;

            RefreshTime();
            RefreshGems();
        }

        private static void RefreshTime()
        {
            // Countdown toward the next day/night crossing at 0.5 of the cycle.
            float dayTime = Mathf.Repeat(DayCycle.time, 1f);
            // Floors the cycle at 10 seconds, so a zero or tiny dayDuration still yields a sane
            // countdown.
            float cycleSeconds = Mathf.Max(10f, DayCycle.dayDuration);
            bool isDay = dayTime < 0.5f;
            // Day is the first half of the normalized cycle. With a 600 s cycle, dayTime 0.3 is
            // day with 0.2 left (120 s); dayTime 0.8 is night with 0.2 left to wrap.
            float fractionToNext = isDay ? 0.5f - dayTime : 1f - dayTime;
            // Rounds up so the countdown never shows 0 while time remains; Max guards against a
            // negative result.
            int seconds = Mathf.Max(0, Mathf.CeilToInt(fractionToNext * cycleSeconds));
            int mins = seconds / 60;
            int secs = seconds % 60;
            // For example 75 s becomes "1m 15s" and 9 s becomes "9s".
            string readable = mins > 0 ? $"{mins}m {secs:00}s" : $"{secs}s";
            _timeText = isDay ? "DAY · Night in " + readable : "NIGHT · Day in " + readable;
            _timeColor = isDay ? Ob.Gold : Ob.Teal;
        }

        private static void RefreshGems()
        {
            // Reset first so gems removed from the inventory stop lighting their diamond.
            for (int i = 0; i < GemsOwned.Length; i++) GemsOwned[i] = false;
            int extras = 0;

            InventoryUI inv = InventoryUI.Instance;
            if (inv != null && inv.cells != null)
            {
                for (int i = 0; i < inv.cells.Count; i++)
                {
                    InventoryCell cell = inv.cells[i];
                    InventoryItem item = cell != null ? cell.currentItem : null;
                    // Only gem-tagged items with a positive stack count; empty cells are skipped.
                    if (item == null || item.amount <= 0 || item.tag != InventoryItem.ItemTag.Gem) continue;
                    if (string.IsNullOrEmpty(item.name)) continue;

                    bool matched = false;
                    for (int k = 0; k < GemKeys.Length; k++)
                    {
                        if (item.name.IndexOf(GemKeys[k], StringComparison.OrdinalIgnoreCase) < 0) continue;
                        GemsOwned[k] = true;
                        matched = true;
                        break;
                    }
                    // Gem items that match no key add to the total without lighting a diamond.
                    // Several items of one color light a single slot and count once.
                    if (!matched) extras++;
                }
            }

            int ownedCount = 0;
            for (int i = 0; i < GemsOwned.Length; i++) if (GemsOwned[i]) ownedCount++;
            // For example Blue and Red owned plus one unmatched gem gives 3/5; the Min keeps the
            // total at 5 or less.
            _gemCount = Mathf.Min(5, ownedCount + extras);
            _gemCountText = $"{_gemCount}/5";
        }

        public static void Draw()
        {
            if (Plugin.BoatProgressHud == null || !Plugin.BoatProgressHud.Value) return;
            // Painting only on Repaint avoids drawing twice per frame; positions are recomputed
            // from scratch each call.
            if (Event.current.type != EventType.Repaint) return;
            float s = Hud.Scale;

            GUIStyle style = Ob.HudText(true, Hud.Font(13), TextAnchor.MiddleLeft, FontStyle.Bold);
            float pad = 12f * s;
            float height = 28f * s;
            float gem = 9f * s;
            float gap = 4f * s;
            // Five diamonds with four gaps between them; no trailing gap.
            float gemsWidth = 5f * gem + 4f * gap;
            float div = 8f * s;

            float countWidth = style.CalcSize(new GUIContent(_gemCountText)).x;
            float timeWidth = style.CalcSize(new GUIContent(_timeText)).x;
            // Must equal the sum of the x advances below: padding on both sides, gems, a 6 px gap,
            // count text, a divider margin on each side of the 1 px rule, time text, and 4 px
            // slack.
            float totalWidth = pad * 2f + gemsWidth + 6f * s + countWidth + div * 2f + 1f + timeWidth + 4f * s;

            // Moves down while the network performance HUD is shown.
            float x = 14f * s;
            // Sits lower while the network performance HUD option is on, so the two do not
            // overlap.
            float y = Plugin.NetPerfHud != null && Plugin.NetPerfHud.Value ? 48f * s : 14f * s;
            Rect band = new Rect(x, y, totalWidth, height);
            Ob.Panel9(band, Ob.Chamfer(Ob.PanelSoft, 7), 9);

            float ix = band.x + pad;
            float iy = band.y + (height - gem) * 0.5f;
            Texture2D diamond = Ob.Diamond(false);
            for (int i = 0; i < 5; i++)
            {
                // Missing gems are drawn as faint white diamonds at alpha 0.18.
                Color c = GemsOwned[i] ? GemColors[i] : new Color(1f, 1f, 1f, 0.18f);
                Ob.Tint(new Rect(ix, iy, gem, gem), diamond, c);
                // The gap is skipped after the fifth gem so the run matches gemsWidth.
                ix += gem + (i < 4 ? gap : 0f);
            }

            ix += 6f * s;
            Ob.Outlined(new Rect(ix, band.y, countWidth, height), _gemCountText, style,
                _gemCount >= 5 ? Ob.Teal : Ob.Text);
            ix += countWidth + div;

            // A 1 px vertical divider, inset 7 px (scaled) from the top and bottom of the band.
            Ob.Tint(new Rect(ix, band.y + 7f * s, 1f, height - 14f * s), Hud.White, Ob.Stroke);
            ix += 1f + div;

            Ob.Outlined(new Rect(ix, band.y, timeWidth, height), _timeText, style, _timeColor);
        }
    }

    //------------------------------------------------------------------
    // Compass along the top center.
    //------------------------------------------------------------------
    internal static class CompassHud
    {
        /// <summary>
        /// Maps angle to pixels as diff / 180 * width, so ±90°, the visible range, lands exactly on
        /// the band edges.
        /// </summary>
        private const float FieldOfView = 180f;

        private struct Marker
        {
            public float Heading;
            public Color Color;
            public Texture Icon;
            public string Label;
            public float Distance;
            /// <summary>
            /// 1 for teammates and waypoints, 2 for graves, 3 for the boss. Markers with priority 2
            /// or more get larger icons, and higher priorities are drawn last, on top.
            /// </summary>
            public int Priority;
        }

        private static readonly List<Marker> Markers = new List<Marker>();
        private static readonly string[] Cardinals = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };

        /// <summary>
        /// Built lazily on the first Draw and then reused.
        /// </summary>
        private static Texture2D _bg;
        private static Texture2D _line;

        public static void Draw()
        {
            if (!Plugin.Compass.Value) return;
            if (Event.current.type != EventType.Repaint) return;
            if (Hud.MapOpen()) return;

            Hud.EnsureTextures();
            Ob.Ensure();

            if (_bg == null)
            {
                _bg = Ob.FadeStrip(new Color(0.047f, 0.059f, 0.078f, 0.78f), 0.16f);
                _line = Ob.FadeStrip(new Color(Ob.Gold.r, Ob.Gold.g, Ob.Gold.b, 0.6f), 0.2f);
            }

            float s = Hud.Scale;
            // Never wider than the screen minus 40 px, so a large configured width still fits.
            float width = Mathf.Min(Plugin.CompassWidth.Value * s, Screen.width - 40);
            float height = 40f * s;
            float x = (Screen.width - width) * 0.5f;
            float y = 14f * s + BossBarOffset(x, width);

            // Normalizes camera yaw into 0–360 to compare with tick and marker headings.
            float myYaw = (Hud.Cam.transform.eulerAngles.y + 360f) % 360f;

            GUI.DrawTexture(new Rect(x, y, width, height), _bg);
            GUI.DrawTexture(new Rect(x, y + height - 1f, width, 1f), _line);

            GUIStyle cardStyle = Ob.HudText(true, Hud.Font(18), TextAnchor.UpperCenter, FontStyle.Bold);
            GUIStyle midStyle = Ob.HudText(true, Hud.Font(15), TextAnchor.UpperCenter, FontStyle.Bold);
            GUIStyle minorStyle = Ob.HudText(true, Hud.Font(12), TextAnchor.UpperCenter, FontStyle.Normal);
            float fade = 90f;
            // Visits every 5° and keeps only ticks within ±90° of the current heading.
            for (int deg = 0; deg < 360; deg += 5)
            {
                float diff = Mathf.DeltaAngle(myYaw, deg);
                if (Mathf.Abs(diff) > fade) continue;
                // For example with a 600 px band, a tick 45° to the right sits 150 px right of
                // center.
                float tx = x + width * 0.5f + (diff / FieldOfView) * width;
                float amount = Mathf.Abs(diff) / fade;
                // Fully opaque until the tick reaches the outer 18% of the range; at 81° amount is
                // 0.9 and alpha is about 0.56.
                float alpha = Mathf.Clamp01((1f - amount) / 0.18f);
                Rect tick = new Rect(tx - 30f, y + 2f * s, 60f, height * 0.62f);

                // Every 45° gets a compass label: the four main points use the larger style, and
                // north is tinted red.
                if (deg % 45 == 0)
                {
                    string label = Cardinals[(deg / 45) % 8];
                    Color color = deg == 0 ? new Color(1f, 0.42f, 0.37f) : Ob.Text;
                    Ob.Outlined(tick, label, deg % 90 == 0 ? cardStyle : midStyle, color, alpha);
                    continue;
                }

                // 15° steps show their degree number dimmed; remaining 5° steps get only a short
                // tick mark.
                if (deg % 15 == 0)
                {
                    Ob.Outlined(tick, deg.ToString(), minorStyle, Ob.Dim, alpha);
                    continue;
                }

                float thickness = height * 0.16f;
                Ob.Tint(new Rect(tx, y + height - thickness - 4f * s, 1f, thickness), Hud.White,
                    new Color(1f, 1f, 1f, 0.32f * alpha));
            }

            float pipSize = 12f * s;
            // Gold down-pointing triangle above the band marks the current heading.
            Ob.Tint(new Rect(x + width * 0.5f - pipSize * 0.5f, y - pipSize * 0.75f, pipSize, pipSize * 0.72f),
                Ob.TriangleDown(), Ob.Gold);

            CollectMarkers();

            Marker? nearest = null;
            float nearestAngle = float.MaxValue;

            foreach (Marker marker in Markers)
            {
                float diff = Mathf.DeltaAngle(myYaw, marker.Heading);
                bool edge = Mathf.Abs(diff) > fade;
                // Markers outside the visible range are pinned at ±84.6° (0.94 × 90), just inside
                // the band, and drawn at half alpha so off-view targets still show their side.
                float clamped = Mathf.Clamp(diff, -fade * 0.94f, fade * 0.94f);
                float mx = x + width * 0.5f + (clamped / FieldOfView) * width;
                // Size is decided before the fade; a dark, slightly larger copy behind each icon
                // acts as an outline.
                float size = (marker.Priority >= 2 ? 14f : 11f) * s;

                float fadeAmount = edge ? 0.5f : 1f;
                Rect slot = new Rect(mx - size * 0.5f, y + height - size - 6f * s, size, size);

                Ob.Tint(new Rect(slot.x - 1.5f, slot.y - 1.5f, slot.width + 3f, slot.height + 3f), marker.Icon,
                    new Color(0f, 0f, 0f, 0.55f * fadeAmount));
                Ob.Tint(slot, marker.Icon, new Color(marker.Color.r, marker.Color.g, marker.Color.b, fadeAmount));

                // Only in-view markers compete for the label. With a strict comparison, an earlier
                // marker keeps the spot on an exact tie.
                if (!edge && Mathf.Abs(diff) < nearestAngle)
                {
                    nearestAngle = Mathf.Abs(diff);
                    nearest = marker;
                }
            }

            // The name and distance label appears only when the nearest marker is within 9° of
            // straight ahead.
            if (nearest.HasValue && nearestAngle < 9f)
            {
                Marker marker = nearest.Value;
                GUIStyle labelStyle = Ob.HudText(true, Hud.Font(15), TextAnchor.UpperCenter, FontStyle.Bold);
                Ob.Outlined(new Rect(x, y + height + 4f * s, width, labelStyle.fontSize + 6f),
                    Ob.Caps(marker.Label) + "  ·  " + Hud.FormatDistance(marker.Distance), labelStyle, marker.Color);
            }
        }

        // Pushes the compass band down while the boss health bar is showing, so the bar's
        // own fill is never drawn underneath it. Offset is taken from the boss UI's own
        // layout rect rather than a guessed constant.
        private static float BossBarOffset(float x, float width)
        {
            BossUI boss = BossUI.Instance;
            // No offset unless the boss UI and its layout exist and are active.
            if (boss == null || boss.layout == null || !boss.layout.gameObject.activeInHierarchy) return 0f;

            RectTransform layout = boss.layout as RectTransform;
            if (layout == null) return 0f;

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 0
            // and 2 give the opposite corners.
            Vector3[] corners = new Vector3[4];
            layout.GetWorldCorners(corners);
            Canvas canvas = layout.GetComponentInParent<Canvas>();
            // Screen-space overlay canvases need a null camera for WorldToScreenPoint; other modes
            // use the root canvas camera.
            Camera camera = canvas != null && canvas.rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? canvas.rootCanvas.worldCamera : null;

            Vector2 bl = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
            Vector2 tr = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
            // Screen coordinates grow upward while GUI coordinates grow downward, so both edges
            // are flipped.
            float barTop = Screen.height - tr.y;
            float barBottom = Screen.height - bl.y;
            // Overlap means the bar's horizontal span intersects the compass and its top sits
            // within 60 px (scaled) of the screen top.
            bool overlaps = bl.x < x + width && tr.x > x && barTop < 60f * Hud.Scale;
            // For example a bar whose bottom is at GUI y 50 moves the compass to 14 px (scaled)
            // plus 54.
            return overlaps ? Mathf.Max(0f, barBottom + 4f) : 0f;
        }

        private static void CollectMarkers()
        {
            // Rebuilt from scratch on every Draw, so dead teammates, expired graves or a vanished
            // boss disappear at once.
            Markers.Clear();
            Vector3 origin = Hud.MyPosition;

            foreach (PlayerManager mate in Hud.Teammates())
            {
                if (mate.dead) continue;
                if (!mate.gameObject.activeInHierarchy) continue;
                Vector3 position = mate.transform.position;
                Markers.Add(new Marker
                {
                    Heading = Hud.Heading(origin, position),
                    Color = Hud.PlayerColor(mate),
                    Icon = Ob.Diamond(false),
                    Label = mate.username,
                    Distance = Vector3.Distance(origin, position),
                    Priority = 1
                });
            }

            foreach (GraveTracker.Grave grave in GraveTracker.Graves)
            {
                // The local player's own grave is left off the compass.
                if (grave.PlayerId == Hud.MyId) continue;
                Markers.Add(new Marker
                {
                    Heading = Hud.Heading(origin, grave.Position),
                    Color = Ob.DangerText,
                    Icon = Hud.Cross,
                    Label = "Revive " + grave.Name,
                    Distance = Vector3.Distance(origin, grave.Position),
                    Priority = 2
                });
            }

            if (Plugin.Waypoints.Value)
            {
                // Waypoints are added only when that option is on; the local player's are gold,
                // and others carry the owner's name.
                foreach (Waypoint waypoint in WaypointManager.AllVisible())
                {
                    Markers.Add(new Marker
                    {
                        Heading = Hud.Heading(origin, waypoint.Position),
                        Color = waypoint.Local ? Ob.Gold : waypoint.Color,
                        Icon = Ob.Diamond(true),
                        Label = waypoint.Local ? waypoint.Name : waypoint.Name + " (" + waypoint.Owner + ")",
                        Distance = Vector3.Distance(origin, waypoint.Position),
                        Priority = 1
                    });
                }
            }

            Mob boss = BossTracker.Current;
            if (boss != null)
            {
                Vector3 position = boss.transform.position;
                Markers.Add(new Marker
                {
                    Heading = Hud.Heading(origin, position),
                    Color = Ob.Danger,
                    Icon = Hud.Warning,
                    Label = BossTracker.NameOf(boss),
                    Distance = Vector3.Distance(origin, position),
                    Priority = 3
                });
            }

            // Ascending priority order makes the boss draw after everything else, on top.
            Markers.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        }
    }

    //------------------------------------------------------------------
    // Overhead teammate names with live health-based outline color.
    // Off-screen teammates get an edge pointer with a name and distance label.
    //------------------------------------------------------------------
    internal static class FriendIndicatorHud
    {
        public static void Draw()
        {
            if (!Plugin.FriendIndicator.Value) return;
            if (Event.current.type != EventType.Repaint) return;
            if (Hud.MapOpen()) return;

            Hud.EnsureTextures();

            Vector3 source = Hud.MyPosition;
            float maxDistance = Plugin.FriendMaxDistance.Value;

            foreach (PlayerManager mate in Hud.Teammates())
            {
                Color baseColor = Hud.PlayerColor(mate);
                // Falls back to a generic label when the username is null.
                string rawName = mate.username ?? "Teammate";
                Vector3 target;
                bool dead = mate.dead;
                GraveTracker.Grave grave = null;

                if (dead)
                {
                    // Dead teammates are pointed at their grave, lifted 1.6 units; without a
                    // tracked grave they get no marker.
                    grave = GraveTracker.ForPlayer(mate.id);
                    if (grave == null) continue;
                    target = grave.Position + Vector3.up * 1.6f;
                }
                else
                {
                    if (!mate.gameObject.activeInHierarchy) continue;
                    target = mate.transform.position + Vector3.up * Plugin.FriendMarkerHeight.Value;
                }
                float distance = Vector3.Distance(source, target);
                // Distance is measured to the marker point, including its height offset, not to
                // the feet.
                if (distance > maxDistance) continue;

                // Hide someone's marker if they're already right beside me - I can see them.
                float hideWithin = Plugin.FriendHideWithin.Value;
                // The proximity hide uses the body position and never applies to graves.
                if (!dead && hideWithin > 0f && Vector3.Distance(source, mate.transform.position) < hideWithin) continue;

                float lowHp = 0f;
                // -1 means no health data, which suppresses the health bar in DrawOverhead.
                float hp = -1f;
                if (!dead && mate.onlinePlayer != null)
                {
                    float ratio = mate.onlinePlayer.hpRatio;
                    hp = ratio;
                    // Below 35% health, lowHp pulses between 0 and 1 at 8 radians per second; a
                    // ratio of exactly 0 does not pulse.
                    if (ratio > 0f && ratio < 0.35f)
                    {
                        lowHp = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 8f);
                    }
                }

                // Low-health pulsing blends the player color toward red by lowHp.
                Color color = dead ? Ob.DangerText : Color.Lerp(baseColor, new Color(1f, 0.15f, 0.15f), lowHp);
                string sub = dead
                    ? $"{Hud.FormatDistance(distance)} · {Mathf.CeilToInt(grave.TimeLeft)}s"
                    : Hud.FormatDistance(distance);
                if (dead) rawName = "Revive " + rawName;

                bool onScreen = Hud.WorldToGui(target, out Vector2 gui);
                float margin = 30f * Hud.Scale;
                // Uses the overhead marker only when the point projects onto the screen with a
                // scaled 30 px margin; otherwise an edge arrow is drawn if that option is on.
                if (onScreen && Hud.OnScreen(gui, margin))
                {
                    DrawOverhead(gui, distance, rawName, sub, color, dead, hp, lowHp);
                }
                else if (Plugin.FriendEdgeArrows.Value)
                {
                    DrawEdgeArrow(target, distance, rawName, sub, color, dead);
                }
            }
        }

        private static float DistanceScale(float dist)
        {
            // Square-root curve from 1.25 at 5 m to 0.55 at 400 m; at 100 m, t ≈ 0.24, sqrt ≈
            // 0.49, giving about 0.91 times Hud.Scale.
            float t = Mathf.InverseLerp(5f, 400f, dist);
            return Mathf.Lerp(1.25f, 0.55f, Mathf.Sqrt(t)) * Hud.Scale;
        }

        private static void DrawOverhead(Vector2 gui, float dist, string name, string sub, Color color, bool dead, float hp, float lowHp)
        {
            Ob.Ensure();
            float scale = DistanceScale(dist);
            // Fades the marker out once it's almost on top of you.
            float hideWithin = Mathf.Max(3f, Plugin.FriendHideWithin.Value);
            // Opacity ramps from 0.25 at the hide distance (at least 3) to full eight units
            // further; with 3, a 7 m target gets 0.625.
            float fade = Mathf.Lerp(0.25f, 1f, Mathf.InverseLerp(hideWithin, hideWithin + 8f, dist));
            float gw = 18f * scale;
            float gh = 12f * scale;
            Rect glyph = new Rect(gui.x - gw * 0.5f, gui.y - gh, gw, gh);

            if (dead)
            {
                float size = 16f * scale;
                Ob.Tint(new Rect(gui.x - size * 0.5f - 2f, gui.y - size - 2f, size + 4f, size + 4f), Hud.Cross,
                    new Color(0f, 0f, 0f, 0.5f * fade));
                Ob.Tint(new Rect(gui.x - size * 0.5f, gui.y - size, size, size), Hud.Cross,
                    new Color(color.r, color.g, color.b, fade));
                // The glyph rect is replaced by the cross's rect so the label band stacks above
                // the cross rather than the unused triangle.
                glyph = new Rect(gui.x - size * 0.5f, gui.y - size, size, size);
            }
            else
            {
                Texture2D down = Ob.TriangleDown();
                Ob.Tint(new Rect(glyph.x - 1.5f, glyph.y - 1.5f, glyph.width + 3f, glyph.height + 3f), down,
                    new Color(0.04f, 0.06f, 0.08f, 0.85f * fade));
                Ob.Tint(glyph, down, new Color(color.r, color.g, color.b, fade));
            }

            // Far-away living teammates away from the reticle only get a compact one-line label.
            bool atReticle = Vector2.Distance(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), gui) < 90f * Hud.Scale;
            // A living teammate at least 60 m away and more than 90 px (scaled) from the screen
            // center gets a one-line "NAME · distance" label with no panel.
            if (!dead && !atReticle && dist >= 60f)
            {
                GUIStyle compactStyle = Ob.HudText(true, Mathf.Max(9, Mathf.RoundToInt(13f * scale)), TextAnchor.MiddleCenter, FontStyle.Bold);
                Ob.Outlined(new Rect(gui.x - 150f, glyph.y - compactStyle.fontSize - 6f, 300f, compactStyle.fontSize + 4f),
                    Ob.Caps(name) + " · " + sub, compactStyle, color, fade * 0.95f);
                return;
            }
            GUIStyle nameStyle = Ob.HudText(true, Mathf.Max(10, Mathf.RoundToInt(16f * scale)), TextAnchor.MiddleLeft, FontStyle.Bold);
            GUIStyle distStyle = Ob.HudText(true, Mathf.Max(9, Mathf.RoundToInt(13f * scale)), TextAnchor.MiddleRight, FontStyle.Normal);

            string caps = Ob.Caps(name);
            float capsWidth = nameStyle.CalcSize(new GUIContent(caps)).x;
            float subWidth = distStyle.CalcSize(new GUIContent(sub)).x;
            float pad = 10f * scale;
            // The panel fits both texts plus three paddings, but is never narrower than 120 px
            // (scaled).
            float width = Mathf.Max(capsWidth + subWidth + pad * 3f, 120f * scale);
            bool showHealth = !dead && hp >= 0f;
            // Adds room for the health bar only when health data exists.
            float contentHeight = nameStyle.fontSize + pad * 1.1f + (showHealth ? 9f * scale : 0f);
            Rect band = new Rect(gui.x - width * 0.5f, glyph.y - 4f * scale - contentHeight, width, contentHeight);
            Ob.Panel9(band, Ob.Chamfer(new Color(0.047f, 0.059f, 0.078f, 0.8f), 7), 9, fade);

            Rect textRect = new Rect(band.x + pad, band.y + pad * 0.45f, band.width - pad * 2f, nameStyle.fontSize + 4f);
            Ob.Outlined(textRect, caps, nameStyle, color, fade);
            // Name and distance share one rect; their left and right anchors place them at
            // opposite ends.
            Ob.Outlined(textRect, sub, distStyle, Ob.Dim, fade);

            if (showHealth)
            {
                Rect barBack = new Rect(band.x + pad, textRect.yMax + 3f * scale, band.width - pad * 2f, Mathf.Max(3f, 4f * scale));
                Ob.Tint(barBack, Hud.White, new Color(1f, 1f, 1f, 0.12f * fade));
                // While pulsing, the fill blends 60–100% toward danger red; otherwise it keeps the
                // player color.
                Color barColor = Color.Lerp(color, Ob.Danger, lowHp > 0f ? 0.6f + 0.4f * lowHp : 0f);
                // Fill width is the health ratio clamped to 0–1 over the full track.
                Ob.Tint(new Rect(barBack.x, barBack.y, barBack.width * Mathf.Clamp01(hp), barBack.height), Hud.White,
                    new Color(barColor.r, barColor.g, barColor.b, fade));
            }
        }

        private static void DrawEdgeArrow(Vector3 target, float dist, string name, string sub, Color color, bool dead)
        {
            float scale = DistanceScale(dist);
            float inset = 46f * Hud.Scale;
            Vector2 direction = Hud.ScreenDirection(target);
            Vector2 pos = Hud.EdgePoint(direction, inset);
            float size = 30f * scale;
            // The rotation angle is taken from the screen direction; for example direction (0, 1)
            // gives atan2(0, -1), which is 180°.
            float angle = Mathf.Atan2(direction.x, -direction.y) * Mathf.Rad2Deg;

            Rect rect = new Rect(pos.x - size * 0.5f, pos.y - size * 0.5f, size, size);
            Hud.DrawRotated(new Rect(rect.x - 2f, rect.y - 2f, rect.width + 4f, rect.height + 4f), Hud.Arrow, angle, new Color(0.04f, 0.06f, 0.08f, 0.8f));
            Hud.DrawRotated(rect, Hud.Arrow, angle, color);

            // The label is pulled back from the arrow toward the screen center so it stays inside
            // the edge.
            Vector2 label = pos - direction * (size * 0.9f + 14f * Hud.Scale);
            GUIStyle nameStyle = Ob.HudText(true, Hud.Font(15), TextAnchor.MiddleCenter, FontStyle.Bold);
            GUIStyle distStyle = Ob.HudText(true, Hud.Font(12), TextAnchor.MiddleCenter, FontStyle.Normal);
            // Names longer than 14 characters are cut to 14 and given an ellipsis to keep the edge
            // label short.
            string shortName = name.Length > 14 ? name.Substring(0, 14) + "…" : name;
            Ob.Outlined(new Rect(label.x - 100f, label.y - nameStyle.fontSize, 200f, nameStyle.fontSize + 4f), Ob.Caps(shortName), nameStyle, color);
            Ob.Outlined(new Rect(label.x - 100f, label.y + 2f, 200f, distStyle.fontSize + 4f), Ob.Caps(sub), distStyle, Ob.Text, 0.95f);
        }
    }
}
