// Stand-in for the modding API's card manager and card extension methods: a card made here is registered at once,
// named <prefix>_<name>, so that CardLoader finds it.
using System.Collections.Generic;
using DiskCardGame;
using UnityEngine;

namespace InscryptionAPI.Card
{
    public static class CardManager
    {
        public static CardInfo New(string modPrefix, string name, string displayName, int attack, int health, string description = null)
        {
            CardInfo card = new() { name = $"{modPrefix}_{name}", displayedName = displayName, baseAttack = attack, baseHealth = health, description = description };
            CardLoader.allCards.Add(card);
            return card;
        }

        /// <summary>Cards are registered as they are made, so there is nothing left to sync.</summary>
        public static void SyncCardList() { }
    }

    public static class CardExtensions
    {
        public static CardInfo SetDefaultPart1Card(this CardInfo info)
        {
            info.metaCategories.AddRange(new[] { CardMetaCategory.ChoiceNode, CardMetaCategory.TraderOffer });
            return info;
        }

        /// <summary>A null cost leaves that cost as it was.</summary>
        public static CardInfo SetCost(this CardInfo info, int? bloodCost = 0, int? bonesCost = 0, int? energyCost = 0, List<GemType> gemsCost = null)
        {
            info.bloodCost = bloodCost ?? info.bloodCost;
            info.bonesCost = bonesCost ?? info.bonesCost;
            info.energyCost = energyCost ?? info.energyCost;
            return info;
        }

        public static CardInfo AddAbilities(this CardInfo info, params Ability[] abilities)
        {
            info.abilities.AddRange(abilities);
            return info;
        }

        public static CardInfo AddAppearances(this CardInfo info, params CardAppearanceBehaviour.Appearance[] appearances)
        {
            info.appearanceBehaviour.AddRange(appearances);
            return info;
        }

        public static CardInfo AddTribes(this CardInfo info, params Tribe[] tribes)
        {
            info.tribes.AddRange(tribes);
            return info;
        }

        public static CardInfo SetPortrait(this CardInfo info, Texture2D portrait, FilterMode? filterMode = null)
        {
            info.portraitTex = portrait;
            return info;
        }
    }
}
