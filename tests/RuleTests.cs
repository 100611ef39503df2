// The rules the jobs rest on, related cases grouped.
using MagicBeanDirectedGrowth;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class RuleTests : HostTest
{
    [Fact]
    public void L10nTrimsIgnoresCaseTakesAliasesAndDetectsTheRest()
    {
        // Each alias is tried against the other language's system, so only the alias can pick it.
        Application.systemLanguage = SystemLanguage.ChineseTraditional;
        // Surrounding spaces and letter case are ignored.
        L10n.Init(" EN ");
        Assert.True(L10n.IsEnglish);
        L10n.Init("英文");
        Assert.True(L10n.IsEnglish);
        // An unknown value falls back to detection, and the Chinese Traditional system picks the
        // first, Chinese, argument of T.
        L10n.Init("klingon");
        Assert.Equal("正常", L10n.T("正常", "OK"));
        Application.systemLanguage = SystemLanguage.English;
        L10n.Init("中文");
        Assert.False(L10n.IsEnglish);
        L10n.Init("Zh");
        Assert.False(L10n.IsEnglish);
        // "Auto" detects from the system, which is English here.
        L10n.Init("Auto");
        Assert.True(L10n.IsEnglish);
    }

    [Fact]
    public void ParseColorTakesHexWithOrWithoutHashAndFallsBackOnBadInput()
    {
        Color fallback = new Color(0.2f, 0.8f, 0.4f, 1f);
        // Six hex digits, with or without a leading hash and with spaces trimmed, give full alpha.
        Assert.Equal("A1B2C3FF", Hex(Plugin.ParseColor(" A1B2C3 ", fallback)));
        Assert.Equal("A1B2C3FF", Hex(Plugin.ParseColor("#A1B2C3", fallback)));
        // Five digits, non-hex letters and an empty string all return the fallback.
        Assert.Equal(fallback, Plugin.ParseColor("A1B2C", fallback));
        Assert.Equal(fallback, Plugin.ParseColor("GGGGGG", fallback));
        Assert.Equal(fallback, Plugin.ParseColor("", fallback));
    }

    [Fact]
    public void ReachableLengthCapsStopsAtTerrainPastTheStartAndKeepsAFloor()
    {
        bool overflow, blocked;
        Vector3 ground = new Vector3(0f, 0f, 3f), forward = Vector3.forward;
        // A 15 m target against a 12 m maximum is cut to 12 and flagged as overflow, not blocked.
        Assert.Equal(12f, PointPicker.ReachableLength(ground, Vector3.up, forward * -1f, 15f, 12f, out overflow, out blocked));
        Assert.True(overflow && !blocked);
        // The rock's face is 2.5 m ahead: it blocks a 7 m target but not one that ends on it.
        Assert.Equal(2.5f, PointPicker.ReachableLength(ground, Vector3.up, forward, 7f, 12f, out overflow, out blocked), 3);
        Assert.True(blocked && !overflow);
        PointPicker.ReachableLength(ground, Vector3.up, forward, 2.52f, 12f, out overflow, out blocked);
        Assert.False(blocked);
        // A hit within 0.7 m of the root is ignored.
        Assert.Equal(3f, PointPicker.ReachableLength(new Vector3(0f, 0f, 5f), Vector3.up, forward, 3f, 12f, out overflow, out blocked));
        Assert.False(blocked);
        // A zero-length target still yields the 0.1 m floor.
        Assert.Equal(0.1f, PointPicker.ReachableLength(ground, Vector3.up, forward, 0f, 12f, out overflow, out blocked));
    }

    [Fact]
    public void TheThrowFallsBackToTheVanillaDropWheneverAGuardFails()
    {
        // Each failing guard must lead to the vanilla drop: no vine, and the bean lies outside the
        // hand. Rehold then restores the bean for the next case.
        void ThrowDrops()
        {
            Host.Run("throw");
            Assert.Empty(Host.Vines());
            Assert.True(Host.Bean != null && Host.Character.data.currentItem == null);
            Rehold();
        }

        ThrowDrops(); // no aim

        Aim();
        Plugin.Enabled.Value = false;
        ThrowDrops();
        Plugin.Enabled.Value = true;

        Aim();
        // Handing the character's view to another player makes it no longer locally owned;
        // ownership is given back afterwards.
        Host.Character.photonView.TransferOwnership(new Photon.Realtime.Player());
        ThrowDrops();
        Host.Character.photonView.TransferOwnership(PhotonNetwork.LocalPlayer);

        Aim();
        // With no prefabs registered the spawn cannot happen. The list stays cleared, which does
        // not matter for the empty-hand case that follows.
        PhotonNetwork.Prefabs.Clear();
        ThrowDrops();

        // Without a bean in hand nothing is intercepted and nothing is dropped.
        Aim();
        // Equipping the empty default slot leaves nothing in hand to intercept.
        Host.Items.EquipSlot(default);
        Host.Run("throw");
        Assert.Empty(Host.Vines());
    }

    [Fact]
    public void VineSpawnerFallsBackToTheBareNameAndFailsWithoutAPhotonView()
    {
        MagicBean bean = Host.Bean.GetComponent<MagicBean>();
        PhotonNetwork.Prefabs.Clear();
        // The vine prefab is registered only under its bare name, and TrySpawn still finds it
        // there.
        PhotonNetwork.Prefabs["MagicBeanVine"] = Host.Prefab.gameObject;
        Assert.True(VineSpawner.TrySpawn(bean, Vector3.up, Vector3.up, 0f));
        // A length of 0 spawns at the same 0.1 m floor that ReachableLength keeps.
        Assert.Equal(0.1f, Assert.Single(Host.Vines()).vineOriginTransform.localScale.y);

        // Without a PhotonView on the prefab, TrySpawn returns false and spawns nothing more.
        Object.Destroy(Host.Prefab.GetComponent<PhotonView>());
        Assert.False(VineSpawner.TrySpawn(bean, Vector3.up, Vector3.up, 1f));
        Assert.Single(Host.Vines());
    }

    [Fact]
    public void DrawTicksMarksEveryWholeUnitAndRestoresTheGuiState()
    {
        // The drawn list is cleared so the count reflects only the two calls below.
        GUI.drawn.Clear();
        Color before = new Color(0.5f, 0.5f, 0.5f, 1f);
        GUI.color = before;
        SelectionOverlayDraw.DrawTicks(new Vector2(10f, 10f), new Vector2(13f, 10f), 1f, 4f, Color.white);
        SelectionOverlayDraw.DrawTicks(new Vector2(10f, 10f), new Vector2(10.5f, 10f), 1f, 4f, Color.white);
        // Only the total is checked: the 3-unit and the 0.5-unit segments together draw four
        // items.
        Assert.Equal(4, GUI.drawn.Count);
        Assert.Equal(before, GUI.color);
        Assert.Equal(Matrix4x4.identity, GUI.matrix);
        // GUI.color is shared static state, so it is reset to white for later tests.
        GUI.color = Color.white;
    }
}
