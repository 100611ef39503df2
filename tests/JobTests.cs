// One short test a job, each run from the plug-in's start through the example host.
using System.Linq;
using MagicBeanDirectedGrowth;
using Peak;
using UnityEngine;
using Xunit;

public class JobTests : HostTest
{
    [Fact]
    public void LoadWritesTheConfigPatchesAndLogs()
    {
        Assert.Contains("[General]", ConfigText);
        // The leading newline makes sure the key starts a line of its own and is not merely
        // mentioned inside a comment line.
        Assert.Contains("\nNormalColor = 33CC66", ConfigText);
        Assert.Contains("[Debug]", ConfigText);
        Assert.True(Host.Patched());
        Assert.NotNull(Ctrl);
        Assert.Contains("v0.3.0 loaded.", Log.ToString());
    }

    [Fact]
    public void LanguageFollowsTheSystemAndTheKeyFlipsAndSavesIt()
    {
        Assert.True(L10n.IsEnglish);
        // The host is rebuilt on the same folder under a Chinese system language, showing that the
        // language is detected at load.
        Host.Dispose();
        Application.systemLanguage = SystemLanguage.ChineseSimplified;
        Host = new Host(Folder);
        Assert.False(L10n.IsEnglish);
        // The toggle is bound to F8 through the config first, so the following F8 press flips the
        // language and writes the new value back into the file.
        Host.Run("set General LanguageKey F8");
        Host.Run("key F8");
        Assert.True(L10n.IsEnglish);
        Assert.Contains("Language = English", ConfigText);
    }

    [Fact]
    public void TheSelectKeyStartsAnAimThatAPressDisablingOrLosingTheBeanEnds()
    {
        // Pressing select while looking at a point 10 m up starts no aim, unlike the ground point
        // that Aim uses.
        Host.Run("look 0 10 3");
        Host.Run("key Mouse1");
        Assert.False(Ctrl.IsSelecting);
        Aim();
        Assert.True(Ctrl.IsSelecting);
        // The root sits 0.1 m above the ground hit at y 0.
        Assert.Equal(0.1f, Ctrl.StartPos.y, 4);
        // A second press of the select key cancels the aim.
        Host.Run("key Mouse1");
        Assert.False(Ctrl.IsSelecting);
        Aim();
        Host.Run("set General Enabled false");
        Assert.False(Ctrl.IsSelecting);
        Host.Run("set General Enabled true");
        Aim();
        Host.Run("unhold");
        Assert.False(Ctrl.IsSelecting);
    }

    [Fact]
    public void TheAimReadsOutDistancesPitchLengthStatusAndColour()
    {
        Aim("0 3 6");
        Assert.Equal(2.5f, Ctrl.HorizontalDistance, 3);
        Assert.Equal(2.8917f, Ctrl.HeightDiff, 3);
        // Pitch is atan(2.8917 / 2.5), which is about 49.16°, and the distance, about 3.82 m, is
        // under the 12 m maximum, so it is fully reachable.
        Assert.Equal(49.16f, Ctrl.PitchDeg, 1);
        Assert.Equal(Ctrl.Distance, Ctrl.Reachable, 4);
        Assert.Equal("OK", Ctrl.StatusText);
        Assert.Equal("33CC66FF", Hex(Ctrl.CurrentColor));

        // The target is 15 m behind the root at z 3, so the reachable length is capped at the 12 m
        // maximum and the colour turns orange.
        Host.Run("look 0 0 -12");
        Assert.Equal(15f, Ctrl.Distance, 3);
        Assert.Equal(12f, Ctrl.Reachable);
        Assert.Equal("Over max length", Ctrl.StatusText);
        Assert.Equal("FF8C1AFF", Hex(Ctrl.CurrentColor));

        // Both past the maximum and behind the rock: Blocked wins, in the configured colour.
        Host.Run("set Visual BlockedColor #00F");
        Host.Run("at 4 1.7 3");
        Host.Run("look 0 0 20");
        Assert.True(Ctrl.Overflow && Ctrl.Blocked);
        // The reachable length stops at the rock face, 2.5 m from the root, instead of at the 12 m
        // cap.
        Assert.Equal(2.5f, Ctrl.Reachable, 3);
        Assert.Equal("Blocked", Ctrl.StatusText);
        Assert.Equal("0000FFFF", Hex(Ctrl.CurrentColor));
    }

    [Fact]
    public void ThePreviewIsAStrippedTintedCopyGrownToTheReachableLength()
    {
        Aim();
        GameObject preview = Host.Preview;
        Assert.Equal("MagicBeanDirectedGrowthPreviewRoot", preview.transform.parent.name);
        // The preview copy is stripped of colliders, rigidbodies, the network cleanup helper and
        // the leaf effect.
        Assert.Empty(preview.GetComponentsInChildren<Collider>());
        Assert.Empty(preview.GetComponentsInChildren<Rigidbody>());
        Assert.Null(preview.GetComponent<PhotonCleanupHelper>());
        Assert.Null(preview.transform.Find("VFX_Leaves"));
        // The preview is scaled to the reachable length while the prefab keeps a scale of 1, so
        // the copy changes and the prefab does not.
        Assert.Equal(Ctrl.Reachable, preview.GetComponent<MagicBeanVine>().vineOriginTransform.localScale.y, 4);
        Assert.Equal(1f, Host.Prefab.vineOriginTransform.localScale.y);
        Assert.Equal(Ctrl.Direction.x, preview.transform.up.x, 4);

        Color first = Host.StalkColour(preview);
        // Changing PreviewAlpha recolours the live preview: 0.85 becomes 0.2, not 0.1, and the
        // green of the tint shifts as well.
        Host.Run("set Visual PreviewAlpha 0.1");
        Color second = Host.StalkColour(preview);
        Assert.Equal(0.85f, first.a);
        Assert.Equal(0.2f, second.a);
        Assert.NotEqual(first.g, second.g);

        // Cancelling the aim removes the preview.
        Host.Run("key Mouse1");
        Assert.Null(Host.Preview);
    }

    [Fact]
    public void TheThrowSpawnsTheVineAtTheRootConsumesTheBeanAndSkipsTheDrop()
    {
        Aim();
        // Root, direction and length are read before the throw, because the throw ends the aim.
        Vector3 root = Ctrl.StartPos, direction = Ctrl.Direction;
        float length = Ctrl.Reachable;
        Host.Run("throw");
        MagicBeanVine vine = Assert.Single(Host.Vines());
        Assert.Equal(root, vine.transform.position);
        Assert.Equal(direction.x, vine.transform.up.x, 4);
        Assert.Equal(length, vine.vineOriginTransform.localScale.y, 4);
        // Unity's == is used so that a destroyed bean compares equal to null.
        Assert.True(Host.Bean == null);
        Assert.False(Ctrl.IsSelecting);
        Assert.Null(Host.Preview);
    }

    [Fact]
    public void WithoutConsumeBeanTheThrownBeanStaysInHand()
    {
        Host.Run("set General ConsumeBean false");
        Aim();
        Host.Run("throw");
        Assert.Single(Host.Vines());
        // With ConsumeBean off, the bean is still the current item after the vine spawns.
        Assert.True(Host.Character.data.currentItem == Host.Bean);
    }

    [Fact]
    public void TheHudDrawsWhatItsFlagsAllow()
    {
        Aim();
        Assert.Equal(1 + 2 + 2, Lines); // guide, a tick at 2 and 4 m of 5.8, chevron arms
        Assert.Equal(2, Rings);
        // With the default target (3, 0, 8) and the root at (0, 0, 3), the horizontal distance is
        // √(9 + 25) ≈ 5.8 m and there is no rise, hence a pitch of 0°.
        Assert.Equal(new[] { "Dist 5.8m   Horiz 5.8m   dY +0.0m   Pitch 0°", "Length 5.8 / Max 12.0m   OK", "[Mouse1] Cancel   Throw key Confirm" }, Texts);
        // Each flag removes only its own items, until nothing at all is drawn.
        Host.Run("set Visual ShowTicks false");
        Assert.Equal(3, Lines);
        Host.Run("set Visual ShowInfoBar false");
        Assert.Equal(new[] { "[Mouse1] Cancel   Throw key Confirm" }, Texts);
        Host.Run("set Visual ShowMarkers false");
        Assert.Equal(0, Rings);
        Host.Run("set Visual ShowGuideLine false");
        Host.Run("set Visual ShowHint false");
        Assert.Empty(GUI.drawn);
    }

    [Fact]
    public void QuitUnpatchesAndRemovesTheHost()
    {
        Aim();
        // After quit the throw is no longer intercepted: no vine spawns and the bean is dropped,
        // so it still exists but is out of the hand.
        Host.Run("quit");
        Assert.False(Host.Patched());
        Assert.Empty(Object.FindObjectsOfType<DirectedGrowthController>());
        Assert.Null(Host.Preview);
        Host.Run("throw");
        Assert.Empty(Host.Vines());
        Assert.True(Host.Bean != null && Host.Character.data.currentItem == null);
    }
}
