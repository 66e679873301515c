// Stand-in for the game's cards and sigils: card data with its modifications, the card table that CardLoader
// serves copies from, and the ability table with rulebook names, power levels and categories.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DiskCardGame
{
    public enum Ability
    {
        None, Deathtouch, Strafe, Flying, Reach, Sharp, SplitStrike, AllStrike, DoubleDeath, DrawRabbits, Split,
        TailOnHit, Sniper, MadeOfStone, BuffEnemy, MoveBeside, RandomAbility, Brittle, Stinky, MoveAlly,
        QuadrupleBones, Submerge, SubmergeSquid, SteelTrap, NUM_ABILITIES
    }

    public enum Tribe { None, Squirrel, Bird, Canine, Hooved, Reptile, Insect, NUM_TRIBES }

    public enum AbilityMetaCategory { Part1Modular, Part1Rulebook }

    public enum CardMetaCategory { ChoiceNode, TraderOffer }

    public enum GemType { Green, Orange, Blue }

    public enum StoryEvent { }

    public class CardAppearanceBehaviour
    {
        public enum Appearance { }
    }

    public class AbilityInfo
    {
        public Ability ability;
        public string rulebookName;
        public int powerLevel;
        public bool opponentUsable = true;
        public List<AbilityMetaCategory> metaCategories = new() { AbilityMetaCategory.Part1Rulebook };

        internal static readonly List<AbilityInfo> Table = new()
        {
            Modular(Ability.Deathtouch, "Touch of Death", 4), Modular(Ability.Strafe, "Sprinter", 0), Modular(Ability.Flying, "Airborne", 2),
            Modular(Ability.Reach, "Mighty Leap", 1), Modular(Ability.Sharp, "Sharp Quills", 2), Modular(Ability.SplitStrike, "Bifurcated Strike", 3),
            Modular(Ability.AllStrike, "Omni Strike", 4), Modular(Ability.DoubleDeath, "Double Death", 2), Modular(Ability.DrawRabbits, "Rabbit Hole", 2),
            Modular(Ability.TailOnHit, "Loose Tail", 2), Modular(Ability.MadeOfStone, "Made of Stone", 2), Modular(Ability.BuffEnemy, "Annoying", -1),
            Modular(Ability.MoveBeside, "Guardian", 2), Modular(Ability.RandomAbility, "Amorphous", 1), Modular(Ability.Brittle, "Brittle", -2),
            Modular(Ability.Stinky, "Stinky", 2), Modular(Ability.QuadrupleBones, "Bone King", 1), Modular(Ability.Submerge, "Waterborne", 1),
            new() { ability = Ability.Split, rulebookName = "Split", powerLevel = 3 },
            new() { ability = Ability.Sniper, rulebookName = "Sniper", powerLevel = 3 },
            new() { ability = Ability.MoveAlly, rulebookName = "Hoarder", powerLevel = 2 },
            new() { ability = Ability.SubmergeSquid, rulebookName = "Waterborne", powerLevel = 1, opponentUsable = false },
            new() { ability = Ability.SteelTrap, rulebookName = "Steel Trap", powerLevel = 4, opponentUsable = false },
        };

        private static AbilityInfo Modular(Ability ability, string rulebookName, int powerLevel) =>
            new() { ability = ability, rulebookName = rulebookName, powerLevel = powerLevel, metaCategories = new() { AbilityMetaCategory.Part1Modular, AbilityMetaCategory.Part1Rulebook } };
    }

    /// <summary>Only the ability table is loaded this way here.</summary>
    public static class ScriptableObjectLoader<T>
    {
        public static List<T> AllData { get; } = typeof(T) == typeof(AbilityInfo) ? (List<T>)(object)AbilityInfo.Table : new List<T>();
    }

    public static class AbilitiesUtil
    {
        public static AbilityInfo GetInfo(Ability ability) => ScriptableObjectLoader<AbilityInfo>.AllData.Find(x => x.ability == ability);
    }

    public class CardModificationInfo
    {
        public List<Ability> abilities = new();
        public int attackAdjustment, healthAdjustment, bloodCostAdjustment;
        public bool fromCardMerge;

        public CardModificationInfo() { }

        public CardModificationInfo(Ability ability) => abilities.Add(ability);

        public CardModificationInfo(int attackAdjustment, int healthAdjustment)
        {
            this.attackAdjustment = attackAdjustment;
            this.healthAdjustment = healthAdjustment;
        }
    }

    /// <summary>
    /// Here CardInfo derives from the UnityEngine Object stub and is copied through its Copy
    /// override; in the game CardInfo is a ScriptableObject.
    /// </summary>
    public class CardInfo : Object
    {
        public string displayedName, description;
        public int baseAttack, baseHealth, bloodCost, bonesCost, energyCost;
        public List<Ability> abilities = new();
        public List<Tribe> tribes = new();
        public List<CardMetaCategory> metaCategories = new();
        public List<CardAppearanceBehaviour.Appearance> appearanceBehaviour = new();
        public Texture2D portraitTex;
        public List<CardModificationInfo> Mods = new();

        public int Attack => baseAttack + Mods.Sum(m => m.attackAdjustment);
        public int Health => baseHealth + Mods.Sum(m => m.healthAdjustment);
        public int BloodCost => bloodCost + Mods.Sum(m => m.bloodCostAdjustment);
        public List<Ability> Abilities => abilities.Concat(Mods.SelectMany(m => m.abilities)).ToList();

        /// <summary>Two points an attack, one a health point, and each sigil's power level.</summary>
        public int PowerLevel => Attack * 2 + Health + Abilities.Sum(a => AbilitiesUtil.GetInfo(a)?.powerLevel ?? 0);

        internal override Object Copy() => new CardInfo()
        {
            name = name, displayedName = displayedName, description = description, baseAttack = baseAttack, baseHealth = baseHealth,
            bloodCost = bloodCost, bonesCost = bonesCost, energyCost = energyCost, abilities = new(abilities), tribes = new(tribes),
            metaCategories = new(metaCategories), appearanceBehaviour = new(appearanceBehaviour), portraitTex = portraitTex, Mods = new(Mods),
        };

        public override string ToString() =>
            $"{name} ({BloodCost} blood, {bonesCost} bones, {energyCost} energy) {Attack}/{Health}" + (Abilities.Count > 0 ? " " + string.Join(", ", Abilities) : "");
    }

    public static class CardLoader
    {
        /// <summary>The game's cards that the mod and the start name; cards made through the modding API join them.</summary>
        internal static readonly List<CardInfo> allCards = new()
        {
            new() { name = "Amalgam", displayedName = "Amalgam", baseAttack = 3, baseHealth = 3, bloodCost = 2, tribes = { Tribe.Bird, Tribe.Canine, Tribe.Hooved, Tribe.Reptile, Tribe.Insect } },
            new() { name = "GoldNugget", displayedName = "Gold Nugget", baseHealth = 2 },
            new() { name = "Trap", displayedName = "Leaping Trap", baseHealth = 1, abilities = { Ability.SteelTrap } },
            new() { name = "Squirrel", displayedName = "Squirrel", baseHealth = 1, tribes = { Tribe.Squirrel } },
            new() { name = "Stoat", displayedName = "Stoat", baseAttack = 1, baseHealth = 3, bloodCost = 1 },
            new() { name = "Wolf", displayedName = "Wolf", baseAttack = 3, baseHealth = 2, bloodCost = 2, tribes = { Tribe.Canine } },
            new() { name = "Bullfrog", displayedName = "Bullfrog", baseAttack = 1, baseHealth = 2, bloodCost = 1, abilities = { Ability.Reach }, tribes = { Tribe.Reptile } },
        };

        /// <summary>A copy of the card, or null when no card has the name.</summary>
        public static CardInfo GetCardByName(string name) => (CardInfo)allCards.Find(c => c.name == name)?.Copy();
    }
}
