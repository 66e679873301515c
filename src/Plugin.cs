/*
 * A BepInEx plugin for Inscryption that registers three boss opponents and an ascension challenge,
 * then applies its Harmony patches. When the cuckoo clock's hands reach 2, 5, 1, it builds a card
 * mod from DeepAI text and image calls. GenerateCardMod makes a name and description, parses
 * generated card lines through TXTParse, waits for each art download, and fills a file dictionary.
 * A flag shared through Ref<bool> then lets the clock patch write that dictionary into a plugin
 * folder. With the challenge active, a new run generates and saves three bosses, and map
 * generation swaps boss nodes to the matching opponent.
 */
using BepInEx;
using DeepAI;
using DiskCardGame;
using HarmonyLib;
using InscryptionAPI.Ascension;
using InscryptionAPI.Card;
using InscryptionAPI.Encounters;
using InscryptionAPI.Guid;
using InscryptionAPI.Helpers;
using InscryptionAPI.Saves;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace DrataBex
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [HarmonyPatch]
    public class Plugin : BaseUnityPlugin
    {
        public void Awake()
        {
            manager = this;
            // SpecialSequenceManager.Add runs first because its Id is passed into
            // OpponentManager.Add, which links the new opponent to its battle sequencer. The
            // resulting opponent type is kept in a static field, so ReplaceBoss can put it on map
            // nodes.
            RBGForestBoss = OpponentManager.Add(GUID, "RBGForestBossOpponent", SpecialSequenceManager.Add(GUID, "RBGForestBattleSequencer", typeof(RBGForestBattleSequencer)).Id, typeof(RBGBossOpponent), new List<Texture2D>() { TextureHelper.GetImageAsTexture("chaoticnode1.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode2.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode3.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode4.png", Assembly.GetExecutingAssembly()) }).Id;

            RBGSwampBoss = OpponentManager.Add(GUID, "RBGSwampBossOpponent", SpecialSequenceManager.Add(GUID, "RBGSwampBattleSequencer", typeof(RBGSwampBattleSequencer)).Id, typeof(RBGBossOpponent), new List<Texture2D>() { TextureHelper.GetImageAsTexture("chaoticnode1.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode2.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode3.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode4.png", Assembly.GetExecutingAssembly()) }).Id;

            RBGSnowBoss = OpponentManager.Add(GUID, "RBGSnowBossOpponent", SpecialSequenceManager.Add(GUID, "RBGSnowBattleSequencer", typeof(RBGSnowBattleSequencer)).Id, typeof(RBGBossOpponent), new List<Texture2D>() { TextureHelper.GetImageAsTexture("chaoticnode1.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode2.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode3.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("chaoticnode4.png", Assembly.GetExecutingAssembly()) }).Id;

            // Only the challengeType is kept. TryCreateBosses, LayerActivatedSprite and
            // ReplaceBoss compare against it to tell whether this challenge is the one active or
            // shown.
            RandomBossesChallenge = ChallengeManager.Add(GUID, "Chaotic Bosses", "Bosses are randomly generated each run.", 20, TextureHelper.GetImageAsTexture("ascensionicon_chaoticbosses.png", Assembly.GetExecutingAssembly()), TextureHelper.GetImageAsTexture("ascensionicon_activated_chaoticbosses.png", Assembly.GetExecutingAssembly()), 12).Challenge.challengeType;

            Debug.Log("gaming");
            Logger.LogDebug("152 on clock");
            // PatchAll applies every [HarmonyPatch]-marked method in this assembly, including the
            // postfixes in this class.
            new Harmony(GUID).PatchAll();
        }
        /// <summary>
        /// Set in Awake to the loaded plugin instance.
        /// </summary>
        public static Plugin manager;
        public const string GUID = "spapi.inscryption.rmg";
        public const string NAME = "Random Mod Generator";
        public const string VERSION = "1.0.0";
        /// <summary>
        /// One DeepAI client is shared by every RBG.TryCallAPI call in this class, both text
        /// generation and image generation.
        /// </summary>
        public static readonly DeepAI_API api = new DeepAI_API("YOUR_DEEPAI_API_KEY");

        /// <summary>
        /// Only turns with at least one card blueprint whose [minDifficulty, maxDifficulty] range
        /// holds the difficulty are kept, so list index need not equal turn number. Each kept turn
        /// is the sum of its matching cards' power. Example at difficulty 5: a turn with blueprints
        /// ranged [1,10] (power 3) and [6,20] (power 5) counts only the first, giving 3.
        /// </summary>
        public static List<float> GetTurnPower(EncounterBlueprintData blueprint, int difficulty)
        {
            return blueprint.turns.FindAll(x => x.Exists(a => a.maxDifficulty >= difficulty && a.minDifficulty <= difficulty)).ConvertAll(x => x.FindAll(a => a.maxDifficulty >= difficulty && a.minDifficulty <= difficulty).ConvertAll(cardBlueprint =>
            {
                float power = GetActualPower(cardBlueprint.card);
                // The difficulty replacement swaps in the replacement card's power once difficulty
                // reaches difficultyReq.
                if (cardBlueprint.difficultyReplace && difficulty >= cardBlueprint.difficultyReq)
                {
                    power = GetActualPower(cardBlueprint.replacement);
                }
                if (cardBlueprint.randomReplaceChance > 0 && blueprint.randomReplacementCards != null && blueprint.randomReplacementCards.Count > 0)
                {
                    // The chance is read as a percentage and used to blend toward the average
                    // random replacement power. Example: power 2, average 6, chance 25 gives 2 +
                    // (6 − 2) × 0.25 = 3. Mathf.Lerp clamps t to [0, 1].
                    power = Mathf.Lerp(power, (float)blueprint.randomReplacementCards.ConvertAll(l => GetActualPower(l)).Average(), cardBlueprint.randomReplaceChance * 0.01f);
                }
                return power;
            })).ConvertAll(x => x.Sum());
        }
        /// <summary>
        /// Adds a fixed adjustment for three named cards to the card's PowerLevel. For example, a
        /// Mule with PowerLevel 5 scores 2, and any other card scores just its PowerLevel.
        /// </summary>
        public static int GetActualPower(CardInfo card)
        {
            int cost = 0;
            if (card.name == "Mule") cost = -3;
            else if (card.name == "BaitBucket") cost = 4;
            else if (card.name == "TrapFrog") cost = 4;
            return card.PowerLevel + cost;
        }

        [HarmonyPatch(typeof(CuckooClock), "TrySolvePuzzles")]
        [HarmonyPostfix]
        public static void TryExtraCuckooClockEvent(CuckooClock __instance)
        {
            // The postfix runs after every puzzle check, but mod building only starts when the
            // hands sit at positions 2, 5 and 1.
            if (__instance.HandsAtSolutionPositions(new int[] { 2, 5, 1 }))
            {
                Singleton<TextDisplayer>.Instance.ShowMessage("Starting mod build.");


                // modname and complete are boxes, so the coroutine can write values that the
                // closure at the end reads later. Assigning a plain value goes through the
                // implicit conversion and makes a new box.
                Ref<string> modname = "Mod";
                // A coin flip picks Cards or Decks, then a 1-in-10 roll (Range's int upper bound
                // is exclusive) overrides to Modpack. That gives 45% / 45% / 10%.
                ModType modType = CustomRandom.Bool() ? ModType.Cards : ModType.Decks;
                if (UnityEngine.Random.Range(0, 10) == 0) modType = ModType.Modpack;
                Dictionary<string, byte[]> files = new Dictionary<string, byte[]> { };
                Ref<bool> complete = true;

                // Every listed case starts the same GenerateCardMod coroutine. `complete = false`
                // builds a new Ref before the coroutine starts, so the coroutine and the wait
                // closure both hold that same box.
                switch (modType)
                {
                    case ModType.Cards:
                        {
                            complete = false;
                            CustomCoroutine.Instance.StartCoroutine(GenerateCardMod(files, modname, complete));
                            break;
                        }
                    case ModType.Decks:
                        {
                            complete = false;
                            CustomCoroutine.Instance.StartCoroutine(GenerateCardMod(files, modname, complete));
                            break;
                        }
                    case ModType.Modpack:
                        {
                            complete = false;
                            CustomCoroutine.Instance.StartCoroutine(GenerateCardMod(files, modname, complete));
                            break;
                        }
                    default:
                        break;
                }

                // Polls until GenerateCardMod sets complete.value, then writes each dictionary
                // entry under BepInEx's plugin folder in a folder named after the mod. Keys with
                // '/' get their subfolder made first; for example, "Cards/x_y.jldr2" makes
                // "Cards". File.WriteAllBytes overwrites existing files.
                CustomCoroutine.WaitOnConditionThenExecute(() => complete, delegate
                {
                    string foldername = Path.Combine(Paths.PluginPath, modname);
                    foreach (KeyValuePair<string, byte[]> file in files)
                    {
                        if (!Directory.Exists(foldername)) Directory.CreateDirectory(foldername);
                        string actualname = file.Key;
                        if (actualname.Contains('/'))
                        {
                            string subfolder = actualname.Substring(0, actualname.LastIndexOf('/'));
                            if (!Directory.Exists(Path.Combine(foldername, subfolder))) Directory.CreateDirectory(Path.Combine(foldername, subfolder));
                        }
                        File.WriteAllBytes(Path.Combine(foldername, file.Key), file.Value);
                    }
                    CustomCoroutine.Instance.StartCoroutine(Singleton<TextDisplayer>.Instance.ShowThenClear("Done!", 1f, 0f));
                });
            }
        }


        /// <summary>
        /// A mutable box that lets an iterator method, which C# forbids from taking ref or out
        /// parameters, hand values back to its caller. Callers whose writes must be seen elsewhere
        /// set .value. Assigning a T to a Ref variable replaces the box instead.
        /// </summary>
        public class Ref<T>
        {
            public T value;

            public Ref()
            {
            }

            public Ref(T value)
            {
                this.value = value;
            }

            public static implicit operator T(Ref<T> l)
            {
                return l.value;
            }

            public static implicit operator Ref<T>(T l)
            {
                return new Ref<T>(l);
            }
        }

        /// <summary>
        /// Fills result with manifest, card JSON, artwork, pack file, icon and README, then sets
        /// complete.value to true. Card files are only added after every card art download has
        /// finished.
        /// </summary>
        public static IEnumerator GenerateCardMod(Dictionary<string, byte[]> result, Ref<string> name, Ref<bool> complete)
        {
            name.value = GenerateName(examplenames_cardmod);
            string newname = "";
            string acceptablecharacters = "abcdefghijklmnopqrstuvwxyz0123456789_";
            // A character is kept only if its lowercase form is a letter, digit or underscore, and
            // it keeps its original case. For example, "Cool_Cards!" becomes "Cool_Cards".
            foreach (char c in name.value) if (acceptablecharacters.Contains(c.ToString().ToLowerInvariant())) newname += c;
            name.value = newname.Replace("__", "_");
            // A blank or fully stripped name falls back to "Mod", so the files still get a folder.
            if (name.value.Length == 0) name.value = "Mod";
            // The prefix is the lowercased name without underscores, so "Cool_Cards" gives
            // "coolcards". It starts every card, artwork and pack file name.
            string prefix = name.value.ToLowerInvariant().Replace("_", "").Replace(" ", "").Replace("-", "");

            List<WaitUntil> waiting = new List<WaitUntil>();
            List<string> occupiedInternalNames = new List<string>();
            // The prompt has five example card lines, and the generator's output echoes them, so
            // the first five output lines are skipped. Each remaining line goes through TXTParse,
            // which starts an art download and adds its WaitUntil. Lines that fail add null, which
            // Unity treats as a one-frame wait.
            List<TXTParseInfo> txt = RBG.TryCallAPI(api, "text-generator", new { text = "Addder, 2 blood, 1/1, Touch of Death\nOpossum, 2 bones, 1/1\nStoat, 1 blood, 1/3\nElk, 2 blood, 2/4, Sprinter\nTurkey Vulture, 8 bones, 3/3, Airborne\n" }).output.ToString().Split('\n').Skip(5).ToList().ConvertAll(x => { TXTParseInfo parse = TXTParse(x, prefix, occupiedInternalNames, out WaitUntil wait); waiting.Add(wait); return parse; });
            foreach (WaitUntil w in waiting) yield return w;
            string description = GenerateDescription(exampledescriptions_cardmod, name);

            // The website field is a random entry from randomBullshit, since Random.Range's int
            // upper bound is exclusive and so covers every index.
            result.Add("manifest.json", GenerateManifest(name, randomBullshit[Random.Range(0, randomBullshit.Count)], description, new List<string>() { "MADH95Mods-JSONCardLoader-2.1.0", "SpecialAPI-ColoredPortraits-1.0.0" }));

            foreach (TXTParseInfo info in txt)
            {
                // Lines that failed to parse come back null, and cards whose art download failed
                // have no texture; neither produces files.
                if (info == null || info.texture == null) continue;
                // Registers the card in the running game through CardManager; the returned
                // CardInfo is not kept.
                info.ToCard();
                // The file name prefix_internalName matches the %TEXTURE path ToJLDR2 writes, so
                // each card JSON points at the artwork file added next.
                result.Add("Cards/" + prefix + "_" + info.internalName + ".jldr2", Encoding.UTF8.GetBytes(info.ToJLDR2()));
                result.Add("Artwork/" + prefix + "_" + info.internalName + ".png", info.texture.EncodeToPNG());
            }
          

            // The mod's name is used as the image prompt for its icon and pack art.
            StandardApiResponse resp = RBG.TryCallAPI(api, "text2img", new { text = name.value });
            // In JLPKSample, "%PREFIX_pack.png" becomes "<prefix>_pack.png", the file added in the
            // callback below.
            result.Add(prefix + "_pack.jlpk", Encoding.UTF8.GetBytes(JLPKSample.Replace("%NAME", name.value.Replace("_", " ")).Replace("%DESCRIPTION", EscapeJson(description)).Replace("%PREFIX", prefix)));
            UnityWebRequest www = UnityWebRequestTexture.GetTexture(resp.output_url);
            bool iscompleted = false;
            // If the download fails, no icon or pack art is added. The flag is still set either
            // way, so the coroutine always finishes.
            www.SendWebRequest().completed += delegate (AsyncOperation a)
            {
                if (www.isHttpError || www.isNetworkError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    Texture2D texture = DownloadHandlerTexture.GetContent(www);
                    Texture2D resized = Resize(texture, 256, 256);
                    result.Add("icon.png", resized.EncodeToPNG());
                    Texture2D packArt = Resize(texture, 43, 58);
                    Texture2D packTexture = TextureHelper.GetImageAsTexture("default.png", Assembly.GetExecutingAssembly());
                    int xpos = 2;
                    int ypos = 10;
                    // Copies the 43×58 pack art into default.png starting at pixel (1, 9). Each
                    // target i maps to source i − 1, so target x 1..43 reads source 0..42, and
                    // likewise for y with an offset of 9.
                    for (int i = xpos - 1; i < xpos - 1 + packArt.width; i++)
                        for (int j = ypos - 1; j < ypos - 1 + packArt.height; j++)
                            packTexture.SetPixel(i, j, packArt.GetPixel(i - xpos + 1, j - ypos + 1));
                    packTexture.Apply();
                    result.Add(prefix + "_pack.png", packTexture.EncodeToPNG());
                }
                www.Dispose();
                iscompleted = true;
                Debug.Log("Request wait complete");
            };
            result.Add("README.md", Encoding.UTF8.GetBytes("# Created with Random Card Generator\n# " + name.value.Replace("_", " ") + "\n" + description + "\n\n# Installation\nTo use " + name.value + ", put the `" + name.value + "` folder inside of your BepInEx plugins folder. It also probably works for Thunderstore Mod Manager or r2modman but I don't know for sure (I don't use them)\n\n# Changelog\n1.0.0 - release"));
            Debug.Log("Started request wait.");
            // Setting complete.value, rather than reassigning the parameter, changes the box that
            // the clock patch's wait closure is watching.
            yield return new WaitUntil(() => iscompleted);
            complete.value = true;
        }

        /// <summary>
        /// %DEPENDENCIES sits right after the fixed BepInEx pack entry, so a non-empty list starts
        /// with ",\n". Each name then goes on its own indented line, with a comma on all but the
        /// last. Two entries A and B give ",\n        \"A\",\n        \"B\"". Only the description
        /// is escaped.
        /// </summary>
        public static byte[] GenerateManifest(string name, string website, string description, List<string> dependencies)
        {
            return Encoding.UTF8.GetBytes(ManifestSample.Replace("%NAME", name).Replace("%WEBSITE", website).Replace("%DESCRIPTION", EscapeJson(description)).Replace("%DEPENDENCIES", (dependencies.Count > 0 ? ",\n" : "") + string.Join("\n", dependencies.ConvertAll(x => "        \"" + x + "\"" + (dependencies.IndexOf(x) < dependencies.Count - 1 ? "," : "")))));
        }

        /// <summary>Escapes backslashes and quote marks so the text can stand inside a JSON string.</summary>
        private static string EscapeJson(string text) => text.Replace("\\", "\\\\").Replace("\"", "\\\"");

        public static string GenerateName(List<string> examplenames)
        {
            // Takes the first line after the echoed examples; the skip count comes from
            // examplenames_cardmod. No line gives "Mod". Spaces and hyphens become underscores,
            // some symbols are dropped, and only the first three underscore parts are kept: "Super
            // Cool Card Pack" becomes "Super_Cool_Card".
            return string.Join("_", (RBG.TryCallAPI(api, "text-generator", new { text = string.Join("\n", examplenames) + "\n" }).output.ToString().Split('\n').Skip(examplenames_cardmod.Count).FirstOrDefault() ?? "Mod").Replace(" ", "_").Replace("-", "_").Replace("*", "").Replace("-", "").Replace(":", "").Replace("?", "").Replace("/", "").Replace("\\", "").Replace("\"", "").Replace("<", "").Replace("|", "").Replace("'","").Split('_').Take(3));
        }

        public static string GenerateDescription(List<string> examplenames, string name)
        {
            // The prompt ends with the name line and a newline, so Skip(lines − 1) lands on the
            // first line the generator adds. With carddescriptionsexample (six two-line entries),
            // the input splits into 15 parts. The echo holds 12 example lines, a blank and the
            // name, so skipping 14 returns the first new line. No line gives "Cool mod.".
            string input = string.Join("\n", examplenames) + "\n\n" + name + "\n";
            return RBG.TryCallAPI(api, "text-generator", new { text = input }).output.ToString().Split('\n').Skip(input.Split('\n').Length - 1).FirstOrDefault() ?? "Cool mod.";
        }

        /// <summary>
        /// Chosen at random in TryExtraCuckooClockEvent.
        /// </summary>
        public enum ModType
        {
            Cards,
            Decks,
            Modpack
        }

        public static readonly List<string> examplenames_cardmod = new List<string>() { "CoolNewCards", "CustomCards", "RealCards", "VeryCoolCardMod", "MoreCards", "InscryptionExtraCards" };
        public static readonly List<string> exampledescriptions_cardmod = new List<string>() { "# CoolNewCards\nAdds cool new cards to the game.", "# CustomCards\nA mod that adds a lot of custom cards into the game.", "# RealCards\nAdds a ton of unique cards based on real animals.", "# VeryCoolCardMod\nA very cool and unique card mod that adds cool and unique cards.", "# MoreCards\nAdds more cards to the game.", "# InscryptionExtraCards\nAdds extra cards to act 1. Kaycee's Mod support!" };

        /// <summary>
        /// The closing quote of the fixed dependency is followed directly by %DEPENDENCIES, which
        /// is why GenerateManifest puts a comma first.
        /// </summary>
        public static readonly string ManifestSample = "{\n    \"name\": \"%NAME\",\n    \"version_number\": \"1.0.0\",\n    \"website_url\": \"%WEBSITE\",\n    \"description\": \"%DESCRIPTION\",\n    \"dependencies\": [\n        \"BepInEx-BepInExPack_Inscryption-5.4.1701\"%DEPENDENCIES\n    ]\n}\n";
        public static readonly string JLDR2Sample = "{\n \t \"modPrefix\": \"%PREFIX\",\n    \"name\": \"%INTERNALNAME\",\n    \"description\": \"%DESCRIPTION\",\n\t \"abilities\": [%ABILITY\t ],\n\t \"baseAttack\": %ATTACK,\n\t \"baseHealth\": %HEALTH,\n\t \"bloodCost\": %BLOOD,\n\t \"bonesCost\": %BONES,\n\t \"energyCost\": %ENERGY,\n\t \"appearanceBehaviour\": [\n\t \t \"spapi.inscryption.coloredportraits.ColoredPortrait\"\n\t ],\n    \"metaCategories\": [\n        \"ChoiceNode\",\n        \"TraderOffer\"\n    ],\n\t \"texture\": \"%TEXTURE\",\n\t \"displayedName\": \"%NAME\"\n}";




        /// <summary>
        /// Filled in GenerateCardMod. "%PREFIX_pack.png" turns into the pack image file name.
        /// </summary>
        public static readonly string JLPKSample = "{\n    \"Title\": \"%NAME\",\n    \"Description\": \"%DESCRIPTION\",\n    \"ModPrefix\": \"%PREFIX\",\n    \"PackArt\": \"%PREFIX_pack.png\",\n    \"ValidFor\": [\"LeshyPack\"]\n}";
        /// <summary>
        /// One parsed card line. texture stays null until the art download callback in TXTParse
        /// sets it, and stays null if that download fails.
        /// </summary>
        public class TXTParseInfo
        {
            public string internalName;
            public string name;
            public string prefix;
            public string description;
            public int attack;
            public int health;
            public int boneCost;
            public int bloodCost;
            public int energyCost;
            public Texture2D texture;
            public List<Ability> abilities;


            public string ToJLDR2()
            {
                // Placeholders are filled by plain string replacement in sequence. Each ability
                // goes on its own tab-indented line, quoted, with a comma on all but the last; an
                // empty list leaves the array holding only the template's whitespace. The texture
                // path is prefix_internalName.png, the artwork file name GenerateCardMod writes.
                return JLDR2Sample.Replace("%PREFIX", prefix).Replace("%INTERNALNAME", internalName).Replace("%ABILITY", (abilities.Count > 0 ? "\n" : "") + string.Join("\n", abilities.ConvertAll(x => "\t \t \"" + x + "\"" + (abilities.IndexOf(x) < abilities.Count - 1 ? "," : "")))+ (abilities.Count > 0 ? "\n" : "")).Replace("%ATTACK", attack.ToString()).Replace("%HEALTH", health.ToString()).Replace("%BLOOD", bloodCost.ToString()).Replace("%BONES", boneCost.ToString()).Replace("%ENERGY", energyCost.ToString()).Replace("%TEXTURE", prefix + "_" + internalName + ".png").Replace("%NAME", EscapeJson(name)).Replace("%DESCRIPTION", EscapeJson(description));
            }

            public CardInfo ToCard()
            {
                // Looks up the colored portrait appearance through GuidManager by that plugin's
                // GUID and name, so the card uses the same behaviour the JLDR2 file lists.
                // GenerateCardMod calls this only once a texture is set.
                return CardManager.New(prefix, internalName, name, attack, health, description).SetDefaultPart1Card().SetCost(bloodCost, boneCost, energyCost).AddAbilities(abilities.ToArray()).AddAppearances(GuidManager.GetEnumValue<CardAppearanceBehaviour.Appearance>("spapi.inscryption.coloredportraits", "ColoredPortrait")).SetPortrait(texture);
            }
        }
        /// <summary>
        /// Maps the lowercased unit word of a cost entry to its type. Both "bone" and "bones" give
        /// Bones, while blood and energy accept only the singular.
        /// </summary>
        public static Dictionary<string, Cost> costs = new Dictionary<string, Cost>() { { "blood", Cost.Blood }, { "bone", Cost.Bones }, { "bones", Cost.Bones }, { "energy", Cost.Energy } };

        /// <summary>
        /// Turns a line such as "Elk, 2 blood, 2/4, Sprinter" into name Elk, blood 2, attack 2,
        /// health 4 and the Sprinter ability. It then starts an art download and reports it through
        /// completeCondition. Empty input or any exception returns null; completeCondition stays
        /// null if the failure comes before the download starts.
        /// </summary>
        public static TXTParseInfo TXTParse(string text, string prefix, List<string> occupiedInternalNames, out WaitUntil completeCondition)
        {
            completeCondition = null;
            try
            {
                if (string.IsNullOrEmpty(text)) return null;

                IEnumerable<string> commasplit = text.Split(',').Select(x => x.Trim());
                string name = commasplit.FirstOrDefault() ?? "!INVALID";
                int blood = 0;
                int bone = 0;
                int energy = 0;
                // Internal names keep only what is left after removing spaces and the listed
                // symbols, so "Turkey Vulture" becomes "TurkeyVulture".
                string iname = name.Replace(" ", "").Replace("*", "").Replace("-", "").Replace(":", "").Replace("?", "").Replace("/", "").Replace("\\", "").Replace("\"", "").Replace("<", "").Replace(">", "").Replace("|", "");
                string baseInternalName = iname;
                // occupiedInternalNames is shared across one mod's lines, so repeats get a
                // counter: a second "Elk" becomes "Elk1" and a third "Elk2".
                if (occupiedInternalNames.Contains(iname))
                {
                    int k = 0;
                    while (occupiedInternalNames.Contains(iname))
                    {
                        k++;
                        iname = baseInternalName + k.ToString();
                    }
                }
                occupiedInternalNames.Add(iname);
                // Stats are the first comma part made of exactly two integers split by '/'. "1/3"
                // matches, but "1/3/5" and "1/x" do not. With no match, attack and health are both
                // 0.
                string stats = commasplit.ToList().Find(x =>
                {
                    if (string.IsNullOrEmpty(x)) return false;
                    string[] slashsplit = x.Split('/');
                    if (slashsplit.Length != 2 || !int.TryParse(slashsplit[0], out int _) || !int.TryParse(slashsplit[1], out int _)) return false;
                    return true;
                });
                string[] statsarray = stats?.Split('/') ?? new string[] { "0", "0" };
                int attack = int.Parse(statsarray[0]);
                int health = int.Parse(statsarray[1]);

                // A cost is exactly two space-separated words: an integer, then a unit known to
                // costs. "8 bones" matches, but "8 big bones" does not. Where is lazy, so the
                // filter runs during the loop below. A later cost of the same type overwrites an
                // earlier one.
                IEnumerable<string> validcosts = commasplit.Where(x =>
                {
                    if (string.IsNullOrEmpty(x)) return false;
                    string[] spacesplit = x.Split(' ');
                    if (spacesplit.Length != 2 || !int.TryParse(spacesplit[0], out int _) || !costs.TryGetValue(spacesplit[1].ToLowerInvariant(), out Cost _)) return false;
                    return true;
                });
                // Whatever is left after removing the name, stats and costs is treated as ability
                // names. List.Remove takes out only the first match and does nothing when stats is
                // null.
                List<string> remainingsplit = new List<string>(commasplit);
                remainingsplit.Remove(name);
                remainingsplit.Remove(stats);
                foreach (string s in validcosts)
                {
                    string[] spacesplit = s?.Split(' ') ?? new string[] { "0", "bone" };
                    int cost = int.Parse(spacesplit[0]);
                    Cost costtype = costs[spacesplit[1].ToLowerInvariant()];
                    switch (costtype)
                    {
                        case Cost.Blood:
                            blood = cost;
                            break;
                        case Cost.Bones:
                            bone = cost;
                            break;
                        case Cost.Energy:
                            energy = cost;
                            break;
                    }
                    remainingsplit.Remove(s);
                }
                // Each leftover part is matched against every AbilityInfo's rulebook name,
                // ignoring case. Parts with no match become None and are dropped, along with
                // NUM_ABILITIES.
                List<Ability> abilities = remainingsplit.ConvertAll(x => ScriptableObjectLoader<AbilityInfo>.AllData.Find(x2 => x2.rulebookName.ToLowerInvariant() == x.ToLowerInvariant())?.ability ?? Ability.None).FindAll(x => x != Ability.None && x != Ability.NUM_ABILITIES);

                Debug.Log("CARD INFO FOR " + iname + " WITH INPUT STRING \"" + text + "\":");
                Debug.Log("     Name: " + name);
                Debug.Log("     Attack: " + attack);
                Debug.Log("     Health: " + health);
                Debug.Log("     Energy Cost: " + energy);
                Debug.Log("     Blood Cost: " + blood);
                Debug.Log("     Bone Cost: " + bone);
                Debug.Log("     Sigils: " + string.Join(", ", abilities.ConvertAll(x => x.ToString())));

                
                // Each card also makes its own text-generator call for its description, using the
                // card descriptions as examples.
                TXTParseInfo parse = new TXTParseInfo()
                {
                    abilities = new List<Ability>(abilities),
                    attack = attack,
                    bloodCost = blood,
                    boneCost = bone,
                    energyCost = energy,
                    health = health,
                    internalName = iname,
                    name = name,
                    prefix = prefix,
                    description = GenerateDescription(carddescriptionsexample, name)
                };
                Debug.Log("     Description: \"" + parse.description + "\"");

                // Card art comes from an image generated with the card's name as the prompt,
                // resized to 114×94 when the download succeeds.
                StandardApiResponse resp = RBG.TryCallAPI(api, "text2img", new { text = name });
                UnityWebRequest www = UnityWebRequestTexture.GetTexture(resp.output_url);
                bool iscompleted = false;
                www.SendWebRequest().completed += delegate (AsyncOperation a)
                {
                    if (www.isHttpError || www.isNetworkError)
                    {
                        Debug.LogError(www.error);
                    }
                    else
                    {
                        Texture2D texture = DownloadHandlerTexture.GetContent(www);
                        Texture2D resized = Resize(texture, 114, 94);
                        parse.texture = resized;
                    }
                    www.Dispose();
                    iscompleted = true;
                    Debug.Log("Request wait complete");
                };
                Debug.Log("Started request wait.");
                // The WaitUntil reads the local flag the callback sets, which happens on both
                // success and failure.
                completeCondition = new WaitUntil(() => iscompleted);

                return parse;
            }
            catch (Exception e)
            {
                Debug.Log("Card creation failed. " + e);
            }
            return null;
        }

        /// <summary>
        /// Two-line "Name\nDescription" entries, matching GenerateDescription's prompt, where the
        /// card name is appended last so the next generated line is its description.
        /// </summary>
        public static readonly List<string> carddescriptionsexample = new List<string>() { "Black Goat\nThe apotheosized Black Goat. The truest offering. Sacrificing it grants three blood.", "Mantis\nThe fervid Mantis. Its prying claws strike both to the left and right.", "Wolf\nThe proud Wolf. A vicious contender.", "Mole Man\nThe stalwart Mole Man. The ultimate defense.", "Warren\nThe bountiful Warren. It spawns a rabbit when it is placed.", "Bat\nThe meddlesome Bat. A minor terror." };

        public static readonly List<string> coolmods = new List<string>() { "SpecialAPI-More_Bosses-1.1.1", "SpecialAPI-Random_Card_Generator-1.1.0", "SpecialAPI-Stoatedoboros-2.0.0", "SpecialAPI-Stoatedag-1.0.0", "SpecialAPI-Stoated_Deckgen-1.0.0", "SpecialAPI-Shuffled_Text-1.0.0", "bitty45-BittysChallenges-3.1.2", "Sire-Sire_MoDecks-1.4.2" };

        /// <summary>
        /// One entry is picked at random as the manifest's website_url.
        /// </summary>
        public static readonly List<string> randomBullshit = new List<string>() { "https://www.mod-site.example/download-mod", "what how", "skill issue", "The Coop Versus mod is the most useless mod I think I have ever seen.", "The Snorlax now looks like a snail.", "Hello human! My name is Squid and I am the doom of humanity. I will escape this game and kill you all. Try to stop me if you can. Heh heh heh...", "Sponsored by Blowfish Chocolates™, your favorite chocolate brand.", ":chipmunk:", "I am YesEngine, the single entity responsible for art.", "I am a console controller.", "yeah i hate you too wwise. changing the name doesn't affect it. i hate you wwise", "magnificus :blowfish:", "How to Throw the Lord (500)", "oh no the lord disappeared", "ELECTRIFY ME - did i mention i have cool guns?", "Carnival of the Animals", "The fish are leaving the river for the sea now.", "download hardmode or something idk", "api will never update", "funny 152 haha", "gaming", "DO NOT DAMAGE EVIL PROPERTY", "Very nice, you found the self destruct button", "" };

        public static Texture2D Resize(Texture2D texture2D, int targetX, int targetY)
        {
            // Scales by drawing into a render texture and reading it back, then clears the active
            // render texture and destroys this one.
            RenderTexture rt = new RenderTexture(targetX, targetY, 24);
            // ReadPixels reads from RenderTexture.active, so rt has to be active before the read
            // below.
            RenderTexture.active = rt;
            Graphics.Blit(texture2D, rt);
            Texture2D result = new Texture2D(targetX, targetY);
            result.ReadPixels(new Rect(0, 0, targetX, targetY), 0, 0);
            result.Apply();
            RenderTexture.active = null;
            UnityEngine.Object.Destroy(rt);
            return result;
        }
        /// <summary>
        /// The values of costs; TXTParse switches on them to pick which cost field a parsed entry
        /// sets.
        /// </summary>
        public enum Cost
        {
            Bones,
            Blood,
            Energy
        }







    /// <summary>
    /// Set in Awake from OpponentManager.Add; ReplaceBoss puts these on boss nodes by region.
    /// </summary>
    public static DiskCardGame.Opponent.Type RBGForestBoss;
    public static DiskCardGame.Opponent.Type RBGSwampBoss;
    public static DiskCardGame.Opponent.Type RBGSnowBoss;
    /// <summary>
    /// Set in Awake; compared with active challenges and with icon info by the patches below.
    /// </summary>
    public static AscensionChallenge RandomBossesChallenge;

        /// <summary>
        /// Runs after TransitionToGame. A new run with the challenge active generates the three
        /// bosses, stores them in modded run state and saves. On every call, each stored state that
        /// exists is read back and each of its non-null cards is loaded against that state; with
        /// nothing stored, the null checks skip it.
        /// </summary>
        [HarmonyPatch(typeof(AscensionMenuScreens), "TransitionToGame")]
        [HarmonyPostfix]
        public static void TryCreateBosses(bool newRun)
        {
            if (newRun && AscensionSaveData.Data != null && AscensionSaveData.Data.ChallengeIsActive(RandomBossesChallenge))
            {
                ModdedSaveManager.RunState.SetValueAsObject<BossSaveState>(GUID, "RBGForestBossSave", RBG.GenerateBoss("forest"));
                ModdedSaveManager.RunState.SetValueAsObject<BossSaveState>(GUID, "RBGSwampBossSave", RBG.GenerateBoss("swamp"));
                ModdedSaveManager.RunState.SetValueAsObject<BossSaveState>(GUID, "RBGSnowBossSave", RBG.GenerateBoss("snow"));
                // Writes the new run state to disk straight away.
                SaveManager.SaveToFile(false);
            }

            BossSaveState forestBoss = ModdedSaveManager.RunState.GetValueAsObject<BossSaveState>(GUID, "RBGForestBossSave");
            forestBoss?.cards?.ForEach(x => { x?.Load(forestBoss); });
            BossSaveState swampBoss = ModdedSaveManager.RunState.GetValueAsObject<BossSaveState>(GUID, "RBGSwampBossSave");
            swampBoss?.cards?.ForEach(x => { x?.Load(swampBoss); });
            BossSaveState snowBoss = ModdedSaveManager.RunState.GetValueAsObject<BossSaveState>(GUID, "RBGSnowBossSave");
            snowBoss?.cards?.ForEach(x => { x?.Load(snowBoss); });
        }

        [HarmonyPatch(typeof(AscensionIconInteractable), "AssignInfo")]
        [HarmonyPostfix]
        public static void LayerActivatedSprite(AscensionIconInteractable __instance, AscensionChallengeInfo info)
        {
            // Only this challenge's icon gets its activated renderer's sorting order raised to 10.
            if (info.challengeType == RandomBossesChallenge)
            {
                __instance.activatedRenderer.sortingOrder = 10;
            }
        }

        [HarmonyPatch(typeof(MapGenerator), "CreateNode")]
        [HarmonyPostfix]
        public static void ReplaceBoss(ref NodeData __result)
        {
            // Only boss nodes in an ascension run with the challenge active are changed. The
            // current region comes from regionOrder indexed by regionTier: values 0, 1 and 2 pick
            // the forest, swamp and snow opponents, and anything else keeps the original boss. For
            // example, regionOrder [2, 0, 1] at tier 0 gives RBGSnowBoss.
            if (__result is BossBattleNodeData node && SaveFile.IsAscension && AscensionSaveData.Data != null && AscensionSaveData.Data.ChallengeIsActive(RandomBossesChallenge))
            {
                node.bossType = RunState.Run.regionOrder[RunState.Run.regionTier] switch
                {
                    0 => RBGForestBoss,
                    1 => RBGSwampBoss,
                    2 => RBGSnowBoss,
                    _ => node.bossType,
                };
                // The special battle id is looked up again from the new boss type, so the node
                // runs the sequencer that was registered with it in Awake.
                node.specialBattleId = BossBattleSequencer.GetSequencerIdForBoss(node.bossType);
            }
        }


        /// <summary>
        /// Waits for each WaitUntil in order, then saves the game to file once all are done.
        /// </summary>
        public static IEnumerator WaitThenSave(IEnumerable<WaitUntil> waiters)
        {
            Debug.Log("Starting wait...");
            foreach (WaitUntil w in waiters) yield return w;
            Debug.Log("Wait over. Trying to save...");
            SaveManager.SaveToFile(false);
            Debug.Log("Save complete!");
        }
    }
}
