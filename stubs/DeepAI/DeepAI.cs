// Stand-in for the DeepAI web service and its client, in-process (there is no network here). "text-generator"
// returns the prompt unchanged followed by a few lines that a word-level Markov chain, built from the prompt's own
// words, generates from the prompt's last word; "text2img" draws a PNG from the text and returns its file:// address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using StbImageWriteSharp;

namespace DeepAI
{
    public class StandardApiResponse
    {
        public int job_id;
        public object output;
        public string output_url;
    }

    public class DeepAI_API
    {
        private static readonly Random random = new();
        private static int jobs;

        public DeepAI_API(string apiKey) { }

        /// <summary>Reads the text input; an unknown model is refused.</summary>
        public StandardApiResponse callStandardApi(string model, object inputs)
        {
            string text = inputs?.GetType().GetProperty("text")?.GetValue(inputs) as string ?? "";
            return model switch
            {
                "text-generator" => new StandardApiResponse { job_id = ++jobs, output = text + Continue(text) },
                "text2img" => new StandardApiResponse { job_id = ++jobs, output_url = Draw(text) },
                _ => throw new ArgumentException("Unknown model: " + model),
            };
        }

        /// <summary>
        /// A line break counts as a word. The chain stops after four line breaks, or at a word that nothing
        /// follows in the prompt.
        /// </summary>
        private static string Continue(string prompt)
        {
            List<string> words = Regex.Matches(prompt, "\n|[^ \n]+").Select(m => m.Value).ToList();
            Dictionary<string, List<string>> next = new();
            for (int i = 0; i + 1 < words.Count; i++)
            {
                if (!next.TryGetValue(words[i], out List<string> followers)) next[words[i]] = followers = new();
                followers.Add(words[i + 1]);
            }
            StringBuilder output = new();
            bool needsSpace = prompt.Length > 0 && !prompt.EndsWith('\n') && !prompt.EndsWith(' ');
            string word = words.LastOrDefault();
            for (int lines = 0, count = 0; lines < 4 && count < 200 && word != null && next.TryGetValue(word, out List<string> options); count++)
            {
                word = options[random.Next(options.Count)];
                if (word == "\n") lines++;
                else if (needsSpace) output.Append(' ');
                output.Append(word);
                needsSpace = word != "\n";
            }
            return output.ToString();
        }

        /// <summary>Blends two colours taken from the text's hash from top to bottom, with stripes from its length.</summary>
        private static string Draw(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text) hash = (hash ^ c) * 16777619;
            const int size = 64;
            byte[] data = new byte[size * size * 4];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    bool stripe = (x + y) / 8 % (text.Length % 3 + 2) == 0;
                    for (int k = 0; k < 3; k++)
                    {
                        int from = (int)(hash >> (k * 8) & 255), to = (int)(hash >> (k * 5 + 3) & 255);
                        int value = from + (to - from) * y / size;
                        data[(y * size + x) * 4 + k] = (byte)(stripe ? 255 - value : value);
                    }
                    data[(y * size + x) * 4 + 3] = 255;
                }
            string folder = Path.Combine(Path.GetTempPath(), "deepai");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, hash.ToString("x8") + ".png");
            using (FileStream file = File.Create(path))
                new ImageWriter().WritePng(data, size, size, ColorComponents.RedGreenBlueAlpha, file);
            return new Uri(path).AbsoluteUri;
        }
    }
}
