/*
 * Plain data for one generated boss: its texts and dialogue, music and scenery ids, its dominant
 * tribe and ability, its own cards, and two lists of per-turn blueprint entries.
 * CardSaveState.Load and the boss effects read these fields.
 */
using System.Collections.Generic;
using DiskCardGame;
using static DrataBex.RBG;

namespace DrataBex
{
    public class BossSaveState
    {
        /// <summary>
        /// CardSaveState.Load uses this as the portrait folder under the game root and as the first
        /// part of each created card's name.
        /// </summary>
        public string textureSuffix = "";
        public AbilityType ability;
        public Tribe dominantTribe;
        public string name = "";
        public string introduction = "";
        public string phase2Dialogue = "";
        public string defeatPlayerDialogue = "";
        public string randomGuid = "";
        public string musicId = "";
        public string sceneryId = "";
        public float musicVolume = 0;
        public string effectDialogue = "";
        public string effectFailDialogue = "";
        public List<CardSaveState> cards = new List<CardSaveState>();
        /// <summary>
        /// Each inner list holds the blueprint entries for one turn; turnsP2 has the same shape.
        /// </summary>
        public List<List<BlueprintSaveState>> turns = new List<List<BlueprintSaveState>>();
        public List<List<BlueprintSaveState>> turnsP2 = new List<List<BlueprintSaveState>>();
    }
}
