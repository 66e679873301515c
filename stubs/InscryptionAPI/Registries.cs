// Stand-in for the modding API's registries: opponents, battle sequencers and challenges get new ids here, and the
// game stand-in looks them up; enum values for new things come from the guid manager.
using System;
using System.Collections.Generic;
using DiskCardGame;
using InscryptionAPI.Guid;
using UnityEngine;

namespace InscryptionAPI.Guid
{
    public static class GuidManager
    {
        private static readonly Dictionary<string, int> values = new();

        /// <summary>One stable new value per enum type, guid and name, numbered after the game's own values.</summary>
        public static T GetEnumValue<T>(string guid, string value) where T : unmanaged, Enum
        {
            string key = $"{typeof(T).FullName}/{guid}/{value}";
            // In this stub the numbers last only for the process and follow the order of first
            // requests; the modding API saves its assignments, so a value stays the same from one
            // session to the next.
            if (!values.TryGetValue(key, out int number)) values[key] = number = 1000 + values.Count;
            return (T)Enum.ToObject(typeof(T), number);
        }
    }
}

namespace InscryptionAPI.Encounters
{
    public class FullOpponent
    {
        public Opponent.Type Id;
        public System.Type OpponentType;
        public string SpecialSequencerId;
        public List<Texture2D> NodeAnimation;
    }

    public static class OpponentManager
    {
        public static readonly List<FullOpponent> AllOpponents = new();

        public static FullOpponent Add(string guid, string opponentName, string sequencerID, System.Type opponentType, List<Texture2D> nodeAnimation)
        {
            FullOpponent opponent = new() { Id = GuidManager.GetEnumValue<Opponent.Type>(guid, opponentName), OpponentType = opponentType, SpecialSequencerId = sequencerID, NodeAnimation = nodeAnimation };
            AllOpponents.Add(opponent);
            return opponent;
        }
    }

    public class FullSpecialSequencer
    {
        public string Id;
        public System.Type SpecialSequencer;
    }

    public static class SpecialSequenceManager
    {
        public static readonly List<FullSpecialSequencer> AllSequences = new();

        /// <summary>The id joins the guid and the name.</summary>
        public static FullSpecialSequencer Add(string guid, string name, System.Type sequencer)
        {
            FullSpecialSequencer full = new() { Id = $"{guid}_{name}", SpecialSequencer = sequencer };
            AllSequences.Add(full);
            return full;
        }
    }
}

namespace InscryptionAPI.Ascension
{
    public class FullChallenge
    {
        public AscensionChallengeInfo Challenge;
        public int UnlockLevel;
    }

    public static class ChallengeManager
    {
        public static readonly List<FullChallenge> AllChallenges = new();

        public static FullChallenge Add(string pluginGuid, string title, string description, int pointValue, Texture2D iconTexture, Texture2D activatedTexture, int unlockLevel)
        {
            AscensionChallengeInfo info = new()
            {
                challengeType = GuidManager.GetEnumValue<AscensionChallenge>(pluginGuid, title),
                title = title,
                description = description,
                pointValue = pointValue,
                iconSprite = Whole(iconTexture),
                activatedSprite = Whole(activatedTexture),
            };
            FullChallenge challenge = new() { Challenge = info, UnlockLevel = unlockLevel };
            AllChallenges.Add(challenge);
            return challenge;
        }

        private static Sprite Whole(Texture2D texture) => Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
