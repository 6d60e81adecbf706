/*
 * Relies on the collection fixture having started the plug-in. It then checks that every class in
 * the plug-in assembly marked with HarmonyPatch contributed an applied prefix or postfix, that the
 * EmojiSheetLoader service was registered, and that the version string is reported. A second test
 * runs several patched methods and checks that their results match what the game code alone would
 * give, while Harmony still lists those methods as patched.
 */
using System.Linq;
using HarmonyLib;
using SparkleServices;
using TeslRebornPlugin.Utils;
using TeslRebornPlugin.Utils.RichText;
using Xunit;

namespace TeslRebornPlugin.Tests;

[Collection("Plugin")]
public class StartTests
{
    [Fact]
    public void Start_PatchesEveryPatchClass_RegistersLoader_AndReportsVersion()
    {
        // Only attributes declared directly on a type count here, because inherit is false.
        var patchClasses = typeof(Plugin).Assembly.GetTypes()
            .Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Any()).ToList();
        // Only prefixes and postfixes whose owner id is "TeslRebornPlugin" are collected, so
        // patches from other Harmony instances are ignored.
        var appliedBy = Harmony.GetAllPatchedMethods()
            .Select(Harmony.GetPatchInfo)
            .SelectMany(info => info.Prefixes.Concat(info.Postfixes))
            .Where(patch => patch.owner == "TeslRebornPlugin")
            .Select(patch => patch.PatchMethod.DeclaringType).ToHashSet();

        // The class count is fixed at 29, so adding or removing a patch class means updating this
        // number.
        Assert.Equal(29, patchClasses.Count);
        Assert.All(patchClasses, t => Assert.Contains(t, appliedBy));
        Assert.NotNull(ServiceLocator.Instance.Get<EmojiSheetLoader>());
        Assert.Equal("1.3.1-beta", Plugin.GetVersionString());
    }

    [Fact]
    public void EmptyPatches_AreApplied_AndChangeNothing()
    {
        var item = new UnityEngine.GameObject("Item").AddComponent<CardHangerItem>();
        item.Show(new CardHangersController.HangerDisplayData { Text = "Guard" }, CardHangers.DisplayMode.Left);
        var hangers = new UnityEngine.GameObject("Hangers").AddComponent<CardHangers>();
        hangers.UpdatePositionAndShow(null, null, null, 12f);
        var friends = new UnityEngine.GameObject("Friends").AddComponent<Friends>();
        // One engine frame drives a single Update on the Friends component.
        UnityEngine.EngineLoop.RunFrame();
        var status = new BaseServicesFetch<Stats.FetchStatsResponse>().GetResponseStatus(new Stats.FetchStatsResponse());

        Assert.Equal("Guard", item.Text);
        Assert.Equal(12f, hangers.Offset);
        Assert.Equal(1, friends.Updates);
        Assert.Equal(ResultCode.SUCCESS, status);
        // A generic type shows up under its arity name, such as BaseServicesFetch`1.
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType!.Name + "." + m.Name).ToList();
        Assert.Contains("CardHangerItem.Show", patched);
        Assert.Contains("CardHangers.UpdatePositionAndShow", patched);
        Assert.Contains("Friends.Update", patched);
        Assert.Contains("BaseServicesFetch`1.GetResponseStatus", patched);
    }
}
