using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WonderWord
{
    partial class Program
    {
        /// <summary>
        /// Reads each puzzle file named in args, joins them with AppendWords, solves the joined
        /// grid with WonderWord, then prints each found word's places and the section times.
        /// A puzzle file holds the grid's rows, one empty line, then the words, one per line.
        /// Returns 1, with the message on standard error, when the input is refused.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: WonderWord PUZZLE_FILE [PUZZLE_FILE ...]");
                return 1;
            }
            List<String> arrayadd = new List<String>();
            List<String> wordadd = new List<String>();
            Dictionary<string, bool> Uwords = new Dictionary<string, bool>();
            byte[,] used;
            Dictionary<string, List<Keyword>> KeyVals;
            Dictionary<string, List<int>> KeyLoks;
            TimeSpan[] SectionTimes;
            try
            {
                foreach (String path in args)
                {
                    String[] lines = File.ReadAllLines(path);
                    // The rows run up to the first empty line; the words follow it.
                    int blank = Array.IndexOf(lines, "");
                    if (blank < 0) blank = lines.Length;
                    AppendWords(lines.Take(blank).ToArray(), lines.Skip(blank + 1).ToArray(), arrayadd, wordadd, Uwords);
                }
                WonderWord(arrayadd.ToArray(), wordadd.ToArray(), out used, out KeyVals, out KeyLoks, out SectionTimes);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            // One line per word: each occurrence as start column,row then column step,row step.
            foreach (KeyValuePair<string, List<int>> loks in KeyLoks)
            {
                List<String> places = new List<String>();
                for (int i = 0; i < loks.Value.Count; i += 4)
                    places.Add(String.Format("{0},{1} {2},{3}", loks.Value[i], loks.Value[i + 1], loks.Value[i + 2], loks.Value[i + 3]));
                Console.WriteLine("{0}: {1}", loks.Key, String.Join("; ", places));
            }
            Console.WriteLine("times: {0} {1} {2}", SectionTimes[0], SectionTimes[1], SectionTimes[2]);
            return 0;
        }

        /// <summary>
        /// Called when key has just gained its second keyword. Carries the key chain of each
        /// keyword in KeyVals[key] on by one letter, forward where key is the word's own prefix
        /// and reversed where it is the reverse's prefix, so that the search can tell them apart.
        /// A longer key that gains its second keyword this way is carried on in turn.
        /// </summary>
        static void AddKeys(String key, Dictionary<string, List<Keyword>> KeyVals)
        {
            int j = key.Length;
            List<String> longer = new List<String>();
            foreach (Keyword kW in KeyVals[key])
            {
                // Where key already is the whole word, its chain ends here.
                if (kW.Length == j) continue;
                longer.Clear();
                if (kW.KeyVal(j) == key) longer.Add(kW.KeyVal(j + 1));
                // A reverse key equal to the forward one is added once only.
                if (kW.RevKeyVal(j) == key && !longer.Contains(kW.RevKeyVal(j + 1))) longer.Add(kW.RevKeyVal(j + 1));
                foreach (String next in longer)
                {
                    if (!KeyVals.ContainsKey(next)) KeyVals[next] = new List<Keyword>();
                    KeyVals[next].Add(kW);
                    // A key with one keyword ends that chain; a second keyword carries it on.
                    if (KeyVals[next].Count == 2) AddKeys(next, KeyVals);
                }
            }
        }
    }
}
