/*
 * Runs the generated forest boss through whole battles inside the loaded game. StartBattle writes
 * a forest BossSaveState with a chosen ability and fixed effect lines into the run save, clears
 * and refills the board, then starts a battle from the map's boss node so the opponent is built
 * from that save. PhaseTwo captures what the phase-change sequence prints, and the tests check
 * that text and the board rows read back through Board. StartBattle resets the shared board and
 * hand on each call, which lets one test start several battles in a row. The last two tests check
 * turn-power scoring and the delayed run save on their own.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using DiskCardGame;
using InscryptionAPI.Saves;
using UnityEngine;
using Xunit;

namespace DrataBex.Tests
{
    public class BattleTests
    {
        /// <summary>Saves the forest boss with the given ability and dialogue, sets the board, and starts its battle from the map's boss node.</summary>
        private static RBGBossOpponent StartBattle(RBG.AbilityType ability, string[] playerCards, string[] opponentCards = null, string introduction = null)
        {
            // The challenge has to be active before the battle starts; without it the boss node at
            // (4, 5) keeps the game's own boss, not the generated one.
            Game.SetChallenge(true);
            // Only the first battle in a test run needs a new run to generate the saves; later
            // calls edit the forest boss already saved.
            if (Game.Saved("Forest") == null) AscensionMenuScreens.Instance.TransitionToGame(true);
            BossSaveState boss = Game.Saved("Forest");
            boss.ability = ability;
            (boss.phase2Dialogue, boss.effectDialogue, boss.effectFailDialogue) = ("Phase two!", "It worked!", "It failed!");
            // NAME in a custom introduction becomes the boss's name in upper case, so "It was
            // NAME!" becomes "It was " plus that upper-cased name and "!"; with no introduction
            // the saved one is kept.
            boss.introduction = introduction?.Replace("NAME", boss.name.ToUpperInvariant()) ?? boss.introduction;
            // The edited boss is written back under the forest key, so the battle started below
            // picks up this ability and these effect lines.
            ModdedSaveManager.RunState.SetValueAsObject(Plugin.GUID, "RBGForestBossSave", boss);
            // Clears both rows, including cards left by an earlier battle in the same test.
            foreach (CardSlot slot in BoardManager.Instance.PlayerSlotsCopy.Concat(BoardManager.Instance.OpponentSlotsCopy)) slot.Card = null;
            PlayerHand.Instance.CardsInHand.Clear();
            Place(BoardManager.Instance.PlayerSlotsCopy, playerCards);
            // Region tier 0 makes the boss node the forest boss, whose save was edited above.
            RunState.Run.regionTier = 0;
            Game.Run(TurnManager.Instance.StartGame((CardBattleNodeData)MapGenerator.CreateNode(4, 5)));
            // When no opponent cards are given, four nulls leave all of the opponent's slots
            // empty.
            Place(BoardManager.Instance.OpponentSlotsCopy, opponentCards ?? new string[4]);
            return (RBGBossOpponent)TurnManager.Instance.Opponent;
        }

        /// <summary>
        /// Fills slots by index, and a null entry leaves its slot empty; the array may be shorter
        /// than the row, so { "Stoat" } fills only slot 0.
        /// </summary>
        private static void Place(List<CardSlot> slots, string[] cards)
        {
            for (int i = 0; i < cards.Length; i++)
                if (cards[i] != null) Game.Run(BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName(cards[i]), slots[i]));
        }

        /// <summary>
        /// The effect's success or failure line is printed during this sequence, so the tests
        /// search the returned text for it.
        /// </summary>
        private static string PhaseTwo(RBGBossOpponent opponent) => Game.Printed(() => Game.Run(opponent.StartNewPhaseSequence()));

        /// <summary>
        /// One name per slot, null for an empty one, so a whole row can be compared with a single
        /// array.
        /// </summary>
        private static string[] Board(List<CardSlot> slots) => slots.Select(s => s.Card != null ? s.Card.Info.name : null).ToArray();

        [Fact]
        public void TheBossBattleRunsFromTheSavedBossThroughPhaseTwo()
        {
            RBGBossOpponent opponent = null;
            // Only the output from starting the battle is captured here; the opponent leaves the
            // lambda through the captured variable.
            string intro = Game.Printed(() => opponent = StartBattle(RBG.AbilityType.CannonFire, new[] { "Stoat" }));
            BossSaveState boss = Game.Saved("Forest");
            // Generated cards are registered as rmg_forest_<boss guid>_<card name>, which maps a
            // saved blueprint entry to the card the blueprint holds.
            string Name(BlueprintSaveState b) => $"rmg_forest_{boss.randomGuid}_{b.cardName}";
            // Phase one keeps every saved turn and entry in order, with no difficulty filter.
            Assert.Equal(boss.turns.Select(t => t.Select(Name)), opponent.Blueprint.turns.Select(t => t.Select(b => b.card.name)));
            Assert.Contains($"[Music] {boss.musicId} plays.", intro);
            Assert.Contains($"[Scenery] {boss.sceneryId}", intro);
            Texture2D mask = LeshyAnimationController.Instance.CurrentMask.GetComponentInChildren<SpriteRenderer>().sprite.texture;
            Texture2D saved = new(1, 1);
            saved.LoadImage(File.ReadAllBytes(Path.Combine(Paths.GameRootPath, "bossmask_forest.png")));
            // The boss's mask should show the forest boss's saved PNG, so size and one pixel are
            // compared. The 1 by 1 texture above takes the PNG's size once LoadImage runs.
            Assert.Equal((saved.width, saved.height, saved.GetPixel(5, 5)), (mask.width, mask.height, mask.GetPixel(5, 5)));

            string phaseTwo = PhaseTwo(opponent);
            Assert.Contains("Phase two!", phaseTwo);
            // Phase two keeps only entries whose range contains difficulty 4: an entry from 2 to 6
            // stays, one from 5 to 9 is dropped.
            List<string[]> plan = boss.turnsP2.Select(t => t.Where(b => b.minDifficulty <= 4 && 4 <= b.maxDifficulty).Select(Name).ToArray()).ToList();
            // The first filtered turn is not in the remaining plan; its cards are already in the
            // queue, as the next check shows.
            Assert.Equal(plan.Skip(1), opponent.TurnPlan.Select(t => t.Select(c => c.name).ToArray()));
            Assert.All(plan[0], name => Assert.Contains(opponent.Queue, c => c.Info.name == name));
            Assert.Equal(boss.defeatPlayerDialogue, opponent.DefeatedPlayerDialogue);
        }

        [Fact]
        public void TheIntroPicksTheEffectOfTheSavedAbility()
        {
            Dictionary<RBG.AbilityType, System.Type> effects = new()
            {
                [RBG.AbilityType.PickAxeSlamWeak] = typeof(PickAxeSlamWeak), [RBG.AbilityType.GooPaint] = typeof(SpawnTraps),
                [RBG.AbilityType.MycologistsCombine] = typeof(MycologistsCombine), [RBG.AbilityType.Amalgam] = typeof(SpawnAmalgam),
                [RBG.AbilityType.Traps] = typeof(SpawnTraps), [RBG.AbilityType.CannonFire] = typeof(CannonFire),
            };
            // GooPaint and Traps both map to SpawnTraps. Each ability gets its own battle with an
            // empty player row, and only the type of the chosen effect is checked.
            foreach (var (ability, effect) in effects)
                Assert.IsType(effect, StartBattle(ability, new string[0]).effect);
        }

        [Fact]
        public void TheIntroShowsTheLinesBeforeTheBossIsNamedBeforeTheMaskGoesOn()
        {
            // The introduction is said sentence by sentence: sentences before the one with NAME
            // come before "put_on_mask", and that sentence and the rest come after it.
            string output = Game.Printed(() => StartBattle(RBG.AbilityType.CannonFire, new string[0], introduction: "A mist fell... Who stood there? It was NAME! You shiver."));
            int mask = output.IndexOf("put_on_mask");
            Assert.True(output.IndexOf("A mist fell...") < output.IndexOf("Who stood there?") && output.IndexOf("Who stood there?") < mask);
            Assert.True(mask < output.IndexOf($"It was {Game.Saved("Forest").name.ToUpperInvariant()}!") && mask < output.IndexOf("You shiver."));
            // No empty line is said, such as one that could follow the final "You shiver.".
            Assert.DoesNotContain("[Says] .", output);

            output = Game.Printed(() => StartBattle(RBG.AbilityType.CannonFire, new string[0], introduction: "Nobody is named. Still nobody"));
            mask = output.IndexOf("put_on_mask");
            // With no NAME, every sentence comes before the mask. The last sentence gets a full
            // stop, so "Still nobody" is said as "Still nobody.", and a line saying the boss
            // approached comes after the mask.
            Assert.True(output.IndexOf("Still nobody.") < mask && mask < output.IndexOf($"{Game.Saved("Forest").name} approached you."));
        }

        [Fact]
        public void CannonFireShootsTwoDistinctPlayerCardsOrFails()
        {
            // Three player cards with a gap in slot 2; after the cannon fires, two distinct cards
            // are gone and exactly one is left.
            RBGBossOpponent opponent = StartBattle(RBG.AbilityType.CannonFire, new[] { "Stoat", "Wolf", null, "Bullfrog" });
            Assert.Contains("It worked!", PhaseTwo(opponent));
            Assert.Single(Board(BoardManager.Instance.PlayerSlotsCopy), n => n != null);

            // With an empty player row there is nothing to shoot, so the failure line is printed
            // and no hit is.
            opponent = StartBattle(RBG.AbilityType.CannonFire, new string[0]);
            string output = PhaseTwo(opponent);
            Assert.Contains("It failed!", output);
            Assert.DoesNotContain("Thump", output);
        }

        [Fact]
        public void MycologistsCombineMergesEachSidesBoardIntoOneAmalgam()
        {
            // Each side's cards become one Amalgam. The opponent's Wolf and Stoat give a 4/5 card
            // of blood cost 2 in slot 1. The player's Stoat and Bullfrog leave the board and come
            // back as a 2/5 card in hand whose only sigil is Reach.
            RBGBossOpponent opponent = StartBattle(RBG.AbilityType.MycologistsCombine, new[] { "Stoat", null, null, "Bullfrog" }, new[] { "Wolf", null, "Stoat" });
            Assert.Contains("It worked!", PhaseTwo(opponent));
            Assert.Equal(new[] { null, "Amalgam", null, null }, Board(BoardManager.Instance.OpponentSlotsCopy));
            PlayableCard merged = BoardManager.Instance.OpponentSlotsCopy[1].Card;
            Assert.Equal((4, 5, 2), (merged.Attack, merged.Health, merged.Info.BloodCost));
            Assert.All(Board(BoardManager.Instance.PlayerSlotsCopy), Assert.Null);
            CardInfo hand = PlayerHand.Instance.CardsInHand.Single().Info;
            Assert.Equal(("Amalgam", 2, 5, 2, Ability.Reach), (hand.name, hand.Attack, hand.Health, hand.BloodCost, hand.Abilities.Single()));

            // With empty rows there is nothing to merge, so the effect fails and the hand stays
            // empty.
            opponent = StartBattle(RBG.AbilityType.MycologistsCombine, new string[0]);
            Assert.Contains("It failed!", PhaseTwo(opponent));
            Assert.Empty(PlayerHand.Instance.CardsInHand);
        }

        [Fact]
        public void PickAxeSlamWeakStrikesTheStrongestPlayerCardAndLeavesANugget()
        {
            // The Wolf in slot 1 is struck and a GoldNugget takes its slot; Stoat and Bullfrog
            // stay put.
            RBGBossOpponent opponent = StartBattle(RBG.AbilityType.PickAxeSlamWeak, new[] { "Stoat", "Wolf", null, "Bullfrog" });
            Assert.Contains("It worked!", PhaseTwo(opponent));
            Assert.Equal(new[] { "Stoat", "GoldNugget", null, "Bullfrog" }, Board(BoardManager.Instance.PlayerSlotsCopy));

            // With an empty row the slam still leaves a nugget, and it is then the only card on
            // the player's side.
            opponent = StartBattle(RBG.AbilityType.PickAxeSlamWeak, new string[0]);
            PhaseTwo(opponent);
            Assert.Equal("GoldNugget", Board(BoardManager.Instance.PlayerSlotsCopy).Single(n => n != null));
        }

        [Fact]
        public void SpawnAmalgamClearsTheOpponentsSideForAWeakAndAQueuedStrongAmalgam()
        {
            // The opponent's Wolf is cleared. One 1/2 Amalgam with a single sigil from the weak
            // pool is placed, and a 3/3 Amalgam with a single sigil from the strong pool is
            // queued.
            RBGBossOpponent opponent = StartBattle(RBG.AbilityType.Amalgam, new[] { "Stoat" }, new[] { null, null, "Wolf" });
            // The effect is read before phase two because its two ability pools are what the drawn
            // sigils are checked against.
            SpawnAmalgam effect = (SpawnAmalgam)opponent.effect;
            Assert.Contains("It worked!", PhaseTwo(opponent));
            PlayableCard weak = BoardManager.Instance.OpponentSlotsCopy.Single(s => s.Card != null).Card;
            Assert.Equal(("Amalgam", 1, 2), (weak.Info.name, weak.Attack, weak.Health));
            Assert.Contains(weak.Info.Abilities.Single(), effect.weakAmalgamAbilities);
            CardInfo strong = opponent.Queue.Single(c => c.Info.name == "Amalgam").Info;
            Assert.Equal((3, 3), (strong.Attack, strong.Health));
            Assert.Contains(strong.Abilities.Single(), effect.strongAmalgamAbilities);
        }

        [Fact]
        public void SpawnTrapsSetsTrapsOppositePlayerCardsOrFails()
        {
            // Traps go opposite the player's slots 0 and 3, and the opponent's Wolf in slot 1,
            // which faces no player card, is gone afterwards.
            RBGBossOpponent opponent = StartBattle(RBG.AbilityType.Traps, new[] { "Stoat", null, null, "Bullfrog" }, new[] { null, "Wolf" });
            Assert.Contains("It worked!", PhaseTwo(opponent));
            Assert.Equal(new[] { "Trap", null, null, "Trap" }, Board(BoardManager.Instance.OpponentSlotsCopy));

            // GooPaint uses the same trap effect; with no player cards it fails and places
            // nothing.
            opponent = StartBattle(RBG.AbilityType.GooPaint, new string[0]);
            Assert.Contains("It failed!", PhaseTwo(opponent));
            Assert.All(Board(BoardManager.Instance.OpponentSlotsCopy), Assert.Null);
        }

        [Fact]
        public void GetTurnPowerFiltersByDifficultyReplacesAndBlendsTowardTheRandomReplacements()
        {
            CardInfo Card(string name, int attack, int health) => new() { name = name, baseAttack = attack, baseHealth = health };
            EncounterBlueprintData.CardBlueprint Entry(CardInfo card, int min, int max) => new() { card = card, minDifficulty = min, maxDifficulty = max };
            EncounterBlueprintData.CardBlueprint replaced = Entry(Card("D", 1, 0), 0, 10);
            (replaced.difficultyReplace, replaced.difficultyReq, replaced.replacement, replaced.randomReplaceChance) = (true, 3, Card("E", 3, 0), 25);
            EncounterBlueprintData blueprint = new()
            {
                turns = new() { new() { Entry(Card("A", 1, 0), 0, 5), Entry(Card("Mule", 3, 0), 6, 10) }, new() { Entry(Card("C", 0, 5), 6, 10) }, new() { replaced } },
                randomReplacementCards = new() { Card("F", 0, 4), Card("G", 0, 12) },
            };
            // Worked with a card worth attack times two plus health. At difficulty 2 turn 0 keeps
            // only A, worth 2. Turn 1's C is out of range, so that empty turn adds no value. In
            // turn 2, D is not replaced below difficultyReq 3 and is worth 2; blending 25% toward
            // the replacements' mean of (4 + 12) / 2 = 8 gives 0.75 × 2 + 0.25 × 8 = 3.5.
            Assert.Equal(new[] { 2f, 3.5f }, Plugin.GetTurnPower(blueprint, 2));
            // At difficulty 8 turn 0 holds only the Mule entry, which scores 3. C gives 5. D is
            // replaced by E, worth 6, and the blend gives 0.75 × 6 + 0.25 × 8 = 6.5.
            Assert.Equal(new[] { 3f, 5f, 6.5f }, Plugin.GetTurnPower(blueprint, 8));
        }

        [Fact]
        public void WaitThenSaveWritesTheRunSaveOnceTheWaitsAreOver()
        {
            Assert.NotNull(Game.Plugin);
            bool done = false;
            ModdedSaveManager.RunState.SetValueAsObject(Plugin.GUID, "waited", "yes");
            // The WaitUntil's predicate sets done, so done being true shows the wait was checked
            // before the save was written.
            Game.Run(Plugin.WaitThenSave(new[] { new WaitUntil(() => done = true) }));
            Assert.True(done);
            // The value set before the wait must be in the run save file on disk afterwards.
            Assert.Contains("\"waited\": \"yes\"", File.ReadAllText(Path.Combine(Paths.GameRootPath, "ModdedSaveFile.json")));
        }
    }
}
