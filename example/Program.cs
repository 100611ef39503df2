// The example host: it plays the loader's and the game's part around the plug-in, through the
// stand-ins in stubs/. It loads the plug-in as BepInEx does, builds a small scene, then reads one
// command a line from standard input and runs frames, printing what each frame drew.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using MagicBeanDirectedGrowth;
using Peak;
using Photon.Pun;
using UnityEngine;
using Zorro.Core;
using Object = UnityEngine.Object;

/// <summary>
/// Owns the whole test scene; the constructor builds it and loads the plug-in, Run turns one input
/// line into one frame (two for a throw), and Frame is the only place Update and OnGUI run.
/// </summary>
public sealed class Host : IDisposable
{
    /// <summary>
    /// Carries the plug-in component; destroying it, as quit and Dispose do, makes Object.Destroy
    /// call the plug-in's OnDestroy before the component leaves.
    /// </summary>
    public readonly GameObject Loader;
    public readonly Plugin Plugin;
    public readonly Transform Camera;
    public readonly Character Character;
    public readonly CharacterItems Items;
    public readonly Item Bean;
    public readonly MagicBeanVine Prefab;
    /// <summary>
    /// Counts frames run so far; Frame bumps it before printing, so the first frame prints as 1.
    /// </summary>
    int frame;

    public Host(string configFolder)
    {
        // Must come before the plug-in is added, because BaseUnityPlugin's constructor builds the
        // .cfg path from Paths.ConfigPath.
        Paths.ConfigPath = configFolder;
        // The ground box is 1 high and centred at y -0.5, so its top face is y 0; the rock spans x
        // -1..1, y 0..3 and z 5.5..6.5.
        Terrain("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(1000f, 1f, 1000f));
        Terrain("Rock", new Vector3(0f, 1.5f, 6f), new Vector3(2f, 3f, 1f));

        var camera = new GameObject("Main Camera");
        camera.AddComponent<UnityEngine.Camera>();
        camera.AddComponent<MainCamera>();
        Camera = camera.transform;
        Camera.position = new Vector3(0f, 1.7f, 0f);

        var vine = new GameObject("MagicBeanVine");
        Prefab = vine.AddComponent<MagicBeanVine>();
        // RPC_GrowVine stretches VineOrigin to (maxWidth, length, maxWidth), so these values bound
        // what a grown vine or a preview can show.
        Prefab.maxLength = 12f;
        Prefab.maxWidth = 0.3f;
        vine.AddComponent<PhotonView>();
        vine.AddComponent<PhotonCleanupHelper>();
        vine.AddComponent<Animator>();
        vine.AddComponent<BoxCollider>();
        vine.AddComponent<Rigidbody>();
        // StalkColour reads the stalk's tint through the path VineOrigin/Stalk, so these two names
        // must stay as they are.
        GameObject origin = Child(vine, "VineOrigin");
        Prefab.vineOriginTransform = origin.transform;
        Child(origin, "Stalk").AddComponent<Renderer>();
        Child(vine, "VFX_Leaves");
        // The prefab map is static; clearing it drops any entry from an earlier Host, and the key
        // is the name PhotonNetwork.Instantiate must be given.
        PhotonNetwork.Prefabs.Clear();
        PhotonNetwork.Prefabs["0_Items/" + vine.name] = vine;

        // PhotonView and Player go on before Character, whose Awake reads Player and checks IsMine
        // to become the local character.
        var body = new GameObject("Character");
        body.AddComponent<PhotonView>();
        body.AddComponent<Player>();
        Character = body.AddComponent<Character>();
        Items = body.AddComponent<CharacterItems>();
        var bean = new GameObject("MagicBean");
        Bean = bean.AddComponent<Item>();
        bean.AddComponent<MagicBean>().plantPrefab = Prefab;
        // The bean sits in slot 0 and is equipped, so data.currentItem starts as the bean.
        Character.player.itemSlots[0] = Bean;
        Items.EquipSlot(Optionable<byte>.Some(0));

        // As BepInEx does: the plug-in is added to a loader object, which runs its Awake.
        Loader = new GameObject("BepInEx_Manager");
        // AddComponent runs Awake at once, so the plug-in is live and its config file written when
        // the next line prints.
        Plugin = Loader.AddComponent<Plugin>();
        Console.WriteLine("config " + Plugin.Config.ConfigFilePath + "; DoDropping patched: " + YesNo(Patched()));
    }

    public static bool Patched() =>
        Harmony.GetPatchInfo(AccessTools.Method(typeof(CharacterItems), "DoDropping"))?.Prefixes.Count > 0;

    public static GameObject Preview => Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == "MagicBeanDirectedGrowthPreview");

    /// <summary>
    /// Leaves out the registered prefab and any vine with a parent, so only top-level vines count,
    /// in creation order.
    /// </summary>
    public MagicBeanVine[] Vines() =>
        Object.FindObjectsOfType<MagicBeanVine>().Where(v => v != Prefab && v.transform.parent == null).ToArray();

    public void Run(string line)
    {
        // A blank line yields no words and runs no frame.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        switch (w[0])
        {
            case "at": Camera.position = Point(w); break;
            // Turns world forward onto the direction to the point; the roll is whatever that
            // shortest turn gives.
            case "look": Camera.rotation = Quaternion.FromToRotation(Vector3.forward, Point(w) - Camera.position); break;
            // The key stays in keysDown only for the next frame, because Frame clears the set
            // after OnGUI.
            case "key": Input.keysDown.Add(Enum.Parse<KeyCode>(w[1], true)); break;
            case "unhold": Items.EquipSlot(Optionable<byte>.None); break;
            // Takes the form set Section Key value; the words after the key are joined back with
            // spaces, so a value may contain them.
            case "set": Plugin.Config[w[1], w[2]].SetSerializedValue(string.Join(" ", w.Skip(3))); break;
            // Throw runs its own two frames, so it returns instead of reaching the Frame call
            // below.
            case "throw": Throw(); return;
            case "quit":
                Object.Destroy(Loader);
                // Reading input goes on after quit, so later commands run against the scene
                // without the plug-in.
                Console.WriteLine("plug-in destroyed; host object left: " + YesNo(Object.FindObjectsOfType<DirectedGrowthController>().Length > 0) + "; DoDropping patched: " + YesNo(Patched()));
                return;
            default: Console.WriteLine("unknown command: " + line); return;
        }
        Frame();
    }

    /// <summary>The drop key goes down for one frame and up the next, as the game reads it.</summary>
    void Throw()
    {
        // Taken before the frames so that a newly spawned vine shows up as a rise in the count.
        int before = Vines().Length;
        bool held = Character.data.currentItem == Bean;
        // Frame one sees only the press, which arms DoDropping; frame two sees the release, which
        // drops or, if patched, plants the bean.
        Character.input.dropWasPressed = true;
        Frame();
        Character.input.dropWasPressed = false;
        Character.input.dropWasReleased = true;
        Frame();
        Character.input.dropWasReleased = false;
        MagicBeanVine[] vines = Vines();
        if (vines.Length > before)
        {
            // Vines keeps creation order, so the newest vine is the last one.
            MagicBeanVine v = vines[vines.Length - 1];
            Console.WriteLine("vine spawned at " + v.transform.position + " up " + v.transform.up + " length " + v.vineOriginTransform.localScale.y.ToString("F2"));
        }
        else
        {
            // A vanilla drop leaves the bean alive but takes it out of the hand; a consumed bean
            // reads as null through destroyed-equals-null.
            Console.WriteLine(held && Bean != null && Character.data.currentItem == null ? "vanilla drop: the bean left the hand" : "nothing spawned or dropped");
        }
        Console.WriteLine("bean consumed: " + YesNo(Bean == null) + "; held: " + YesNo(Bean != null && Character.data.currentItem == Bean));
    }

    /// <summary>Update on every enabled behaviour, then OnGUI, then what was drawn.</summary>
    public void Frame()
    {
        frame++;
        Time.unscaledTime += 1f / 60f;
        // The array is a snapshot, so an object destroyed earlier in the pass is skipped by the
        // null check.
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>()) if (go != null) go.SendMessage("Update");
        // Cleared between Update and OnGUI, so the list holds only this frame's draws.
        GUI.drawn.Clear();
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>()) if (go != null) go.SendMessage("OnGUI");
        Input.keysDown.Clear();
        Print();
    }

    void Print()
    {
        Console.WriteLine("frame " + frame + (GUI.drawn.Count == 0 ? ": nothing drawn" : ":"));
        foreach (Drawing d in GUI.drawn)
        {
            string colour = " #" + ColorUtility.ToHtmlStringRGBA(d.Color);
            switch (Kind(d))
            {
                case "text":
                    Console.WriteLine("  text  " + d.Text);
                    break;
                case "ring":
                    // A ring's centre is its rect's centre: a rect at (100, 200) sized 40x40
                    // prints at (120, 220) radius 20.0.
                    Console.WriteLine("  ring  at " + At(d.Rect.x + d.Rect.width / 2f, d.Rect.y + d.Rect.height / 2f) + " radius " + (d.Rect.width / 2f).ToString("F1") + colour);
                    break;
                case "box":
                    Console.WriteLine("  box   at " + At(d.Rect.x, d.Rect.y) + " size " + d.Rect.width.ToString("F0") + "x" + d.Rect.height.ToString("F0") + colour);
                    break;
                case "line":
                    // A line is a thin rect turned by the GUI matrix; its ends are the midpoints
                    // of the left and right edges, and its height is the thickness.
                    float middle = d.Rect.y + d.Rect.height / 2f;
                    Vector3 a = d.Matrix.MultiplyPoint(new Vector3(d.Rect.x, middle, 0f));
                    Vector3 b = d.Matrix.MultiplyPoint(new Vector3(d.Rect.x + d.Rect.width, middle, 0f));
                    Console.WriteLine("  line  " + At(a.x, a.y) + " -> " + At(b.x, b.y) + " width " + d.Rect.height.ToString("F1") + colour);
                    break;
            }
        }
        GameObject preview = Preview;
        if (preview != null)
        {
            Console.WriteLine("  preview at " + preview.transform.position + " up " + preview.transform.up
                + " length " + preview.GetComponent<MagicBeanVine>().vineOriginTransform.localScale.y.ToString("F2")
                + " #" + ColorUtility.ToHtmlStringRGBA(StalkColour(preview))
                + " colliders " + preview.GetComponentsInChildren<Collider>().Length
                + " children " + string.Join(",", Enumerable.Range(0, preview.transform.childCount).Select(i => preview.transform.GetChild(i).name)));
        }
    }

    /// <summary>What a recorded draw is on the HUD: "text", "ring", "box" or "line"; null for a label's shadow.
    /// A box is told from a line by its height, since lines are at most 12 px wide.</summary>
    public static string Kind(Drawing d) =>
        d.Text != null ? (d.Color.r > 0f ? "text" : null) : d.Texture.width > 1 ? "ring" : d.Rect.height > 12f ? "box" : "line";

    /// <summary>The tint the preview set on its stalk's renderer.</summary>
    public static Color StalkColour(GameObject preview)
    {
        var block = new MaterialPropertyBlock();
        // A colour never set on the renderer comes back as default, which prints 00000000.
        preview.transform.Find("VineOrigin/Stalk").GetComponent<Renderer>().GetPropertyBlock(block);
        return block.GetColor("_Color");
    }

    /// <summary>Destroys the whole scene, the plug-in first.</summary>
    public void Dispose()
    {
        Object.Destroy(Loader);
        // Children of objects destroyed earlier in this loop are already dead, and Destroy ignores
        // them.
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>()) Object.Destroy(go);
    }

    static GameObject Terrain(string name, Vector3 centre, Vector3 size)
    {
        // LineCheckAll keeps only box colliders on this layer, so terrain must carry it.
        var go = new GameObject(name) { layer = (int)HelperFunctions.LayerType.Terrain };
        go.transform.position = centre;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Parses three coordinates after the command word with float.Parse in the current culture.
    /// </summary>
    static Vector3 Point(string[] w) => new Vector3(float.Parse(w[1]), float.Parse(w[2]), float.Parse(w[3]));
    static string At(float x, float y) => "(" + x.ToString("F0") + ", " + y.ToString("F0") + ")";
    static string YesNo(bool b) => b ? "yes" : "no";

    static void Main(string[] args)
    {
        // The config folder is the first argument or the working directory; the host is disposed
        // when standard input ends.
        using var host = new Host(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory());
        string line;
        while ((line = Console.ReadLine()) != null) host.Run(line.Trim());
    }
}
