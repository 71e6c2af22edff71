// Stand-in for the game's assembly RoR2 (with RoR2.UI): the classes the plug-in patches and reads, with plain rules. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
    public class ArtifactDef : ScriptableObject {
        public string cachedName, nameToken, descriptionToken;
        public Sprite smallIconSelectedSprite, smallIconDeselectedSprite;
        public GameObject pickupModelPrefab;
        public object pickupModelReference;
        public PickupDef CreatePickupDef() => new PickupDef { displayPrefab = pickupModelPrefab };
    }

    public class PickupDef { public GameObject displayPrefab; }

    public class BuffDef : ScriptableObject { }

    public static class ArtifactCatalog {
        internal static readonly List<ArtifactDef> artifactDefs = new List<ArtifactDef> { RoR2Content.Artifacts.Glass };
        public static ArtifactDef FindArtifactDef(string name) => artifactDefs.FirstOrDefault(a => a.cachedName == name);
    }

    public static class RoR2Content {
        public static class Artifacts { public static readonly ArtifactDef Glass = new ArtifactDef { cachedName = "Glass", pickupModelPrefab = new GameObject("PickupGlass") }; }
        public static class Buffs { public static readonly BuffDef HealingDisabled = new BuffDef(); }
        public static class BodyPrefabs { public static readonly CharacterBody ShopkeeperBody = new CharacterBody { bodyIndex = 1 }; }
    }

    public static class Language {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    public static class Chat {
        public static readonly List<string> log = new List<string>();

        public static void SendBroadcastChat(SimpleChatMessage message) =>
            log.Add(string.Format(Language.GetString(message.baseToken), message.paramTokens));

        public class SimpleChatMessage { public string baseToken; public string[] paramTokens; }
    }

    public class RunArtifactManager : MonoBehaviour {
        public static RunArtifactManager instance;
        readonly HashSet<ArtifactDef> enabled = new HashSet<ArtifactDef>();
        void Awake() => instance = this;
        public bool IsArtifactEnabled(ArtifactDef artifactDef) => enabled.Contains(artifactDef);
        public void SetArtifactEnabledServer(ArtifactDef artifactDef, bool newEnabled) => _ = newEnabled ? enabled.Add(artifactDef) : enabled.Remove(artifactDef);
    }

    public class Run : MonoBehaviour {
        public static Run instance;
        public static event Action<Run> onRunStartGlobal;
        public ulong seed;
        public Xoroshiro128Plus treasureRng;
        public readonly List<PickupIndex> availableTier1DropList = Drops(1, 5), availableTier2DropList = Drops(2, 4), availableTier3DropList = Drops(3, 3);
        float startTime;

        void Awake() => instance = this;

        void Start() {
            startTime = Time.time;
            treasureRng = new Xoroshiro128Plus(seed);
            onRunStartGlobal?.Invoke(this);
        }

        // растёт на 5% в минуту забега
        public float difficultyCoefficient => 1f + (Time.time - startTime) / 1200f;

        /// <summary>
        /// This stub scales linearly, so costs come out lower than in the game whenever the
        /// coefficient is above 1. The game scales by difficultyCoefficient to the power 1.25.
        /// </summary>
        public int GetDifficultyScaledCost(int baseCost) => (int)(baseCost * difficultyCoefficient);

        // предметы уровня N пронумерованы N01, N02, ...
        static List<PickupIndex> Drops(int tier, int count) => Enumerable.Range(tier * 100 + 1, count).Select(i => new PickupIndex(i)).ToList();
    }

    public class Xoroshiro128Plus {
        readonly Random random;
        /// <summary>
        /// This wraps System.Random seeded with the seed cut to int, so the same seed gives
        /// different numbers than the game's xoroshiro128+ generator.
        /// </summary>
        public Xoroshiro128Plus(ulong seed) => random = new Random((int)seed);
        public float nextNormalizedFloat => (float)random.NextDouble();
        public int RangeInt(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public struct PickupIndex {
        public readonly int value;
        public PickupIndex(int value) => this.value = value;
        public override string ToString() => "pickup " + value;
    }

    public class PickupDropletController : MonoBehaviour {
        public PickupIndex pickupIndex;

        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity) {
            // The velocity is ignored, and the droplet stays where it was created without ever
            // landing or becoming a pickup. In the game the droplet flies and leaves its pickup
            // where it lands.
            var droplet = new GameObject("PickupDroplet").AddComponent<PickupDropletController>();
            droplet.transform.position = position;
            droplet.pickupIndex = pickupIndex;
        }
    }

    public class Stage : MonoBehaviour {
        public static event Action<Stage> onStageStartGlobal;
        void Start() => onStageStartGlobal?.Invoke(this);
    }

    public class BazaarController : MonoBehaviour {
        public static BazaarController instance;
        void Awake() => instance = this;
    }

    public class CharacterMaster : MonoBehaviour {
        public uint money;
        public CharacterBody bodyInstance;
        public CharacterBody GetBody() => bodyInstance;
    }

    public class PlayerCharacterMasterController : MonoBehaviour {
        public static PlayerCharacterMasterController[] instances => FindObjectsOfType<PlayerCharacterMasterController>();
        public CharacterMaster master => GetComponent<CharacterMaster>();
    }

    public class LocalUser {
        public CharacterMaster cachedMaster;
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
    }

    public static class LocalUserManager {
        static readonly LocalUser first = new LocalUser();
        public static LocalUser GetFirstLocalUser() => first;
    }

    public class CharacterBody : NetworkBehaviour {
        public static CharacterBody[] readOnlyInstancesList => FindObjectsOfType<CharacterBody>();
        public CharacterMaster master;
        public bool isPlayerControlled;
        public int bodyIndex;
        readonly HashSet<BuffDef> buffs = new HashSet<BuffDef>();

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position;
        public bool HasBuff(BuffDef buffDef) => buffs.Contains(buffDef);
        public void AddBuff(BuffDef buffDef) => buffs.Add(buffDef);
    }

    public class ModelLocator : MonoBehaviour { public Transform modelTransform; }

    public class HealthComponent : MonoBehaviour {
        public float health, fullHealth;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float Networkhealth { get => health; set => health = value; }

        public void Suicide() => health = 0f;

        public void TakeDamage(DamageInfo damageInfo) => TakeDamageProcess(damageInfo);

        // урон без NonLethal может убить, с ним оставляет 1 здоровья
        void TakeDamageProcess(DamageInfo damageInfo) {
            if (alive) {
                health = Math.Max(health - damageInfo.damage, (damageInfo.damageType & DamageType.NonLethal) != 0 ? 1f : 0f);
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true) {
            // procChainMask, nonRegen and the HealingDisabled buff are all ignored here. The
            // game's Heal returns 0 while that buff is on the body.
            var healed = alive ? Math.Max(Math.Min(amount, fullHealth - health), 0f) : 0f;
            health += healed;
            return healed;
        }

        public HealthBarValues GetHealthBarValues() => new HealthBarValues { healthFraction = health / fullHealth };

        public struct HealthBarValues { public float healthFraction, ospFraction; public bool hasInfusion, isBoss, isVoid; }
    }

    public class DamageInfo { public float damage; public GameObject attacker; public DamageType damageType; }

    [Flags]
    public enum DamageType : ulong { NonLethal = 1 }

    public enum ProcType { HealOnKill }

    public struct ProcChainMask {
        uint mask;
        public void AddProc(ProcType procType) => mask |= 1u << (int)procType;
        public bool HasProc(ProcType procType) => (mask & (1u << (int)procType)) != 0;
    }

    public class ShrineBloodBehavior : MonoBehaviour { }

    // конец этапа: золото игроков превращается в опыт
    public class ConvertPlayerMoneyToExperience : MonoBehaviour {
        /// <summary>
        /// This stub zeroes every player's money in a single FixedUpdate and gives no experience.
        /// The game's converter turns money into experience bit by bit over time.
        /// </summary>
        public void FixedUpdate() => Array.ForEach(PlayerCharacterMasterController.instances, p => p.master.money = 0);
    }

    public enum CostTypeIndex { Money = 1, LunarCoin = 3 }

    public class PurchaseInteraction : MonoBehaviour {
        public CostTypeIndex costType;
        public int cost;
        public CostTypeIndex NetworkcostType { get => costType; set => costType = value; }
        public int Networkcost { get => cost; set => cost = value; }
        public void Start() { }
    }

    public class ShopTerminalBehavior : MonoBehaviour { }
}

namespace RoR2.UI {
    public class HUD : MonoBehaviour {
        public MoneyText moneyText;
        public GameObject lunarCoinContainer;
        public void Update() { }
    }

    public class MoneyText : MonoBehaviour { }

    public class HGTextMeshProUGUI : TextMeshProUGUI { }

    public class HealthBarStyle : ScriptableObject {
        public BarStyle instantHealthBarStyle, trailingOverHealthBarStyle;
        public bool flashOnHealthCritical = true;

        public struct BarStyle { public Color baseColor; }
    }

    public class HealthBar : MonoBehaviour {
        public HealthComponent source;
        public SpriteAsNumberManager spriteAsNumberManager;
        public TextMeshProUGUI currentHealthText, fullHealthText;
        public HealthBarStyle baseStyle;
        public float fillAmount;
        public Color color;

        public HealthBarStyle style => baseStyle;

        void Update() => UpdateHealthbar();

        public void UpdateHealthbar() {
            if (!source) {
                return;
            }
            fillAmount = source.GetHealthBarValues().healthFraction;
            color = style.instantHealthBarStyle.baseColor;
            if (spriteAsNumberManager) {
                spriteAsNumberManager.SetHitPointValues((int)source.health, (int)source.fullHealth);
            } else {
                currentHealthText.text = ((int)source.health).ToString();
                fullHealthText.text = ((int)source.fullHealth).ToString();
            }
        }
    }

    // полоска, у которой число здоровья нарисовано спрайтами цифр
    public class SpriteAsNumberManager : MonoBehaviour {
        public string digits = "";
        public bool visible = true;

        public void SetHitPointValues(int currentValue, int maxValue) {
            TrySetup();
            digits = currentValue + "/" + maxValue;
            SetVisible(true);
        }

        public void TrySetup() { }

        public void SetVisible(bool isVisible) => visible = isVisible;
    }
}
