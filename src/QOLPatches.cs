/*
 * Harmony patches that keep courier delivery items from losing count, refill health and silk on
 * attack according to the QOLContent flags, and fill enemy journal kills. Harmony binds patch
 * parameters by name, so these names must match the patched methods.
 */
using System;
using GlobalEnums;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
namespace Meltavio.CompletionistMap;

public class QOLPatches
{
    #region patches
    /// <summary>
    /// Runs before TakeHitForItem; restoring CurrentCount and zeroing amount through ref means the
    /// original receives a hit of 0.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(typeof(DeliveryQuestItem), nameof(DeliveryQuestItem.TakeHitForItem), new Type[] { typeof(DeliveryQuestItem.ActiveItem), typeof(bool), typeof(int)})]
    public static void CourierItemsDontBreakFromDamage(ref DeliveryQuestItem.ActiveItem item, bool hitEffect, ref int amount)
    {
        Mod.Log.LogInfo($"Took hit for {item.Item.name},  {amount}");
        item.CurrentCount = item.MaxCount;
        amount = 0;
    }
    [HarmonyPrefix]
    [HarmonyPatch(typeof(DeliveryQuestItem), nameof(DeliveryQuestItem.BreakAllInternal))]
    public static bool CourierItemsDontBreakFromTaxi(bool withEffects, bool onlyTimed)
    {
        // Returning false from a Harmony prefix skips the original, so BreakAllInternal runs only
        // when withEffects is false.
        if (!withEffects) return true;
        return false;

    }
    [HarmonyPostfix]
    [HarmonyPatch(typeof(HeroController), nameof(HeroController.Attack))]
    public static void RefreshMasksAndSilkOnAttack(HeroController __instance, AttackDirection attackDir)
    {
        if (QOLContent.RefillToggle) { __instance.RefillAll(); }
        if (QOLContent.PartialRefillToggle)
        {
            // Adds one health per call up to half the maximum rounded up, so max 5 gives ceil(2.5)
            // = 3 and a hero at 1 gets two calls; the loop relies on AddHealth raising
            // PlayerData.instance.health.
            while (PlayerData.instance.health < Math.Ceiling(PlayerData.instance.maxHealth / 2d))
            {
                __instance.AddHealth(1);
            }
            __instance.RefillSilkToMax();
        }
    }
    [HarmonyPrefix]
    [HarmonyPatch(typeof(EnemyJournalManager), nameof(EnemyJournalManager.RecordKill), new Type[] { typeof(EnemyJournalRecord), typeof(bool) })]
    public static void InstantJournalFill(EnemyJournalRecord journalRecord, bool showPopup = true)
    {
        Mod.Log.LogInfo("Record kill for journal "+journalRecord.name);
        // Calls the three-argument overload once per missing kill, so KillCount 2 with
        // killsRequired 5 gives three calls; the patch's type list targets only the two-argument
        // overload, which still runs afterwards.
        for (int i = journalRecord.KillCount; i < journalRecord.killsRequired; i++)
        {
            EnemyJournalManager.RecordKill(journalRecord, showPopup, false);
        }
    }
    #endregion
}
