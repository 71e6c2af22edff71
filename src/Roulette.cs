/*
 * Runs a weighted prize wheel in place of the bazaar shopkeeper. Tick, on every peer, hides the
 * shopkeeper once per bazaar and places the WheelView there. A client asks for a spin with
 * SpinRequest. The server's Spin checks reach, takes the bet, picks a slot and tells clients
 * through SpinMessage to animate it, and PayOut settles after the spin time. Spinning protects a
 * master from the zero-gold death check while a bet is out, and wheelBusy allows one spin at a
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2Greed {
    static class Roulette {
        /// <summary>
        /// One wheel slot. The bet times GoldMultiplier is paid back, which is 0 for empty and item
        /// slots. ItemTier 1 to 3 also drops an item, and Token is the chat text.
        /// </summary>
        public struct Prize {
            public float Weight;
            public float GoldMultiplier;
            public int ItemTier;
            public string Token;
            public string Label;
            public Color Color;
        }

        public const float ReachDistance = 25f;
        const float DropSpeed = 20f;

        /// <summary>
        /// Weights add up to 100, so each one reads as a percent chance. Clients get only
        /// PrizeIndex, so the slot order must match on every peer.
        /// </summary>
        public static readonly Prize[] Prizes = {
            new Prize { Weight = 32f, Token = "GREED_ROULETTE_NOTHING", Label = "ПУСТО", Color = new Color(0.22f, 0.20f, 0.20f) },
            new Prize { Weight = 18f, GoldMultiplier = 2f, Token = "GREED_ROULETTE_GOLD", Label = "x2", Color = new Color(0.80f, 0.55f, 0.10f) },
            new Prize { Weight = 16f, ItemTier = 1, Token = "GREED_ROULETTE_ITEM", Label = "БЕЛЫЙ", Color = new Color(0.72f, 0.72f, 0.72f) },
            new Prize { Weight = 1.5f, GoldMultiplier = 10f, Token = "GREED_ROULETTE_JACKPOT", Label = "x10", Color = new Color(0.75f, 0.10f, 0.75f) },
            new Prize { Weight = 18f, GoldMultiplier = 0.5f, Token = "GREED_ROULETTE_GOLD", Label = "x0.5", Color = new Color(0.50f, 0.32f, 0.12f) },
            new Prize { Weight = 7f, GoldMultiplier = 3f, Token = "GREED_ROULETTE_GOLD", Label = "x3", Color = new Color(0.95f, 0.70f, 0.15f) },
            new Prize { Weight = 6f, ItemTier = 2, Token = "GREED_ROULETTE_ITEM", Label = "ЗЕЛЁНЫЙ", Color = new Color(0.20f, 0.65f, 0.25f) },
            new Prize { Weight = 1.5f, ItemTier = 3, Token = "GREED_ROULETTE_ITEM", Label = "КРАСНЫЙ", Color = new Color(0.80f, 0.15f, 0.15f) },
        };

        static readonly HashSet<CharacterMaster> Spinning = new HashSet<CharacterMaster>();
        static BazaarController handledBazaar;
        static bool wheelBusy;

        public static bool IsSpinning(CharacterMaster master) {
            return Spinning.Contains(master);
        }

        public static void ResetSpins() {
            Spinning.Clear();
            wheelBusy = false;
        }

        // ставка в процентах с округлением вверх, но не больше всего золота
        public static uint BetFor(uint money, int percent) {
            // Example: 37 gold at 10 percent is 3.7, rounded up to 4. Zero gold gives a bet of 0.
            return (uint)System.Math.Min(Mathf.CeilToInt(money * Mathf.Clamp(percent, 1, 100) / 100f), money);
        }

        public static void Tick() {
            if (!Plugin.Active) {
                return;
            }
            var bazaar = BazaarController.instance;
            // A bazaar is marked handled only after the shopkeeper is found. Until the shopkeeper
            // spawns, each tick tries again.
            if (!bazaar || bazaar == handledBazaar) {
                return;
            }
            var shopkeeper = FindShopkeeper();
            if (!shopkeeper || !shopkeeper.modelLocator || !shopkeeper.modelLocator.modelTransform) {
                return;
            }
            handledBazaar = bazaar;
            var position = shopkeeper.footPosition;
            shopkeeper.modelLocator.modelTransform.gameObject.SetActive(false);
            foreach (var collider in shopkeeper.GetComponentsInChildren<Collider>()) {
                collider.enabled = false;
            }
            WheelView.Create(position);
        }

        static CharacterBody FindShopkeeper() {
            foreach (var body in CharacterBody.readOnlyInstancesList) {
                if (body.bodyIndex == RoR2Content.BodyPrefabs.ShopkeeperBody.bodyIndex) {
                    return body;
                }
            }
            return null;
        }

        public static void Spin(CharacterBody body, int percent) {
            var wheel = WheelView.Instance;
            // Enabled limits this to the server. A spin still being paid out blocks any new one.
            if (!wheel || wheelBusy || !Run.instance || !Plugin.Enabled) {
                return;
            }
            if (!body || !body.master) {
                return;
            }
            // сервер проверяет дистанцию сам: RPC может вызвать кто угодно
            if (Vector3.Distance(body.corePosition, wheel.GroundPosition) > ReachDistance) {
                return;
            }
            var master = body.master;
            var bet = BetFor(master.money, percent);
            if (bet == 0) {
                return;
            }
            var total = 0f;
            foreach (var prize in Prizes) {
                total += prize.Weight;
            }
            // Example: a normalized roll of 0.5 gives 50. Subtracting 32 leaves 18, and
            // subtracting 18 leaves 0, so slot 1 (x2) wins. If rounding keeps roll above zero to
            // the end, the last slot wins.
            var roll = Run.instance.treasureRng.nextNormalizedFloat * total;
            var index = 0;
            for (var i = 0; i < Prizes.Length; i++) {
                index = i;
                roll -= Prizes[i].Weight;
                if (roll <= 0f) {
                    break;
                }
            }
            // The bet leaves money at once. Spinning keeps a player who bet everything alive until
            // payout.
            master.money -= bet;
            wheelBusy = true;
            Spinning.Add(master);
            new SpinMessage { PrizeIndex = index, Bet = bet }.Send(NetworkDestination.Clients);
            wheel.StartCoroutine(PayOut(wheel, master, Prizes[index], bet));
        }

        /// <summary>
        /// Waits for the wheel animation, then clears the busy flags even if the master is gone.
        /// Pays the bet times the multiplier, rounded: bet 4 gives 2 at x0.5 and 12 at x3. The chat
        /// line shows the gold paid, even when it is 0.
        /// </summary>
        static IEnumerator PayOut(WheelView wheel, CharacterMaster master, Prize prize, uint bet) {
            yield return new WaitForSeconds(WheelView.SpinTime);
            wheelBusy = false;
            Spinning.Remove(master);
            if (!master) {
                yield break;
            }
            var gold = (uint)Mathf.RoundToInt(bet * prize.GoldMultiplier);
            master.money += gold;
            if (prize.ItemTier > 0) {
                DropItem(wheel, master, prize.ItemTier);
            }
            Chat.SendBroadcastChat(new Chat.SimpleChatMessage { baseToken = prize.Token, paramTokens = new[] { gold.ToString() } });
        }

        /// <summary>
        /// Picks a random entry from the run's available list for the tier; any tier other than 1
        /// or 2 uses tier 3. It launches from 2 units above the wheel at speed 20 upward and 10
        /// toward the player, or forward when there is no body. An empty list drops nothing.
        /// </summary>
        static void DropItem(WheelView wheel, CharacterMaster master, int tier) {
            var run = Run.instance;
            var drops = tier == 1 ? run.availableTier1DropList : tier == 2 ? run.availableTier2DropList : run.availableTier3DropList;
            if (drops.Count == 0) {
                return;
            }
            var pickup = drops[run.treasureRng.RangeInt(0, drops.Count)];
            var body = master.GetBody();
            var away = body ? body.corePosition - wheel.GroundPosition : Vector3.forward;
            away.y = 0f;
            var velocity = away.normalized * DropSpeed * 0.5f + Vector3.up * DropSpeed;
            PickupDropletController.CreatePickupDroplet(pickup, wheel.GroundPosition + Vector3.up * 2f, velocity);
        }
    }

    /// <summary>
    /// Client-to-server request naming a body by network id and a bet percent. Serialize and
    /// Deserialize must keep the same field order.
    /// </summary>
    class SpinRequest : INetMessage {
        public NetworkInstanceId Body;
        public int Percent;

        public void Serialize(NetworkWriter writer) {
            writer.Write(Body);
            writer.Write(Percent);
        }

        public void Deserialize(NetworkReader reader) {
            Body = reader.ReadNetworkId();
            Percent = reader.ReadInt32();
        }

        public void OnReceived() {
            var owner = NetworkServer.FindLocalObject(Body);
            if (owner) {
                Roulette.Spin(owner.GetComponent<CharacterBody>(), Percent);
            }
        }
    }

    /// <summary>
    /// Server-to-clients notice that only drives the wheel animation; the gold itself is settled by
    /// PayOut on the server.
    /// </summary>
    class SpinMessage : INetMessage {
        public int PrizeIndex;
        public uint Bet;

        public void Serialize(NetworkWriter writer) {
            writer.Write(PrizeIndex);
            writer.Write(Bet);
        }

        public void Deserialize(NetworkReader reader) {
            PrizeIndex = reader.ReadInt32();
            Bet = reader.ReadUInt32();
        }

        public void OnReceived() {
            if (WheelView.Instance) {
                WheelView.Instance.Play(PrizeIndex, Bet);
            }
        }
    }
}
