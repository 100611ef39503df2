/*
 * BepInEx loads this entry point. Awake binds every config entry, applies the Harmony patches in
 * this assembly and creates one hidden, persistent GameObject that carries the controller and the
 * overlay. The other classes read the static ConfigEntry fields directly each frame, so changed
 * values take effect without a restart. The static helpers provide language toggling with saving,
 * tolerant hex colour parsing and null-guarded logging, and OnDestroy removes the patches and the
 * host object.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace MagicBeanDirectedGrowth
{
    /// <summary>魔豆定向生长 —— BepInEx mod.
    /// Press a key while holding a magic bean to set a root point, move to aim a target, then
    /// throw to grow a single straight, steerable vine in that direction.</summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "MagicBeanDirectedGrowth";
        public const string PluginName = "魔豆定向生长";
        public const string PluginVersion = "0.3.0";

        public static ConfigEntry<string> Language;
        public static ConfigEntry<KeyCode> LanguageKey;
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<KeyCode> SelectKey;
        public static ConfigEntry<bool> ConsumeBean;
        public static ConfigEntry<float> MaxSelectDistance;

        public static ConfigEntry<bool> ShowHint;
        public static ConfigEntry<bool> ShowGuideLine;
        public static ConfigEntry<bool> ShowMarkers;
        public static ConfigEntry<bool> ShowTicks;
        public static ConfigEntry<float> TickSpacing;
        public static ConfigEntry<float> LineWidth;
        public static ConfigEntry<bool> MarkerScaleByDistance;
        public static ConfigEntry<bool> ShowInfoBar;
        public static ConfigEntry<bool> PreviewPulse;
        public static ConfigEntry<float> PreviewAlpha;
        public static ConfigEntry<string> NormalColor;
        public static ConfigEntry<string> OverflowColor;
        public static ConfigEntry<string> BlockedColor;

        public static ConfigEntry<bool> LogSpawn;

        internal static ManualLogSource LoggerRef;
        internal static ConfigFile ConfigRef;

        Harmony _harmony;
        GameObject _host;

        void Awake()
        {
            // Logger and Config are stored first so the static LogInfo, LogError and
            // ToggleLanguage work from other classes; before this they do nothing.
            LoggerRef = Logger;
            ConfigRef = Config;

            Language = Config.Bind(
                "General", "Language", "Auto",
                new ConfigDescription(
                    "界面语言 / UI language：Auto 跟随系统，可选 中文 / English。运行时用 LanguageKey 切换。",
                    new AcceptableValueList<string>("Auto", "中文", "English")));

            // Language is bound and applied before the other entries because their descriptions
            // are chosen with L10n.T at bind time; they are written in the startup language and do
            // not follow a runtime toggle.
            L10n.Init(Language.Value);

            LanguageKey = Config.Bind(
                "General", "LanguageKey", KeyCode.None,
                new ConfigDescription(L10n.T("切换中英双语的快捷键，None 表示关闭。", "Hotkey to toggle Chinese/English; None disables.")));

            Enabled = Config.Bind(
                "General", "Enabled", true,
                new ConfigDescription(L10n.T("总开关。关闭后完全恢复原版行为。", "Master switch; disabling restores vanilla behavior.")));
            SelectKey = Config.Bind(
                "General", "SelectKey", KeyCode.Mouse1,
                new ConfigDescription(L10n.T("选择起点 / 取消选择的按键。手持魔豆时按一下设定起点，再按一下取消。", "Select start / cancel key. With a magic bean in hand, press once to set the start, again to cancel.")));
            ConsumeBean = Config.Bind(
                "General", "ConsumeBean", true,
                new ConfigDescription(L10n.T("生成藤蔓时是否消耗手中的魔豆（与原版一致）。", "Whether the held bean is consumed when the vine spawns (same as vanilla).")));
            // This distance limits both the root pick and the per-frame target pick, so it caps
            // how far away either point can be.
            MaxSelectDistance = Config.Bind(
                "General", "MaxSelectDistance", 200f,
                new ConfigDescription(L10n.T("准星拾取地形点的最远距离（米）。", "Maximum distance for picking a terrain point with the crosshair (meters).")));

            ShowHint = Config.Bind(
                "Visual", "ShowHint", true,
                new ConfigDescription(L10n.T("选择期间显示操作提示文字。", "Show the control hint text while selecting.")));
            ShowGuideLine = Config.Bind(
                "Visual", "ShowGuideLine", true,
                new ConfigDescription(L10n.T("从起点沿生长方向绘制引导射线与箭头（可穿墙看到）。", "Draw a guide ray and arrow from the start along the growth direction (visible through walls).")));
            ShowMarkers = Config.Bind(
                "Visual", "ShowMarkers", true,
                new ConfigDescription(L10n.T("标出起点与藤蔓顶端的标记（可穿墙看到）。", "Mark the start point and the vine tip (visible through walls).")));
            ShowTicks = Config.Bind(
                "Visual", "ShowTicks", true,
                new ConfigDescription(L10n.T("在引导射线上按固定间隔绘制距离刻度。", "Draw distance ticks at fixed intervals along the guide ray.")));
            TickSpacing = Config.Bind(
                "Visual", "TickSpacing", 2f,
                new ConfigDescription(L10n.T("刻度间隔（米）。", "Tick interval (meters).")));
            LineWidth = Config.Bind(
                "Visual", "LineWidth", 2.5f,
                new ConfigDescription(L10n.T("引导射线线宽（像素）。", "Guide ray line width (pixels).")));
            MarkerScaleByDistance = Config.Bind(
                "Visual", "MarkerScaleByDistance", true,
                new ConfigDescription(L10n.T("端点标记是否按距离缩放（近大远小）。", "Scale markers by distance (near larger, far smaller).")));
            ShowInfoBar = Config.Bind(
                "Visual", "ShowInfoBar", true,
                new ConfigDescription(L10n.T("在准星旁显示距离 / 水平距离 / 高度差 / 俯仰角 / 状态。", "Show distance / horizontal distance / height difference / pitch / status near the crosshair.")));
            PreviewPulse = Config.Bind(
                "Visual", "PreviewPulse", true,
                new ConfigDescription(L10n.T("预览藤蔓颜色明暗脉动，提示这是预览。", "Pulse the preview vine brightness to indicate it is a preview.")));
            PreviewAlpha = Config.Bind(
                "Visual", "PreviewAlpha", 0.85f,
                new ConfigDescription(L10n.T("预览藤蔓透明度（0.2~1）。着色器不支持透明时会自动回退为不透明。", "Preview vine opacity (0.2-1). Falls back to opaque if the shader does not support transparency.")));
            NormalColor = Config.Bind(
                "Visual", "NormalColor", "33CC66",
                new ConfigDescription(L10n.T("预览藤蔓正常（可完整到达终点）时的颜色，十六进制 RRGGBB。", "Preview color when the vine can fully reach the target, hex RRGGBB.")));
            OverflowColor = Config.Bind(
                "Visual", "OverflowColor", "FF8C1A",
                new ConfigDescription(L10n.T("终点超过藤蔓最大长度、被截断时的颜色，十六进制 RRGGBB。", "Preview color when the target exceeds the vine's max length, hex RRGGBB.")));
            BlockedColor = Config.Bind(
                "Visual", "BlockedColor", "E04040",
                new ConfigDescription(L10n.T("生长路径被地形挡住、无法到达终点时的颜色，十六进制 RRGGBB。", "Preview color when the growth path is blocked by terrain, hex RRGGBB.")));

            LogSpawn = Config.Bind(
                "Debug", "LogSpawn", false,
                new ConfigDescription(L10n.T("生成藤蔓时在日志中输出信息。", "Log information when a vine is spawned.")));

            _harmony = new Harmony(PluginGuid);
            // PatchAll applies every Harmony patch class declared in this assembly.
            _harmony.PatchAll(Assembly.GetExecutingAssembly());

            // DontDestroyOnLoad and HideAndDontSave keep the controller and overlay alive across
            // scene loads and out of the hierarchy and saved scenes; the controller registers
            // itself as Instance in its own Awake.
            _host = new GameObject("MagicBeanDirectedGrowthHost");
            UnityEngine.Object.DontDestroyOnLoad(_host);
            _host.hideFlags = HideFlags.HideAndDontSave;
            _host.AddComponent<DirectedGrowthController>();
            _host.AddComponent<HintOverlay>();

            LogInfo("v" + PluginVersion + L10n.T(" 已加载。", " loaded."));
        }

        void OnDestroy()
        {
            if (_harmony != null)
            {
                // Patches are removed before the host is destroyed; destroying the host runs the
                // controller's OnDestroy, which cancels any running aim and clears the preview.
                _harmony.UnpatchSelf();
                _harmony = null;
            }
            if (_host != null)
            {
                UnityEngine.Object.Destroy(_host);
                _host = null;
            }
        }

        internal static void ToggleLanguage()
        {
            L10n.Toggle();
            // One of the config's accepted values is written back and saved, so Init restores the
            // toggled language on the next start; the null checks cover a call made before Awake
            // has bound the entry.
            if (Language != null)
            {
                Language.Value = L10n.IsEnglish ? "English" : "中文";
                if (ConfigRef != null) ConfigRef.Save();
            }
        }

        internal static Color ParseColor(string raw, Color fallback)
        {
            if (string.IsNullOrEmpty(raw))
            {
                return fallback;
            }
            string value = raw.Trim();
            // Whitespace is trimmed and a missing leading # is added for TryParseHtmlString, so
            // A1B2C3 and #A1B2C3 parse the same.
            if (!value.StartsWith("#"))
            {
                value = "#" + value;
            }
            Color c;
            // Any string that TryParseHtmlString rejects, such as a non-hex value or a wrong digit
            // count, returns the fallback instead of throwing.
            if (!ColorUtility.TryParseHtmlString(value, out c))
            {
                return fallback;
            }
            return c;
        }

        internal static void LogInfo(string msg)
        {
            // Both log helpers do nothing until Awake has stored LoggerRef.
            if (LoggerRef != null) LoggerRef.LogInfo(msg);
        }

        internal static void LogError(string msg)
        {
            if (LoggerRef != null) LoggerRef.LogError(msg);
        }
    }
}
