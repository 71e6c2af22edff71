/*
 * Draws a roulette wheel above a ground point and lets a nearby player bet on it. Create builds a
 * disc of prize labels spaced evenly round its rim, a fixed pointer above and a status line below,
 * and stores the wheel in the static Instance. Update eases the disc toward the angle chosen by
 * the last Play, then shows the prize, then the bet prompt. While the local body is within
 * Roulette.ReachDistance of GroundPosition, keys 1 to 4 send a SpinRequest to the server with the
 * body's netId and a percentage. Play starts a spin toward a given prize index and shows the bet.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;

namespace RoR2Greed {
    // колесо рулетки у ног торговца: диск с подписями призов, указатель и строка состояния
    class WheelView : MonoBehaviour {
        const float Radius = 2f;
        public const float SpinTime = 4f;
        const float ResultTime = 3f;
        const int Turns = 5;
        /// <summary>
        /// The key index picks the share: key 1 bets 10 percent and key 4 bets everything (100).
        /// </summary>
        static readonly int[] Percents = { 10, 25, 50, 100 };

        public static WheelView Instance;
        public Vector3 GroundPosition;
        Transform disc;
        TextMesh status;
        int prizeIndex;
        float angle, fromAngle, toAngle;
        /// <summary>
        /// Before any Play, spun is infinite, so Update shows the bet prompt.
        /// </summary>
        float spinStart = float.NegativeInfinity;

        public static WheelView Create(Vector3 position) {
            var wheel = new GameObject("GreedWheel").AddComponent<WheelView>();
            wheel.GroundPosition = position;
            wheel.transform.position = position + Vector3.up * (Radius + 1f);
            wheel.disc = new GameObject("Disc").transform;
            wheel.disc.SetParent(wheel.transform, false);
            for (var i = 0; i < Roulette.Prizes.Length; i++) {
                // Prize i sits i/n of a turn clockwise from the top. With four prizes, prize 1 is
                // at 90 degrees, at (Radius, 0).
                var rim = i * 360f / Roulette.Prizes.Length * Mathf.Deg2Rad;
                var prize = Roulette.Prizes[i];
                AddText(wheel.disc, prize.Label, prize.Color, new Vector3(Mathf.Sin(rim), Mathf.Cos(rim), 0f) * Radius);
            }
            AddText(wheel.transform, "▼", Color.white, Vector3.up * (Radius + 0.5f));
            wheel.status = AddText(wheel.transform, "", Color.white, Vector3.up * -(Radius + 0.5f));
            Instance = wheel;
            return wheel;
        }

        static TextMesh AddText(Transform parent, string text, Color color, Vector3 position) {
            var label = new GameObject("Label").AddComponent<TextMesh>();
            label.transform.SetParent(parent, false);
            label.transform.localPosition = position;
            label.text = text;
            label.color = color;
            return label;
        }

        void Update() {
            var body = LocalUserManager.GetFirstLocalUser().cachedBody;
            var near = body && Vector3.Distance(body.corePosition, GroundPosition) <= Roulette.ReachDistance;
            var spun = (Time.time - spinStart) / SpinTime;
            if (spun < 1f) {
                var left = 1f - spun;
                // This is a cubic ease-out. Halfway through, left is 0.5, so the disc has covered
                // 1 - 0.125 = 87.5% of the way.
                angle = toAngle - (toAngle - fromAngle) * left * left * left;
            } else if (spun < 1f + ResultTime / SpinTime) {
                angle = toAngle;
                status.text = Roulette.Prizes[prizeIndex].Label;
            } else {
                status.text = near ? "Ставка: [1] 10%  [2] 25%  [3] 50%  [4] всё" : "";
            }
            disc.localEulerAngles = new Vector3(0f, 0f, angle);
            if (!near) {
                return;
            }
            for (var i = 0; i < Percents.Length; i++) {
                if (Input.GetKeyDown(KeyCode.Alpha1 + i)) {
                    new SpinRequest { Body = body.netId, Percent = Percents[i] }.Send(NetworkDestination.Server);
                }
            }
        }

        // диск крутится столько же, сколько ждёт выплата, и останавливается призом под указателем
        public void Play(int prizeIndex, uint bet) {
            this.prizeIndex = prizeIndex;
            fromAngle = angle;
            // The target is the whole turns already made, plus Turns more, plus the prize's rim
            // angle. From angle 370 with four prizes, prize 2 gives 360 * 6 + 180 = 2340. The cast
            // truncates toward zero.
            toAngle = 360f * ((int)(angle / 360f) + Turns) + prizeIndex * 360f / Roulette.Prizes.Length;
            spinStart = Time.time;
            status.text = "Ставка: " + bet;
        }
    }
}
