/*
 * Turns player health bars into gold displays on every peer while the artifact is on. The bar
 * patches scale the fill by gold against the stage peak, recolour the bar and write the amount,
 * either as plain text or through the sprite number manager. That manager's SetHitPointValues is
 * replaced by a text label whenever ShownGold has an entry for it. Further patches hide the money
 * and lunar coin counters and, on the server, reprice lunar coin purchases in gold.
 */
using System.Collections.Generic;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace RoR2Greed {
    static class GoldHud {
        static readonly Color Gold = new Color32(255, 200, 40, 255);
        /// <summary>
        /// Highest gold seen per master this stage; cleared at each stage start.
        /// </summary>
        static readonly Dictionary<CharacterMaster, uint> Peaks = new Dictionary<CharacterMaster, uint>();
        /// <summary>
        /// Gold-coloured clone of each bar style, built once per original.
        /// </summary>
        static readonly Dictionary<HealthBarStyle, HealthBarStyle> GoldStyles = new Dictionary<HealthBarStyle, HealthBarStyle>();
        // последнее показанное значение
        public static readonly Dictionary<SpriteAsNumberManager, uint> ShownGold = new Dictionary<SpriteAsNumberManager, uint>();

        public static void Reset() {
            Peaks.Clear();
            ShownGold.Clear();
        }

        public static void ResetPeaks() {
            Peaks.Clear();
        }

        public static string Format(uint money) {
            return string.Format("$$$ {0} $$$", money);
        }

        public static bool TryGetMaster(HealthComponent health, out CharacterMaster master) {
            master = null;
            // Checks Active rather than Enabled, so bars on clients change as well.
            if (!health || !Plugin.Active || !Run.instance) {
                return false;
            }
            var body = health.body;
            if (!body || !body.isPlayerControlled) {
                return false;
            }
            master = body.master;
            return master;
        }

        // полоска показывает золото относительно наибольшего значения за этап
        public static float Fill(CharacterMaster master) {
            // The bar is full at the peak, which never drops below the difficulty-scaled start
            // gold. Example: with a floor of 100, money 150 sets the peak to 150 and fills the
            // bar, and a later 75 shows it half full.
            var startGold = (uint)Mathf.Max(Run.instance.GetDifficultyScaledCost(Plugin.StartGold.Value), 1);
            Peaks.TryGetValue(master, out var peak);
            peak = System.Math.Max(System.Math.Max(peak, master.money), startGold);
            Peaks[master] = peak;
            return Mathf.Clamp01((float)master.money / peak);
        }

        public static HealthBarStyle GoldStyle(HealthBarStyle original) {
            // A destroyed clone tests false and is rebuilt.
            if (GoldStyles.TryGetValue(original, out var style) && style) {
                return style;
            }
            style = Object.Instantiate(original);
            style.instantHealthBarStyle.baseColor = Gold;
            style.trailingOverHealthBarStyle.baseColor = Gold;
            style.flashOnHealthCritical = false;
            GoldStyles[original] = style;
            return style;
        }
    }

    [HarmonyPatch(typeof(HealthComponent), nameof(HealthComponent.GetHealthBarValues))]
    static class HealthBarValuesPatch {
        static void Postfix(HealthComponent __instance, ref HealthComponent.HealthBarValues __result) {
            if (!GoldHud.TryGetMaster(__instance, out var master)) {
                return;
            }
            // The bar's own health fraction is multiplied by the gold fraction. The shield,
            // infusion, boss and void overlays are turned off.
            __result.healthFraction *= GoldHud.Fill(master);
            __result.ospFraction = 0f;
            __result.hasInfusion = false;
            __result.isBoss = false;
            __result.isVoid = false;
        }
    }

    [HarmonyPatch(typeof(HealthBar), nameof(HealthBar.style), MethodType.Getter)]
    static class HealthBarStylePatch {
        static void Postfix(HealthBar __instance, ref HealthBarStyle __result) {
            if (__result && GoldHud.TryGetMaster(__instance.source, out _)) {
                __result = GoldHud.GoldStyle(__result);
            }
        }
    }

    [HarmonyPatch(typeof(HealthBar), nameof(HealthBar.UpdateHealthbar))]
    static class HealthBarTextPatch {
        static void Postfix(HealthBar __instance) {
            var numbers = __instance.spriteAsNumberManager;
            if (!GoldHud.TryGetMaster(__instance.source, out var master)) {
                // A bar that does not belong to a player loses its ShownGold entry, so its sprite
                // numbers draw normally again.
                if (numbers) {
                    GoldHud.ShownGold.Remove(numbers);
                }
                return;
            }
            var money = master.money;
            if (numbers) {
                // Redraws only when gold changes. ShownGold is written before the call so
                // GoldNumberPatch reads the new value; the 0, 0 arguments are never used, since
                // the prefix returns false.
                if (!GoldHud.ShownGold.TryGetValue(numbers, out var shown) || shown != money) {
                    GoldHud.ShownGold[numbers] = money;
                    numbers.SetHitPointValues(0, 0);
                }
            } else {
                // With no sprite manager, the text fields show the gold and the full-health field
                // is blanked.
                if (__instance.currentHealthText) {
                    __instance.currentHealthText.text = GoldHud.Format(money);
                }
                if (__instance.fullHealthText) {
                    __instance.fullHealthText.text = "";
                }
            }
        }
    }

    [HarmonyPatch(typeof(SpriteAsNumberManager), nameof(SpriteAsNumberManager.SetHitPointValues))]
    static class GoldNumberPatch {
        const float LabelExtraHeight = 4f;
        static readonly Dictionary<SpriteAsNumberManager, HGTextMeshProUGUI> Labels = new Dictionary<SpriteAsNumberManager, HGTextMeshProUGUI>();

        /// <summary>
        /// Without a ShownGold entry, the original drawing runs and any leftover label is emptied.
        /// Otherwise the manager is set up, its digits are hidden, the label shows the gold, and
        /// the original is skipped.
        /// </summary>
        static bool Prefix(SpriteAsNumberManager __instance) {
            if (!GoldHud.ShownGold.TryGetValue(__instance, out var money)) {
                if (Labels.TryGetValue(__instance, out var label) && label) {
                    label.text = "";
                }
                return true;
            }
            __instance.TrySetup();
            __instance.SetVisible(false);
            GetLabel(__instance).text = GoldHud.Format(money);
            return false;
        }

        /// <summary>
        /// Creates one label per manager, stretched over the number area with 4 extra units above
        /// and below. The text is centred, auto-sized from 10 to 40, and ignores raycasts.
        /// </summary>
        static HGTextMeshProUGUI GetLabel(SpriteAsNumberManager numbers) {
            if (Labels.TryGetValue(numbers, out var label) && label) {
                return label;
            }
            var holder = new GameObject("GoldAmount", typeof(RectTransform)) {
                layer = numbers.gameObject.layer
            };
            var rect = (RectTransform)holder.transform;
            rect.SetParent(numbers.transform, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(0, -LabelExtraHeight);
            rect.offsetMax = new Vector2(0, LabelExtraHeight);
            label = holder.AddComponent<HGTextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Center;
            label.enableWordWrapping = false;
            label.enableAutoSizing = true;
            label.fontSizeMin = 10f;
            label.fontSizeMax = 40f;
            label.raycastTarget = false;
            Labels[numbers] = label;
            return label;
        }
    }

    [HarmonyPatch(typeof(HUD), nameof(HUD.Update))]
    static class HideMoneyPatch {
        static void Postfix(HUD __instance) {
            // Runs on every HUD update and hides the counters through CanvasGroup alpha, so they
            // show again once the artifact is off.
            var alpha = Plugin.Active ? 0f : 1f;
            if (__instance.moneyText) {
                SetAlpha(__instance.moneyText.gameObject, alpha);
            }
            if (__instance.lunarCoinContainer) {
                SetAlpha(__instance.lunarCoinContainer, alpha);
            }
        }

        static void SetAlpha(GameObject target, float alpha) {
            var group = target.GetComponent<CanvasGroup>();
            if (!group) {
                group = target.AddComponent<CanvasGroup>();
            }
            group.alpha = alpha;
        }
    }

    [HarmonyPatch(typeof(PurchaseInteraction), nameof(PurchaseInteraction.Start))]
    static class LunarShopPatch {
        const int SmallChestCost = 25;
        const int ShopCoins = 2;

        /// <summary>
        /// On the server, turns lunar coin prices into gold when the interaction starts. Shop
        /// terminals count as 2 coins and other interactions as their coin cost, at least 1. Each
        /// coin is worth half a difficulty-scaled small chest: scaled 30 with 3 coins gives 45
        /// gold, and the price is never below 1.
        /// </summary>
        static void Postfix(PurchaseInteraction __instance) {
            if (!Plugin.Enabled || !Run.instance || __instance.costType != CostTypeIndex.LunarCoin) {
                return;
            }
            var multiplier = __instance.GetComponent<ShopTerminalBehavior>() ? ShopCoins : Mathf.Max(__instance.cost, 1);
            var scaled = Run.instance.GetDifficultyScaledCost(SmallChestCost);
            __instance.NetworkcostType = CostTypeIndex.Money;
            __instance.Networkcost = Mathf.Max(Mathf.RoundToInt(scaled * multiplier / 2f), 1);
        }
    }
}
