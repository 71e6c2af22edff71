// Пример хоста: делает за загрузчик и игру то, что нужно плагину, и выполняет команды со стандартного ввода.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using R2API;
using RoR2;
using RoR2.UI;
using RoR2Greed;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

// Invariant culture makes float.Parse accept a dot and makes the formatted floats print with one,
// whatever the machine's locale, so "damage 12.5" reads the same everywhere.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
// Holds the last text printed for each TextMesh, so Frame prints a label only when it is new or
// its text has changed.
var texts = new Dictionary<TextMesh, string>();
// Holds the droplets already reported. Frame filters with HashSet.Add, which returns true only the
// first time a droplet is seen.
var droplets = new HashSet<PickupDropletController>();
// Counts the Chat.log lines already printed, so each chat line is printed once.
var chatLines = 0;

// загрузчик создаёт свой объект и добавляет к нему плагин
Keep(new GameObject("BepInEx_Manager")).AddComponent<Plugin>();

// AddComponent calls Awake at once, so whatever the plugin's Awake adds to ArtifactCatalog can
// already be found by name here. Command-line names that match no artifact give null, which tests
// false, and are skipped.
var runObject = Keep(new GameObject("Run"));
var artifacts = runObject.AddComponent<RunArtifactManager>();
foreach (var name in args) {
    var artifact = ArtifactCatalog.FindArtifactDef(name);
    if (artifact) {
        artifacts.SetArtifactEnabledServer(artifact, true);
    }
}
// Run.Start runs on the first Frame and builds treasureRng from this fixed seed before raising
// onRunStartGlobal, so random results repeat from run to run.
runObject.AddComponent<Run>().seed = 13;

// Putting PlayerCharacterMasterController on the same object lets
// PlayerCharacterMasterController.instances reach this master, for example when a teleporter
// clears player money.
var master = Keep(new GameObject("PlayerMaster", typeof(PlayerCharacterMasterController))).AddComponent<CharacterMaster>();
// LocalUser.cachedBody reads master.GetBody(), so from here on it follows whichever body Spawn
// installs.
LocalUserManager.GetFirstLocalUser().cachedMaster = master;
// Only the HUD root is marked kept, but LoadScene tests each object's root, so every part parented
// under it by Part survives stage changes.
var hud = Keep(new GameObject("HUD")).AddComponent<HUD>();
hud.moneyText = Part<MoneyText>("MoneyText", hud.transform);
hud.lunarCoinContainer = Part<CanvasGroup>("LunarCoins", hud.transform).gameObject;
var style = ScriptableObject.CreateInstance<HealthBarStyle>();
style.instantHealthBarStyle.baseColor = new Color(0.35f, 0.85f, 0.25f);
// The two bars show the same health. The sprite bar has a SpriteAsNumberManager, so
// UpdateHealthbar writes its digits. The text bar has none and writes its Current and Full texts
// instead.
var spriteBar = Part<HealthBar>("SpriteHealthBar", hud.transform);
spriteBar.spriteAsNumberManager = Part<SpriteAsNumberManager>("Numbers", spriteBar.transform);
var textBar = Part<HealthBar>("TextHealthBar", hud.transform);
textBar.currentHealthText = Part<TextMeshProUGUI>("Current", textBar.transform);
textBar.fullHealthText = Part<TextMeshProUGUI>("Full", textBar.transform);
// Both bars share one style, so a change to it shows on both.
spriteBar.baseStyle = textBar.baseStyle = style;

// The first stage is not the bazaar. The Frame that follows runs Start on everything created so
// far, which raises the run and stage start events before the first status line.
NextStage(false);
Frame();
Status();

string line;
while ((line = Console.ReadLine()) != null) {
    // Words are split on spaces, and repeated spaces are dropped. A missing or non-numeric
    // argument makes words[1] or Parse throw, which ends the host.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) {
        continue;
    }
    // The body is read before the command runs. stage, bazaar and respawn replace the body, but
    // they do not use this one.
    var body = master.GetBody();
    switch (words[0]) {
        case "damage":
            // Flags are matched anywhere after the command. With 100 health, "damage 150
            // nonlethal" leaves 1 and "damage 150" kills.
            var damage = new DamageInfo { damage = float.Parse(words[1]) };
            if (words.Contains("nonlethal")) {
                damage.damageType |= DamageType.NonLethal;
            }
            if (words.Contains("blood")) {
                // The attacker object is created in the current scene, so the next stage change
                // destroys it.
                damage.attacker = new GameObject("ShrineBlood", typeof(ShrineBloodBehavior));
            }
            body.healthComponent.TakeDamage(damage);
            break;
        case "heal":
            var procs = new ProcChainMask();
            if (words.Contains("onkill")) {
                procs.AddProc(ProcType.HealOnKill);
            }
            // nonRegen is true unless "regen" is given. At 80/100, "heal 30" restores only 20.
            body.healthComponent.Heal(float.Parse(words[1]), procs, !words.Contains("regen"));
            break;
        case "noheal":
            body.AddBuff(RoR2Content.Buffs.HealingDisabled);
            break;
        case "gold":
            // uint.Parse rejects negative amounts, and the sum wraps past uint.MaxValue because C#
            // arithmetic is unchecked by default.
            master.money += uint.Parse(words[1]);
            break;
        case "wait":
            // Each Frame advances Time by the fixed deltaTime, so this runs about S / 0.02 frames:
            // "wait 1" is about 50. The limit is parsed again on each pass.
            for (var t = 0f; t < float.Parse(words[1]); t += Time.deltaTime) {
                Frame();
            }
            break;
        case "stage":
        case "bazaar":
            // The converter runs its FixedUpdate in the next Frame and zeroes player money. It is
            // not kept, so LoadScene in NextStage then removes it.
            new GameObject("Teleporter", typeof(ConvertPlayerMoneyToExperience));
            Frame();
            NextStage(words[0] == "bazaar");
            if (words[0] == "bazaar") {
                // A second Frame runs Start on the new stage objects, so anything hooked to the
                // stage start has acted on the shopkeeper before it is reported.
                Frame();
                // The shopkeeper is the only ModelLocator the host creates. It starts with its
                // model shown and two enabled colliders, one on its root and one on mdlShopkeeper.
                var keeper = Object.FindObjectsOfType<ModelLocator>().First();
                var shown = keeper.modelTransform.gameObject.activeSelf ? "shown" : "hidden";
                Console.WriteLine($"shopkeeper: model {shown}, colliders on {keeper.GetComponentsInChildren<Collider>().Count(c => c.enabled)}");
            }
            break;
        case "move":
            body.transform.position = new Vector3(float.Parse(words[1]), 0f, float.Parse(words[2]));
            break;
        case "key":
            // "key 1" presses Alpha1. The press lasts one frame, so only the Frame after the
            // switch sees it.
            Input.Press(KeyCode.Alpha0 + int.Parse(words[1]));
            break;
        case "shop":
            // Both objects are set to cost one lunar coin and then get one Frame, which runs their
            // Start. The printout that follows shows any change made to their cost type or cost.
            var terminal = new GameObject("LunarShopTerminal", typeof(ShopTerminalBehavior)).AddComponent<PurchaseInteraction>();
            var pod = new GameObject("LunarChest").AddComponent<PurchaseInteraction>();
            terminal.costType = pod.costType = CostTypeIndex.LunarCoin;
            terminal.cost = pod.cost = 1;
            Frame();
            Console.WriteLine($"terminal: {terminal.costType} {terminal.cost}\npod: {pod.costType} {pod.cost}");
            break;
        case "hud":
            var numbers = spriteBar.spriteAsNumberManager;
            // This takes the first text under the number manager, if there is one; with none the
            // label prints empty.
            var label = numbers.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault();
            Console.WriteLine($"sprite bar: {Bar(spriteBar)}  " + (numbers.visible ? "digits " + numbers.digits + " " : "") + "label " + label?.text);
            Console.WriteLine($"text bar: {Bar(textBar)}  text {textBar.currentHealthText.text} / {textBar.fullHealthText.text}");
            // Alpha counts as 1 when the money text has no CanvasGroup.
            Console.WriteLine($"money alpha: {hud.moneyText.GetComponent<CanvasGroup>()?.alpha ?? 1f}");
            break;
        case "artifact":
            var greed = ArtifactCatalog.FindArtifactDef("ArtifactOfGreed");
            // With "off" the artifact is only disabled; the Frame and status line below still run.
            if (words.Contains("off")) {
                artifacts.SetArtifactEnabledServer(greed, false);
                break;
            }
            // The indexer throws if no code was registered for the artifact. Language.GetString
            // returns the token itself when it has no text for it.
            var code = ArtifactCodeAPI.codes[greed];
            Console.WriteLine(Language.GetString(greed.nameToken) + "\n" + Language.GetString(greed.descriptionToken));
            Console.WriteLine($"code: {Row(code.topRow)} / {Row(code.middleRow)} / {Row(code.bottomRow)}");
            Console.WriteLine("model: " + greed.CreatePickupDef().displayPrefab.name);
            break;
        case "respawn":
            Spawn();
            break;
        default:
            // Unknown commands print this help and skip the frame and status line.
            Console.WriteLine("команды: damage N [nonlethal] [blood], heal N [regen] [onkill], noheal, gold N, wait S, stage, bazaar, move X Z, key D, shop, hud, artifact [off], respawn");
            continue;
    }
    // Every known command is followed by one frame, whose new texts, chat lines and droplets print
    // before the status line.
    Frame();
    Status();
}

// кадр движка, затем всё новое: надписи в мире, строки чата, выпавшие предметы
void Frame() {
    Engine.Frame();
    foreach (var text in Object.FindObjectsOfType<TextMesh>()) {
        if (!texts.TryGetValue(text, out var shown) || shown != text.text) {
            texts[text] = text.text;
            Console.WriteLine("text: " + text.text);
        }
    }
    for (; chatLines < Chat.log.Count; chatLines++) {
        Console.WriteLine("chat: " + Chat.log[chatLines]);
    }
    foreach (var droplet in Object.FindObjectsOfType<PickupDropletController>().Where(droplets.Add)) {
        Console.WriteLine($"droplet: {droplet.pickupIndex}");
    }
}

void Status() {
    // This assumes a body exists, which NextStage and respawn always leave.
    var health = master.GetBody().healthComponent;
    Console.WriteLine($"gold {master.money}  health {health.health}/{health.fullHealth}  {(health.alive ? "alive" : "dead")}");
}

// смена сцены: всё, кроме отмеченного DontDestroyOnLoad, уничтожается; на новом этапе у игрока новое тело
void NextStage(bool bazaar) {
    // This destroys the player body and every other unkept object, so Spawn then finds the old
    // body testing false and does not destroy it a second time.
    Engine.LoadScene();
    // Stage's Start runs in the next Frame and raises onStageStartGlobal.
    new GameObject("Stage", typeof(Stage));
    if (bazaar) {
        new GameObject("Bazaar", typeof(BazaarController));
        var shopkeeper = new GameObject("Shopkeeper", typeof(Collider), typeof(ModelLocator)).AddComponent<CharacterBody>();
        // The body index is copied from ShopkeeperBody, so code can recognise this body by its
        // index.
        shopkeeper.bodyIndex = RoR2Content.BodyPrefabs.ShopkeeperBody.bodyIndex;
        shopkeeper.transform.position = new Vector3(0f, 0f, 10f);
        // ModelLocator.modelTransform points at a child that has its own Collider.
        shopkeeper.modelLocator.modelTransform = Part<Collider>("mdlShopkeeper", shopkeeper.transform).transform;
    }
    Spawn();
}

void Spawn() {
    var old = master.GetBody();
    if (old) {
        Object.Destroy(old.gameObject);
    }
    var body = new GameObject("PlayerBody").AddComponent<CharacterBody>();
    body.master = master;
    body.isPlayerControlled = true;
    var health = body.gameObject.AddComponent<HealthComponent>();
    health.health = health.fullHealth = 100f;
    // GetBody returns bodyInstance, so the master and the local user now see the new body.
    master.bodyInstance = body;
    // Without this the bars would keep the destroyed component, which tests false, so
    // UpdateHealthbar would return early and the bars would stop changing.
    spriteBar.source = textBar.source = health;
}

// Marks the object to survive LoadScene and returns it, so a component can be added in the same
// expression.
GameObject Keep(GameObject target) {
    Object.DontDestroyOnLoad(target);
    return target;
}

T Part<T>(string name, Transform parent) where T : Component {
    var part = new GameObject(name).AddComponent<T>();
    part.transform.SetParent(parent, false);
    return part;
}

string Bar(HealthBar bar) => $"fill {bar.fillAmount:0.00}  colour ({bar.color.r:0.00}, {bar.color.g:0.00}, {bar.color.b:0.00})";

string Row(Vector3Int row) => $"{row.x},{row.y},{row.z}";
