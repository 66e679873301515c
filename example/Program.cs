// The start: plays the part of the game and its loader. It creates the plug-in as the loader does, then calls the
// game methods that a player's actions would call, and prints what comes of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using DiskCardGame;
using DrataBex;
using InscryptionAPI.Ascension;
using InscryptionAPI.Encounters;
using InscryptionAPI.Saves;
using Newtonsoft.Json.Linq;
using UnityEngine;

// The game folder is the only required argument; without it the usage line is printed and the exit
// code is 1, as for any unknown command or region below.
if (args.Length < 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <game folder> [clock [h1 h2 h3] | newrun | continue | battle [forest|swamp|snow]]");
    return 1;
}
// Paths.PluginPath is derived from GameRootPath as BepInEx/plugins under it, so the root has to be
// set before the plug-in is created. The folder is created so that writes under it have somewhere
// to go.
Paths.GameRootPath = Path.GetFullPath(args[0]);
Directory.CreateDirectory(Paths.GameRootPath);
// Adding the plug-in as a component stands in for the loader starting it. The two listings that
// follow read what it registered with OpponentManager and ChallengeManager.
new GameObject("Plugin").AddComponent<Plugin>();
Console.WriteLine("== Registered ==");
foreach (FullOpponent opponent in OpponentManager.AllOpponents)
    Console.WriteLine($"opponent {opponent.Id} ({(int)opponent.Id}): {opponent.OpponentType.Name}, sequencer {opponent.SpecialSequencerId}, {opponent.NodeAnimation.Count} node frames");
foreach (FullChallenge challenge in ChallengeManager.AllChallenges)
    Console.WriteLine($"challenge {challenge.Challenge.challengeType} ({(int)challenge.Challenge.challengeType}): \"{challenge.Challenge.title}\", {challenge.Challenge.description} {challenge.Challenge.pointValue} points, unlock level {challenge.UnlockLevel}");

string[] regions = { "forest", "swamp", "snow" };
// With no second argument the command is the empty string, so the program stops with exit code 0
// after printing what was registered.
switch (args.Length > 1 ? args[1] : "")
{
    case "":
        return 0;
    case "clock":
        // All three hand positions are used only when at least five arguments are given, and
        // int.Parse throws on a non-number. With fewer, 2, 5, 1 is used: for example "folder clock
        // 3 4" has four arguments and falls back to the defaults.
        Clock(args.Length >= 5 ? args.Skip(2).Take(3).Select(int.Parse).ToArray() : new[] { 2, 5, 1 });
        return 0;
    case "newrun":
        NewRun();
        return 0;
    case "continue":
        Console.WriteLine("== Continue the run ==");
        // The argument false continues the saved run, where NewRun passes true to start a new one.
        // PrintBossCards then looks up the cards of the bosses that run saved.
        AscensionMenuScreens.Instance.TransitionToGame(false);
        PrintBossCards();
        return 0;
    case "battle":
        // The region name is turned into its index in regions. A missing third argument means
        // forest (0), and a name not in the list gives -1, which ends with exit code 1.
        int region = Array.IndexOf(regions, args.Length > 2 ? args[2] : "forest");
        if (region < 0)
        {
            Console.WriteLine("unknown region: " + args[2]);
            return 1;
        }
        Battle(region);
        return 0;
    default:
        Console.WriteLine("unknown command: " + args[1]);
        return 1;
}

void Clock(int[] hands)
{
    Console.WriteLine($"== Cuckoo clock, hands at {string.Join(", ", hands)} ==");
    // Every file's last write time under the plug-in folder is taken before and after the puzzle
    // attempt. A file counts as written when it is new or its time changed, and the list is sorted
    // by path.
    Dictionary<string, DateTime> before = WriteTimes();
    new CuckooClock { handPositions = hands }.TrySolvePuzzles();
    string[] written = WriteTimes().Where(f => !before.TryGetValue(f.Key, out DateTime time) || time != f.Value).Select(f => f.Key).OrderBy(f => f).ToArray();
    if (written.Length == 0) Console.WriteLine("No mod was built.");
    // Files are grouped by their first folder below the plug-in folder. For example,
    // plugins/ModA/Cards/x.json and plugins/ModA/y.png both fall under plugins/ModA.
    foreach (IGrouping<string, string> folder in written.GroupBy(f => Path.Combine(Paths.PluginPath, Path.GetRelativePath(Paths.PluginPath, f).Split(Path.DirectorySeparatorChar)[0])))
    {
        Console.WriteLine("Mod folder: " + folder.Key);
        foreach (string file in folder)
            Console.WriteLine($"  {Path.GetRelativePath(folder.Key, file)} ({new FileInfo(file).Length} bytes)");
        // Only files directly inside the group's Cards folder are read as card JSON. Each card is
        // looked up under modPrefix + "_" + name; a prefix "abc" and name "Fox" give "abc_Fox".
        foreach (string file in folder.Where(f => Path.GetDirectoryName(f) == Path.Combine(folder.Key, "Cards")))
        {
            JObject json = JObject.Parse(File.ReadAllText(file));
            CardInfo card = CardLoader.GetCardByName(json["modPrefix"] + "_" + json["name"]);
            Console.WriteLine($"  registered: {card}, \"{card.displayedName}\", portrait {card.portraitTex.width}x{card.portraitTex.height}");
        }
    }
}

// A missing plug-in folder gives an empty snapshot, so the first snapshot works before any mod
// folder exists.
Dictionary<string, DateTime> WriteTimes() => Directory.Exists(Paths.PluginPath)
    ? Directory.GetFiles(Paths.PluginPath, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.GetLastWriteTimeUtc)
    : new();

void NewRun()
{
    Console.WriteLine("== New run with Chaotic Bosses ==");
    // The Chaotic Bosses challenge is activated and the save marked as Ascension before the new
    // run is started. The bosses printed below are read back from the run's modded save.
    AscensionSaveData.Data.activeChallenges.Add(Plugin.RandomBossesChallenge);
    SaveFile.IsAscension = true;
    AscensionMenuScreens.Instance.TransitionToGame(true);
    foreach (string region in regions)
    {
        BossSaveState boss = SavedBoss(region);
        Console.WriteLine($"-- {region}: {boss.name}, ability {boss.ability}, tribe {boss.dominantTribe}, music {boss.musicId} at {boss.musicVolume}, scenery {boss.sceneryId}");
        Console.WriteLine($"  introduction: {boss.introduction}\n  phase two: {boss.phase2Dialogue}\n  effect: {boss.effectDialogue}\n  effect failed: {boss.effectFailDialogue}\n  player defeated: {boss.defeatPlayerDialogue}");
        foreach (CardSaveState card in boss.cards)
            Console.WriteLine($"  card {card.name} ({card.internalName}): {card.bloodCost} blood, {card.attack}/{card.health}, sigils [{string.Join(", ", card.abilities)}], power {card.Power}");
        Console.WriteLine("  phase one turns: " + Turns(boss.turns));
        Console.WriteLine("  phase two turns: " + Turns(boss.turnsP2));
    }
    Console.WriteLine("Files written:");
    // Only PNGs outside the plug-in folder are listed, which leaves out mod files built there.
    foreach (string file in Directory.GetFiles(Paths.GameRootPath, "*.png", SearchOption.AllDirectories).Where(f => !f.StartsWith(Paths.PluginPath)).OrderBy(f => f))
        Console.WriteLine($"  {Path.GetRelativePath(Paths.GameRootPath, file)} ({new FileInfo(file).Length} bytes)");
    // The boss node is created once for each region tier 0 to 2 with the same arguments, so only
    // regionTier differs between the three results.
    for (int tier = 0; tier < 3; tier++)
    {
        RunState.Run.regionTier = tier;
        BossBattleNodeData node = (BossBattleNodeData)MapGenerator.CreateNode(4, 5);
        Console.WriteLine($"Boss node of region tier {tier}: {node.bossType} ({(int)node.bossType}), sequencer {node.specialBattleId}, difficulty {node.difficulty}");
    }
    // The first registered challenge's icon is compared with one built for a game challenge,
    // ExpensivePelts, to show the activated renderer's sortingOrder for each.
    AscensionChallengeInfo ours = ChallengeManager.AllChallenges[0].Challenge;
    foreach (AscensionChallengeInfo info in new[] { ours, new AscensionChallengeInfo { challengeType = AscensionChallenge.ExpensivePelts, title = "Expensive Pelts" } })
    {
        AscensionIconInteractable icon = new();
        icon.AssignInfo(info);
        Console.WriteLine($"Challenge icon \"{info.title}\": activated sortingOrder {icon.activatedRenderer.sortingOrder}");
    }
}

void Battle(int region)
{
    Console.WriteLine($"== Boss battle in the {regions[region]} ==");
    AscensionSaveData.Data.activeChallenges.Add(Plugin.RandomBossesChallenge);
    SaveFile.IsAscension = true;
    AscensionMenuScreens.Instance.TransitionToGame(false);
    // The region tier is the region's position in the run's regionOrder. For example, with
    // regionOrder [2, 0, 1], snow (2) gives tier 0. A region absent from the order gives -1.
    RunState.Run.regionTier = Array.IndexOf(RunState.Run.regionOrder, region);
    CardBattleNodeData node = (CardBattleNodeData)MapGenerator.CreateNode(4, 5);
    Console.WriteLine($"Node: {(node as BossBattleNodeData)?.bossType}, sequencer {node.specialBattleId}, difficulty {node.difficulty}");
    // PlayerSlotsCopy is a new list but holds the board's own slots. The three cards go into slots
    // 0, 1 and 3, which leaves slot 2 empty.
    List<CardSlot> slots = BoardManager.Instance.PlayerSlotsCopy;
    Run(BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("Stoat"), slots[0]));
    Run(BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("Wolf"), slots[1]));
    Run(BoardManager.Instance.CreateCardInSlot(CardLoader.GetCardByName("Bullfrog"), slots[3]));
    // StartGame builds the encounter through the node's sequencer, creates the opponent, runs its
    // intro and queues its first turn. The cast on the next line expects that opponent to be the
    // plug-in's boss.
    Run(TurnManager.Instance.StartGame(node));
    RBGBossOpponent opponent = (RBGBossOpponent)TurnManager.Instance.Opponent;
    Texture2D mask = LeshyAnimationController.Instance.CurrentMask.GetComponentInChildren<SpriteRenderer>().sprite.texture;
    Console.WriteLine($"Mask: {mask.width}x{mask.height}; effect picked: {opponent.effect.GetType().Name}");
    PrintTable(opponent);
    // The difficulty used is the node's difficulty plus the run's difficulty modifier.
    Console.WriteLine("Turn power: " + string.Join(", ", Plugin.GetTurnPower(opponent.Blueprint, node.difficulty + RunState.Run.DifficultyModifier)));
    Console.WriteLine("-- The boss loses its first life --");
    // Starting the next phase plays the boss losing its first life, and the table is printed again
    // to show what changed.
    Run(opponent.StartNewPhaseSequence());
    PrintTable(opponent);
    Console.WriteLine("Player defeated: " + opponent.DefeatedPlayerDialogue);
}

void Run(IEnumerator routine) => CustomCoroutine.Instance.StartCoroutine(routine);

// The save key is built from the region name with its first letter capitalised: "forest" gives
// "RBGForestBossSave", stored under the plug-in's GUID.
BossSaveState SavedBoss(string region) =>
    ModdedSaveManager.RunState.GetValueAsObject<BossSaveState>(Plugin.GUID, $"RBG{char.ToUpper(region[0])}{region.Substring(1)}BossSave");

// Turns are separated by " | " and the cards within a turn by ", ", each with its difficulty
// range, as in "Wolf [0-20]".
string Turns(List<List<BlueprintSaveState>> turns) =>
    string.Join(" | ", turns.Select(t => string.Join(", ", t.Select(b => $"{b.cardName} [{b.minDifficulty}-{b.maxDifficulty}]"))));

void PrintBossCards()
{
    foreach (string region in regions)
    {
        BossSaveState boss = SavedBoss(region);
        // A region without a saved boss, for example when continuing without a prior newrun, is
        // reported and skipped.
        if (boss == null) { Console.WriteLine($"{region}: no boss saved"); continue; }
        Console.WriteLine($"{region}: {boss.name}");
        foreach (CardSaveState saved in boss.cards)
        {
            // Each boss card is looked up under "rmg_", then the boss's texture suffix, random
            // GUID and the card's internal name, joined by underscores.
            CardInfo card = CardLoader.GetCardByName($"rmg_{boss.textureSuffix}_{boss.randomGuid}_{saved.internalName}");
            // A card may have no portrait texture; it is then shown as "none" instead of reading
            // its size.
            Console.WriteLine($"  {card}, portrait {(card.portraitTex == null ? "none" : $"{card.portraitTex.width}x{card.portraitTex.height}")}");
        }
    }
}

void PrintTable(Opponent opponent)
{
    // Each slot shows its card's details, or "-" when it is empty.
    Console.WriteLine("Board, opponent: " + string.Join(" | ", BoardManager.Instance.OpponentSlotsCopy.Select(s => s.Card != null ? s.Card.Info.ToString() : "-")));
    Console.WriteLine("Board, player:   " + string.Join(" | ", BoardManager.Instance.PlayerSlotsCopy.Select(s => s.Card != null ? s.Card.Info.ToString() : "-")));
    // Queued cards are not in slots; each shows the slot it is queued for.
    Console.WriteLine("Queue: " + string.Join(" | ", opponent.Queue.Select(c => $"{c.Info} at {c.Slot}")));
    Console.WriteLine("Hand: " + string.Join(" | ", PlayerHand.Instance.CardsInHand.Select(c => c.Info.ToString())));
    Console.WriteLine("Turn plan: " + string.Join(" / ", opponent.TurnPlan.Select(t => string.Join(", ", t.Select(c => c.name)))));
}
