using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MuckModsShared
{
    /// <summary>
    /// Dark menu kit: charcoal panel with chamfered corners, uppercase
    /// header with a gold rule, gold switches / primary buttons / slider
    /// thumb. Everything is drawn from GUIStyle backgrounds and cached shape
    /// textures, so menus stay immediate-mode with no asset bundles.
    /// </summary>
    internal static class Ob
    {
        /// <summary>Signature warm gold — switches, primary buttons, accents.</summary>
        public static readonly Color Gold = new Color32(232, 178, 74, 255);

        /// <summary>Bright gold — hover state for switches/primary buttons.</summary>
        public static readonly Color GoldBright = new Color32(245, 199, 106, 255);

        /// <summary>Warm charcoal — window/tab fills.</summary>
        public static readonly Color Panel = new Color32(12, 15, 20, 242);

        /// <summary>Translucent panel fill.</summary>
        public static readonly Color PanelSoft = new Color32(12, 15, 20, 200);

        /// <summary>Near-black text on gold fills.</summary>
        public static readonly Color Ink = new Color32(20, 17, 10, 255);

        /// <summary>Primary text.</summary>
        public static readonly Color Text = new Color32(237, 239, 242, 255);

        /// <summary>Body list text, less bright than primary rows.</summary>
        public static readonly Color Soft = new Color32(201, 206, 214, 255);

        /// <summary>Secondary text: helptext, footers.</summary>
        public static readonly Color Dim = new Color32(154, 163, 174, 255);

        /// <summary>Positive status.</summary>
        public static readonly Color Teal = new Color32(87, 212, 193, 255);

        /// <summary>Danger red border accents.</summary>
        public static readonly Color Danger = new Color32(255, 77, 77, 255);

        /// <summary>Danger red TEXT: the bare danger red is for borders,
        /// not for text on the dark palette.</summary>
        public static readonly Color DangerText = new Color32(255, 138, 128, 255);

        /// <summary>Warm ember accent.</summary>
        public static readonly Color Ember = new Color32(240, 138, 60, 255);

        /// <summary>1px steel line: box edges, hairlines.</summary>
        public static readonly Color Line = new Color(1f, 1f, 1f, 0.07f);

        /// <summary>Raised fills: rgba(255,255,255,.035/.06).</summary>
        public static readonly Color Raised = new Color(1f, 1f, 1f, 0.035f);
        public static readonly Color Raised2 = new Color(1f, 1f, 1f, 0.06f);

        /// <summary>Default control border rgba(255,255,255,.14).</summary>
        public static readonly Color Stroke = new Color(1f, 1f, 1f, 0.14f);

        /// <summary>
        /// Both caches only grow, and their keys include every parameter. A caller passing a colour
        /// that changes every frame adds a texture per value.
        /// </summary>
        static readonly Dictionary<int, Texture2D> SolidCache = new Dictionary<int, Texture2D>();
        static readonly Dictionary<string, Texture2D> ShapeCache = new Dictionary<string, Texture2D>();

        static bool _fontsTried;
        static Font _display;
        static Font _body;
        static bool _ready;

        /// <summary>Heading font: the first installed Bahnschrift condensed
        /// variant, else Segoe UI Semibold or Arial Narrow. Loaded once; when
        /// none is installed it stays null and we keep the default font.</summary>
        public static Font Display
        {
            // Fonts load lazily on first access to either property.
            get { LoadFonts(); return _display; }
        }

        /// <summary>Body font ('Segoe UI', else Bahnschrift or Arial). Null
        /// keeps the default font when none is installed.</summary>
        public static Font Body
        {
            get { LoadFonts(); return _body; }
        }

        static void LoadFonts()
        {
            if (_fontsTried)
            {
                return;
            }

            // Set before the attempt, so a failed font lookup is not retried on every access. Both
            // fonts then stay null.
            _fontsTried = true;
            try
            {
                // A case-insensitive set lets names match however the OS reports their casing.
                var installed = new HashSet<string>(
                    Font.GetOSInstalledFontNames(),
                    StringComparer.OrdinalIgnoreCase);
                _display = Pick(installed,
                    "Bahnschrift SemiBold SemiCondensed",
                    "Bahnschrift SemiCondensed",
                    "Bahnschrift Condensed",
                    "Bahnschrift",
                    "Segoe UI Semibold",
                    "Arial Narrow");
                _body = Pick(installed, "Segoe UI", "Bahnschrift", "Arial");
            }
            catch (Exception)
            {
                _display = null;
                _body = null;
            }
        }

        static Font Pick(HashSet<string> installed, params string[] names)
        {
            foreach (var name in names)
            {
                // The first installed name in the list wins. 16 is only the base size, since
                // styles set their own fontSize.
                if (installed.Contains(name))
                {
                    // The chosen family first, then fallback families for
                    // glyphs it lacks.
                    return Font.CreateDynamicFontFromOSFont(
                        new[] { name, "Segoe UI", "Segoe UI Symbol", "Arial" },
                        16);
                }
            }

            // Null means no listed family is installed. Styles given a null font use the default.
            return null;
        }

        /// <summary>Eyebrow/heading treatment.
        /// Real letterspacing isn't possible in OnGUI — uppercasing is.</summary>
        public static string Caps(string s)
        {
            // Null and empty pass through unchanged. Invariant casing avoids culture-specific
            // results such as the Turkish dotted i.
            return string.IsNullOrEmpty(s) ? s : s.ToUpperInvariant();
        }

        /// <summary>Cached 1×1 solid texture.</summary>
        public static Texture2D Solid(Color c)
        {
            var hdr = (Color32)c;
            // Packs the four bytes into one int. A red of 128 or more makes the key negative,
            // which is still unique. Colours that round to the same bytes share the first texture
            // made, and RGBA32 stores only those bytes anyway.
            int key = (hdr.r << 24) | (hdr.g << 16) | (hdr.b << 8) | hdr.a;
            // Unity's overloaded == reports destroyed textures as null, so a destroyed entry is
            // rebuilt instead of returned. Every cache lookup below relies on the same rule.
            if (SolidCache.TryGetValue(key, out var hit) && hit != null)
            {
                return hit;
            }

            // HideAndDontSave keeps the texture across scene loads and out of unused-asset
            // unloading. Cache entries are never removed, so each distinct colour's texture is
            // kept from then on.
            var tex = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            tex.SetPixel(0, 0, c);
            tex.Apply();
            SolidCache[key] = tex;
            return tex;
        }

        /// <summary>
        /// Chamfered-corner fill with optional 1px stroke, baked at natural
        /// size so it can be drawn as a 9-slice at any rect.
        /// <paramref name="highlight"/> adds the faint top white line when
        /// there is no stroke.
        /// </summary>
        public static Texture2D Chamfer(Color fill, int cut, Color? stroke = null, bool highlight = true)
        {
            // A null stroke becomes an empty string in the key. Colours are keyed as Color32, so
            // fills that round to the same bytes share one texture.
            string key = "ch" + (Color32)fill + cut + stroke + highlight;
            if (ShapeCache.TryGetValue(key, out var hit) && hit != null)
            {
                return hit;
            }

            // The texture is the two cuts plus an 8px middle, so cut 14 gives 36px. The 9-slice
            // border must be at least cut or the bevel stretches. Window uses 16 for cut 14, which
            // leaves a 4px stretched centre.
            int size = cut * 2 + 8;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
            };
            var px = new Color[size * size];
            // Anti-aliased chamfer: signed coverage against the cut edge.
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Corner distance from the bevelled diagonal (45°).
                    float rTop = (x + (size - 1 - y)) - (cut - 0.5f);
                    float rBottom = (size - 1 - x) + y - (cut - 0.5f);
                    float inside = Mathf.Min(rTop, rBottom);
                    // rTop/rBottom are axis distances to the 45° edge; convert
                    // to true (diagonal) distance before anti-aliasing.
                    float cover = Mathf.Clamp01(inside / 1.4142f + 0.5f);
                    if (cover <= 0f)
                    {
                        px[y * size + x] = Color.clear;
                        continue;
                    }

                    Color col = fill;
                    // The edge test also follows the diagonal (rTop or rBottom under 1.5), so the
                    // stroke traces the bevel and not only the square border.
                    bool onEdge = x == 0 || y == 0 || x == size - 1 || y == size - 1 ||
                                  rTop < 1.5f || rBottom < 1.5f;
                    // The top row always counts as edge, so the highlight branch below only runs
                    // when stroke is null.
                    if (stroke != null && onEdge)
                    {
                        // The stroke is blended in by its own alpha. The alpha takes the larger of
                        // fill and stroke so a faint fill doesn't thin the border.
                        col = Color.Lerp(fill, stroke.Value, stroke.Value.a);
                        col.a = Mathf.Max(fill.a, stroke.Value.a);
                    }
                    else if (highlight && y == size - 1)
                    {
                        // Faint top highlight.
                        col = Color.Lerp(fill, Color.white, 0.07f);
                    }

                    col.a *= cover;
                    px[y * size + x] = col;
                }
            }

            tex.SetPixels(px);
            tex.Apply();
            ShapeCache[key] = tex;
            return tex;
        }

        /// <summary>Plain 4px box with a fill and a 1px sharp border (key
        /// caps, chips, buttons). Point-filtered so the border stays crisp
        /// when 9-sliced.</summary>
        public static Texture2D Outline(Color fill, Color border)
        {
            string key = "ol" + (Color32)fill + (Color32)border;
            if (ShapeCache.TryGetValue(key, out var hit) && hit != null)
            {
                return hit;
            }

            var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = FilterMode.Point,
            };
            // Only the outer ring of the 4×4 is border. With border (1,1,1,1), the 2×2 fill centre
            // is what stretches.
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 4; x++)
                {
                    bool edge = x == 0 || y == 0 || x == 3 || y == 3;
                    tex.SetPixel(x, y, edge ? border : fill);
                }
            }

            tex.Apply();
            ShapeCache[key] = tex;
            return tex;
        }

        /// <summary>Row surface with a left accent bar (barWidth px of bar
        /// color, then body fill) — cached 3px-tall strip.</summary>
        public static Texture2D LeftBar(Color fill, Color bar, int barWidth = 3)
        {
            string key = "lb" + (Color32)fill + (Color32)bar + barWidth;
            if (ShapeCache.TryGetValue(key, out var hit) && hit != null)
            {
                return hit;
            }

            // The strip is barWidth bar columns plus 3 fill columns. Callers slice it with border
            // (4,1,1,1), so the left slice holds the 3px bar plus one fill column. Only fill is
            // stretched and the bar keeps its width. Point filtering keeps the bar edge hard.
            int w = barWidth + 3;
            var tex = new Texture2D(w, 3, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = FilterMode.Point,
            };
            for (int y = 0; y < 3; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    tex.SetPixel(x, y, x < barWidth ? bar : fill);
                }
            }

            tex.Apply();
            ShapeCache[key] = tex;
            return tex;
        }

        /// <summary>Horizontal strip that is opaque through the middle and
        /// fades to transparent at each end — a hairline dissolving at its
        /// ends.</summary>
        /// <param name="c">Strip color.</param>
        /// <param name="fadeFraction">Share of the strip that ramps to
        /// transparent at each end (default ~16%).</param>
        public static Texture2D FadeStrip(Color c, float fadeFraction = 0.16f)
        {
            string key = "fs" + (Color32)c + fadeFraction;
            if (ShapeCache.TryGetValue(key, out var hit) && hit != null)
            {
                return hit;
            }

            const int w = 256;
            var tex = new Texture2D(w, 1, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp,
            };
            for (int x = 0; x < w; x++)
            {
                float t = x / (float)(w - 1);
                // Each end ramps over fadeFraction of the width: 0.16 of 256px is about 41px. At x
                // = 20, t is 0.078, fade is 0.49 and the smoothstepped alpha factor is 0.485.
                float fade = Mathf.Clamp01(Mathf.Min(t, 1f - t) / fadeFraction);
                // Smoothstep the ramp so the dissolve has no visible steps.
                float a = c.a * fade * fade * (3f - 2f * fade);
                tex.SetPixel(x, 0, new Color(c.r, c.g, c.b, a));
            }

            tex.Apply();
            ShapeCache[key] = tex;
            return tex;
        }

        /// <summary>Horizontal 2-stop gradient strip.</summary>
        public static Texture2D Gradient(Color a, Color b)
        {
            string key = "gr" + (Color32)a + (Color32)b;
            if (ShapeCache.TryGetValue(key, out var hit) && hit != null)
            {
                return hit;
            }

            const int w = 128;
            // Clamp wrap keeps bilinear sampling from blending b back into a at the ends.
            var tex = new Texture2D(w, 1, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp,
            };
            for (int x = 0; x < w; x++)
            {
                // Dividing by w-1 makes the first and last pixels exactly a and b.
                tex.SetPixel(x, 0, Color.Lerp(a, b, x / (float)(w - 1)));
            }

            tex.Apply();
            ShapeCache[key] = tex;
            return tex;
        }

        /// <summary>Anti-aliased white diamond, filled or hollow.</summary>
        public static Texture2D Diamond(bool hollow = false)
        {
            string key = hollow ? "dmh" : "dm";
            if (ShapeCache.TryGetValue(key, out var hit) && hit != null)
            {
                return hit;
            }

            const int s = 64;
            const float c = s / 2f - 0.5f;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    float manhattan = Mathf.Abs(x - c) + Mathf.Abs(y - c);
                    // c = 31.5 sits between the two middle pixels, so the diamond is symmetric.
                    // Manhattan distance gives the 45° sides, and the +0.5 gives a one-pixel
                    // anti-aliased rim.
                    float fill = Mathf.Clamp01(c - manhattan + 0.5f);
                    float a = hollow
                        ? fill * Mathf.Clamp01(manhattan - (c - 9f) + 0.5f)
                        : fill;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }

            tex.Apply();
            ShapeCache[key] = tex;
            return tex;
        }

        /// <summary>Circular progress arc (white, alpha mask — draw it tinted
        /// over a track). <paramref name="fraction"/> is the progress
        /// (1 = full circle), quantized to 60 steps of 6° so the texture
        /// cache stays bounded — a smooth sweep would allocate a new texture
        /// per frame.</summary>
        public static Texture2D Ring(float fraction, int thickness = 5)
        {
            // A fraction of 0.5 gives step 30, a half ring. Values outside 0..1 clamp to an empty
            // or a full ring. The key is step plus thickness, so there are at most 61 textures per
            // thickness.
            int step = Mathf.Clamp(Mathf.RoundToInt(fraction * 60f), 0, 60);
            string key = "rg" + step + "_" + thickness;
            if (ShapeCache.TryGetValue(key, out var hit) && hit != null)
            {
                return hit;
            }

            const int s = 96;
            // c is a half-integer, so dx and dy are never zero and step 0 draws nothing.
            const float c = s / 2f - 0.5f;
            const float outer = c - 1f;
            float angle = step / 60f;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            for (int y = 0; y < s; y++)
            {
                for (int x = 0; x < s; x++)
                {
                    float dx = x - c;
                    float dy = y - c;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // An anti-aliased band between outer (46.5) and outer - thickness. The default
                    // thickness 5 gives a band about 5px wide.
                    float a = Mathf.Clamp01(outer - dist + 0.5f) *
                              Mathf.Clamp01(dist - (outer - thickness) + 0.5f);
                    // Atan2(dx, dy) measures from +y, which is the top row since row 0 is the
                    // bottom. The sweep therefore starts at 12 o'clock and runs toward +x,
                    // clockwise on screen. Negative results are folded so t lies in [0, 1).
                    float t = Mathf.Atan2(dx, dy) / (2f * Mathf.PI);
                    if (t < 0f)
                    {
                        t += 1f;
                    }

                    if (t > angle)
                    {
                        a = 0f;
                    }

                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }

            tex.Apply();
            ShapeCache[key] = tex;
            return tex;
        }

        /// <summary>Filled downward triangle.</summary>
        public static Texture2D TriangleDown()
        {
            if (ShapeCache.TryGetValue("tri", out var hit) && hit != null)
            {
                return hit;
            }

            const int w = 44;
            const int h = 32;
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
            };
            for (int y = 0; y < h; y++)
            {
                // half grows from 0 on row 0 (the bottom) to w/2 on the top row, so the apex
                // points down when drawn. On the top row, half 22 covers all 44 columns.
                float half = (w / 2f) * (y / (float)(h - 1));
                for (int x = 0; x < w; x++)
                {
                    float fromCenter = Mathf.Abs(x + 0.5f - (w / 2f));
                    float a = Mathf.Clamp01(half - fromCenter + 0.5f);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            }

            tex.Apply();
            ShapeCache["tri"] = tex;
            return tex;
        }

        /// <summary>Warm-charcoal panel: charcoal fill, chamfered corners,
        /// faint top highlight.</summary>
        public static GUIStyle Window;

        public static GUIStyle Title;
        public static GUIStyle Kicker;
        public static GUIStyle Section;
        public static GUIStyle Label;
        public static GUIStyle LabelStrong;
        public static GUIStyle Muted;
        public static GUIStyle Small;
        public static GUIStyle Value;
        public static GUIStyle Warning;

        /// <summary>Secondary control: raised charcoal, stroked, hover gold.</summary>
        public static GUIStyle Button;

        /// <summary>Primary CTA: solid gold, ink text, hover gold-bright.</summary>
        public static GUIStyle Primary;

        public static GUIStyle Ghost;

        /// <summary>Destructive confirm: red-tinted fill, red border, red
        /// text; hover deepens the tint.</summary>
        public static GUIStyle DangerButton;

        /// <summary>× close button: hover tints red.</summary>
        public static GUIStyle Close;

        /// <summary>Keybind key cap: small charcoal box with a steel border,
        /// gold on hover.</summary>
        public static GUIStyle KeyCap;

        /// <summary>Same key cap while it is waiting to capture the next key:
        /// gold-tinted fill, gold border and text.</summary>
        public static GUIStyle KeyCapActive;

        /// <summary>Key cap for a binding whose key collides with another
        /// bind's: danger-red border, light-red text.</summary>
        public static GUIStyle KeyCapConflict;

        public static GUIStyle Field;

        public static GUIStyle Nav;
        public static GUIStyle NavActive;

        /// <summary>Row surface: faint raised fill.</summary>
        public static GUIStyle Row;

        /// <summary>Active row: gold-tinted fill.</summary>
        public static GUIStyle RowActive;

        /// <summary>Row with the left danger-red bar.</summary>
        public static GUIStyle RowConflict;

        public static GUIStyle Box;

        /// <summary>Chip for banners (steel-line bordered text badge).</summary>
        public static GUIStyle Chip;

        public static GUIStyle SliderBg;
        public static GUIStyle SliderThumb;
        public static GUIStyle Divider;
        public static GUIStyle Status;

        /// <summary>Build (or rebuild) the styles. Cheap — only rebuilds
        /// when the styles were never built or their textures were lost.</summary>
        public static void Ensure()
        {
            // Unity reports a destroyed background texture as null, so losing the textures
            // triggers a full rebuild on the next call.
            if (_ready && Window != null && Window.normal.background != null)
            {
                return;
            }

            // Every style below is replaced wholesale on each rebuild.
            _ready = true;
            Font display = Display;
            Font body = Body;

            // Border 16 covers the 14px chamfer plus 2px, so the bevel stays unscaled at any
            // window size.
            Window = new GUIStyle
            {
                normal = { background = Chamfer(Panel, 14) },
                border = new RectOffset(16, 16, 16, 16),
                padding = new RectOffset(0, 0, 0, 0)
            };
            Title = TextStyle(display, 24, FontStyle.Bold, Text);
            Kicker = TextStyle(display, 11, FontStyle.Bold, Dim);
            Section = TextStyle(display, 13, FontStyle.Bold, Gold);
            Section.padding = new RectOffset(2, 0, 10, 6);

            Label = TextStyle(body, 14, FontStyle.Normal, Text);
            LabelStrong = TextStyle(body, 15, FontStyle.Bold, Text);
            Muted = TextStyle(body, 12, FontStyle.Normal, Dim);
            Muted.wordWrap = true;
            Small = TextStyle(display, 11, FontStyle.Bold, Dim);
            Value = TextStyle(display, 15, FontStyle.Bold, Gold);
            Value.alignment = TextAnchor.MiddleRight;
            Warning = TextStyle(body, 12, FontStyle.Normal, DangerText);
            Warning.wordWrap = true;
            Status = TextStyle(body, 13, FontStyle.Bold, Teal);
            Status.wordWrap = true;

            Button = Btn(display,
                Outline(Raised2, Stroke),
                Outline(new Color(1f, 1f, 1f, 0.1f), new Color(1f, 1f, 1f, 0.3f)),
                Text, Gold);
            Ghost = Btn(display,
                Outline(new Color(0f, 0f, 0f, 0f), Stroke),
                Outline(new Color(1f, 1f, 1f, 0.06f), new Color(1f, 1f, 1f, 0.3f)),
                Text, Gold);
            Primary = Btn(display, Solid(Gold), Solid(GoldBright), Ink, Ink);
            // The pressed state is a darker gold than Gold.
            Primary.active.background = Solid(new Color32(201, 149, 51, 255));
            // Destructive confirm: red-tinted border and text.
            DangerButton = Btn(display,
                Outline(new Color(1f, 0.3f, 0.3f, 0.1f), Danger),
                Outline(new Color(1f, 0.3f, 0.3f, 0.2f), Danger),
                DangerText, Text);
            // Close buttons: translucent dark, red-tinted with a red border on hover.
            Close = Btn(display,
                Outline(new Color(1f, 1f, 1f, 0.05f), new Color(1f, 1f, 1f, 0.1f)),
                Outline(new Color(1f, 0.3f, 0.3f, 0.2f), Danger),
                Text, Text);
            Close.fontSize = 15;
            KeyCap = Btn(display,
                Outline(Raised2, Stroke),
                Outline(new Color(1f, 1f, 1f, 0.1f), Gold),
                Text, Gold);
            KeyCap.fontSize = 16;

            // 0.91, 0.7, 0.29 is Gold as floats (232/255, 178/255, 74/255), here at a lower alpha.
            KeyCapActive = Btn(display,
                Outline(new Color(0.91f, 0.7f, 0.29f, 0.16f), Gold),
                Outline(new Color(0.91f, 0.7f, 0.29f, 0.22f), Gold),
                Gold, Gold);
            KeyCapActive.fontSize = 16;

            KeyCapConflict = Btn(display,
                Outline(new Color(1f, 0.3f, 0.3f, 0.13f), Danger),
                Outline(new Color(1f, 0.3f, 0.3f, 0.22f), Danger),
                new Color32(255, 179, 173, 255), Text);
            KeyCapConflict.fontSize = 16;

            Field = new GUIStyle
            {
                font = body,
                fontSize = 15,
                alignment = TextAnchor.MiddleLeft,
                padding = new RectOffset(12, 12, 6, 6),
                normal = { background = Outline(new Color(1f, 1f, 1f, 0.05f), Stroke), textColor = Text },
                hover = { background = Outline(new Color(1f, 1f, 1f, 0.06f), new Color(1f, 1f, 1f, 0.25f)), textColor = Text },
                focused = { background = Outline(new Color(1f, 1f, 1f, 0.06f), Gold), textColor = Text },
                border = new RectOffset(1, 1, 1, 1),
                clipping = TextClipping.Clip,
            };

            // There is no normal background, so inactive tabs stay transparent until hovered.
            Nav = new GUIStyle
            {
                font = body,
                fontSize = 14,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleLeft,
                padding = new RectOffset(14, 10, 0, 0),
                fixedHeight = 40,
                margin = new RectOffset(0, 0, 1, 1),
                normal = { textColor = Soft },
                hover = { background = Solid(new Color(1f, 1f, 1f, 0.04f)), textColor = Text },
                active = { background = Solid(new Color(1f, 1f, 1f, 0.06f)), textColor = Text }
            };
            // Copies Nav and replaces only normal, hover and border, so the pressed state still
            // uses Nav's grey fill. The left border of 4 matches the 3px LeftBar plus one fill
            // column.
            NavActive = new GUIStyle(Nav)
            {
                normal = { background = LeftBar(new Color(0.91f, 0.7f, 0.29f, 0.12f), Gold), textColor = Text },
                // Hover must keep the gold tab — Nav's hover paints the
                // inactive grey and active tabs would read as unselected.
                hover = { background = LeftBar(new Color(0.91f, 0.7f, 0.29f, 0.16f), Gold), textColor = Text },
                border = new RectOffset(4, 1, 1, 1),
            };

            Row = new GUIStyle
            {
                // Every row sits on a faint raised surface.
                normal = { background = Solid(Raised) },
                padding = new RectOffset(14, 10, 8, 8),
                margin = new RectOffset(0, 0, 0, 4)
            };
            RowActive = new GUIStyle(Row)
            {
                // Active = gold-tinted fill.
                normal = { background = Solid(new Color(0.91f, 0.7f, 0.29f, 0.07f)) },
            };
            RowConflict = new GUIStyle(Row)
            {
                // Rows with a key collision get the left danger-red bar.
                normal = { background = LeftBar(new Color(1f, 0.3f, 0.3f, 0.07f), Danger) },
                border = new RectOffset(4, 1, 1, 1),
            };

            Box = new GUIStyle
            {
                normal = { background = Outline(new Color(1f, 1f, 1f, 0.02f), Line) },
                border = new RectOffset(1, 1, 1, 1),
                padding = new RectOffset(12, 12, 10, 10)
            };

            Chip = new GUIStyle
            {
                font = display,
                fontSize = 11,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(6, 6, 2, 2),
                border = new RectOffset(1, 1, 1, 1),
                normal = { background = Outline(new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 0.22f)), textColor = Text }
            };

            // A 1px line via fixedHeight, with zero margin so it sits flush.
            Divider = new GUIStyle { normal = { background = Solid(Line) }, fixedHeight = 1, margin = new RectOffset(0, 0, 0, 0) };

            // Slider: 4px steel-line track (override the GUISkin's own
            // background — leaving it blank shows the skin slider box).
            // Thumb = flat gold knob, hover brightens.
            SliderBg = new GUIStyle
            {
                normal = { background = Solid(new Color(1f, 1f, 1f, 0.14f)) },
                fixedHeight = 4,
                margin = new RectOffset(0, 0, 12, 12),
                padding = new RectOffset(0, 0, 0, 0),
                overflow = new RectOffset(0, 0, 0, 0),
            };
            // overflow draws the thumb 7px past its rect above and below without changing its
            // layout size.
            SliderThumb = new GUIStyle
            {
                normal = { background = Solid(Gold) },
                hover = { background = Solid(GoldBright) },
                active = { background = Solid(GoldBright) },
                fixedWidth = 12,
                fixedHeight = 18,
                overflow = new RectOffset(0, 0, 7, 7),
            };
        }

        /// <summary>
        /// Text styles have zero padding and clip, so callers control spacing.
        /// </summary>
        static GUIStyle TextStyle(Font font, int size, FontStyle style, Color color)
        {
            return new GUIStyle
            {
                font = font,
                fontSize = size,
                fontStyle = style,
                alignment = TextAnchor.MiddleLeft,
                normal = { textColor = color },
                padding = new RectOffset(0, 0, 0, 0),
                clipping = TextClipping.Clip
            };
        }

        /// <summary>
        /// active reuses the hover look and focused reuses normal, so keyboard focus doesn't look
        /// like hover.
        /// </summary>
        static GUIStyle Btn(Font font, Texture2D normal, Texture2D hover, Color text, Color hoverText)
        {
            return new GUIStyle
            {
                font = font,
                fontSize = 14,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(14, 14, 0, 0),
                margin = new RectOffset(3, 3, 0, 0),
                border = new RectOffset(1, 1, 1, 1),
                normal = { background = normal, textColor = text },
                hover = { background = hover, textColor = hoverText },
                active = { background = hover, textColor = hoverText },
                focused = { background = normal, textColor = text },
                clipping = TextClipping.Clip
            };
        }

        /// <summary>Eyebrow + title header with a gold left rule and close.</summary>
        public static bool Header(string kicker, string title, params Action[] extraButtons)
        {
            // Returns true only on the frame the close button is clicked. Closing is left to the
            // caller.
            bool close = false;
            GUILayout.BeginHorizontal(GUILayout.Height(72));
            GUILayout.Space(22);
            GUILayout.BeginVertical(GUILayout.Width(4));
            // Pushes the 32px gold rule 20px down inside the 72px header.
            GUILayout.Space(20);
            GUI.DrawTexture(GUILayoutUtility.GetRect(4, 32, GUILayout.Width(4), GUILayout.Height(32)), Solid(Gold));
            GUILayout.EndVertical();
            GUILayout.Space(14);
            GUILayout.BeginVertical();
            GUILayout.Space(16);
            GUILayout.Label(Caps(kicker), Kicker, GUILayout.Height(14));
            GUILayout.Label(Caps(title), Title, GUILayout.Height(28));
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();
            GUILayout.Space(16);
            GUILayout.BeginHorizontal();
            // Each action runs inside this horizontal group, left of the close button, so it
            // should lay out its own controls there. Null entries are skipped.
            foreach (var extra in extraButtons)
            {
                extra?.Invoke();
            }

            if (GUILayout.Button("✕", Close, GUILayout.Width(40), GUILayout.Height(40)))
            {
                close = true;
            }

            GUILayout.EndHorizontal();
            GUILayout.EndVertical();
            GUILayout.Space(20);
            GUILayout.EndHorizontal();
            Hairline();
            return close;
        }

        /// <summary>Full-width steel-line hairline.</summary>
        public static void Hairline()
        {
            GUI.DrawTexture(GUILayoutUtility.GetRect(1, 1, GUILayout.ExpandWidth(true), GUILayout.Height(1)), Solid(Line));
        }

        public static void SectionTitle(string text)
        {
            GUILayout.Label(Caps(text), Section);
        }

        // ---- switch button: gold-filled when on ----

        /// <summary>Pill switch, see <see cref="SwitchAt"/>.</summary>
        public static bool Switch(bool value, float width = 46f, float height = 24f)
        {
            return SwitchAt(GUILayoutUtility.GetRect(width, height, GUILayout.Width(width), GUILayout.Height(height)), value);
        }

        /// <summary>Pill switch at an explicit rect: translucent grey with a
        /// soft knob on the left when off; gold-filled with a dark knob on
        /// the right when on. Hover brightens either state.</summary>
        public static bool SwitchAt(Rect r, bool value)
        {
            // GUIStyle.none gives click handling with no drawing of its own. The visuals below are
            // painted only on Repaint. The toggled value is returned on the click frame, so the
            // caller must store it.
            if (GUI.Button(r, GUIContent.none, GUIStyle.none))
            {
                value = !value;
            }

            if (Event.current.type == EventType.Repaint)
            {
                bool hover = r.Contains(Event.current.mousePosition);
                GUI.DrawTexture(r, Solid(
                    value ? (hover ? GoldBright : Gold)
                          : new Color(1f, 1f, 1f, hover ? 0.2f : 0.14f)));
                // The knob is inset 3px on every side. A 24px-high switch gets an 18px knob,
                // placed 21px in from the right edge when on.
                float knob = r.height - 6f;
                // Flat knob, no shadow.
                GUI.DrawTexture(new Rect(value ? r.xMax - 3f - knob : r.x + 3f, r.y + 3f, knob, knob),
                    Solid(value ? Ink : Soft));
            }

            return value;
        }

        /// <summary>A setting row with the switch on its right.</summary>
        public static bool SwitchRow(bool value, string title, string description = null)
        {
            GUILayout.BeginHorizontal(Row);
            GUILayout.BeginVertical();
            GUILayout.Label(title, LabelStrong, GUILayout.Height(20));
            if (!string.IsNullOrEmpty(description))
            {
                GUILayout.Label(description, Muted);
            }

            GUILayout.EndVertical();
            GUILayout.Space(12);
            // 46 matches the default Switch width, so the column fits it exactly.
            GUILayout.BeginVertical(GUILayout.Width(46));
            GUILayout.FlexibleSpace();
            value = Switch(value);
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            return value;
        }

        // ---- slider row: label + gold value on top, steel track, gold thumb ----

        public static float SliderRow(float value, float min, float max, string title, string valueText, string description = null)
        {
            GUILayout.BeginVertical(Row);
            GUILayout.BeginHorizontal();
            GUILayout.Label(title, LabelStrong, GUILayout.Height(20));
            GUILayout.FlexibleSpace();
            GUILayout.Label(Caps(valueText), Value, GUILayout.Height(20));
            GUILayout.EndHorizontal();
            // Returns whatever the slider produced within min..max. The label shows valueText,
            // which the caller formats separately.
            value = GUILayout.HorizontalSlider(value, min, max, SliderBg, SliderThumb);
            if (!string.IsNullOrEmpty(description))
            {
                GUILayout.Label(description, Muted);
            }

            GUILayout.EndVertical();
            return value;
        }

        /// <summary>Keybind text hint: a bordered chip of the key plus its
        /// meaning, laid out inline in the caller's horizontal group.</summary>
        public static void KeyHint(string key, string text)
        {
            // Lays out inline, so it must be called inside a horizontal group. The trailing 16px
            // separates consecutive hints.
            GUILayout.Label(Caps(key), Chip, GUILayout.Height(20));
            GUILayout.Space(4);
            GUILayout.Label(text, Muted, GUILayout.Height(20));
            GUILayout.Space(16);
        }

        /// <summary>
        /// Text with a 1px dark outline: draws the label four times offset in
        /// translucent black, then the colored label on top, for legibility
        /// with no panel behind.
        /// </summary>
        /// <param name="r">Label rect.</param>
        /// <param name="text">Already-Caps'd text.</param>
        /// <param name="style">Label style (font/size/alignment).</param>
        /// <param name="color">Main text color.</param>
        /// <param name="alpha">Overall opacity multiplier for the faders.</param>
        public static void Outlined(Rect r, string text, GUIStyle style, Color color, float alpha = 1f)
        {
            // The style is shared, so its text colour is swapped for the shadow passes and
            // restored afterwards. alpha scales both the shadow and the main colour.
            Color prev = style.normal.textColor;
            style.normal.textColor = new Color(0f, 0f, 0f, 0.75f * alpha);
            // Four 1px diagonal offsets form the outline.
            GUI.Label(new Rect(r.x + 1f, r.y + 1f, r.width, r.height), text, style);
            GUI.Label(new Rect(r.x - 1f, r.y + 1f, r.width, r.height), text, style);
            GUI.Label(new Rect(r.x + 1f, r.y - 1f, r.width, r.height), text, style);
            GUI.Label(new Rect(r.x - 1f, r.y - 1f, r.width, r.height), text, style);
            style.normal.textColor = new Color(color.r, color.g, color.b, color.a * alpha);
            GUI.Label(r, text, style);
            style.normal.textColor = prev;
        }

        /// <summary>
        /// Draws a texture tinted by GUI.color (Unity multiplies the texture
        /// by GUI.color), restoring the previous color afterwards.
        /// </summary>
        public static void Tint(Rect r, Texture tex, Color color)
        {
            // GUI.color multiplies the texture, so white textures such as Diamond and Ring take
            // the given colour exactly.
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(r, tex);
            GUI.color = previous;
        }

        /// <summary>
        /// Draws a texture at an explicit rect as a 9-slice with the given
        /// border and opacity, so chamfered corners keep their size at any
        /// rect. Repaint-only.
        /// </summary>
        public static void Panel9(Rect r, Texture2D tex, int border, float alpha = 1f)
        {
            // GUIStyle.Draw paints only during Repaint, so layout and input events return early.
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }

            GUIStyle style = PanelStyleFor(tex, border);
            Color previous = GUI.color;
            // GUI.color tints the draw, so alpha fades the whole panel. The previous colour is
            // restored so later controls aren't faded too.
            GUI.color = new Color(1f, 1f, 1f, alpha);
            style.Draw(r, false, false, false, false);
            GUI.color = previous;
        }

        static GUIStyle PanelStyleFor(Texture2D tex, int border)
        {
            // Styles are cached per texture, so the border from the first call for a texture is
            // kept. Later calls with a different border reuse that style.
            if (!PanelStyles.TryGetValue(tex, out GUIStyle style) || style == null)
            {
                style = new GUIStyle
                {
                    normal = { background = tex },
                    border = new RectOffset(border, border, border, border),
                };
                PanelStyles[tex] = style;
            }

            return style;
        }

        /// <summary>
        /// Cached font + size + style + alignment GUIStyle for HUD labels,
        /// using the display or the body font.
        /// </summary>
        public static GUIStyle HudText(bool display, int size,
                                       TextAnchor anchor = TextAnchor.MiddleCenter,
                                       FontStyle style = FontStyle.Bold)
        {
            // There is one style per font choice, size, anchor and font style. The font is read
            // when the style is created, so a null Display or Body keeps the default font for that
            // style.
            string styleKey = (display ? "d" : "b") + size + anchor + style;
            if (!HudStyles.TryGetValue(styleKey, out GUIStyle s) || s == null)
            {
                s = new GUIStyle
                {
                    font = display ? Display : Body,
                    fontSize = size,
                    fontStyle = style,
                    alignment = anchor,
                    // Overflow so long lines are not truncated.
                    clipping = TextClipping.Overflow,
                    wordWrap = false,
                };
                HudStyles[styleKey] = s;
            }

            return s;
        }

        static readonly Dictionary<Texture2D, GUIStyle> PanelStyles = new Dictionary<Texture2D, GUIStyle>();
        static readonly Dictionary<string, GUIStyle> HudStyles = new Dictionary<string, GUIStyle>();
    }
}
