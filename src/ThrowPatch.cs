/*
 * A Harmony prefix on CharacterItems.DoDropping that hands a magic-bean throw to
 * DirectedGrowthController while it is selecting. Returning true runs the game's own drop code,
 * and returning false skips it. Every guard and any exception fall back to true. Only the local
 * character's drop press, or a release after a registered press, is considered.
 */
using System;
using HarmonyLib;

namespace MagicBeanDirectedGrowth;

[HarmonyPatch(typeof(CharacterItems), "DoDropping")]
internal static class ThrowPatch
{
    /// <summary>
    /// Write-through references to the private pressedDrop and throwChargeLevel fields, each looked
    /// up by name once.
    /// </summary>
    private static readonly AccessTools.FieldRef<CharacterItems, bool> PressedDropRef =
        AccessTools.FieldRefAccess<CharacterItems, bool>("pressedDrop");
    private static readonly AccessTools.FieldRef<CharacterItems, float> ThrowChargeRef =
        AccessTools.FieldRefAccess<CharacterItems, float>("throwChargeLevel");

    private static bool Prefix(CharacterItems __instance, Character ___character)
    {
        try
        {
            if (!Plugin.Enabled.Value)
            {
                return true;
            }
            if (___character == null || !___character.IsLocal || ___character.data == null)
            {
                return true;
            }
            var input = ___character.input;
            if (input == null)
            {
                return true;
            }
            var pressedDown = input.dropWasPressed;
            var releasedUp = input.dropWasReleased && PressedDropRef(__instance);
            if (!pressedDown && !releasedUp)
            {
                return true;
            }
            var ctrl = DirectedGrowthController.Instance;
            if (ctrl == null || !ctrl.IsSelecting)
            {
                return true;
            }
            var item = ___character.data.currentItem;
            if (item == null || item.GetComponent<MagicBean>() == null)
            {
                return true;
            }
            if (ctrl.TryCommitThrow(___character, __instance))
            {
                // Clearing the press flag and the charge keeps a later release or charge from
                // acting on the throw already handled.
                PressedDropRef(__instance) = false;
                ThrowChargeRef(__instance) = 0f;
                return false;
            }
            return true;
        }
        catch (Exception e)
        {
            Plugin.LogError("拦截投掷异常：" + e);
            return true;
        }
    }
}
