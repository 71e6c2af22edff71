using System.Collections.Generic;
using HarmonyLib;
using RoR2;
using UnityEngine;

namespace RoR2Greed {
    // урон принимается временным запасом здоровья и списывается золотом
    [HarmonyPatch(typeof(HealthComponent), "TakeDamageProcess")]
    static class DamagePatch {
        const float StandIn = 1e6f;
        /// <summary>
        /// Components already inside a patched call. A nested call on the same component keeps
        /// state -1, so its damage lands on the same pool and is charged by the outer call.
        /// </summary>
        static readonly HashSet<HealthComponent> Active = new HashSet<HealthComponent>();

        static void Prefix(HealthComponent __instance, out float __state) {
            __state = -1f;
            var body = __instance.body;
            if (!Plugin.Enabled || !body || !body.isPlayerControlled || !__instance.alive) {
                return;
            }
            if (!Active.Add(__instance)) {
                return;
            }
            __state = __instance.health;
            __instance.Networkhealth = StandIn;
        }

        /// <summary>
        /// Harmony runs a finalizer even when the original throws. State -1 means Prefix left the
        /// call alone. A hit of 300 leaves 999700, so 300 is charged. A pool driven to zero is left
        /// as it is, and the body dies.
        /// </summary>
        static void Finalizer(HealthComponent __instance, DamageInfo damageInfo, float __state) {
            if (__state < 0f) {
                return;
            }
            Active.Remove(__instance);
            var healthAfter = __instance.health;
            if (healthAfter <= 0f) {
                return;
            }
            __instance.Networkhealth = __state;
            // Hits whose attacker carries ShrineBloodBehavior still get health restored but cost
            // no gold.
            var fromBloodShrine = damageInfo.attacker && damageInfo.attacker.GetComponent<ShrineBloodBehavior>();
            if (healthAfter > 1f && healthAfter < StandIn && !fromBloodShrine) {
                var nonLethal = (ulong)(damageInfo.damageType & DamageType.NonLethal) != 0;
                Plugin.Charge(__instance, StandIn - healthAfter, nonLethal);
            }
        }
    }
}
