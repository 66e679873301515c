// Stand-in for the game's run and menus: the run state, the save (the modding API's run save is written to the
// game folder), ascension challenges and their icons, map nodes, and the cuckoo clock whose hands a player sets.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using InscryptionAPI.Saves;
using UnityEngine;

namespace DiskCardGame
{
    public class RunState
    {
        public static RunState Run = new();
        public int[] regionOrder = { 0, 1, 2 };
        public int regionTier;
        public int DifficultyModifier;
    }

    public static class SaveFile
    {
        public static bool IsAscension;
    }

    public static class SaveManager
    {
        public static void SaveToFile(bool saveActiveScene = true) => ModdedSaveManager.Save();
    }

    public static class CustomRandom
    {
        public static bool Bool() => UnityEngine.Random.Range(0, 2) == 0;
    }

    public enum AscensionChallenge { None, ExpensivePelts, LessLives }

    public class AscensionChallengeInfo
    {
        public AscensionChallenge challengeType;
        public string title, description;
        public int pointValue;
        public Sprite iconSprite, activatedSprite;
    }

    public class AscensionSaveData
    {
        public static AscensionSaveData Data = new();
        public List<AscensionChallenge> activeChallenges = new();

        public bool ChallengeIsActive(AscensionChallenge challenge) => activeChallenges.Contains(challenge);
    }

    public class AscensionMenuScreens : Singleton<AscensionMenuScreens>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TransitionToGame(bool newRun = true)
        {
            if (newRun) RunState.Run = new RunState();
        }
    }

    public class AscensionIconInteractable : MonoBehaviour
    {
        public SpriteRenderer activatedRenderer = new();
        public AscensionChallengeInfo Info;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AssignInfo(AscensionChallengeInfo info)
        {
            Info = info;
            activatedRenderer.sprite = info.activatedSprite;
        }
    }

    public class NodeData { }

    public class CardBattleNodeData : NodeData
    {
        public int difficulty;
        public string specialBattleId;
    }

    public class BossBattleNodeData : CardBattleNodeData
    {
        public Opponent.Type bossType;
    }

    public static class MapGenerator
    {
        /// <summary>
        /// The last row of a region's map holds the region's own boss with its battle sequencer; the other rows
        /// hold card battles. Difficulty grows with the region tier and the row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NodeData CreateNode(int y, int mapLength)
        {
            int difficulty = RunState.Run.regionTier * 6 + y;
            if (y < mapLength - 1) return new CardBattleNodeData { difficulty = difficulty };
            Opponent.Type boss = new[] { Opponent.Type.ProspectorBoss, Opponent.Type.AnglerBoss, Opponent.Type.TrapperTraderBoss }[RunState.Run.regionOrder[RunState.Run.regionTier]];
            return new BossBattleNodeData { difficulty = difficulty, bossType = boss, specialBattleId = BossBattleSequencer.GetSequencerIdForBoss(boss) };
        }
    }

    public class CuckooClock
    {
        /// <summary>Where the clock's three hands point, as the player set them.</summary>
        public int[] handPositions = new int[3];

        public bool HandsAtSolutionPositions(int[] solution) => handPositions.SequenceEqual(solution);

        /// <summary>The game's own clock puzzles are not part of this stand-in; mods patch this method.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TrySolvePuzzles() { }
    }
}
