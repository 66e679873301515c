/*
 * Checks the generated-boss side of the plug-in. A new run with the challenge on must generate,
 * save and register a forest, swamp and snow boss with their cards and art, and boss map nodes
 * switch to those bosses only while the challenge is active. Smaller tests cover the icon patch,
 * move fitting, card stat budgets, card loading, stat points of sigils and the image-service
 * fallback. Saves are read back through Game.Saved, and cards through the names Registered builds
 * from the boss's texture suffix, the boss guid and the card's internal name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using DeepAI;
using DiskCardGame;
using InscryptionAPI.Saves;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace DrataBex.Tests
{
    public class BossTests
    {
        private static readonly string[] regions = { "Forest", "Swamp", "Snow" };

        private static CardInfo Registered(BossSaveState boss, CardSaveState card) => CardLoader.GetCardByName($"rmg_{boss.textureSuffix}_{boss.randomGuid}_{card.internalName}");

        [Fact]
        public void NewRunWithTheChallengeGeneratesSavesAndRestoresThreeBosses()
        {
            Game.SetChallenge(false);
            string before = Game.Saved("Forest")?.randomGuid;
            AscensionMenuScreens.Instance.TransitionToGame(true);
            // With the challenge off a new run leaves the saved forest boss alone, so its guid, or
            // null if none was saved, is unchanged.
            Assert.Equal(before, Game.Saved("Forest")?.randomGuid);

            Game.SetChallenge(true);
            AscensionMenuScreens.Instance.TransitionToGame(true);
            JObject file = JObject.Parse(File.ReadAllText(Path.Combine(Paths.GameRootPath, "ModdedSaveFile.json")));
            foreach (string region in regions)
            {
                BossSaveState boss = Game.Saved(region);
                // The file on disk holds the same guid under values, then the plug-in GUID, then
                // RBG<region>BossSave.
                Assert.Equal(boss.randomGuid, file["values"][Plugin.GUID][$"RBG{region}BossSave"]["randomGuid"].ToString());
                Assert.Equal(region.ToLowerInvariant(), boss.textureSuffix);
                Assert.True(File.Exists(Path.Combine(Paths.GameRootPath, $"bossmask_{boss.textureSuffix}.png")));
                Assert.NotEmpty(boss.cards);
                Assert.NotEmpty(boss.turns);
                Assert.NotEmpty(boss.turnsP2);
                // Every blueprint entry in either phase names one of the boss's own cards.
                Assert.All(boss.turns.Concat(boss.turnsP2).SelectMany(t => t), b => Assert.Contains(boss.cards, c => c.internalName == b.cardName));
                foreach (CardSaveState card in boss.cards)
                {
                    Assert.True(File.Exists(Path.Combine(Paths.GameRootPath, boss.textureSuffix, card.internalName + ".png")));
                    CardInfo created = Registered(boss, card);
                    // Registered cards copy the saved stats, carry only the boss's dominant tribe,
                    // and have a portrait 114 pixels wide.
                    Assert.Equal((card.attack, card.health, card.bloodCost), (created.Attack, created.Health, created.BloodCost));
                    Assert.Equal(new[] { boss.dominantTribe }, created.tribes);
                    Assert.Equal(114, created.portraitTex.width);
                }
            }

            // Continuing the run in another process: its saved cards are not loaded yet and take their portraits from disk.
            BossSaveState forest = Game.Saved("Forest");
            forest.randomGuid = Guid.NewGuid().ToString();
            forest.cards.ForEach(c => c.randomGuid = Guid.NewGuid().ToString());
            // New guids give the forest cards names that are not registered yet, so continuing the
            // run must register them from the save.
            ModdedSaveManager.RunState.SetValueAsObject(Plugin.GUID, "RBGForestBossSave", forest);
            AscensionMenuScreens.Instance.TransitionToGame(false);
            // A portrait 94 pixels high shows it was read from the PNG saved for that card.
            Assert.All(forest.cards, c => Assert.Equal(94, Registered(forest, c).portraitTex.height));

            // Without art the bosses are still generated and saved.
            Game.Offline(() => AscensionMenuScreens.Instance.TransitionToGame(true));
            // A new guid shows the forest boss was replaced even though no art could be made.
            Assert.NotEqual(forest.randomGuid, Game.Saved("Forest").randomGuid);
        }

        [Fact]
        public void BossNodesBecomeTheRegionsGeneratedBossOnlyWithTheChallenge()
        {
            Game.SetChallenge(true);
            Opponent.Type[] bosses = { Plugin.RBGForestBoss, Plugin.RBGSwampBoss, Plugin.RBGSnowBoss };
            // Position (0, 5) is not a boss node; (4, 5) is.
            Assert.IsNotType<BossBattleNodeData>(MapGenerator.CreateNode(0, 5));
            for (int tier = 0; tier < 3; tier++)
            {
                RunState.Run.regionTier = tier;
                BossBattleNodeData node = (BossBattleNodeData)MapGenerator.CreateNode(4, 5);
                // Region tiers 0, 1 and 2 give forest, swamp and snow, each with its own sequencer
                // id prefixed by the plug-in GUID.
                Assert.Equal(bosses[tier], node.bossType);
                Assert.Equal($"{Plugin.GUID}_RBG{regions[tier]}BattleSequencer", node.specialBattleId);
            }
            Game.SetChallenge(false);
            BossBattleNodeData original = (BossBattleNodeData)MapGenerator.CreateNode(4, 5);
            // With the challenge off the node keeps the game's own boss.
            Assert.Equal(Opponent.Type.TrapperTraderBoss, original.bossType);
            // The run state is shared with later tests, so the tier set by the loop is put back to
            // 0.
            RunState.Run.regionTier = 0;
        }

        [Fact]
        public void OnlyThisChallengesActivatedIconIsLifted()
        {
            // Reading Game.Plugin loads the plug-in, and with it the patch on AssignInfo, before
            // the icons are built.
            Assert.NotNull(Game.Plugin);
            AscensionIconInteractable ours = new(), other = new();
            ours.AssignInfo(new AscensionChallengeInfo { challengeType = Plugin.RandomBossesChallenge });
            other.AssignInfo(new AscensionChallengeInfo { challengeType = AscensionChallenge.ExpensivePelts });
            // The patched AssignInfo raises the activated sprite's sorting order to 10 only for
            // this mod's challenge.
            Assert.Equal((10, 0), (ours.activatedRenderer.sortingOrder, other.activatedRenderer.sortingOrder));
        }

        /// <summary>
        /// Abilities starts as an empty list so that code reading a card's sigils finds no null.
        /// </summary>
        private static CardSaveState Card(string name, int attack, int health) => new() { internalName = name, attack = attack, health = health, abilities = new() };

        [Fact]
        public void EvaluateBestFittingMovePicksTheClosestTotalWithTheFewestCards()
        {
            BossSaveState boss = new() { cards = { Card("A", 1, 1), Card("B", 2, 2) } };
            // With A worth 3 and B worth 6, a target of 12 is met exactly by B twice.
            Assert.Equal(new[] { "B", "B" }, RBG.EvaluateBestFittingMove(boss, 12));
            // For a target of 1 the result is A alone rather than nothing, so at least one card is
            // picked when the boss has any.
            Assert.Equal(new[] { "A" }, RBG.EvaluateBestFittingMove(boss, 1));
            // For 10, A plus B (9) is closest. Three A's reach the same 9 with more cards, so the
            // fewest cards win; order is not fixed, hence the sort.
            Assert.Equal(new[] { "A", "B" }, RBG.EvaluateBestFittingMove(boss, 10).OrderBy(n => n));
            // A boss with no cards yields an empty move.
            Assert.Empty(RBG.EvaluateBestFittingMove(new BossSaveState(), 8));
        }

        [Fact]
        public void GeneratedCardsSpendTheirBloodCostsBudgetOnStatsAndAtMostThreeSigils()
        {
            Assert.NotNull(Game.Plugin);
            for (int i = 0; i < 4; i++)
                foreach (CardSaveState card in RBG.GenerateBoss("budget").cards)
                {
                    // The budget is blood cost × 3 + 4; for cost 2 that is 10, e.g. attack 3 and
                    // health 4 with no sigils.
                    Assert.InRange(card.bloodCost, 1, 3);
                    Assert.InRange(card.abilities.Count, 0, 3);
                    Assert.True(card.attack >= 1 && card.health >= 1);
                    // A waterborne card keeps to at most 2 extra health, whatever is left of its budget.
                    if (card.abilities.Contains(Ability.Submerge)) Assert.InRange(card.health, 1, 3);
                    else Assert.Equal(card.bloodCost * 3 + 4, card.attack * 2 + card.health + card.abilities.Sum(a => AbilitiesUtil.GetInfo(a).GetActualStatPoints()));
                }
        }

        [Fact]
        public void ASecondLoadOnlyRetriesThePortraitFromDisk()
        {
            Assert.NotNull(Game.Plugin);
            BossSaveState boss = new() { textureSuffix = "loadtest", randomGuid = "g", dominantTribe = Tribe.Canine };
            CardSaveState card = new() { name = "Test Elk", internalName = "TestElk", attack = 2, health = 3, bloodCost = 2, randomGuid = Guid.NewGuid().ToString(), abilities = new() { Ability.Sharp } };
            card.Load(boss);
            CardInfo created = CardLoader.GetCardByName("rmg_loadtest_g_TestElk");
            // The first load registers the card with the saved name, stats, sigil and the boss's
            // tribe; no PNG exists yet, so it has no portrait.
            Assert.Equal(("Test Elk", 2, 3, 2, Ability.Sharp, Tribe.Canine), (created.displayedName, created.Attack, created.Health, created.BloodCost, created.abilities.Single(), created.tribes.Single()));
            Assert.Null(created.portraitTex);

            Directory.CreateDirectory(Path.Combine(Paths.GameRootPath, "loadtest"));
            File.WriteAllBytes(Path.Combine(Paths.GameRootPath, "loadtest", "TestElk.png"), new Texture2D(3, 2).EncodeToPNG());
            card.attack = 9;
            // After a PNG is written and attack is changed to 9, loading again picks up the 3 by 2
            // portrait but keeps attack 2: an already registered card only has its portrait
            // retried.
            card.Load(boss);
            created = CardLoader.GetCardByName("rmg_loadtest_g_TestElk");
            Assert.Equal((3, 2, 2), (created.portraitTex.width, created.portraitTex.height, created.Attack));
        }

        [Fact]
        public void NeutralAbilitiesCostNoStatPoints()
        {
            Assert.Equal(0, AbilitiesUtil.GetInfo(Ability.Brittle).GetActualStatPoints());
            // Brittle counts nothing against a card's budget, while Sharp costs its full power
            // level.
            Assert.Equal(AbilitiesUtil.GetInfo(Ability.Sharp).powerLevel, AbilitiesUtil.GetInfo(Ability.Sharp).GetActualStatPoints());
        }

        [Fact]
        public void TryCallAPIFallsBackWhenTheServiceFailsAndNullIfEmptyTreatsBlankTextAsNull()
        {
            foreach (DeepAI_API api in new[] { Plugin.api, null })
            {
                // Both the plug-in's client and a null one return a fixed reply with job id 0,
                // that text and an https image URL instead of failing.
                StandardApiResponse response = api.TryCallAPI("no-such-model", new { text = "x" });
                Assert.Equal((0, "P03 is disappointed."), (response.job_id, response.output));
                Assert.StartsWith("https://", response.output_url);
            }
            // Text that is only whitespace becomes null; any other text is returned as it is,
            // spaces included.
            Assert.Null(" \t".NullIfEmpty());
            Assert.Equal(" a ", " a ".NullIfEmpty());
        }
    }
}
