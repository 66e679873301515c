// Stand-in for the game's board: four slots a side facing each other, cards in play that take damage and die,
// and the player's hand. What happens on it is printed.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DiskCardGame
{
    public class BoardManager : Singleton<BoardManager>
    {
        private readonly List<CardSlot> playerSlots = new(), opponentSlots = new();

        public List<CardSlot> PlayerSlotsCopy => new(playerSlots);
        public List<CardSlot> OpponentSlotsCopy => new(opponentSlots);

        private void Awake()
        {
            for (int i = 0; i < 4; i++)
            {
                CardSlot player = Slot(i, true), opponent = Slot(i, false);
                player.opposingSlot = opponent;
                opponent.opposingSlot = player;
                playerSlots.Add(player);
                opponentSlots.Add(opponent);
            }
        }

        private static CardSlot Slot(int index, bool isPlayerSlot)
        {
            CardSlot slot = new GameObject("CardSlot").AddComponent<CardSlot>();
            slot.Index = index;
            slot.IsPlayerSlot = isPlayerSlot;
            slot.transform.position = new Vector3(index * 1.4f, 0f, isPlayerSlot ? 0f : 2f);
            return slot;
        }

        public IEnumerator CreateCardInSlot(CardInfo info, CardSlot slot, float transitionLength = 0.1f, bool resolveTriggers = true)
        {
            PlayableCard card = PlayableCard.Create(info);
            card.Slot = slot;
            slot.Card = card;
            Console.WriteLine($"[Board] {info.name} is played in {slot}.");
            yield break;
        }
    }

    public class CardSlot : MonoBehaviour
    {
        public PlayableCard Card;
        public CardSlot opposingSlot;
        public int Index;
        public bool IsPlayerSlot;

        public override string ToString() => $"{(IsPlayerSlot ? "player" : "opponent")} slot {Index}";
    }

    public class PlayableCard : MonoBehaviour
    {
        public CardInfo Info;
        /// <summary>The slot the card is in, or for a queued card the slot it is queued for.</summary>
        public CardSlot Slot;
        private int damage;

        public int Attack => Info.Attack;
        public int Health => Info.Health - damage;
        public int PowerLevel => Info.PowerLevel;
        public CardAnimationController Anim => new(this);

        internal static PlayableCard Create(CardInfo info)
        {
            PlayableCard card = new GameObject(info.name).AddComponent<PlayableCard>();
            card.Info = info;
            return card;
        }

        /// <summary>
        /// This stub only adds the damage and kills the card once its health is zero or below. The
        /// game's card also checks for a shield and runs its damage triggers.
        /// </summary>
        public IEnumerator TakeDamage(int damage, PlayableCard attacker)
        {
            this.damage += damage;
            Console.WriteLine($"[Board] {Info.name} takes {damage} damage.");
            if (Health <= 0) yield return Die(false, attacker);
        }

        /// <summary>Leaves the card's slot empty.</summary>
        public IEnumerator Die(bool wasSacrifice, PlayableCard killer = null, bool playSound = true)
        {
            Console.WriteLine($"[Board] {Info.name} dies.");
            if (Slot != null && Slot.Card == this) Slot.Card = null;
            Destroy(this);
            yield break;
        }
    }

    public class CardAnimationController
    {
        private readonly PlayableCard card;

        public CardAnimationController(PlayableCard card) => this.card = card;

        public void PlayDeathAnimation(bool playSound = true) => Console.WriteLine($"[Board] {card.Info.name} crumbles away.");
    }

    public class CardSpawner : Singleton<CardSpawner>
    {
        public IEnumerator SpawnCardToHand(CardInfo info)
        {
            PlayerHand.Instance.CardsInHand.Add(PlayableCard.Create(info));
            Console.WriteLine($"[Hand] {info.name} is drawn into the hand.");
            yield break;
        }
    }

    public class PlayerHand : Singleton<PlayerHand>
    {
        public List<PlayableCard> CardsInHand = new();
    }
}
