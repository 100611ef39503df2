// Each test gets a fresh example host: the plug-in loaded as BepInEx does, in the example scene.
using System;
using System.IO;
using System.Linq;
using MagicBeanDirectedGrowth;
using UnityEngine;
using Xunit;
using Zorro.Core;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class HostTest : IDisposable
{
    /// <summary>
    /// Each test gets its own new temporary folder, so the config file the host writes there never
    /// carries over between tests.
    /// </summary>
    protected readonly string Folder = Directory.CreateTempSubdirectory().FullName;
    protected readonly StringWriter Log = new StringWriter();
    /// <summary>
    /// The real console writer is kept here so Dispose can restore it after the constructor
    /// redirects output into Log.
    /// </summary>
    readonly TextWriter console = Console.Out;
    protected Host Host;

    protected HostTest()
    {
        // Output is captured before the host starts, so the load message the plug-in prints can be
        // asserted on.
        Console.SetOut(Log);
        // The host reads the system language as it loads, so English is set first to make every
        // test start in English.
        Application.systemLanguage = SystemLanguage.English;
        Host = new Host(Folder);
    }

    public void Dispose()
    {
        Host.Dispose();
        Console.SetOut(console);
    }

    protected static DirectedGrowthController Ctrl => DirectedGrowthController.Instance;
    protected string ConfigText => File.ReadAllText(Path.Combine(Folder, "MagicBeanDirectedGrowth.cfg"));

    /// <summary>Fixes the root on the ground at (0, 0, 3) and aims at the target.</summary>
    protected void Aim(string target = "3 0 8")
    {
        // Looking at a ground point and pressing the select key fixes the root there; the later
        // look only moves the target.
        Host.Run("look 0 0 3");
        Host.Run("key Mouse1");
        Host.Run("look " + target);
    }

    protected void Rehold()
    {
        // Puts the bean back into slot 0 and equips it, returning the hand to its starting state
        // after a throw has dropped the bean.
        Host.Character.player.itemSlots[0] = Host.Bean;
        Host.Items.EquipSlot(Optionable<byte>.Some(0));
    }

    protected static int Lines => GUI.drawn.Count(d => Host.Kind(d) == "line");
    protected static int Rings => GUI.drawn.Count(d => Host.Kind(d) == "ring");
    protected static string[] Texts => GUI.drawn.Where(d => Host.Kind(d) == "text").Select(d => d.Text).ToArray();
    /// <summary>
    /// Colours are compared as RGBA hex text, such as "33CC66FF", rather than as floats.
    /// </summary>
    protected static string Hex(Color c) => ColorUtility.ToHtmlStringRGBA(c);
}
