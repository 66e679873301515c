/*
 * Checks what loading the plug-in registers. The static manager must be the loaded instance. There
 * must be three distinct boss types, each built as RBGBossOpponent with four node animation frames
 * wider than one pixel and its own battle sequencer. There must be a Chaotic Bosses challenge
 * whose two icons are wider than one pixel. Harmony patches must sit on exactly four game methods,
 * AssignInfo, CreateNode, TransitionToGame and TrySolvePuzzles, compared after sorting by name.
 */
using System.Linq;
using DiskCardGame;
using InscryptionAPI.Ascension;
using InscryptionAPI.Encounters;
using Xunit;

namespace DrataBex.Tests
{
    public class LoadTests
    {
        [Fact]
        public void AwakeRegistersTheBossesTheirSequencersAndTheChallengeWithItsIcons()
        {
            Assert.NotNull(Game.Plugin);
            Assert.Same(Game.Plugin, Plugin.manager);
            Opponent.Type[] bosses = { Plugin.RBGForestBoss, Plugin.RBGSwampBoss, Plugin.RBGSnowBoss };
            Assert.Equal(3, bosses.Distinct().Count());
            string[] sequencers = { "RBGForestBattleSequencer", "RBGSwampBattleSequencer", "RBGSnowBattleSequencer" };
            for (int i = 0; i < 3; i++)
            {
                FullOpponent opponent = OpponentManager.AllOpponents.Single(o => o.Id == bosses[i]);
                Assert.Equal(typeof(RBGBossOpponent), opponent.OpponentType);
                // Only frames wider than one pixel are counted, and exactly four such frames are
                // expected.
                Assert.Equal(4, opponent.NodeAnimation.Count(t => t.width > 1));
                Assert.Equal(sequencers[i], SpecialSequenceManager.AllSequences.Single(s => s.Id == opponent.SpecialSequencerId).SpecialSequencer.Name);
            }
            AscensionChallengeInfo challenge = ChallengeManager.AllChallenges.Single(c => c.Challenge.challengeType == Plugin.RandomBossesChallenge).Challenge;
            Assert.Equal("Chaotic Bosses", challenge.title);
            Assert.True(challenge.iconSprite.texture.width > 1 && challenge.activatedSprite.texture.width > 1);
            // The four patches are applied to the game's methods.
            Assert.Equal(new[] { "AssignInfo", "CreateNode", "TransitionToGame", "TrySolvePuzzles" }, HarmonyLib.Harmony.GetAllPatchedMethods().Select(m => m.Name).OrderBy(n => n));
        }
    }
}
