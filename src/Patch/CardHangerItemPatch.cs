/*
 * Attaches a Harmony postfix to CardHangerItem.Show that receives the item instance together with
 * the display data and display mode passed to Show.
 */
using HarmonyLib;

namespace TeslRebornPlugin.Patch;

[HarmonyPatch(typeof(CardHangerItem), nameof(CardHangerItem.Show))]
public class CardHangerItemPatch
{
    public static void Postfix(CardHangerItem __instance, CardHangersController.HangerDisplayData displayData, CardHangers.DisplayMode displayMode)
    {
    }
}
