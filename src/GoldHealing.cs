/*
 * Pays gold to player bodies for healing, and keeps gold from turning into experience between
 * stages while the artifact is on.
 */
using HarmonyLib;
using RoR2;
using UnityEngine;

namespace RoR2Greed {
    [HarmonyPatch(typeof(HealthComponent), nameof(HealthComponent.Heal))]
    static class HealPatch {
        static void Prefix(HealthComponent __instance, float amount, ProcChainMask procChainMask, bool nonRegen) {
            var body = __instance.body;
            if (!Plugin.Enabled || !body || !body.isPlayerControlled || !__instance.alive || amount <= 0f) {
                return;
            }
            if (procChainMask.HasProc(ProcType.HealOnKill) || body.HasBuff(RoR2Content.Buffs.HealingDisabled)) {
                return;
            }
            // The requested amount is paid for before Heal runs. Non-regen heals use HealGoldRate
            // and passive regen uses RegenGoldRate.
            Plugin.Reward(__instance, amount, nonRegen ? Plugin.HealGoldRate.Value : Plugin.RegenGoldRate.Value);
        }
    }

    // золото не превращается в опыт между этапами
    [HarmonyPatch(typeof(ConvertPlayerMoneyToExperience), nameof(ConvertPlayerMoneyToExperience.FixedUpdate))]
    static class KeepGoldPatch {
        static bool Prefix(ConvertPlayerMoneyToExperience __instance) {
            if (!Plugin.Enabled) {
                return true;
            }
            // Destroying the converter and returning false skips its FixedUpdate, so money carries
            // into the next stage.
            Object.Destroy(__instance);
            return false;
        }
    }
}
