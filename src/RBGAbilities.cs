/*
 * Defines the boss effects an RBG boss opponent can trigger, through an interface that reports
 * whether an effect fires on upkeep or at the start of phase two and runs it as a coroutine given
 * a seed and the boss save state. Both effects here act only in phase two. The first clears the
 * opponent's board and queue, places a weakened Amalgam and queues a stronger one, each with one
 * randomly chosen ability. The second clears the board and places a Trap opposite each player
 * card. Each ends by showing dialogue from the save state.
 */
using DiskCardGame;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DrataBex
{
    /// <summary>
    /// Callers check IsOnPhase2 or IsOnUpkeep before running the matching Trigger coroutine; the
    /// seed feeds the random choices the effect makes.
    /// </summary>
    public interface IRBGBossEffect
    {
        bool IsOnUpkeep();
        IEnumerator TriggerUpkeep(int seed, BossSaveState saveState);
        bool IsOnPhase2();
        IEnumerator TriggerPhase2(int seed, BossSaveState saveState);
    }
    public class SpawnAmalgam : BossBehaviour, IRBGBossEffect
    {
        public List<Ability> weakAmalgamAbilities = new()
        {
            Ability.DoubleDeath,
            Ability.DrawRabbits,
            Ability.Strafe,
            Ability.SplitStrike,
            Ability.Reach
        };

        public List<Ability> strongAmalgamAbilities = new()
        {
            Ability.Split,
            Ability.Flying,
            Ability.TailOnHit,
            Ability.Sniper,
            Ability.MadeOfStone
        };

        public bool IsOnPhase2() => true;

        public bool IsOnUpkeep() => false;

        public IEnumerator TriggerPhase2(int seed, BossSaveState saveState)
        {
            yield return TurnManager.Instance.Opponent.ClearBoard();
            yield return TurnManager.Instance.Opponent.ClearQueue();
            var weakAmalgam = CardLoader.GetCardByName("Amalgam");
            // The seed is post-incremented on each draw, so the four Range calls get distinct
            // seeds; a seed of 10 gives 10, 11, 12 and 13. The mod's -2 attack and -1 health make
            // this copy the weak one.
            weakAmalgam.Mods.Add(new(weakAmalgamAbilities[SeededRandom.Range(0, weakAmalgamAbilities.Count, seed++)]) { fromCardMerge = true, attackAdjustment = -2, healthAdjustment = -1 });
            var strongAmalgam = CardLoader.GetCardByName("Amalgam");
            strongAmalgam.Mods.Add(new(strongAmalgamAbilities[SeededRandom.Range(0, strongAmalgamAbilities.Count, seed++)]) { fromCardMerge = true });
            // The slot picks for the placed and the queued card are independent, so both can land
            // in the same column.
            yield return BoardManager.Instance.CreateCardInSlot(weakAmalgam, BoardManager.Instance.OpponentSlotsCopy[SeededRandom.Range(0, BoardManager.Instance.OpponentSlotsCopy.Count, seed++)], 0.1f, true);
            yield return TurnManager.Instance.Opponent.QueueCard(strongAmalgam, BoardManager.Instance.OpponentSlotsCopy[SeededRandom.Range(0, BoardManager.Instance.OpponentSlotsCopy.Count, seed++)], true, true);
            yield return TextDisplayer.Instance.ShowUntilInput(saveState.effectDialogue, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.Jitter);
        }

        public IEnumerator TriggerUpkeep(int seed, BossSaveState saveState)
        {
            // Does nothing, matching IsOnUpkeep returning false.
            yield break;
        }
    }
    public class SpawnTraps : TradeCardsForPelts, IRBGBossEffect
    {
        public bool IsOnPhase2() => true;

        public bool IsOnUpkeep() => false;

        public IEnumerator TriggerPhase2(int seed, BossSaveState saveState)
        {
            yield return TurnManager.Instance.Opponent.ClearBoard();
            yield return TurnManager.Instance.Opponent.ClearQueue();
            // Runs after the board is cleared and keeps only opponent slots that face an occupied
            // player slot.
            List<CardSlot> list = BoardManager.Instance.OpponentSlotsCopy.FindAll((CardSlot x) => x.opposingSlot.Card != null);
            foreach (CardSlot slot in list)
            {
                yield return BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("Trap"), slot, 0.2f, true);
                yield return new WaitForSeconds(0.25f);
            }
            // With no player cards on the board no Trap is placed, and the fail dialogue is shown
            // instead.
            if(list.Count > 0)
                yield return TextDisplayer.Instance.ShowUntilInput(saveState.effectDialogue, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.Jitter);
            else
                yield return TextDisplayer.Instance.ShowUntilInput(saveState.effectFailDialogue, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.Jitter);
        }

        public IEnumerator TriggerUpkeep(int seed, BossSaveState saveState)
        {
            // Does nothing, matching IsOnUpkeep returning false.
            yield break;
        }
    }
}
