/*
 * Builds a randomized boss save state from three sources: a text generation service supplies
 * dialogue and card names, a text-to-image service supplies the boss mask and card art, and random
 * rolls set card stats, abilities, music and scenery. GenerateBoss drives the whole process. It
 * queries the text service through TryCallAPI, then builds each card's cost, stats and abilities
 * under a stat-point budget. It then fills per-turn blueprints by calling EvaluateBestFittingMove
 * with each target power from the turn-power tables. Images arrive asynchronously through
 * RequestImage, so the PNG files and each card's texture load happen after GenerateBoss has
 * already returned. The class also holds small extension helpers for strings, ability costs and
 * putting a mask on the animation controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DS = DiskCardGame;
using DeepAI;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using BepInEx;
using DiskCardGame;
using static DiskCardGame.LeshyAnimationController;
using static DiskCardGame.CardAppearanceBehaviour;
using static DiskCardGame.StoryEvent;

namespace DrataBex
{
    public static class RBG
    {
        /// <summary>
        /// Boss effect kinds; GenerateBoss picks one uniformly, and because integer Random.Range
        /// excludes its upper bound, the NUM_ABILITIES count sentinel itself is never chosen.
        /// </summary>
        public enum AbilityType
        {
            PickAxeSlamWeak,
            GooPaint,
            MycologistsCombine,
            Amalgam,
            Traps,
            CannonFire,
            NUM_ABILITIES
        }
        /// <summary>
        /// Target card power per turn, one row per difficulty band: GenerateBoss maps row 0 to
        /// difficulty 0–7, row 1 to 8–14 and row 2 to 15–20. Turn i gets entries only from rows
        /// long enough to have index i. The smallest value here (6) also caps the first card's
        /// blood cost.
        /// </summary>
        public static List<List<int>> turnPowers = new List<List<int>>()
        {
            new List<int>() {8, 6, 7},
            new List<int>() {9, 7, 8, 9},
            new List<int>() {11, 8, 9, 10, 9, 8},
        };
        /// <summary>
        /// Same layout as turnPowers, used to build turnsP2; its values do not enter the minimum
        /// stat-point cap.
        /// </summary>
        public static List<List<int>> turnPowersP2 = new List<List<int>>()
        {
            new List<int>() {9, 8, 9},
            new List<int>() {10, 9, 7, 9},
            new List<int>() {12, 8, 10, 11, 13, 12},
        };

        /// <summary>
        /// Abilities kept apart from Submerge and SubmergeSquid on one card: once a submerging
        /// ability is chosen these are filtered out of the pool, and once one of these is chosen
        /// the submerging abilities are filtered out instead.
        /// </summary>
        public static List<DS.Ability> waterborneBadSynergies = new List<DS.Ability>()
        {
            DS.Ability.AllStrike,
            DS.Ability.BuffEnemy,
            DS.Ability.DrawRabbits,
            DS.Ability.Flying,
            DS.Ability.MadeOfStone,
            DS.Ability.MoveBeside,
            DS.Ability.RandomAbility,
            DS.Ability.Reach,
            DS.Ability.SplitStrike
        };
        /// <summary>
        /// Abilities that GetActualStatPoints treats as costing zero stat points regardless of
        /// their power level, so they always fit a card's remaining budget.
        /// </summary>
        public static List<DS.Ability> abilitiesThatAreActuallyNeutral = new List<DS.Ability>()
        {
            DS.Ability.Brittle,
            DS.Ability.Stinky,
            DS.Ability.RandomAbility,
            DS.Ability.MoveAlly,
            DS.Ability.QuadrupleBones,
            DS.Ability.AllStrike,
            DS.Ability.Submerge,
            DS.Ability.MadeOfStone,
            DS.Ability.SplitStrike,
            DS.Ability.DrawRabbits,
            DS.Ability.BuffEnemy,
            DS.Ability.TailOnHit
        };
        
        /// <summary>
        /// Returns null for an empty or whitespace-only string so callers can chain ?? with a
        /// fallback; otherwise returns the original string untrimmed. Trim is called on str
        /// directly, so str must not be null, which is why callers reach it through ?.
        /// </summary>
        public static string NullIfEmpty(this string str)
        {
            if(string.IsNullOrEmpty(str.Trim()))
                return null;
            return str;
        }
        /// <summary>
        /// Never returns null: a null client, a null result or any exception all produce the same
        /// fallback response with a fixed message and image URL, so callers can read output and
        /// output_url without checks.
        /// </summary>
        public static StandardApiResponse TryCallAPI(this DeepAI_API self, string model, object inputs)
        {
            try
            {
                var r = self?.callStandardApi(model, inputs);
                if (r == null)
                {
                    r = new StandardApiResponse();
                    r.job_id = 0;
                    r.output = "P03 is disappointed.";
                    r.output_url = "https://static.wikia.nocookie.net/inscryption/images/c/c0/P-03.jpg/revision/latest?cb=20220115234013";
                }
                return r;
            }
            catch
            {
                return new StandardApiResponse()
                {
                    job_id = 0,
                    output = "P03 is disappointed.",
                    output_url = "https://static.wikia.nocookie.net/inscryption/images/c/c0/P-03.jpg/revision/latest?cb=20220115234013"
                };
            }
        }
        /// <summary>
        /// Stat-point cost of an ability when budgeting a card: zero for abilities in the neutral
        /// list, otherwise the ability's powerLevel.
        /// </summary>
        public static int GetActualStatPoints(this AbilityInfo self)
        {
            if (abilitiesThatAreActuallyNeutral.Contains(self.ability))
                return 0;
            return self.powerLevel;
        }
        /// <summary>
        /// Order matters here: the name is generated first because every later prompt ends with it,
        /// and the cards must exist before turns are planned, since EvaluateBestFittingMove reads
        /// bss.cards. textureSuffix names both the boss mask file and the folder holding card
        /// images.
        /// </summary>
        public static BossSaveState GenerateBoss(string textureSuffix)
        {
            var bss = new BossSaveState();
            bss.randomGuid = Guid.NewGuid().ToString();
            bss.ability = (AbilityType)UnityEngine.Random.Range(0, (int)AbilityType.NUM_ABILITIES);
            // Adding 1 to Tribe.Insect makes it inclusive, so any tribe value from Bird through
            // Insect can be picked.
            bss.dominantTribe = (Tribe)UnityEngine.Random.Range((int)Tribe.Bird, (int)Tribe.Insect + 1);
            // The prompt is six lines, so skipping six lines of the generated text takes the first
            // new line as the name. A null output becomes an empty string, which has no seventh
            // line and so falls back to "The Unknown".
            bss.name = ("" + Plugin.api.TryCallAPI("text-generator", new
            {
                text = "The Prospector\nThe Angler\nThe Trapper\nThe Woodcarver\nThe Trader\nThe Mycologists\n",
            }).output).Split('\n').Skip(6).FirstOrDefault() ?? "The Unknown";
            var introPrompt = String.Join("\n\n", new string[]
            {
                "The Prospector\nThe trees seemed to close in around you as a chill mist descended. In the distance you could hear the clinking of metal on stone. A hobbled figure stood in your path. Heeeeeeee-haaw! 'Twas The Prospector!",
                "The Angler\nA foul smell invaded your nostrils and caused your throat to seize. A hulking man sat by a brackish pond with his feet submerged in the dark water. He pulled a hook from a pile of rotting fish and rose to his feet. I am The Angler. Go fish.",
                "The Trapper\nA man stood before you. A man you recognized immediately. It was The Trapper. You reached out to examine his wares, but he stopped you. Sorry. But today you will supply the pelts."
            });
            // The prompt is the sample entries, a blank line, then the new name. Three two-line
            // entries split into 8 prompt lines, so the result skips 11 lines and takes the next
            // one. A missing, empty or whitespace-only line falls back to the template sentence.
            // The defeat, phase-two, effect and effect-fail dialogues below follow the same
            // pattern with their own prompts.
            bss.introduction = Plugin.api.TryCallAPI("text-generator", new
            {
                text = introPrompt + "\n\n" + bss.name + "\n",
            }).output?.ToString()?.Split('\n')?.Skip(introPrompt.Split('\n').Length + 3)?.FirstOrDefault()?.NullIfEmpty()
                    ?? $"At the end of your road, just before reaching a new region, you noticed a figure standing in your path. When you looked at it, you immediately recognized who it was. It was the {bss.name}";

            var defeatPrompt = String.Join("\n\n", new string[]
            {
                "The Prospector\nMore gold for me!",
                "The Angler\nHuh... Go fish.",
                "The Trapper\nYou will make an exquisite pelt."
            });
            bss.defeatPlayerDialogue = Plugin.api.TryCallAPI("text-generator", new
            {
                text = defeatPrompt+ "\n\n" + bss.name + "\n",
            }).output?.ToString()?.Split('\n')?.Skip(defeatPrompt.Split('\n').Length + 3)?.FirstOrDefault()?.NullIfEmpty()
                    ?? $"Better luck next time...";

            var phase2Prompt = String.Join("\n\n", new string[]
            {
                "The Prospector\nTHAR'S GOLD IN THEM CARDS!",
                "The Angler\nGo fish.",
                "The Trapper\nExquisite pelts... But the cycle must continue. Let's trade."
            });
            bss.phase2Dialogue = Plugin.api.TryCallAPI("text-generator", new
            {
                text = phase2Prompt + "\n\n" + bss.name + "\n",
            }).output?.ToString()?.Split('\n')?.Skip(phase2Prompt.Split('\n').Length + 3)?.FirstOrDefault()?.NullIfEmpty()
                    ?? $"I have still got one last trick!";

            // Six two-line entries joined by blank lines give 17 prompt lines, so the skip for
            // this prompt is 20 lines.
            var effectPrompt = String.Join("\n\n", new string[]
            {
                "The Prospector\nG-G-GOLD! I'VE STRUCK GOLD!",
                "The Angler\nMine now. Go fish.",
                "The Trapper\nStrange choices.",
                "The Painter\nThe master would be so proud...",
                "The Mycologists\nTWO INO ONE!",
                "The Woodcarver\nIt's time for my Amalgam to shine..."
            });
            bss.effectDialogue = Plugin.api.TryCallAPI("text-generator", new
            {
                text = effectPrompt + "\n\n" + bss.name + "\n",
            }).output?.ToString()?.Split('\n')?.Skip(effectPrompt.Split('\n').Length + 3)?.FirstOrDefault()?.NullIfEmpty()
                    ?? $"Now try to deal with this!";

            var effectFailPrompt = String.Join("\n\n", new string[]
            {
                "The Prospector\nN-NO GOLD?",
                "The Angler\nNo fish. No hook. Bad fish.",
                "The Trapper\nYou can't believe how disappointed I am.",
                "The Painter\nNothing to paint? The master would be so disappointed in me...",
                "The Mycologists\nNo duplicates?",
                "The Woodcarver\nLooks like my Amalgam failed me..."
            });
            bss.effectFailDialogue = Plugin.api.TryCallAPI("text-generator", new
            {
                text = effectFailPrompt + "\n\n" + bss.name + "\n",
            }).output?.ToString()?.Split('\n')?.Skip(effectFailPrompt.Split('\n').Length + 3)?.FirstOrDefault()?.NullIfEmpty()
                    ?? $"What? That really did nothing?";

            var cardPrompt = String.Join("\n\n", new string[]
            {
                "The Prospector\nPlays Pack Mule, Wolf Cub, Coyote, Wolf, Bloodhound, Grizzly",
                "The Angler\nPlays Kingfisher, Raven, Great White, Bait Bucket, River Otter",
                "The Trapper\nPlays Bullfrog, Red Hart, Strange Frog, Leaping Trap, Wolf"
            });
            // This prompt ends with "Plays " after the name and the skip adds two lines rather
            // than three: with the 8-line card prompt it skips 10 lines and takes the line that
            // begins with "Plays".
            var text = Plugin.api.TryCallAPI("text-generator", new
            {
                text = cardPrompt + "\n\n" + bss.name + "\nPlays ",
            }).output?.ToString()?.Split('\n')?.Skip(cardPrompt.Split('\n').Length + 2)?.FirstOrDefault()?.NullIfEmpty()
                    ?? $"Plays Stoatal Misplay, Skill Issue";
            // Drops the first word ("Plays"), rejoins the rest and splits on commas; the fallback
            // yields "Stoatal Misplay" and " Skill Issue", which are trimmed per card below.
            string[] cardNames = text.Split(' ').Skip(1).Join(" ").Split(',');

            bss.textureSuffix = textureSuffix;
            // The mask image is fetched asynchronously; its PNG is written to the game root only
            // when the download finishes, after this method has returned.
            RequestImage(bss.name, (texture) =>
            {
                File.WriteAllBytes(Path.Combine(BepInEx.Paths.GameRootPath, "bossmask_" + textureSuffix + ".png"), texture.EncodeToPNG());
            });
            // Smallest turn power across all rows of turnPowers (6 with the current table); it
            // caps the first card's cost so at least one card is cheap.
            int minStatPoints = Mathf.Min(turnPowers.SelectMany(x => x).ToArray());
            bool hasMinStatPointsCard = false;
            bool has2AttackCard = false;
            var usedInternalNames = new List<string>();
            bss.cards = cardNames?.ToList()?.ConvertAll(x =>
            {
                string name = x.Trim();
                // Strips spaces and characters that are not allowed in file names, since the
                // internal name is also the card's PNG file name.
                var baseInternalName = name.Replace(" ", "").Replace("*", "").Replace("-", "").Replace(":", "").Replace("?", "").Replace("/", "").Replace(@"\", "").Replace(@"""", "").Replace("<", "").Replace(">", "").Replace("|", "").Replace(".", "");
                var internalName = baseInternalName;
                int d = 0;
                // Duplicate internal names get a counter suffix: a second "Wolf" becomes "Wolf1",
                // a third "Wolf2".
                while (usedInternalNames.Contains(internalName))
                {
                    d++;
                    internalName = baseInternalName + d;
                }
                usedInternalNames.Add(internalName);
                bool hasSingleUse = false;
                // Integer Random.Range excludes the upper bound, so the cost is 1, 2 or 3.
                int bloodCost = UnityEngine.Random.Range(1, 4);
                // Only the first card can enter here, because hasMinStatPointsCard is set right
                // after. A cost of 3 would need 9 points, which is above 6, so it is reduced to
                // 6/3 = 2 and the card is marked so it skips the attack bonus below.
                if(bloodCost * 3 > minStatPoints && !hasMinStatPointsCard)
                {
                    bloodCost = Mathf.FloorToInt(minStatPoints / 3);
                    hasSingleUse = true;
                }
                hasMinStatPointsCard = true;
                int minimumAttack = 1;
                // The budget is three points per blood plus one; for example, cost 2 gives 7.
                int statPoints = (bloodCost * 3) + 1;
                // The first card not reduced above gets a second guaranteed attack point, paid for
                // with 2 budget points (7 becomes 5).
                if (!hasSingleUse && !has2AttackCard)
                {
                    statPoints -= 2;
                    minimumAttack++;
                    has2AttackCard = true;
                }
                // Candidate abilities are every loaded ability in the Part1Modular category that
                // opponents can use, pruned next to those the remaining budget can pay for.
                var abilities = ScriptableObjectLoader<AbilityInfo>.AllData.FindAll(a => a.metaCategories.Contains(DS.AbilityMetaCategory.Part1Modular) && a.opponentUsable);
                abilities.RemoveAll(x => x.GetActualStatPoints() > statPoints);
                float abilityChance = 0.25f;
                List<Ability> adaptedAbilities = new List<Ability>();
                // The chance to keep adding starts at 75% and drops 25 points per pick;
                // Random.value never exceeds 1, so at most three abilities are added. Each pick is
                // removed from the pool and the pool is re-pruned to the new budget.
                while (abilities.Count > 0 && UnityEngine.Random.value > abilityChance)
                {
                    var ability = abilities[UnityEngine.Random.Range(0, abilities.Count)];
                    adaptedAbilities.Add(ability.ability);
                    statPoints -= ability.GetActualStatPoints();
                    abilities.Remove(ability);
                    abilities.RemoveAll(x => x.GetActualStatPoints() > statPoints);
                    if (adaptedAbilities.Contains(Ability.Submerge) || adaptedAbilities.Contains(Ability.SubmergeSquid))
                    {
                        abilities.RemoveAll(x => waterborneBadSynergies.Contains(x.ability));
                    }
                    else if (adaptedAbilities.Exists(x => waterborneBadSynergies.Contains(x)))
                    {
                        abilities.RemoveAll(x => x.ability == Ability.Submerge || x.ability == Ability.SubmergeSquid);
                    }
                    abilityChance += 0.25f;
                }
                // Submerging cards roll 0–2 health points; all others roll from 0 up to the whole
                // remaining budget.
                int hp = UnityEngine.Random.Range(0, (adaptedAbilities.Contains(Ability.Submerge) || adaptedAbilities.Contains(Ability.SubmergeSquid)) ? 3 : statPoints + 1);
                statPoints -= hp;
                // Each attack point costs two budget points; an odd leftover point becomes extra
                // attack on submerging cards and extra health otherwise.
                int atk = statPoints / 2;
                if (statPoints - (atk * 2) > 0)
                {
                    if(adaptedAbilities.Contains(Ability.Submerge) || adaptedAbilities.Contains(Ability.SubmergeSquid))
                    {
                        atk += 1;
                    }
                    else
                    {
                        hp += statPoints - (atk * 2);
                    }
                }
                // Worked example: cost 2 with the attack bonus leaves 5 points. With no abilities
                // and a health roll of 2, 3 points remain, giving attack 1 with 1 left over added
                // to health (3). Final attack is 1+2 = 3 and final health is 1+3 = 4.
                int finalAtk = atk + minimumAttack;
                int finalHp = 1 + hp;
                var card = new CardSaveState()
                {
                    name = name,
                    internalName = internalName,
                    abilities = adaptedAbilities.ToList(),
                    attack = finalAtk,
                    health = finalHp,
                    bloodCost = bloodCost,
                    randomGuid = Guid.NewGuid().ToString()
                };
                // Runs after the download finishes: creates the folder named by textureSuffix if
                // needed, resizes to 114 by 94, saves the PNG under the internal name, then loads
                // the texture into the card object already returned below.
                RequestImage(name, (texture) =>
                {
                    if (!Directory.Exists(Path.Combine(BepInEx.Paths.GameRootPath, bss.textureSuffix)))
                    {
                        Directory.CreateDirectory(Path.Combine(BepInEx.Paths.GameRootPath, bss.textureSuffix));
                    }
                    Texture2D adaptedTex = Plugin.Resize(texture, 114, 94);
                    File.WriteAllBytes(Path.Combine(BepInEx.Paths.GameRootPath, bss.textureSuffix, internalName + ".png"), adaptedTex.EncodeToPNG());
                    card.Load(bss, adaptedTex);
                });
                return card;
            });
            bss.cards ??= new List<CardSaveState>();
            // The number of turns is the longest row (6 for turnPowers); each turn merges up to
            // three difficulty bands.
            int size = Mathf.Max(turnPowers.ConvertAll(x => x.Count).ToArray());
            bss.turns = new List<List<BlueprintSaveState>>();
            // Each row with an entry at this index adds a best-fitting card set tagged with that
            // row's difficulty range. For example, at index 3 only rows 1 and 2 have values (9 and
            // 10), so that turn holds cards for difficulties 8–14 and 15–20.
            for (int i = 0; i < size; i++)
            {
                var list = new List<BlueprintSaveState>();
                if (turnPowers[0].Count > i)
                {
                    int power = turnPowers[0][i];
                    list = EvaluateBestFittingMove(bss, power).ConvertAll(x => new BlueprintSaveState() { cardName = x, maxDifficulty = 7, minDifficulty = 0 });
                }
                var listP2 = new List<BlueprintSaveState>();
                if (turnPowers[1].Count > i)
                {
                    int power = turnPowers[1][i];
                    listP2 = EvaluateBestFittingMove(bss, power).ConvertAll(x => new BlueprintSaveState() { cardName = x, maxDifficulty = 14, minDifficulty = 8 });
                }
                var listP3 = new List<BlueprintSaveState>();
                if (turnPowers[2].Count > i)
                {
                    int power = turnPowers[2][i];
                    listP3 = EvaluateBestFittingMove(bss, power).ConvertAll(x => new BlueprintSaveState() { cardName = x, maxDifficulty = 20, minDifficulty = 15 });
                }
                bss.turns.Add(new List<BlueprintSaveState>(list?.Concat(listP2)?.Concat(listP3)));
            }
            // Drops turns where no band produced any card, as happens when the boss has no cards.
            bss.turns.RemoveAll(x => x == null || x.Count == 0 || !x.Exists(a => a != null));

            // Same construction for turnsP2, using turnPowersP2.
            size = Mathf.Max(turnPowersP2.ConvertAll(x => x.Count).ToArray());
            bss.turnsP2 = new List<List<BlueprintSaveState>>();
            for (int i = 0; i < size; i++)
            {
                var list = new List<BlueprintSaveState>();
                if (turnPowersP2[0].Count > i)
                {
                    int power = turnPowersP2[0][i];
                    list = EvaluateBestFittingMove(bss, power).ConvertAll(x => new BlueprintSaveState() { cardName = x, maxDifficulty = 7, minDifficulty = 0 });
                }
                var listP2 = new List<BlueprintSaveState>();
                if (turnPowersP2[1].Count > i)
                {
                    int power = turnPowersP2[1][i];
                    listP2 = EvaluateBestFittingMove(bss, power).ConvertAll(x => new BlueprintSaveState() { cardName = x, maxDifficulty = 14, minDifficulty = 8 });
                }
                var listP3 = new List<BlueprintSaveState>();
                if (turnPowersP2[2].Count > i)
                {
                    int power = turnPowersP2[2][i];
                    listP3 = EvaluateBestFittingMove(bss, power).ConvertAll(x => new BlueprintSaveState() { cardName = x, maxDifficulty = 20, minDifficulty = 15 });
                }
                bss.turnsP2.Add(new List<BlueprintSaveState>(list?.Concat(listP2)?.Concat(listP3)));
            }
            bss.turnsP2.RemoveAll(x => x == null || x.Count == 0 || !x.Exists(a => a != null));
            (string id, float volume) music = possibleMusic[UnityEngine.Random.Range(0, possibleMusic.Count)];
            bss.musicId = music.id;
            bss.musicVolume = music.volume;
            bss.sceneryId = possibleScenery[UnityEngine.Random.Range(0, possibleScenery.Count)];
            return bss;
        }

        /// <summary>
        /// Music track ids paired with the volume to play them at; GenerateBoss picks one pair at
        /// random.
        /// </summary>
        public static List<(string id, float volume)> possibleMusic = new List<(string, float)>()
        {
            ("gbc_battle_nature", 0.5f),
            ("gbc_battle_tech", 0.5f),
            ("gbc_battle_undead", 0.5f),
            ("gbc_battle_wizard", 0.5f),
            ("gbc_battle_grimora", 0.5f),
            ("gbc_battle_magnificus", 0.5f),
            ("part3_boss", 0.2f),
            ("part3_boss_golly", 0.2f)
        };
        /// <summary>
        /// Scenery ids; GenerateBoss picks one at random for sceneryId.
        /// </summary>
        public static List<string> possibleScenery = new List<string>()
        {
            "HookedFishTableEffects",
            "CannonTableEffects_Ascension",
            "ForestTableEffects",
            "KnivesTableEffects",
            "CratesTableEffects",
            "TotemsTableEffects",
            "FilesTableEffects",
            "GiantMushroomEffects",
            "NetworkTableEffects"
        };

        /// <summary>
        /// Finds 1 to 4 cards (repeats allowed, order counted) whose summed Power is closest to the
        /// target. Ties go to fewer cards, and any remaining ties are broken at random. Returns an
        /// empty list when the boss has no cards.
        /// </summary>
        public static List<string> EvaluateBestFittingMove(BossSaveState bss, int power)
        {
            List<string> bestMove = new List<string>();
            var combinations = new List<List<(string name, int power)>>();
            var statistics = bss.cards.ConvertAll(x => (x.internalName, x.Power));
            // Enumerates every ordered list of 1 to 4 cards with repetition, n + n^2 + n^3 + n^4
            // lists in all; for example, 780 lists for 5 cards.
            foreach (var cardA in statistics)
            {
                combinations.Add(new List<(string name, int power)>() { cardA });
                foreach (var cardB in statistics)
                {
                    combinations.Add(new List<(string name, int power)>() { cardA, cardB });
                    foreach (var cardC in statistics)
                    {
                        combinations.Add(new List<(string name, int power)>() { cardA, cardB, cardC });
                        foreach (var cardD in statistics)
                        {
                            combinations.Add(new List<(string name, int power)>() { cardA, cardB, cardC, cardD });
                        }
                    }
                }
            }
            var bestCombinations = new List<List<(string name, int power)>>();
            int? bestDifference = null;
            foreach (var combination in combinations)
            {
                int diff = Mathf.Abs(power - combination.ConvertAll(x => x.power).Sum());
                // A strictly smaller difference clears the collected ties, and the next check then
                // adds the current combination, so equal differences accumulate.
                if (bestDifference == null || bestDifference > diff)
                {
                    bestDifference = diff;
                    bestCombinations.Clear();
                }
                if (bestDifference >= diff)
                {
                    bestCombinations.Add(combination);
                }
            }
            var bestNamedCombinations = new List<List<string>>();
            int? bestCount = null;
            // Keeps only the shortest of the closest combinations. Example: target 8 with card
            // powers 3 and 5 gives [3,5] and [5,3] at difference 0, both of length 2, so one of
            // them is chosen at random.
            foreach (var combination in bestCombinations)
            {
                if (bestCount == null || combination.Count < bestCount)
                {
                    bestCount = combination.Count;
                    bestNamedCombinations.Clear();
                }
                if (combination.Count <= bestCount)
                {
                    bestNamedCombinations.Add(combination.ConvertAll(x => x.name));
                }
            }
            if (bestNamedCombinations.Count > 0)
            {
                bestMove = bestNamedCombinations[UnityEngine.Random.Range(0, bestNamedCombinations.Count)];
            }
            return bestMove;
        }

        /// <summary>
        /// Asks the text-to-image service for an image URL, then downloads it asynchronously; the
        /// callback gets the texture only on success, errors are logged, and the request is
        /// disposed either way. If the API call failed, TryCallAPI's fallback URL is downloaded
        /// instead.
        /// </summary>
        public static void RequestImage(string txt, Action<Texture2D> onRequestComplete)
        {
            var r = Plugin.api.TryCallAPI("text2img", new
            {
                text = txt
            });
            var www = UnityWebRequestTexture.GetTexture(r.output_url);
            www.SendWebRequest().completed += (a) =>
            {
                if (www.isHttpError || www.isNetworkError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    Texture2D texture = DownloadHandlerTexture.GetContent(www);
                    onRequestComplete(texture);
                }
                www.Dispose();
            };
        }

        /// <summary>
        /// Destroys any current mask and its held copy, then attaches go itself as the worn mask
        /// and places a clone in the held-mask slot, both at zero local position. Head and left arm
        /// get the same trigger, with a "_quick" suffix in quick mode, which also plays the mask
        /// sound at once. After 1.7 s (quick) or 2.7 s, the left arm is hidden and puttingOnMask is
        /// cleared.
        /// </summary>
        public static void PutOnMask(this LeshyAnimationController self, GameObject go, bool quick = false)
        {
            self.puttingOnMask = true;
            if (self.CurrentMask != null)
            {
                UnityEngine.Object.Destroy(self.CurrentMask);
                UnityEngine.Object.Destroy(self.currentHeldMask);
            }
            self.CurrentMask = go;
            go.transform.parent = self.maskParent;
            go.transform.localPosition = Vector3.zero;
            self.currentHeldMask = UnityEngine.Object.Instantiate(go, self.heldMaskParent);
            self.currentHeldMask.transform.localPosition = Vector3.zero;
            string str = "put_on_mask" + (quick ? "_quick" : "");
            self.SetHeadTrigger(str);
            self.LeftArm.PlayAnimation(str);
            if (quick)
            {
                AudioController.Instance.PlaySound3D("mask_on", MixerGroup.LeshyAnimation, self.transform.position);
            }
            CustomCoroutine.WaitThenExecute(quick ? 1.7f : 2.7f, delegate
            {
                self.leftArm.SetHidden(true);
                self.puttingOnMask = false;
            }, false);
        }

        /// <summary>
        /// Extension form of string.Join, used to rebuild the card list text after dropping its
        /// first word.
        /// </summary>
        public static string Join(this IEnumerable<string> self, string separator)
        {
            return string.Join(separator, self);
        }
    }
}
