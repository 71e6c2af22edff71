/*
 * These tests start the example host as a child `dotnet` process, send it a script of commands,
 * and check the lines it prints. `Host` turns the script's semicolons into input lines and returns
 * the non-empty output lines. `Statuses` keeps only the lines that begin with "gold ", and `Gold`
 * cuts those down to their first field. Many assertions pick results by position, so they depend
 * on the host printing one status line at start and then one per command.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace RoR2Greed.Tests {
    // каждый тест запускает пример хоста с коротким сценарием и проверяет, что он напечатал
    public class HostTests {
        /// <summary>
        /// The health half of a status line for a living player at full health; the two spaces
        /// before it are what `Gold` splits on.
        /// </summary>
        const string Alive = "  health 100/100  alive";

        /// <summary>
        /// When no folder is given, each run gets a fresh temporary working directory and so starts
        /// with no config; passing a folder lets a test reuse the config written by an earlier run.
        /// </summary>
        static string[] Host(string commands, bool greed = true, string folder = null) {
            var start = new ProcessStartInfo("dotnet") {
                WorkingDirectory = folder ?? Directory.CreateTempSubdirectory().FullName,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
            if (greed) {
                start.ArgumentList.Add("ArtifactOfGreed");
            }
            using var host = Process.Start(start);
            // Closing stdin right after writing ends the script, so the host finishes and
            // `ReadToEnd` can return.
            host.StandardInput.Write(commands.Replace(';', '\n'));
            host.StandardInput.Close();
            // All output is read before `WaitForExit`, so the host cannot block on a full output
            // pipe while the test waits for it to exit.
            var output = host.StandardOutput.ReadToEnd();
            host.WaitForExit();
            // Indices used in the tests count only non-empty lines, since empty entries are
            // dropped here.
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        // строки состояния: первая — после старта, затем по одной на команду
        static string[] Statuses(string commands, bool greed = true) => Host(commands, greed).Where(l => l.StartsWith("gold ")).ToArray();

        static string[] Gold(string commands) => Statuses(commands).Select(s => s.Split("  ")[0]).ToArray();

        [Fact]
        public void LoadBindsSettingsAndAddsArtifact() {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var config = Path.Combine(folder, "BepInEx", "config", "galmetra.ror2greed.cfg");
            // One line comes before the first status line, so index 1 is the starting status.
            Assert.Equal("gold 100" + Alive, Host("", folder: folder)[1]);
            var written = File.ReadAllText(config);
            foreach (var setting in new[] { "StartGold = 100", "HealthBarCost = 50", "HealGoldRate = 0.1", "RegenGoldRate = 0.03" }) {
                Assert.Contains(setting, written);
            }

            // The config now holds only `StartGold`, and the next run must start with 40.
            File.WriteAllText(config, "[Balance]\nStartGold = 40\n");
            var output = Host("artifact", folder: folder);
            Assert.Equal("gold 40" + Alive, output[1]);
            Assert.Equal("Артефакт жадности", output[2]);
            Assert.StartsWith("Золото заменяет здоровье.", output[3]);
            Assert.Equal("code: 5,1,5 / 1,3,1 / 5,1,5", output[4]);
        }

        [Fact]
        public void BrokePlayerDiesAndRespawnsWithStartGold() {
            // 1000 damage is more than the 100 gold, so the player dies at 0 gold; respawn
            // restores the starting 100.
            Assert.Equal(new[] { "gold 100" + Alive, "gold 0  health 0/100  dead", "gold 100" + Alive }, Statuses("damage 1000;respawn"));
        }

        [Fact]
        public void DamageCostsGoldWithFractionsCarried() {
            // Each 25 damage takes 12.5 gold: 100 → 87.5, shown as 88, then exactly 75, so the
            // half gold is kept between hits.
            Assert.Equal(new[] { "gold 100" + Alive, "gold 88" + Alive, "gold 75" + Alive }, Statuses("damage 25;damage 25"));
        }

        [Fact]
        public void DamageBranches() {
            // Nonlethal damage stops at 1 gold, "blood" damage takes no gold, and without the
            // artifact damage lowers health while gold stays at 0.
            Assert.Equal("gold 1" + Alive, Statuses("damage 1000 nonlethal")[1]);
            Assert.Equal("gold 100" + Alive, Statuses("damage 25 blood")[1]);
            Assert.Equal("gold 0  health 75/100  alive", Statuses("damage 25", greed: false)[1]);
        }

        [Fact]
        public void HealingEarnsGold() {
            // The first heal earns 5 gold and each regen heal about 1.5, so 105 → 106.5, shown as
            // 106, → 108.
            Assert.Equal(new[] { "gold 100", "gold 105", "gold 106", "gold 108" }, Gold("heal 100;heal 100 regen;heal 100 regen"));
        }

        [Fact]
        public void HealOnKillAndHealingDisabledEarnNothing() {
            Assert.All(Gold("heal 100 onkill;noheal;heal 100;heal 100 regen"), s => Assert.Equal("gold 100", s));
        }

        [Fact]
        public void GoldIsKeptBetweenStages() {
            // Index 2 is the status after `stage`: 100 + 50 is kept with the artifact, and without
            // it gold is back to 0.
            Assert.Equal("gold 150" + Alive, Statuses("gold 50;stage")[2]);
            Assert.Equal("gold 0" + Alive, Statuses("gold 50;stage", greed: false)[2]);
        }

        [Fact]
        public void HealthBarShowsGold() {
            var output = Host("damage 25;hud");
            // A fill of 0.88 matches 87.5 of 100 gold after 25 damage.
            Assert.Contains("sprite bar: fill 0.88  colour (1.00, 0.78, 0.16)  label $$$ 88 $$$", output);
            Assert.Contains("text bar: fill 0.88  colour (1.00, 0.78, 0.16)  text $$$ 88 $$$ / ", output);
            Assert.Contains("money alpha: 0", output);
            // After `artifact off` the sprite bar shows digits again.
            Assert.EndsWith("digits 100/100 label ", Host("damage 25;hud;artifact off;hud;hud").Last(l => l.StartsWith("sprite bar")));

            output = Host("damage 25;hud", greed: false);
            Assert.Contains("sprite bar: fill 0.75  colour (0.35, 0.85, 0.25)  digits 75/100 label ", output);
            Assert.Contains("text bar: fill 0.75  colour (0.35, 0.85, 0.25)  text 75 / 100", output);
            Assert.Contains("money alpha: 1", output);
        }

        [Fact]
        public void LunarPricesInGold() {
            Assert.Equal(new[] { "terminal: Money 25", "pod: Money 12" }, Host("shop")[2..4]);
            Assert.Equal(new[] { "terminal: LunarCoin 1", "pod: LunarCoin 1" }, Host("shop", greed: false)[2..4]);
        }

        [Fact]
        public void PickupShowsGlassModel() {
            Assert.Contains("model: PickupGlass", Host("artifact"));
        }

        [Fact]
        public void RouletteTakesBetAndPaysOut() {
            // The bet of 38 from 75 leaves 37, and the white item pays no gold. A +10 payout then
            // lifts 18 to 28, and +28 lifts 14 to 42.
            var output = Host("damage 50;bazaar;key 3;wait 5;key 3;wait 5;bazaar;key 3;wait 5");
            var labels = new[] { "ПУСТО", "x2", "БЕЛЫЙ", "x10", "x0.5", "x3", "ЗЕЛЁНЫЙ", "КРАСНЫЙ" }.Select(l => "text: " + l);
            // The eight wheel labels must appear in order exactly twice, once for each `bazaar`.
            Assert.Equal(2, Enumerable.Range(0, output.Length - 8).Count(i => output.Skip(i).Take(8).SequenceEqual(labels)));
            Assert.Contains("shopkeeper: model hidden, colliders on 0", output);
            Assert.Equal(new[] { "75", "75", "37", "37", "18", "28", "28", "14", "42" },
                output.Where(l => l.StartsWith("gold ")).Skip(1).Select(l => l.Split(' ')[1]));
            // The outcome label, the chat line and the droplet start two lines after the bet text.
            var first = Array.IndexOf(output, "text: Ставка: 38");
            Assert.Equal(new[] { "text: БЕЛЫЙ", "chat: <style=cShrine>Рулетка выдала предмет.</style>", "droplet: pickup 104" },
                output[(first + 2)..(first + 5)]);
            Assert.Contains("chat: <style=cShrine>Рулетка: +10 золота.</style>", output);
            Assert.Contains("chat: <style=cShrine>Рулетка: +28 золота.</style>", output);

            output = Host("bazaar;key 3", greed: false);
            Assert.Contains("shopkeeper: model shown, colliders on 2", output);
            Assert.DoesNotContain(output, l => l.StartsWith("text: "));
        }

        [Fact]
        public void RouletteOutOfReachOrBusyTakesNothing() {
            // Skipping three values leaves the statuses after the first `key 3`. The out-of-reach
            // bet takes nothing, the bet made in reach takes 50, and one made while spinning takes
            // nothing.
            Assert.Equal(new[] { "gold 100", "gold 100", "gold 50", "gold 50" }, Gold("bazaar;move 100 0;key 3;move 0 0;key 3;key 3")[3..]);
        }

        [Fact]
        public void BetAllKeepsPlayerAliveWhileSpinning() {
            // Skipping six values starts at the second `key 4`. Betting everything leaves 0 gold
            // but alive, and the player dies only when a losing spin ends.
            Assert.Equal(new[] { "gold 0" + Alive, "gold 170" + Alive, "gold 0" + Alive, "gold 0" + Alive, "gold 0  health 0/100  dead" },
                Statuses("bazaar;key 1;wait 5;key 1;wait 5;key 4;wait 5;key 4;wait 2;wait 3")[6..]);
        }
    }
}
