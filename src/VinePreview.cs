/*
 * Keeps one tinted copy of a bean's vine prefab, with its physics removed, as a preview under a
 * hidden root that survives scene loads. Show builds the copy on its first call. On every call it
 * then moves the copy, points its up axis along the direction, sets its length and recolours it.
 * Once built, the copy keeps the prefab it came from, even if a later Show passes another bean,
 * until Clear destroys it.
 */
using System;
using Peak;
using UnityEngine;

namespace MagicBeanDirectedGrowth;

internal static class VinePreview
{
    private const string StalkPath = "VineOrigin/Stalk";
    private static GameObject? _root;
    private static GameObject? _preview;
    private static readonly MaterialPropertyBlock Mpb = new();

    public static GameObject Root
    {
        get
        {
            if (_root == null)
            {
                _root = new GameObject("MagicBeanDirectedGrowthPreviewRoot");
                UnityEngine.Object.DontDestroyOnLoad(_root);
                _root.hideFlags = HideFlags.HideAndDontSave;
            }
            return _root;
        }
    }

    public static void Show(MagicBean bean, Vector3 pos, Vector3 dir, float length, Color color)
    {
        if (bean == null || bean.plantPrefab == null)
        {
            Clear();
            return;
        }
        if (_preview == null)
        {
            _preview = UnityEngine.Object.Instantiate(bean.plantPrefab.gameObject, Root.transform);
            if (_preview == null)
            {
                return;
            }
            _preview.name = "MagicBeanDirectedGrowthPreview";
            SetLayerRecursive(_preview, 0);
            // The cleanup helper, effect children, colliders and rigidbodies are removed so the
            // copy is visual only. Object.Destroy acts at the end of the frame.
            StripExtras(_preview);
            PurgePhysics(_preview);
        }
        _preview.transform.SetPositionAndRotation(pos, Quaternion.identity);
        if (dir.sqrMagnitude > 1e-6f)
        {
            _preview.transform.up = dir.normalized;
        }
        Shape(_preview, length);
        ApplyColor(_preview, color);
    }

    public static void Clear()
    {
        if (_preview != null)
        {
            UnityEngine.Object.Destroy(_preview);
        }
        _preview = null;
    }

    private static void Shape(GameObject preview, float length)
    {
        var vine = preview.GetComponent<MagicBeanVine>();
        if (vine == null)
        {
            return;
        }
        // Length is held at 0.01 or more, so a request of 0 shapes a vine 0.01 long.
        var clamped = Mathf.Max(0.01f, length);
        vine.growingSpeed = 1f;
        var shaped = false;
        try
        {
            // Calls the grow method directly on this local copy, not over the network.
            vine.RPC_GrowVine(clamped, float.MinValue, default);
            shaped = true;
        }
        catch (Exception e)
        {
            Plugin.LogError("预览藤蔓成型失败：" + e.Message);
        }
        // If growing threw, the origin is scaled directly instead: maxWidth, at least 0.01, on x
        // and z, and the clamped length on y.
        if (!shaped && vine.vineOriginTransform != null)
        {
            var width = Mathf.Max(0.01f, vine.maxWidth);
            vine.vineOriginTransform.localScale = new Vector3(width, clamped, width);
        }
        // Growth, the vine component and all animators are then stopped, so the preview holds the
        // shape set here.
        vine.growingSpeed = 0f;
        vine.enabled = false;
        var animators = preview.GetComponentsInChildren<Animator>();
        for (var i = 0; i < animators.Length; i++)
        {
            animators[i].enabled = false;
        }
    }

    private static void ApplyColor(GameObject preview, Color color)
    {
        var stalk = preview.transform.Find(StalkPath);
        if (stalk == null)
        {
            return;
        }
        var renderer = stalk.GetComponent<Renderer>();
        if (renderer == null)
        {
            return;
        }
        var shown = color;
        if (Plugin.PreviewPulse.Value)
        {
            // Brightness swings between 0.44 and 1.0 of the colour, driven by unscaled time. One
            // cycle lasts about 1.05 seconds.
            var factor = 0.72f + (0.28f * Mathf.Sin(Time.unscaledTime * 6f));
            shown = new Color(color.r * factor, color.g * factor, color.b * factor, color.a);
        }
        // The configured alpha replaces the colour's own and is held to 0.2–1: a setting of 0.1
        // gives 0.2.
        shown.a = Mathf.Clamp(Plugin.PreviewAlpha.Value, 0.2f, 1f);
        // Reading the block first keeps any values already on it. Both colour properties are set
        // so that shaders reading either one pick up the tint, without changing the shared
        // material.
        renderer.GetPropertyBlock(Mpb);
        Mpb.SetColor("_Color", shown);
        Mpb.SetColor("_BaseColor", shown);
        renderer.SetPropertyBlock(Mpb);
    }

    private static void StripExtras(GameObject preview)
    {
        var helper = preview.GetComponent<PhotonCleanupHelper>();
        if (helper != null)
        {
            UnityEngine.Object.Destroy(helper);
        }
        for (var i = preview.transform.childCount - 1; i >= 0; i--)
        {
            var child = preview.transform.GetChild(i);
            if (child.name.StartsWith("VFX") || child.name.StartsWith("SFX"))
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
    }

    private static void PurgePhysics(GameObject preview)
    {
        var colliders = preview.GetComponentsInChildren<Collider>();
        for (var i = 0; i < colliders.Length; i++)
        {
            UnityEngine.Object.Destroy(colliders[i]);
        }
        var bodies = preview.GetComponentsInChildren<Rigidbody>();
        for (var i = 0; i < bodies.Length; i++)
        {
            UnityEngine.Object.Destroy(bodies[i]);
        }
    }

    private static void SetLayerRecursive(GameObject go, int layer)
    {
        go.layer = layer;
        for (var i = 0; i < go.transform.childCount; i++)
        {
            SetLayerRecursive(go.transform.GetChild(i).gameObject, layer);
        }
    }
}
