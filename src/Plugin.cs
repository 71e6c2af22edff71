/*
 * Registers the artifact, its settings, text tokens, network messages and Harmony patches, and
 * runs the server-side gold economy. FixedUpdate gives players starting gold, refills it after a
 * respawn and kills a player whose gold reaches zero. Charge and Reward, called from the damage
 * and heal patches, turn health lost or gained into gold and carry fractions between calls. Run
 * and stage events reset this state along with the HUD and roulette caches.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using R2API;
using R2API.Networking;
using R2API.ScriptableObjects;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2Greed {
    [BepInPlugin(Guid, "RoR2 Greed", "0.8.0")]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.artifactcode")]
    [BepInDependency("com.bepis.r2api.networking")]
    public class Plugin : BaseUnityPlugin {
        public const string Guid = "galmetra.ror2greed";

        public static ArtifactDef Artifact;
        public static ConfigEntry<int> StartGold;
        public static ConfigEntry<int> HealthBarCost;
        public static ConfigEntry<float> HealGoldRate;
        public static ConfigEntry<float> RegenGoldRate;

        /// <summary>
        /// Keyed by master and cleared at run start, so the first FixedUpdate of each run hands out
        /// starting gold again.
        /// </summary>
        static readonly Dictionary<CharacterMaster, PlayerState> States = new Dictionary<CharacterMaster, PlayerState>();

        class PlayerState {
            public CharacterBody Body;
            /// <summary>
            /// Fractional gold owed from damage, carried into the next Charge so small hits add up.
            /// HealRemainder does the same for Reward.
            /// </summary>
            public float Remainder;
            public float HealRemainder;
        }

        void Awake() {
            StartGold = Config.Bind("Balance", "StartGold", 100, "Золото на старте забега и после воскрешения.");
            HealthBarCost = Config.Bind("Balance", "HealthBarCost", 50,
                "Сколько золота на первой минуте стоит урон на полную полоску здоровья. Дальше цена растёт вместе с ценами сундуков.");
            HealGoldRate = Config.Bind("Balance", "HealGoldRate", 0.10f, "Какая часть цены здоровья возвращается золотом при лечении предметами и способностями.");
            RegenGoldRate = Config.Bind("Balance", "RegenGoldRate", 0.03f, "То же для пассивной регенерации.");

            LanguageAPI.Add("ARTIFACT_GREED_NAME", "Артефакт жадности");
            LanguageAPI.Add("ARTIFACT_GREED_DESC", "Золото заменяет здоровье. Урон отнимает деньги, а когда их становится ноль, вы умираете.");
            LanguageAPI.Add("GREED_ROULETTE_NOTHING", "<style=cShrine>Рулетка: ставка сгорела.</style>");
            LanguageAPI.Add("GREED_ROULETTE_GOLD", "<style=cShrine>Рулетка: +{0} золота.</style>");
            LanguageAPI.Add("GREED_ROULETTE_JACKPOT", "<style=cShrine>ДЖЕКПОТ! Рулетка: +{0} золота.</style>");
            LanguageAPI.Add("GREED_ROULETTE_ITEM", "<style=cShrine>Рулетка выдала предмет.</style>");
            LanguageAPI.Add("GREED_SHRINE_WIN", "<style=cShrine>Алтарь удвоил ставку: +{0} золота.</style>");
            LanguageAPI.Add("GREED_SHRINE_LOSE", "<style=cShrine>Алтарь забрал ставку: -{0} золота.</style>");

            Artifact = ScriptableObject.CreateInstance<ArtifactDef>();
            Artifact.cachedName = "ArtifactOfGreed";
            Artifact.nameToken = "ARTIFACT_GREED_NAME";
            Artifact.descriptionToken = "ARTIFACT_GREED_DESC";
            Artifact.smallIconSelectedSprite = MakeCoin(new Color(1f, 0.78f, 0.15f));
            Artifact.smallIconDeselectedSprite = MakeCoin(new Color(0.35f, 0.35f, 0.35f));
            ContentAddition.AddArtifactDef(Artifact);
            AddCode();
            NetworkingAPI.RegisterMessageType<SpinMessage>();
            NetworkingAPI.RegisterMessageType<SpinRequest>();

            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

            // A new run forgets all player state and HUD caches. Each stage start clears gold
            // peaks and any spin flags.
            Run.onRunStartGlobal += run => {
                States.Clear();
                GoldHud.Reset();
            };
            Stage.onStageStartGlobal += stage => {
                GoldHud.ResetPeaks();
                Roulette.ResetSpins();
            };
            Logger.LogInfo("Артефакт жадности добавлен");
        }

        static void AddCode() {
            var code = ScriptableObject.CreateInstance<ArtifactCode>();
            // The three rows form the pattern registered for entering this artifact by code.
            code.topRow = new Vector3Int(5, 1, 5);
            code.middleRow = new Vector3Int(1, 3, 1);
            code.bottomRow = new Vector3Int(5, 1, 5);
            ArtifactCodeAPI.AddCode(Artifact, code);
        }

        /// <summary>
        /// True on any peer while the artifact is on. Enabled adds the server check, so gold
        /// changes happen only on the server, while HUD code uses Active.
        /// </summary>
        public static bool Active => RunArtifactManager.instance && RunArtifactManager.instance.IsArtifactEnabled(Artifact);

        public static bool Enabled => NetworkServer.active && Active;

        /// <summary>
        /// Roulette.Tick runs on every peer. Then, on the server, each player master with a body is
        /// checked in turn. A master seen for the first time has its money replaced by StartGold
        /// (at least 1). A new body after a respawn refills gold only if it was 0. Otherwise a
        /// living body at 0 gold is killed, unless its wheel spin is still unpaid.
        /// </summary>
        void FixedUpdate() {
            Roulette.Tick();
            if (!Enabled) {
                return;
            }
            foreach (var controller in PlayerCharacterMasterController.instances) {
                var master = controller.master;
                if (!master) {
                    continue;
                }
                var body = master.GetBody();
                if (!body) {
                    continue;
                }
                if (!States.TryGetValue(master, out var state)) {
                    States[master] = new PlayerState { Body = body };
                    master.money = (uint)Mathf.Max(StartGold.Value, 1);
                    continue;
                }
                if (state.Body != body) {
                    state.Body = body;
                    if (master.money == 0) {
                        master.money = (uint)Mathf.Max(StartGold.Value, 1);
                    }
                    continue;
                }
                if (master.money == 0 && !Roulette.IsSpinning(master) && body.healthComponent && body.healthComponent.alive) {
                    body.healthComponent.Suicide();
                }
            }
        }

        /// <summary>
        /// Prices a full health bar at the difficulty-scaled HealthBarCost. Example: full health
        /// 200, lost 50, price 50 gives 12.5, so 12 is withdrawn and 0.5 kept, and the next equal
        /// hit takes 13. A non-lethal hit leaves at least 1 unless money was already 0: with 5 gold
        /// and 10 owed it leaves 1, where a lethal hit leaves 0.
        /// </summary>
        public static void Charge(HealthComponent health, float lostHealth, bool nonLethal) {
            var master = health.body.master;
            if (!master || !Run.instance || !States.TryGetValue(master, out var state)) {
                return;
            }
            var perBar = Run.instance.GetDifficultyScaledCost(HealthBarCost.Value);
            var spent = lostHealth / Mathf.Max(health.fullHealth, 1f) * perBar + state.Remainder;
            var withdrawn = (uint)Mathf.FloorToInt(spent);
            state.Remainder = spent - withdrawn;
            var floor = nonLethal ? 1u : 0u;
            master.money = master.money > withdrawn + floor ? master.money - withdrawn : System.Math.Min(master.money, floor);
        }

        /// <summary>
        /// The same conversion, scaled by rate. Example: healing 100 of 200 full health at price 50
        /// and rate 0.1 gives 2.5, so 2 gold is paid and 0.5 carried. Players with no state yet
        /// earn nothing.
        /// </summary>
        public static void Reward(HealthComponent health, float healed, float rate) {
            var master = health.body.master;
            if (!master || !Run.instance || !States.TryGetValue(master, out var state)) {
                return;
            }
            var perBar = Run.instance.GetDifficultyScaledCost(HealthBarCost.Value);
            var earned = healed / Mathf.Max(health.fullHealth, 1f) * perBar * rate + state.HealRemainder;
            var gained = (uint)Mathf.FloorToInt(earned);
            state.HealRemainder = earned - gained;
            master.money += gained;
        }

        // процедурная монета для иконки артефакта
        static Sprite MakeCoin(Color color) {
            var texture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            var center = new Vector2(64f, 64f);
            for (var y = 0; y < 128; y++) {
                for (var x = 0; x < 128; x++) {
                    // d is distance from the centre in radii. Below 0.5 is the bright face, 0.5 to
                    // 0.72 a darker ring, 0.72 to 0.92 a bright rim, and beyond that transparent.
                    var d = Vector2.Distance(new Vector2(x, y), center) / 64f;
                    var pixel = Color.clear;
                    if (d < 0.92f) pixel = color;
                    if (d < 0.72f) pixel = color * 0.72f;
                    if (d < 0.5f) pixel = color;
                    // Multiplying by 0.72 also dims alpha, so alpha is set again here.
                    pixel.a = d < 0.92f ? 1f : 0f;
                    texture.SetPixel(x, y, pixel);
                }
            }
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
        }
    }

    [HarmonyPatch(typeof(ArtifactDef), nameof(ArtifactDef.CreatePickupDef))]
    static class PickupModelPatch {
        /// <summary>
        /// Copies the Glass artifact's pickup model onto this artifact before its pickup def is
        /// built. Other artifacts, or a missing Glass def, are left alone.
        /// </summary>
        static void Prefix(ArtifactDef __instance) {
            var donor = RoR2Content.Artifacts.Glass;
            if (__instance != Plugin.Artifact || !donor) {
                return;
            }
            __instance.pickupModelPrefab = donor.pickupModelPrefab;
            __instance.pickupModelReference = donor.pickupModelReference;
        }
    }
}
