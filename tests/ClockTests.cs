/*
 * Checks the card-mod writer behind the cuckoo clock puzzle. Hands at 2, 5, 1 make TrySolvePuzzles
 * write a mod folder under the plug-in path, with a pack file, manifest, card files, artwork,
 * icon, pack image and readme, and register its cards in the game; the order 2, 1, 5 writes
 * nothing. The other tests cover the pieces it uses: TXTParse for one card line, GenerateManifest
 * for the dependency list and GenerateName for the mod name. Png fails the test when a file isn't
 * a readable image.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using DiskCardGame;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace DrataBex.Tests
{
    public class ClockTests
    {
        private static Texture2D Png(string file)
        {
            Texture2D texture = new(1, 1);
            Assert.True(texture.LoadImage(File.ReadAllBytes(file)));
            return texture;
        }

        [Fact]
        public void ClockAtTwoFiveOneBuildsACardModAndRegistersItsCards()
        {
            Assert.NotNull(Game.Plugin);
            // The folder is removed first so the next check can tell that the wrong hand order
            // created nothing.
            if (Directory.Exists(Paths.PluginPath)) Directory.Delete(Paths.PluginPath, true);
            new CuckooClock { handPositions = new[] { 2, 1, 5 } }.TrySolvePuzzles();
            Assert.False(Directory.Exists(Paths.PluginPath));

            new CuckooClock { handPositions = new[] { 2, 5, 1 } }.TrySolvePuzzles();
            string folder = Directory.GetDirectories(Paths.PluginPath).Single();
            string prefix = JObject.Parse(File.ReadAllText(Directory.GetFiles(folder, "*.jlpk").Single()))["ModPrefix"].ToString();
            // The mod prefix is the folder name in lower case without underscores: a folder
            // Big_Cool_Mod gives bigcoolmod.
            Assert.Equal(prefix, Path.GetFileName(folder).ToLowerInvariant().Replace("_", ""));
            // Three dependencies: the fixed one plus two more.
            Assert.Equal(3, JObject.Parse(File.ReadAllText(Path.Combine(folder, "manifest.json")))["dependencies"].Count());
            string[] cards = Directory.GetFiles(Path.Combine(folder, "Cards"), "*.jldr2");
            Assert.NotEmpty(cards);
            foreach (string file in cards)
            {
                JObject json = JObject.Parse(File.ReadAllText(file));
                Assert.Equal(prefix, json["modPrefix"].ToString());
                Texture2D art = Png(Path.Combine(folder, "Artwork", json["texture"].ToString()));
                Assert.Equal((114, 94), (art.width, art.height));
                // Each card is registered in the game as the prefix, an underscore and its name.
                CardInfo card = CardLoader.GetCardByName(prefix + "_" + json["name"]);
                Assert.Equal((int)json["baseAttack"], card.Attack);
                Assert.Equal(json["abilities"].Select(a => a.ToString()), card.Abilities.Select(a => a.ToString()));
                Assert.Equal(114, card.portraitTex.width);
            }
            Assert.Equal(256, Png(Path.Combine(folder, "icon.png")).width);
            Texture2D pack = Png(Path.Combine(folder, prefix + "_pack.png"));
            Texture2D template = InscryptionAPI.Helpers.TextureHelper.GetImageAsTexture("default.png", typeof(Plugin).Assembly);
            Assert.Equal((template.width, template.height), (pack.width, pack.height));
            Assert.NotEqual(template.GetPixel(1, 9), pack.GetPixel(1, 9));
            // The pack image keeps the template's size; pixel (1, 9) is changed while (0, 8) is
            // kept, so only part of the template is painted over.
            Assert.Equal(template.GetPixel(0, 8), pack.GetPixel(0, 8));
            Assert.True(File.Exists(Path.Combine(folder, "README.md")));

            // Without art the cards are left out, and the rest of the mod is still written.
            Directory.Delete(Paths.PluginPath, true);
            Game.Offline(() => new CuckooClock { handPositions = new[] { 2, 5, 1 } }.TrySolvePuzzles());
            folder = Directory.GetDirectories(Paths.PluginPath).Single();
            // Offline the folder holds only the pack file, README.md and manifest.json. The
            // ordinal sort puts README.md first because upper-case letters sort before lower-case
            // ones.
            Assert.Equal(new[] { "README.md", "manifest.json" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).Where(f => !f.EndsWith(".jlpk")).Order(System.StringComparer.Ordinal));
        }

        [Fact]
        public void TXTParseReadsNameStatsCostsAndSigilsAndNumbersARepeatedName()
        {
            List<string> occupied = new();
            // Fields are split by commas: name, "2 blood", "3 bones", then attack/health as "1/4".
            // Sigils match by displayed text, so Sprinter gives Strafe and airborne gives Flying,
            // and unknown text such as No Such Sigil is dropped. The name loses its spaces for the
            // internal name.
            Plugin.TXTParseInfo info = Plugin.TXTParse("Elk Fawn, 2 blood, 3 bones, 1/4, Sprinter, airborne, No Such Sigil", "pre", occupied, out WaitUntil wait);
            Assert.Equal(("Elk Fawn", "ElkFawn", "pre"), (info.name, info.internalName, info.prefix));
            Assert.Equal((1, 4, 2, 3, 0), (info.attack, info.health, info.bloodCost, info.boneCost, info.energyCost));
            Assert.Equal(new[] { Ability.Strafe, Ability.Flying }, info.abilities);
            Assert.Equal(114, info.texture.width);
            Assert.NotNull(wait);

            // occupied remembers internal names already taken, so a second Elk Fawn becomes
            // ElkFawn1. Attack and health with no "a/h" field stay 0, and "7 gold" is ignored.
            Plugin.TXTParseInfo again = Plugin.TXTParse("Elk Fawn, 1 energy, 7 gold", "pre", occupied, out _);
            Assert.Equal(("ElkFawn1", 0, 0, 1), (again.internalName, again.attack, again.health, again.energyCost));
            Assert.Empty(again.abilities);

            // Empty text gives no card and no wait.
            Assert.Null(Plugin.TXTParse("", "pre", occupied, out WaitUntil none));
            Assert.Null(none);
        }

        [Fact]
        public void GenerateManifestListsTheDependenciesAfterTheFixedOne()
        {
            JObject none = JObject.Parse(System.Text.Encoding.UTF8.GetString(Plugin.GenerateManifest("N", "w", "d", new List<string>())));
            Assert.Single(none["dependencies"]);
            JObject two = JObject.Parse(System.Text.Encoding.UTF8.GetString(Plugin.GenerateManifest("N", "w", "d", new List<string> { "a-1", "b-2" })));
            // The BepInEx pack dependency always comes first, followed by the given ones in order.
            Assert.Equal(new[] { "BepInEx-BepInExPack_Inscryption-5.4.1701", "a-1", "b-2" }, two["dependencies"].Select(d => d.ToString()));
        }

        [Fact]
        public void GenerateNameKeepsTheFirstThreeWordsOfTheGeneratedLineWithoutForbiddenCharacters()
        {
            // Six equal lines leave the Markov chain one way to go, so the generated line repeats them.
            string name = Plugin.GenerateName(Enumerable.Repeat("Big-Cool Mod?: \"Deluxe\" Extra", 6).ToList());
            // The hyphen ends a word as a space does, "?" and ":" are dropped, and the first three
            // words are joined with underscores.
            Assert.Equal("Big_Cool_Mod", name);
        }
    }
}
