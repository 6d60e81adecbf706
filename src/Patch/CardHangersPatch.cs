/*
 * Attaches a Harmony postfix to the CardHangers.UpdatePositionAndShow overload that takes a
 * RectTransform, CanvasScaler, Camera and float.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace TeslRebornPlugin.Patch;

/// <summary>
/// The type array chooses the overload by its parameter types, because the method is named by
/// string and not by nameof.
/// </summary>
[HarmonyPatch(typeof(CardHangers), "UpdatePositionAndShow", new System.Type[] { typeof(RectTransform), typeof(CanvasScaler), typeof(Camera), typeof(float) })]
public class CardHangersPatch
{
    public static void Postfix(CardHangers __instance)
    {
    }
}
