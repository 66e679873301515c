/*
 * Boss effect that runs in phase two and does nothing at upkeep. It first clears the opponent's
 * queue. Then it destroys every card on the opponent's side and adds up their attack, health and
 * abilities into one Amalgam in the opponent's slot 1. It does the same to the player's side, but
 * the player's Amalgam goes to the hand. Initialize and CleanUp show and hide the arm animation
 * used for this boss.
 */
using BepInEx.Logging;
using DiskCardGame;
using static DrataBex.RBG;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DrataBex
{
    public class MycologistsCombine : BossBehaviour, IRBGBossEffect
    {
        public override IEnumerator Initialize()
        {
            // Runs when the boss behaviour starts. CleanUp later hides this arm with the matching
            // trigger.
            LeshyAnimationController.Instance.RightArm.PlayAnimation("doctor_hand_intro");
            yield break;
        }
        public override IEnumerator CleanUp()
        {
            LeshyAnimationController.Instance.RightArm.SetTrigger("doctor_hide");
            yield break;
        }

        public bool IsOnPhase2()
        {
            return true;
        }
        public bool IsOnUpkeep()
        {
            return false;
        }
        public IEnumerator TriggerPhase2(int seed, BossSaveState saveState)
        {
            // Empties the opponent's queue first, so only cards already on the board are merged.
            yield return TurnManager.Instance.Opponent.ClearQueue();

            // Works on a copy of the slot list, filtered to occupied slots.
            List<CardSlot> opponentSlots = Singleton<BoardManager>.Instance.OpponentSlotsCopy.FindAll(x => x?.Card != null);
            int opponentAttack = 0;
            int opponentHealth = 0;
            List<Ability> opponentAbilities = new List<Ability>();
            int opponentCardsForCombine = 0;
            foreach (CardSlot s in opponentSlots)
            {
                // The death animation starts before the wait. The card object is destroyed 0.75
                // seconds later, so the animation can play.
                s.Card.Anim.PlayDeathAnimation(true);
                opponentAttack += s.Card.Attack;
                opponentHealth += s.Card.Health;
                // Abilities are appended without removing duplicates, so two cards with the same
                // ability add it twice.
                opponentAbilities.AddRange(s.Card.Info.Abilities);
                opponentCardsForCombine++;
                yield return new WaitForSeconds(0.75f);
                UnityEngine.Object.Destroy(s.Card.gameObject);
            }

            if (opponentCardsForCombine > 0)
            {
                // Nothing is created when no opponent card was merged.
                CardInfo opponentAmalgam = CardLoader.GetCardByName("Amalgam");

                // The merged totals are applied as offsets of -3. The blood cost adjustment is the
                // card count minus 2. Example: cards 2/3 and 1/2 give totals 3/5, a mod of +0/+2,
                // and a cost adjustment of 0.
                opponentAmalgam.Mods.Add(new CardModificationInfo(opponentAttack - 3, opponentHealth - 3) { abilities = opponentAbilities, bloodCostAdjustment = opponentCardsForCombine - 2 });
                // The merged card always goes into opponent slot index 1, whatever slots the
                // merged cards came from.
                yield return Singleton<BoardManager>.Instance.CreateCardInSlot(opponentAmalgam, Singleton<BoardManager>.Instance.OpponentSlotsCopy[1]);
            }


            List<CardSlot> playerSlots = Singleton<BoardManager>.Instance.PlayerSlotsCopy.FindAll(x => x?.Card != null);
            int playerAttack = 0;
            int playerHealth = 0;
            List<Ability> playerAbilities = new List<Ability>();
            int playerCardsForCombine = 0;
            // Same merge as for the opponent side, applied to the player's cards.
            foreach (CardSlot s in playerSlots)
            {
                s.Card.Anim.PlayDeathAnimation(true);
                playerAttack += s.Card.Attack;
                playerHealth += s.Card.Health;
                playerAbilities.AddRange(s.Card.Info.Abilities);
                playerCardsForCombine++;
                yield return new WaitForSeconds(0.75f);
                UnityEngine.Object.Destroy(s.Card.gameObject);
            }

            if (playerCardsForCombine > 0)
            {
                CardInfo playerAmalgam = CardLoader.GetCardByName("Amalgam");

                playerAmalgam.Mods.Add(new CardModificationInfo(playerAttack - 3, playerHealth - 3) { abilities = playerAbilities, bloodCostAdjustment = playerCardsForCombine - 2 });
                // The player's merged card is added to the hand instead of the board.
                yield return Singleton<CardSpawner>.Instance.SpawnCardToHand(playerAmalgam);
            }

            // The fail dialogue is shown only when neither side had any card to merge.
            if (playerCardsForCombine + opponentCardsForCombine > 0)
            {
                yield return Singleton<TextDisplayer>.Instance.ShowUntilInput(saveState.effectDialogue, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
            }
            else
            {
                yield return Singleton<TextDisplayer>.Instance.ShowUntilInput(saveState.effectFailDialogue, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
            }

            yield break;
        }

        /// <summary>
        /// Never runs an upkeep effect, since IsOnUpkeep returns false.
        /// </summary>
        public IEnumerator TriggerUpkeep(int seed, BossSaveState saveState)
        {
            yield break;
        }
    }
}
