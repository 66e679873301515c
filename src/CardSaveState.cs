/*
 * Serialized description of a boss's custom card that turns itself into a registered game card.
 * Each constructed instance adds itself to a static list. Load builds the card once per randomGuid
 * through CardManager, using the boss's tribe and texture folder. Later calls only try again to
 * attach a portrait if the card still has none. Power gives a rough strength score from stats and
 * ability power levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiskCardGame;
using InscryptionAPI;
using InscryptionAPI.Card;
using InscryptionAPI.Guid;
using UnityEngine;

namespace DrataBex
{
    public class CardSaveState
    {
        /// <summary>
        /// randomGuid values already turned into cards. This list blocks a second CardManager.New
        /// call for the same entry.
        /// </summary>
        public static List<string> loadedCards = new List<string>();
        public static List<CardSaveState> SaveStates = new List<CardSaveState>();
        public CardSaveState()
        {
            // Every instance registers here, including instances made while deserializing.
            SaveStates.Add(this);
        }
        public string internalName;
        public string name;
        public int attack;
        public int health;
        public int bloodCost;
        public string randomGuid;

        public List<Ability> abilities;

        /// <summary>
        /// Not serialized, so after a reload it is null until Load creates the card again.
        /// </summary>
        [NonSerialized]
        private CardInfo Created;

        /// <summary>
        /// Attack counts double. Example: attack 2, health 3, abilities with power levels 1 and 2
        /// gives 4 + 3 + 3 = 10. A null ability list, or an ability with no info, adds 0.
        /// </summary>
        public int Power => attack * 2 + health + (abilities?.ConvertAll(x => AbilitiesUtil.GetInfo(x)?.powerLevel ?? 0).Sum() ?? 0);
        public void Load(BossSaveState boss, Texture2D tex = null)
        {
            // On a repeat call, the card only gets a portrait if the earlier attempt left it
            // without one.
            if (loadedCards.Contains(randomGuid))
            {
                if (Created != null)
                {
                    try
                    {
                        if (Created.portraitTex == null)
                        {
                            if (tex == null)
                            {
                                // The 1x1 texture is a placeholder that LoadImage resizes to the
                                // PNG's dimensions.
                                tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                                try
                                {
                                    ImageConversion.LoadImage(tex, File.ReadAllBytes(Path.Combine(BepInEx.Paths.GameRootPath, boss.textureSuffix, $"{internalName}.png")));
                                }
                                catch
                                {
                                    // If the file is missing or unreadable, the card stays without
                                    // a portrait, so a later Load can retry.
                                    return;
                                }
                            }
                            Created.SetPortrait(tex, null);
                            CardManager.SyncCardList();
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Something went wrong post card creation!: " + e);
                    }
                }
                return;
            }
            loadedCards.Add(randomGuid);
            // The name combines the boss's textureSuffix and randomGuid with internalName. This
            // keeps same-named cards from different bosses apart. A null ability list becomes an
            // empty array.
            Created = CardManager.New("rmg", $"{boss.textureSuffix}_{boss.randomGuid}_{internalName}", name, attack, health)
                .AddAbilities(abilities?.ToArray() ?? new Ability[0])
                .SetCost(bloodCost, 0, 0, null)
                .AddTribes(new Tribe[] { boss.dominantTribe })
                .AddAppearances(GuidManager.GetEnumValue<CardAppearanceBehaviour.Appearance>("spapi.inscryption.coloredportraits", "ColoredPortrait"));
            try
            {
                if (Created.portraitTex == null)
                {
                    // A texture passed in by the caller skips the file read.
                    if (tex == null)
                    {
                        tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                        try
                        {
                            ImageConversion.LoadImage(tex, File.ReadAllBytes(Path.Combine(BepInEx.Paths.GameRootPath, boss.textureSuffix, $"{internalName}.png")));
                        }
                        catch
                        {
                            return;
                        }
                    }
                    Created.SetPortrait(tex, null);
                    // Syncs the card list after the portrait changes.
                    CardManager.SyncCardList();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Something went wrong after creating the card!: " + e);
            }
        }
    }
}
