/*
 * Boss effect that runs in phase two and does nothing at upkeep. It picks up to two different
 * occupied player slots with the seeded random. For each, it plays a cannonball animation and an
 * impact sound, then deals 10 damage to the card in that slot. The effect dialogue follows the
 * shots. If the player board is empty, the fail dialogue is shown instead and nothing is fired.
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
    public class CannonFire : BossBehaviour, IRBGBossEffect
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
            // Only occupied slots are candidates, so each shot targets a card.
            List<CardSlot> playerSlots = Singleton<BoardManager>.Instance.PlayerSlotsCopy.FindAll(x => x.Card != null);

            if (playerSlots.Count > 0)
            {
                // seed++ gives the second pick a different seed. Removing the chosen slot keeps
                // the second shot off the same card. With one occupied slot, only one shot fires.
                CardSlot randomSlot = playerSlots[SeededRandom.Range(0, playerSlots.Count, seed++)];
                playerSlots.Remove(randomSlot);
                GameObject cannonBallAnim = UnityEngine.Object.Instantiate(ResourceBank.Get<GameObject>("Prefabs/Cards/SpecificCardModels/CannonBallAnim"));
                cannonBallAnim.transform.position = randomSlot.transform.position;
                // The animation object is scheduled for destruction after one second, without
                // blocking the coroutine.
                UnityEngine.Object.Destroy(cannonBallAnim, 1f);
                // The thump, sound and damage come about a sixth of a second after the animation
                // is spawned.
                yield return new WaitForSeconds(0.1666f);
                Singleton<TableVisualEffectsManager>.Instance.ThumpTable(0.4f);
                AudioController.Instance.PlaySound3D("metal_object_hit#1", MixerGroup.TableObjectsSFX, cannonBallAnim.transform.position, 1f, 0f, new AudioParams.Pitch(AudioParams.Pitch.Variation.None), null, null, null, false);
                // The coroutine waits for the damage to resolve before the second shot.
                yield return randomSlot.Card.TakeDamage(10, null);
                if (playerSlots.Count > 0)
                {
                    CardSlot randomSlot2 = playerSlots[SeededRandom.Range(0, playerSlots.Count, seed++)];
                    GameObject cannonBallAnim2 = UnityEngine.Object.Instantiate(ResourceBank.Get<GameObject>("Prefabs/Cards/SpecificCardModels/CannonBallAnim"));
                    cannonBallAnim2.transform.position = randomSlot2.transform.position;
                    UnityEngine.Object.Destroy(cannonBallAnim2, 1f);
                    yield return new WaitForSeconds(0.1666f);
                    Singleton<TableVisualEffectsManager>.Instance.ThumpTable(0.4f);
                    AudioController.Instance.PlaySound3D("metal_object_hit#1", MixerGroup.TableObjectsSFX, cannonBallAnim2.transform.position, 1f, 0f, new AudioParams.Pitch(AudioParams.Pitch.Variation.None), null, null, null, false);
                    yield return randomSlot2.Card.TakeDamage(10, null);
                }
                // The effect dialogue is shown once, whether one or two shots were fired.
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
