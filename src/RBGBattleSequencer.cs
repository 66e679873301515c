/*
 * Builds and runs a generated boss battle from a BossSaveState kept in the modded run save. The
 * abstract sequencer loads the save state lazily and turns its per-turn card lists into an
 * encounter blueprint and turn plan. Each subclass supplies only the opponent type and save key
 * for one region. The boss opponent finds that sequencer through TurnManager and plays intro
 * dialogue split around the first mention of the boss name. It puts on a mask loaded from a PNG in
 * the game folder and picks a boss effect. At phase two it runs that effect and replaces the turn
 * plan with the phase-two card lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DiskCardGame;
using UnityEngine;

namespace DrataBex
{
    public abstract class RBGBattleSequencer : SpecialBattleSequencer
    {
        public abstract Opponent.Type Type { get; }

        protected abstract BossSaveState GetSaveState();

        private BossSaveState bss;

        /// <summary>
        /// The result is cached after the first read, so GetSaveState runs once per sequencer
        /// unless it returns null, in which case the next access tries again.
        /// </summary>
        public BossSaveState SaveState => bss ?? (bss = GetSaveState());

        public override EncounterData BuildCustomEncounter(CardBattleNodeData nodeData)
        {
            // Each saved entry becomes a card blueprint with replacement disabled; a null turn
            // list or null turn stays null through the ?. calls.
            EncounterBlueprintData encounterBlueprintData = new()
            {
                dominantTribes = new() { SaveState.dominantTribe },
                maxDifficulty = 100,
                minDifficulty = 0,
                randomReplacementCards = new(),
                redundantAbilities = new(),
                turns = SaveState?.turns?.ConvertAll(x => x?.ConvertAll(a =>
                {
                    EncounterBlueprintData.CardBlueprint cardBlueprint = new()
                    {
                        card = CardLoader.GetCardByName($"rmg_{SaveState.textureSuffix}_{SaveState.randomGuid}_{a.cardName}"),
                        difficultyReplace = false,
                        difficultyReq = 0,
                        maxDifficulty = a.maxDifficulty,
                        minDifficulty = a.minDifficulty,
                        randomReplaceChance = 0,
                        replacement = null
                    };
                    return cardBlueprint;
                }))
            };
            return new()
            {
                aiId = "",
                opponentTotem = null,
                opponentType = this.Type,
                opponentTurnPlan = EncounterBuilder.BuildOpponentTurnPlan(encounterBlueprintData, nodeData.difficulty + RunState.Run.DifficultyModifier, false),
                Blueprint = encounterBlueprintData
            };
        }

        /// <summary>
        /// The sequencer never responds to upkeep; boss effects run through the opponent instead.
        /// </summary>
        public override bool RespondsToUpkeep(bool playerUpkeep) => false;
    }

    public class RBGBossOpponent : Part1BossOpponent
    {
        private RBGBattleSequencer _sequence;

        /// <summary>
        /// The cast yields null if the active special sequencer is another type, and null is not
        /// cached, so the lookup repeats on each access.
        /// </summary>
        public RBGBattleSequencer Sequence => _sequence ?? (_sequence = TurnManager.Instance.SpecialSequencer as RBGBattleSequencer);

        /// <summary>
        /// Without an RBG sequencer, each access gets a fresh default BossSaveState.
        /// </summary>
        public BossSaveState SaveState => Sequence?.SaveState ?? new();

        /// <summary>
        /// Set at the end of IntroSequence and read by StartNewPhaseSequence, so the intro must
        /// have run before phase two.
        /// </summary>
        public IRBGBossEffect effect;

        public override string DefeatedPlayerDialogue => SaveState.defeatPlayerDialogue;

        public override IEnumerator IntroSequence(EncounterData encounter)
        {
            AudioController.Instance.FadeOutLoop(0.75f);
            yield return base.IntroSequence(encounter);
            yield return new WaitForSeconds(0.5f);
            ViewManager.Instance.SwitchToView(View.Default, false, false);
            yield return new WaitForSeconds(1.25f);
            // Sentences keep their ending ("...", ".", "?" or "!"); one without an ending gets a full stop.
            List<string> overallLines = Regex.Matches(SaveState.introduction, @"\s*[^.?!\s][^.?!]*(\.\.\.|[.?!])?").Select(x => x.Groups[1].Success ? x.Value : x.Value + ".").ToList();
            // Index of the first sentence containing the boss name, ignoring case, or -1 if none
            // does.
            int firstMentionLine = overallLines.FindIndex(x => x.ToLowerInvariant().Contains(SaveState.name.ToLowerInvariant()));
            // Sentences before that index play before the mask goes on. For "Wind howls. Bex
            // waits. Run." with name Bex, the first sentence plays before and the other two after.
            // IndexOf finds the first equal string, so a repeated sentence is placed by its first
            // copy.
            List<string> preMentionLines = overallLines.FindAll(x => overallLines.IndexOf(x) < firstMentionLine || firstMentionLine < 0);
            List<string> mentionLines = overallLines.FindAll(x => firstMentionLine >= 0 && !(overallLines.IndexOf(x) < firstMentionLine));
            // If the name never appears, every sentence plays before the mask and this default
            // line is the only one after it.
            if(!(mentionLines.Count > 0))
                mentionLines.Add($"{SaveState.name} approached you.");
            foreach(var line in preMentionLines)
                yield return TextDisplayer.Instance.ShowUntilInput(line, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.Jitter);
            GameObject gameObject = new("mask");
            gameObject.transform.localScale = Vector3.one * 0.5f;
            SpriteRenderer sprite = gameObject.AddComponent<SpriteRenderer>();
            Texture2D maskTexture = new(1, 1, TextureFormat.ARGB32, false);
            // A missing or unreadable file is ignored and the blank 1x1 texture remains, so the
            // sprite is still created.
            try
            {
                maskTexture.LoadImage(System.IO.File.ReadAllBytes(System.IO.Path.Combine(BepInEx.Paths.GameRootPath, $"bossmask_{SaveState.textureSuffix}.png")));
            }
            catch {}
            sprite.sprite = Sprite.Create(maskTexture, new(0.0f, 0.0f, maskTexture.width, maskTexture.height), new(0.5f, 0.5f));
            // The sprite gets its own copy of the Prospector mask's renderer material.
            sprite.material = UnityEngine.Object.Instantiate(ResourceBank.Get<GameObject>("Prefabs/Opponents/Leshy/Masks/MaskProspector").GetComponentInChildren<Renderer>().material);

            RBG.PutOnMask(LeshyAnimationController.Instance, gameObject, false);

            AudioController.Instance.SetLoopAndPlay(SaveState.musicId, 0, true, true);
            AudioController.Instance.SetLoopVolumeImmediate(SaveState.musicVolume);
            yield return new WaitForSeconds(1.5f);
            yield return this.FaceZoomSequence();
            yield return new WaitForSeconds(0.5f);
            foreach(var line in mentionLines)
                yield return TextDisplayer.Instance.ShowUntilInput(line, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.Jitter);
            yield return new WaitForSeconds(0.5f);
            ViewManager.Instance.SwitchToView(View.Default, false, false);
            // Unlocks the camera once the intro dialogue is done.
            ViewManager.Instance.Controller.LockState = ViewLockState.Unlocked;
            yield return new WaitForSeconds(0.25f);
            this.SpawnScenery(SaveState.sceneryId);
            // GooPaint also maps to SpawnTraps, and any unlisted ability type gets CannonFire.
            this.effect = SaveState.ability switch
            {
                RBG.AbilityType.MycologistsCombine => base.InstantiateBossBehaviour<MycologistsCombine>(),
                RBG.AbilityType.Amalgam => base.InstantiateBossBehaviour<SpawnAmalgam>(),
                RBG.AbilityType.PickAxeSlamWeak => base.InstantiateBossBehaviour<PickAxeSlamWeak>(),
                RBG.AbilityType.Traps => base.InstantiateBossBehaviour<SpawnTraps>(),
                RBG.AbilityType.GooPaint => base.InstantiateBossBehaviour<SpawnTraps>(),
                _ => base.InstantiateBossBehaviour<CannonFire>()
            };
            yield return new WaitForSeconds(0.5f);
        }

        public override IEnumerator StartNewPhaseSequence()
        {
            yield return TextDisplayer.Instance.ShowUntilInput(this.SaveState.phase2Dialogue, -2.5f, 0.5f, Emotion.Neutral, TextDisplayer.LetterAnimation.Jitter);
            // Effects that do not act at phase two are skipped, and the one that does gets the
            // sequencer's random seed.
            if (effect.IsOnPhase2())
            {
                yield return effect.TriggerPhase2(TurnManager.Instance.SpecialSequencer.GetRandomSeed(), SaveState);
            }
            // Built the same way as the phase-one blueprint, but from the phase-two turn lists.
            base.Blueprint = new EncounterBlueprintData
            {
                dominantTribes = new() { SaveState.dominantTribe },
                maxDifficulty = 100,
                minDifficulty = 0,
                randomReplacementCards = new(),
                redundantAbilities = new(),
                turns = SaveState?.turnsP2?.ConvertAll(x => x?.ConvertAll(a =>
                {
                    var cardBlueprint = new EncounterBlueprintData.CardBlueprint()
                    {
                        card = CardLoader.GetCardByName($"rmg_{SaveState.textureSuffix}_{SaveState.randomGuid}_{a.cardName}"),
                        difficultyReplace = false,
                        difficultyReq = 0,
                        maxDifficulty = a.maxDifficulty,
                        minDifficulty = a.minDifficulty,
                        randomReplaceChance = 0,
                        replacement = null
                    };
                    return cardBlueprint;
                }))
            };
            // Falls back to difficulty 0 when there is no battle node data.
            int difficulty = 0;
            if (TurnManager.Instance.BattleNodeData != null)
            {
                difficulty = TurnManager.Instance.BattleNodeData.difficulty + RunState.Run.DifficultyModifier;
            }
            List<List<CardInfo>> plan = EncounterBuilder.BuildOpponentTurnPlan(base.Blueprint, difficulty, false);
            // The new plan takes over from the phase-one plan before cards are queued for the
            // coming turn.
            base.ReplaceAndAppendTurnPlan(plan);
            yield return this.QueueNewCards(true, true);
            yield break;
        }
    }

    public class RBGForestBattleSequencer : RBGBattleSequencer
    {
        public override Opponent.Type Type => Plugin.RBGForestBoss;

        /// <summary>
        /// Reads this region's boss save from the run save under the plugin GUID; the other
        /// subclasses differ only in key and opponent type.
        /// </summary>
        protected override BossSaveState GetSaveState() => InscryptionAPI.Saves.ModdedSaveManager.RunState.GetValueAsObject<DrataBex.BossSaveState>(Plugin.GUID, "RBGForestBossSave");
    }
    public class RBGSwampBattleSequencer : RBGBattleSequencer
    {
        public override Opponent.Type Type => Plugin.RBGSwampBoss;

        protected override BossSaveState GetSaveState() => InscryptionAPI.Saves.ModdedSaveManager.RunState.GetValueAsObject<DrataBex.BossSaveState>(Plugin.GUID, "RBGSwampBossSave");
    }
    public class RBGSnowBattleSequencer : RBGBattleSequencer
    {
        public override Opponent.Type Type => Plugin.RBGSnowBoss;

        protected override BossSaveState GetSaveState() => InscryptionAPI.Saves.ModdedSaveManager.RunState.GetValueAsObject<DrataBex.BossSaveState>(Plugin.GUID, "RBGSnowBossSave");
    }
}
