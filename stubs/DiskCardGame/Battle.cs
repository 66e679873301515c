// Stand-in for the game's battles: the turn manager that starts a battle from a battle node, special battle
// sequencers, encounters and their blueprints, opponents with their queue and turn plan, and boss behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using InscryptionAPI.Encounters;
using UnityEngine;

namespace DiskCardGame
{
    public class TurnManager : Singleton<TurnManager>
    {
        public SpecialBattleSequencer SpecialSequencer { get; private set; }
        public Opponent Opponent { get; private set; }
        public CardBattleNodeData BattleNodeData { get; private set; }

        /// <summary>
        /// Creates the sequencer registered under the node's special battle id, has it build the encounter,
        /// creates the opponent class registered for the encounter's opponent type, gives it the blueprint and
        /// the turn plan, runs its intro and queues its first turn.
        /// </summary>
        public IEnumerator StartGame(CardBattleNodeData nodeData)
        {
            BattleNodeData = nodeData;
            Type sequencer = SpecialSequenceManager.AllSequences.Find(s => s.Id == nodeData.specialBattleId)?.SpecialSequencer
                ?? throw new InvalidOperationException("No battle sequencer is registered as " + nodeData.specialBattleId);
            SpecialSequencer = (SpecialBattleSequencer)new GameObject(sequencer.Name).AddComponent(sequencer);
            EncounterData encounter = SpecialSequencer.BuildCustomEncounter(nodeData);
            Type opponent = OpponentManager.AllOpponents.Find(o => o.Id == encounter.opponentType)?.OpponentType ?? typeof(Opponent);
            Opponent = (Opponent)new GameObject(opponent.Name).AddComponent(opponent);
            Opponent.Blueprint = encounter.Blueprint;
            Opponent.ReplaceAndAppendTurnPlan(encounter.opponentTurnPlan);
            yield return Opponent.IntroSequence(encounter);
            yield return Opponent.QueueNewCards();
        }
    }

    public class SpecialBattleSequencer : MonoBehaviour
    {
        public virtual EncounterData BuildCustomEncounter(CardBattleNodeData nodeData) => null;
        public virtual bool RespondsToUpkeep(bool playerUpkeep) => false;
        public int GetRandomSeed() => UnityEngine.Random.Range(0, int.MaxValue);
    }

    public static class BossBattleSequencer
    {
        /// <summary>A boss added through the modding API names its own sequencer; the game's bosses have one each.</summary>
        public static string GetSequencerIdForBoss(Opponent.Type bossType) =>
            OpponentManager.AllOpponents.Find(o => o.Id == bossType)?.SpecialSequencerId ?? bossType + "BattleSequencer";
    }

    public class EncounterData
    {
        public string aiId;
        public object opponentTotem;
        public Opponent.Type opponentType;
        public List<List<CardInfo>> opponentTurnPlan = new();
        public EncounterBlueprintData Blueprint;
    }

    public class EncounterBlueprintData
    {
        public List<Tribe> dominantTribes = new();
        public int minDifficulty, maxDifficulty;
        public List<CardInfo> randomReplacementCards = new();
        public List<Ability> redundantAbilities = new();
        public List<List<CardBlueprint>> turns = new();

        public class CardBlueprint
        {
            public CardInfo card;
            public bool difficultyReplace;
            public int difficultyReq;
            public int minDifficulty, maxDifficulty;
            public int randomReplaceChance;
            public CardInfo replacement;
        }
    }

    public static class EncounterBuilder
    {
        /// <summary>
        /// Per turn, the cards whose difficulty range holds the difficulty; a card's replacement takes its place
        /// once the difficulty reaches its requirement.
        /// </summary>
        public static List<List<CardInfo>> BuildOpponentTurnPlan(EncounterBlueprintData blueprint, int difficulty, bool removeLockedCards = true) =>
            blueprint.turns.ConvertAll(turn => turn.FindAll(b => b.minDifficulty <= difficulty && difficulty <= b.maxDifficulty)
                .ConvertAll(b => b.difficultyReplace && difficulty >= b.difficultyReq ? b.replacement : b.card));
    }

    public class Opponent : MonoBehaviour
    {
        public enum Type { Default, ProspectorBoss, AnglerBoss, TrapperTraderBoss }

        public EncounterBlueprintData Blueprint { get; set; }
        public List<List<CardInfo>> TurnPlan { get; private set; } = new();
        public List<PlayableCard> Queue { get; } = new();

        public virtual string DefeatedPlayerDialogue => "";

        public virtual IEnumerator IntroSequence(EncounterData encounter)
        {
            Console.WriteLine("[Battle] The opponent takes its seat.");
            yield break;
        }

        public virtual IEnumerator StartNewPhaseSequence() { yield break; }

        public void ReplaceAndAppendTurnPlan(List<List<CardInfo>> newTurnPlan) => TurnPlan = new(newTurnPlan);

        /// <summary>Queues the next turn's cards in the free queue slots, left to right; what does not fit is dropped.</summary>
        public IEnumerator QueueNewCards(bool doTween = true, bool changeView = true)
        {
            if (TurnPlan.Count == 0) yield break;
            List<CardInfo> turn = TurnPlan[0];
            TurnPlan.RemoveAt(0);
            List<CardSlot> free = BoardManager.Instance.OpponentSlotsCopy.FindAll(s => !Queue.Exists(q => q.Slot == s));
            for (int i = 0; i < turn.Count && i < free.Count; i++) yield return QueueCard(turn[i], free[i]);
        }

        public IEnumerator QueueCard(CardInfo cardInfo, CardSlot slot, bool doTween = true, bool changeView = true, bool setStartPosition = true)
        {
            PlayableCard card = PlayableCard.Create(cardInfo);
            card.Slot = slot;
            Queue.Add(card);
            Console.WriteLine($"[Queue] {cardInfo.name} is queued for {slot}.");
            yield break;
        }

        public IEnumerator ClearQueue()
        {
            Queue.ForEach(c => Destroy(c));
            Queue.Clear();
            yield break;
        }

        public IEnumerator ClearBoard()
        {
            foreach (CardSlot slot in BoardManager.Instance.OpponentSlotsCopy)
                if (slot.Card != null) yield return slot.Card.Die(false);
        }
    }

    public class Part1BossOpponent : Opponent
    {
        public IEnumerator FaceZoomSequence()
        {
            Console.WriteLine("[View] The boss leans in close.");
            yield break;
        }

        public void SpawnScenery(string sceneryId) => Console.WriteLine($"[Scenery] {ResourceBank.Get<GameObject>("Prefabs/Environment/TableEffects/" + sceneryId).name} is set on the table.");

        /// <summary>Adds the behaviour to the opponent and runs its Initialize.</summary>
        protected T InstantiateBossBehaviour<T>() where T : BossBehaviour
        {
            T behaviour = gameObject.AddComponent<T>();
            StartCoroutine(behaviour.Initialize());
            return behaviour;
        }
    }

    public class BossBehaviour : MonoBehaviour
    {
        public virtual IEnumerator Initialize() { yield break; }
        public virtual IEnumerator CleanUp() { yield break; }
    }

    public class PickAxeSlam : BossBehaviour { }

    public class TradeCardsForPelts : BossBehaviour { }

    public static class SeededRandom
    {
        public static int Range(int min, int max, int seed) => new System.Random(seed).Next(min, max);
    }
}
