/*
 * Draws the aim readout on every GUI pass while the controller reports an active selection and the
 * mod is enabled. The readout has a guide line with distance ticks and an arrow from the offset
 * root to the reachable end, ring markers at both ends and a dark text box beside the crosshair.
 * All values come from DirectedGrowthController's properties, and the overlay caches only the
 * camera, a font and a GUIStyle. Every world point passes through TryProject, and an element whose
 * point falls behind the camera is skipped for that pass.
 */
using System;
using UnityEngine;

namespace MagicBeanDirectedGrowth
{
    /// <summary>
    /// OnGUI overlay that draws the growth guide line, start/end markers and info text.
    /// Geometry goes through SelectionOverlayDraw.
    /// World points are projected with camera.WorldToScreenPoint (bottom-left origin) and
    /// flipped to GUI coords (y from top) for drawing. The info box is clamped to the screen.
    /// </summary>
    public class HintOverlay : MonoBehaviour
    {
        private GUIStyle _style;
        private Font _font;
        private Camera _cam;

        void OnGUI()
        {
            DirectedGrowthController controller = DirectedGrowthController.Instance;
            if (controller == null || !controller.IsSelecting || !Plugin.Enabled.Value)
            {
                return;
            }

            // The camera is resolved lazily and cached; if none exists yet, nothing is drawn on
            // this pass.
            Camera cam = Cam;
            if (cam == null)
            {
                return;
            }

            // Building the style needs GUI.skin, which Unity allows only inside OnGUI, so the
            // style is created here on first use.
            EnsureStyle();

            Vector3 start = controller.StartPos;
            // The reachable end is used instead of the true target, so the line and the end marker
            // stop where the vine would stop.
            Vector3 reach = controller.ReachableEndPos;

            if (Plugin.ShowGuideLine.Value)
            {
                DrawGuide(cam, controller, start, reach);
            }
            if (Plugin.ShowMarkers.Value)
            {
                DrawMarkers(cam, controller, start, reach);
            }
            // The text box appears when either the info bar or the hint is enabled; DrawInfo
            // chooses which lines to include.
            if (Plugin.ShowInfoBar.Value || Plugin.ShowHint.Value)
            {
                DrawInfo(controller);
            }
        }

        void DrawGuide(Camera cam, DirectedGrowthController controller, Vector3 start, Vector3 reach)
        {
            Vector2 s;
            Vector2 e;
            // Both ends must be in front of the camera; if either one projects behind it, the
            // line, ticks and arrow are all skipped.
            if (!TryProject(cam, start, out s) || !TryProject(cam, reach, out e))
            {
                return;
            }

            // Width is clamped to 1–12 px whatever the config holds; the default of 2.5 gives an
            // arrow size of 2.5 × 4.5 = 11.25, inside the 9–24 clamp.
            float width = Mathf.Clamp(Plugin.LineWidth.Value, 1f, 12f);
            Color color = controller.CurrentColor;
            SelectionOverlayDraw.DrawLine(s, e, width, color);

            if (Plugin.ShowTicks.Value)
            {
                // Ticks are drawn before the chevron, so the arrow head lies over any tick near
                // the end.
                DrawTicks(cam, controller, start, width);
            }

            // Arrow head at the reachable end pointing along the growth direction.
            SelectionOverlayDraw.DrawChevron(e, e - s, Mathf.Clamp(width * 4.5f, 9f, 24f), width, color);
        }

        void DrawTicks(Camera cam, DirectedGrowthController controller, Vector3 start, float width)
        {
            float spacing = Mathf.Clamp(Plugin.TickSpacing.Value, 0.5f, 50f);
            Vector3 dir = controller.Direction;
            // Only whole intervals inside the reachable length get ticks: 7.3 m with 2 m spacing
            // gives 3 ticks at 2, 4 and 6 m, and a length shorter than one interval gives none.
            int count = Mathf.FloorToInt(controller.Reachable / spacing);
            Color color = controller.CurrentColor;
            color.a = 0.8f;

            for (int i = 1; i <= count; i++)
            {
                Vector3 point = start + dir * (i * spacing);
                Vector2 p0;
                Vector2 p1;
                // The tick's screen direction comes from projecting a second point 0.5 m further
                // along the vine; a tick is dropped when either point is behind the camera.
                if (TryProject(cam, point, out p0) && TryProject(cam, point + dir * 0.5f, out p1))
                {
                    SelectionOverlayDraw.DrawTick(p0, p1 - p0, Mathf.Max(1f, width * 0.7f), 6f, color);
                }
            }
        }

        void DrawMarkers(Camera cam, DirectedGrowthController controller, Vector3 start, Vector3 reach)
        {
            Vector2 s;
            if (TryProject(cam, start, out s))
            {
                // The start marker has a fixed colour and the end marker takes the status colour,
                // so the two can be told apart.
                SelectionOverlayDraw.DrawRing(s, MarkerRadius(cam, start), new Color(0.3f, 0.7f, 1f, 0.95f));
            }

            Vector2 e;
            if (TryProject(cam, reach, out e))
            {
                SelectionOverlayDraw.DrawRing(e, MarkerRadius(cam, reach), controller.CurrentColor);
            }
        }

        float MarkerRadius(Camera cam, Vector3 world)
        {
            const float baseRadius = 9f;
            const float refDistance = 12f;
            if (!Plugin.MarkerScaleByDistance.Value)
            {
                return baseRadius;
            }
            float d = Vector3.Distance(cam.transform.position, world);
            // The radius is 9 px scaled by 12 m over the camera distance and clamped to 0.55–2.4.
            // At 6 m the scale is 2 (18 px), and at 24 m it is 0.5, which rises to 0.55 (4.95 px).
            // Anything closer than 5 m hits the 2.4 cap (21.6 px), and Max(1, d) prevents a
            // division by zero.
            float scale = Mathf.Clamp(refDistance / Mathf.Max(1f, d), 0.55f, 2.4f);
            return baseRadius * scale;
        }

        void DrawInfo(DirectedGrowthController controller)
        {
            string distanceText = controller.Distance.ToString("0.0");
            string horizontalText = controller.HorizontalDistance.ToString("0.0");
            string heightText = Signed(controller.HeightDiff);
            string pitchText = controller.PitchDeg.ToString("0");
            string lengthText = controller.Reachable.ToString("0.0");
            string capText = controller.MaxLength.ToString("0.0");
            string statusText = controller.StatusText;

            string line1 = L10n.T(
                "距离 " + distanceText + "m   水平 " + horizontalText + "m   高差 " + heightText + "m   仰角 " + pitchText + "度",
                "Dist " + distanceText + "m   Horiz " + horizontalText + "m   dY " + heightText + "m   Pitch " + pitchText + "°");
            string line2 = L10n.T(
                "长度 " + lengthText + " / 上限 " + capText + "m   " + statusText,
                "Length " + lengthText + " / Max " + capText + "m   " + statusText);
            string key = Plugin.SelectKey.Value.ToString();
            string line3 = L10n.T(
                "[" + key + "] 取消   投掷键 确认",
                "[" + key + "] Cancel   Throw key Confirm");

            // The final else is reached only with ShowHint on, because OnGUI calls this method
            // only when at least one of the two flags is set.
            string[] lines;
            if (Plugin.ShowInfoBar.Value && Plugin.ShowHint.Value)
            {
                lines = new[] { line1, line2, line3 };
            }
            else if (Plugin.ShowInfoBar.Value)
            {
                lines = new[] { line1, line2 };
            }
            else
            {
                lines = new[] { line3 };
            }

            const float padding = 10f;
            float lineHeight = Mathf.Max(24f, _style.fontSize + 8f);

            // The box width follows the widest line as measured by the style, so it changes with
            // the language and with the numbers shown.
            float width = 0f;
            for (int i = 0; i < lines.Length; i++)
            {
                width = Mathf.Max(width, _style.CalcSize(new GUIContent(lines[i])).x);
            }

            float boxWidth = width + padding * 2f;
            float boxHeight = lineHeight * lines.Length + padding * 2f;

            // The box sits 24 px right of and 30 px below screen centre and is then held 8 px
            // inside the screen edges; Max(8, ...) keeps the upper bound at least 8 when the box
            // is larger than the screen, so Clamp never gets an inverted range.
            float x = Mathf.Clamp(Screen.width * 0.5f + 24f, 8f, Mathf.Max(8f, Screen.width - boxWidth - 8f));
            float y = Mathf.Clamp(Screen.height * 0.5f + 30f, 8f, Mathf.Max(8f, Screen.height - boxHeight - 8f));
            Rect box = new Rect(x, y, boxWidth, boxHeight);

            SelectionOverlayDraw.DrawRect(box, new Color(0f, 0f, 0f, 0.78f));

            for (int i = 0; i < lines.Length; i++)
            {
                Rect r = new Rect(box.x + padding, box.y + padding + i * lineHeight, width, lineHeight);
                Color prev = GUI.color;
                // Each line is drawn twice, first offset 1.5 px in near-black as a shadow and then
                // in white on top; GUI.color is restored in between so the tint does not reach the
                // main label.
                GUI.color = new Color(0f, 0f, 0f, 0.9f);
                GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), lines[i], _style);
                GUI.color = prev;
                GUI.Label(r, lines[i], _style);
            }
        }

        static string Signed(float v)
        {
            // Only non-negative values get an explicit plus, because negatives already carry a
            // minus from ToString: 2.34 shows as +2.3 and -1.0 as -1.0.
            return (v >= 0f ? "+" : "") + v.ToString("0.0");
        }

        static bool TryProject(Camera cam, Vector3 world, out Vector2 screen)
        {
            Vector3 p = cam.WorldToScreenPoint(world);
            // Points behind the camera, or within 0.05 in front of it, are rejected because
            // WorldToScreenPoint would mirror them onto the screen.
            if (p.z <= 0.05f)
            {
                screen = default(Vector2);
                return false;
            }
            screen = new Vector2(p.x, Screen.height - p.y);
            return true;
        }

        Camera Cam
        {
            get
            {
                if (_cam == null)
                {
                    MainCamera mainCamera = MainCamera.instance;
                    // The game's MainCamera component is preferred and Camera.main is the
                    // fallback; a destroyed camera compares equal to null, so the cache refills
                    // after it is gone.
                    _cam = mainCamera != null ? mainCamera.GetComponent<Camera>() : Camera.main;
                }
                return _cam;
            }
        }

        void EnsureStyle()
        {
            if (_style != null) return;
            // The font lookup runs only while the style is being built; if no listed font is
            // available, the style keeps the default skin font.
            if (_font == null) _font = TryCreateCjkFont();

            _style = new GUIStyle(GUI.skin.label)
            {
                fontSize = 16,
                padding = new RectOffset(0, 0, 0, 0),
                richText = false,
                wordWrap = false,
                clipping = TextClipping.Overflow,
                alignment = TextAnchor.MiddleLeft,
            };
            if (_font != null) _style.font = _font;
            _style.normal.textColor = Color.white;
        }

        /// <summary>Dynamic font from an installed CJK OS font so Chinese renders in OnGUI.</summary>
        static Font TryCreateCjkFont()
        {
            string[] names = { "Microsoft YaHei UI", "Microsoft YaHei", "SimHei", "SimSun", "NSimSun", "Noto Sans CJK SC", "Source Han Sans SC", "Arial Unicode MS" };
            try
            {
                // Unity uses the first listed name that is installed; an exception or a null
                // result leaves the default font in place.
                Font f = Font.CreateDynamicFontFromOSFont(names, 16);
                if (f != null) return f;
            }
            catch (Exception e)
            {
                Plugin.LogInfo("加载中文字体失败，使用默认字体：" + e.Message);
            }
            return null;
        }
    }
}
