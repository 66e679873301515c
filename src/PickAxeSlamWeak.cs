/*
 * Boss effect that runs in phase two and does nothing at upkeep. It finds the player cards with
 * the highest power level and picks one of them with the seeded random. An arm strike animation is
 * aimed at that slot. The card there is killed, and if the slot ends up empty a GoldNugget is
 * placed in it. The camera moves between the default and board views, then the effect dialogue is
 * shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static DrataBex.RBG;
using UnityEngine;
using DiskCardGame;

namespace DrataBex
{
    public class PickAxeSlamWeak : PickAxeSlam, IRBGBossEffect
    {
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
            // Collects every slot tied for the highest power level seen so far.
            List<CardSlot> strongest = new List<CardSlot>();
            int? strongestPower = null;
            foreach (CardSlot s in Singleton<BoardManager>.Instance.PlayerSlotsCopy)
            {
                if (s?.Card != null)
                {
                    // A strictly higher power level resets the list. The check below then adds the
                    // new leader. Example: powers 3, 5, 5 leave the two slots with power 5.
                    if (strongestPower == null || s.Card.PowerLevel > strongestPower)
                    {
                        strongest.Clear();
                        strongestPower = s.Card.PowerLevel;
                    }
                    if (s.Card.PowerLevel >= strongestPower)
                    {
                        strongest.Add(s);
                    }
                }
            }
            CardSlot slot;
            if (strongest.Count > 0)
            {
                // The same seed is used here without incrementing.
                slot = strongest[SeededRandom.Range(0, strongest.Count, seed)];
            }
            else
            {
                // With no player cards on the board, any player slot may be chosen, including an
                // empty one.
                slot = Singleton<BoardManager>.Instance.PlayerSlotsCopy[SeededRandom.Range(0, Singleton<BoardManager>.Instance.PlayerSlotsCopy.Count, seed)];
            }
            Singleton<ViewManager>.Instance.SwitchToView(View.Default, false, false);
            yield return new WaitForSeconds(0.1f);
            LeshyAnimationController.Instance.RightArm.SetTrigger("prospector_strike");
            yield return new WaitForSeconds(0.5f);
            Singleton<ViewManager>.Instance.SwitchToView(View.Board, false, true);
            
            // Moves the arm sideways 1.4 units per slot away from index 3. Index 0 moves -4.2 and
            // index 3 does not move. Player slots get no depth offset; other slots are offset by
            // 2.
            Vector3 offset = new Vector3((3 - slot.Index) * -1.4f, 0f, slot.IsPlayerSlot ? 0f : 2f);
            LeshyAnimationController.Instance.RightArm.OffsetPosition(offset, 0.2f);
            yield return new WaitForSeconds(0.25f);
            AudioController.Instance.PlaySound3D("metal_object_hit#1", MixerGroup.TableObjectsSFX, slot.transform.position, 1f, 0f, new AudioParams.Pitch(AudioParams.Pitch.Variation.Default), null, null, null, false);
            // The arm reset is scheduled in the background, so the kill below is not delayed by
            // it.
            CustomCoroutine.WaitThenExecute(0.35f, delegate ()
            {
                LeshyAnimationController.Instance.RightArm.ResetPosition(0.2f, false);
            }, false);
            if (slot.Card != null)
            {
                yield return slot.Card.Die(false, null, true);
            }
            // Checked again after the kill, so a slot that is still filled gets no nugget. The
            // fallback empty slot goes straight to the nugget.
            if (slot.Card == null)
            {
                yield return new WaitForSeconds(0.25f);
                yield return Singleton<BoardManager>.Instance.CreateCardInSlot(CardLoader.GetCardByName("GoldNugget"), slot, 0.1f, true);
            }
            yield return new WaitForSeconds(0.35f);
            Singleton<ViewManager>.Instance.SwitchToView(View.Default, false, false);
            // Unlocks the view after the strike sequence has switched views.
            Singleton<ViewManager>.Instance.Controller.LockState = ViewLockState.Unlocked;
            yield return new WaitForSeconds(0.25f);

            yield return Singleton<TextDisplayer>.Instance.ShowUntilInput(saveState.effectDialogue, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.None, DialogueEvent.Speaker.Single, null, true);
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
