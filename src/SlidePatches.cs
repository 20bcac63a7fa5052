/*
 * Harmony patches give each player controller a PlayerSlide component on Awake and call its
 * RestoreCamera at the start of each Update. A transpiler rewrites Update so the first
 * PlayerControllerB fetched via GetComponent passes through NullIfSliding. When a StartOfRound
 * object wakes, knockback and stun network messages are registered and shared sound clips are
 * loaded into PlayerSlide's static fields. Prefixes on two enemies' grab RPCs cancel the grab when
 * the target slides fast enough.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

internal class SlidePatches
{
    [HarmonyPatch(typeof(PlayerControllerB), "Awake")]
    [HarmonyPostfix]
    private static void AddSlideToPlayer(PlayerControllerB __instance)
    {
        // The check keeps a repeated Awake from adding a second component.
        if (__instance.GetComponent<PlayerSlide>() == null)
        {
            __instance.gameObject.AddComponent<PlayerSlide>();
        }
    }

    [HarmonyPatch(typeof(PlayerControllerB), "Update")]
    [HarmonyPrefix]
    private static void RestoreCameraBeforeUpdate(PlayerControllerB __instance)
    {
        // Depends on the Awake postfix having added the component before the first Update.
        __instance.GetComponent<PlayerSlide>().RestoreCamera();
    }

    [HarmonyPatch(typeof(PlayerControllerB), "Update")]
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> SlidersDontShove(IEnumerable<CodeInstruction> instructions)
    {
        var list = new List<CodeInstruction>(instructions);
        var index = list.FindIndex(x =>
            x.operand is MethodInfo { Name: "GetComponent", ReturnType: var type } &&
            type == typeof(PlayerControllerB));
        // The inserted call takes that GetComponent result from the stack and pushes its
        // replacement, so later instructions see either the same player or null; only the first
        // matching call is rewritten.
        list.Insert(index + 1, new CodeInstruction(OpCodes.Call,
            AccessTools.Method(typeof(SlidePatches), nameof(NullIfSliding))));
        return list;
    }

    private static PlayerControllerB NullIfSliding(PlayerControllerB nearbyPlayer)
    {
        if (nearbyPlayer != null && nearbyPlayer.GetComponent<PlayerSlide>().sliding) return null;
        return nearbyPlayer;
    }

    [HarmonyPatch(typeof(StartOfRound), "Awake")]
    [HarmonyPostfix]
    private static void LoadRoundStuff()
    {
        NetworkManager.Singleton.CustomMessagingManager.RegisterNamedMessageHandler("SlidingCompany.Knockback",
            PlayerSlide.OnKnockbackMessage);
        NetworkManager.Singleton.CustomMessagingManager.RegisterNamedMessageHandler("SlidingCompany.Stun",
            PlayerSlide.OnStunMessage);
        PlayerSlide.dragFootSFX = Array.FindAll(Resources.FindObjectsOfTypeAll<AudioClip>(),
            x => x.name.StartsWith("DragFoot"));
        PlayerSlide.doorBashSFX = Resources.FindObjectsOfTypeAll<CrawlerAI>()[0].hitWallSFX;
    }

    [HarmonyPatch(typeof(ForestGiantAI), "GrabPlayerServerRpc")]
    [HarmonyPrefix]
    private static bool DodgeGiantGrab(int playerId)
    {
        // Returning false skips the original RPC: a slide speed of 12 against a DodgeSpeed of 10
        // gives false, so no grab.
        return StartOfRound.Instance.allPlayerScripts[playerId].GetComponent<PlayerSlide>().GetSlideSpeed() < SlideConfig.DodgeSpeed.Value;
    }

    [HarmonyPatch(typeof(RadMechAI), "GrabPlayerServerRpc")]
    [HarmonyPrefix]
    private static bool DodgeOldBirdGrab(int playerId)
    {
        // Same speed test as the giant grab.
        return StartOfRound.Instance.allPlayerScripts[playerId].GetComponent<PlayerSlide>().GetSlideSpeed() < SlideConfig.DodgeSpeed.Value;
    }
}
