/*
 * Declares an empty class with no members or behaviour.
 */
using BepInEx;
using DiskCardGame;
using InscryptionAPI;
using UnityEngine;
using InscryptionAPI.Ascension;
using InscryptionAPI.Card;
using HarmonyLib;

namespace DrataBex
{
	public class GooPaint
	{
    }
}
