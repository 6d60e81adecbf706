/*
 * Adds the plugin team's credit lines to the list passed to CreditsLoader.LoadCreditsForDisplay,
 * then lets the game's own method run.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace TeslRebornPlugin.Patch;

[HarmonyPatch(typeof(CreditsLoader), "LoadCreditsForDisplay")]
internal class CreditsLoaderPatch
{
    /// <summary>
    /// Harmony binds outCreditsDisplayData by matching the parameter name, so renaming it would
    /// break the binding.
    /// </summary>
    private static bool Prefix(List<CreditsWin.LineDisplayData> outCreditsDisplayData)
    {
        // The message text is fixed, so it is logged only on the first call, even if the credits
        // are opened many times.
        Plugin.Logger.LogInfoOnce($"[{nameof(CreditsLoaderPatch)}]: Patch Loaded!");

        // Lines are shown in the order they are added: one header, then each role as a subheader
        // followed by its content lines.
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Header, "TESL Reborn Team"));
        
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Subheader, "Project Lead"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Content, "Kestrel"));
        
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Subheader, "Game Server Developer"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Content, "Jordan Example (jexdev)"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Content, "Kestrel"));
        
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Subheader, "Game Client Patches & Mods"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Content, "Jordan Example (jexdev)"));
        
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Subheader, "Tester/Contributor"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Content, "Blue_Heron"));

        // Returning true lets the original LoadCreditsForDisplay run after these lines have been
        // added; returning false would skip it.
        return true;
    }
}
