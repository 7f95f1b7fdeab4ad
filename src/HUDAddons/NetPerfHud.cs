/*
 * Shows a top-left panel with frame rate and ping status. OnUpdate counts frames and unscaled time
 * every frame and, every half second, turns them into an FPS figure and refreshes the ping label
 * and colour. Draw runs only on Repaint events and sizes the panel to the current text widths,
 * adding the FPS section and its divider only when ShowFps is on.
 */
using UnityEngine;
using MuckModsShared;

namespace HUDAddons
{
    /// Live ping + frame-rate readout in the top-left corner. Ping
    /// (`NetStatus.GetPing()`) and FPS are both refreshed on a half-second
    /// sampling cadence; the panel is drawn on each repaint.
    internal static class NetPerfHud
    {
        private const float RefreshInterval = 0.5f;

        /// <summary>
        /// Frames and seconds gathered since the last refresh, reset after each FPS calculation.
        /// </summary>
        private static int _frames;
        private static float _accumTime;
        private static float _nextRefresh;
        private static int _fps;
        private static string _fpsText = "0 FPS";
        /// <summary>
        /// Shown until the first refresh replaces it.
        /// </summary>
        private static string _pingText = "LOCAL";
        private static Color _pingColor = Ob.Dim;

        /// Cheap per-frame accumulation; the text only updates on the cadence.
        public static void OnUpdate()
        {
            if (Plugin.NetPerfHud == null || !Plugin.NetPerfHud.Value || !Hud.InGame())
                return;
            _frames++;
            _accumTime += Time.unscaledDeltaTime;

            float now = Time.unscaledTime;
            // _nextRefresh starts at zero, so the first in-game frame refreshes immediately from a
            // single frame's timing.
            if (now < _nextRefresh)
                return;
            _nextRefresh = now + RefreshInterval;

            // For example, 30 frames in 0.5 seconds gives 60 FPS; a near-zero total keeps the
            // previous value instead of dividing by it.
            if (_accumTime > 0.001f)
                _fps = Mathf.RoundToInt(_frames / _accumTime);
            _frames = 0;
            _accumTime = 0f;
            _fpsText = _fps + " FPS";

            UpdatePingDisplay();
        }

        private static void UpdatePingDisplay()
        {
            bool serverOwner = LocalClient.serverOwner;
            int livePlayers = GameManager.players != null ? GameManager.players.Count : 0;
            // A host with no other players shows LOCAL, and a host with company shows HOST; only
            // clients display a measured ping.
            if (serverOwner && livePlayers <= 1)
            {
                _pingText = "LOCAL";
                _pingColor = Ob.Dim;
                return;
            }
            if (serverOwner)
            {
                _pingText = "HOST";
                _pingColor = Ob.Gold;
                return;
            }
            // Negative results are clamped to 0; for example, 120 ms falls in the gold band.
            int ping = Mathf.Max(0, NetStatus.GetPing());
            _pingText = ping + " MS";
            // Quality bands: under 80 teal, up to 160 gold, worse red.
            _pingColor = ping < 80 ? Ob.Teal : (ping <= 160 ? Ob.Gold : Ob.DangerText);
        }

        public static void Draw()
        {
            if (Plugin.NetPerfHud == null || !Plugin.NetPerfHud.Value
                || Event.current.type != EventType.Repaint)
                return;

            float s = Hud.Scale;
            GUIStyle labelStyle = Ob.HudText(true, Hud.Font(14f));
            bool showFps = Plugin.ShowFps != null && Plugin.ShowFps.Value;

            float pad = 12f * s;
            float h = 28f * s;
            float divider = 10f * s;
            float fpsW = showFps ? labelStyle.CalcSize(new GUIContent(_fpsText)).x : 0f;
            float pingW = labelStyle.CalcSize(new GUIContent(_pingText)).x;
            // Width is both side pads, the ping text, a small gap for the diamond and, with FPS
            // shown, its text plus two divider gaps and the one-pixel line.
            float w = pad * 2f + pingW + (showFps ? fpsW + divider * 2f + 1f : 0f) + 6f * s;

            var rect = new Rect(14f * s, 14f * s, w, h);
            Ob.Panel9(rect, Ob.Chamfer(Ob.PanelSoft, 7), 9);

            // Live-ping status diamond.
            float dia = 6f * s;
            Ob.Tint(new Rect(rect.x + pad - 2f * s, rect.y + (h - dia) * 0.5f, dia, dia),
                    Ob.Diamond(false), _pingColor);

            float x = rect.x + pad + 6f * s;
            if (showFps)
            {
                Ob.Outlined(new Rect(x, rect.y, fpsW, h), _fpsText, labelStyle, Ob.Text);
                x += fpsW + divider;
                // One-pixel vertical rule, inset seven scaled units top and bottom.
                Ob.Tint(new Rect(x, rect.y + 7f * s, 1f, h - 14f * s), Hud.White, Ob.Stroke);
                x += 1f + divider;
            }
            Ob.Outlined(new Rect(x, rect.y, pingW, h), _pingText, labelStyle, _pingColor);
        }
    }
}
