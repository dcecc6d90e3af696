/*
 * Finds where each word of a list appears in a rectangular letter grid, reading in four directions
 * and matching every word both forwards and backwards. WonderWord and WonderWordWorks follow the
 * same steps. First they file each word in an index (KeyVals) under the keys that KeyVal and
 * RevKeyVal give for j = 1, 2 and so on, stopping a direction once a key holds the word alone or
 * first becomes shared. Then they scan every cell, growing a string cell by cell until the index
 * leaves one candidate, and check that word in full. Hits go into KeyLoks as groups of four ints,
 * and SectionTimes gets the ticks spent on setup, indexing and search. AppendWords and
 * AppendWordsOldVersion add a further grid's rows and its new words to lists the caller holds,
 * using a shared Uwords dictionary to drop repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Media;

namespace WonderWord
{
    partial class Program
    {
        #region WonderWord
        /// <summary>
        /// Searches the rows of array for every word in words; rows are read as strings, so
        /// array[m][l] is the letter at column l, row m. KeyVals receives the word index and
        /// KeyLoks each found word's locations, keyed by OrigWord, or by the letter itself for
        /// one-letter words. An empty array throws IndexOutOfRangeException at array[0], and a null
        /// words throws when it is enumerated.
        /// </summary>
        static void WonderWord(String[] array, String[] words,
                out byte[,] used, out Dictionary<string, List<Keyword>> KeyVals, out Dictionary<string,List<int>> KeyLoks,
                out TimeSpan[] SectionTimes)
        {
            // Slot 0 holds setup time, slot 1 index-building time and slot 2 search time, each
            // taken as the ticks between two HighResolutionDateTime.UtcNow readings.
            SectionTimes = new TimeSpan[3];
            long nowTime = HighResolutionDateTime.UtcNow.Ticks;
            KeyVals = new Dictionary<string, List<Keyword>>();
            KeyLoks = new Dictionary<string, List<int>>();
            // Holds the uppercased and the reversed spelling of every accepted word, so a later
            // word equal to either is skipped. The search asks it whether the letters read so far
            // spell a whole word in either direction; only its keys are read in this method.
            Dictionary<string, bool> Uwords = new Dictionary<string, bool>();
            // l is the column and m the row in every loop below, and i, j and k are reused as
            // letter index, key length and direction index.
            int i, j, k, l, m, minKey = int.MaxValue, arrayHeight = array.GetLength(0), arrayWidth = array[0].Length;
            // Each row is {column step, row step}: up-right, right, down-right and down. Every
            // word is also indexed and compared by its reversed spelling, so a word running in one
            // of the four opposite directions is found as its reverse running this way, and its
            // stored location is flipped.
            int[,] vectors = new int[,] { { 1, -1 }, { 1, 0 }, { 1, 1 }, { 0, 1 } };
            used = new byte[arrayWidth, arrayHeight];
            String[] uArray = new String[arrayHeight];
            //Hope that, at this level, these are painless.
            for (m = 0; m < arrayHeight; m++)
            {
                // Uppercasing the rows once lets every later test be a plain char compare between
                // these rows and the Upperword and ReverseWord spellings.
                uArray[m] = array[m].ToUpper();
                // A ragged grid is rejected because the bounds checks below assume every row has
                // arrayWidth letters; rows of 5, 5 and 4 letters fail on the third with First: 5
                // This: 4.
                if (uArray[m].Length != arrayWidth) throw new Exception(String.Format("Passed array MUST have the same width. First: {0} This: {1}", arrayWidth, uArray[m].Length));
            }
            #region Initial Setup
            SectionTimes[0] = TimeSpan.FromTicks(HighResolutionDateTime.UtcNow.Ticks - nowTime);
            // nowTime is reset after each reading so that each slot measures only its own phase.
            nowTime = HighResolutionDateTime.UtcNow.Ticks;
            #endregion
            #region Evaluate Data
            int All;
            bool HasForward, HasReverse;
            String key, rkey;
            List<Keyword> lK, lK2;
            int KeyC;
            Keyword kW;
            // Builds KeyVals. For each new word, j runs from 1 to the word's length, adding the
            // word under KeyVal(j) and under RevKeyVal(j). Each direction stops at the first key
            // whose list the word joins as its first or second member, and a key already held by
            // two or more words sends it on to the next j. For example, the first word under a key
            // stops with count 1, the second stops with count 2 and calls AddKeys, and a third
            // goes on to j = 2.
            foreach (String w in words)
            {
                if (w.Length > 0)
                {
                    // minKey ends as the shortest non-empty word length. It stays int.MaxValue
                    // when there are none, but then KeyVals stays empty and the search never uses
                    // it.
                    if (w.Length < minKey) minKey = w.Length;
                    kW = new Keyword(w);
                    // Uwords holds both spellings of every earlier word, so this skips an exact
                    // repeat and also a word that spells an earlier word backwards.
                    if (!Uwords.ContainsKey(kW.Upperword))// ignore repeats
                    {
                        // The reversed spelling is written first so that, for a palindrome whose
                        // two spellings are the same key, the true written next is the value kept.
                        Uwords[kW.ReverseWord] = false;
                        Uwords[kW.Upperword] = true;
                        // All is one past the last key length, so j takes every value from 1 to
                        // kW.Length unless both directions stop earlier.
                        All = kW.Length + 1;
                        HasForward = true;
                        HasReverse = true;
                        for (j = 1; j < All && (HasReverse || HasForward); j++)
                        {
                            key = kW.KeyVal(j);
                            rkey = kW.RevKeyVal(j);
                            if (HasForward)
                            {
                                // A missing key makes the indexer throw; the catch creates the
                                // list and stores it under that key, so the Add below always lands
                                // in a list held by KeyVals.
                                try
                                {
                                    lK = KeyVals[key];
                                }
                                catch
                                {
                                    lK = new List<Keyword>();
                                    KeyVals[key] = lK;
                                }
                                lK.Add(kW);
                                KeyC = lK.Count;
                                // Count 1 means this key now points to this word alone, which is
                                // enough for the search to single it out, so the forward keys stop
                                // here.
                                if (KeyC == 1) HasForward = false;
                                else if (KeyC == 2)
                                {
                                    // Count 2 means exactly one earlier word held this key until
                                    // now; the forward keys still stop, and AddKeys is given the
                                    // key and the index as they stand at this moment.
                                    HasForward = false;
                                    AddKeys(key, KeyVals);
                                }
                                // When both spellings give the same key at this j, the reverse
                                // side takes the forward outcome and is skipped below, since
                                // adding the word to the same list twice would make its count
                                // wrong.
                                if (rkey == key)
                                    HasReverse = HasForward;
                            }
                            // The reverse keys follow the same count rules on their own list, so
                            // one direction can stop while the other goes on to longer keys.
                            if (rkey != key && HasReverse)
                            {
                                try
                                {
                                    lK2 = KeyVals[rkey];
                                }
                                catch
                                {
                                    lK2 = new List<Keyword>();
                                    KeyVals[rkey] = lK2;
                                }
                                lK2.Add(kW);
                                KeyC = lK2.Count;
                                if (KeyC == 1) HasReverse = false;
                                else if (KeyC == 2)
                                {
                                    HasReverse = false;
                                    AddKeys(rkey, KeyVals);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            #region Find all single characters
            SectionTimes[1] = TimeSpan.FromTicks(HighResolutionDateTime.UtcNow.Ticks - nowTime);
            nowTime = HighResolutionDateTime.UtcNow.Ticks;
            // From here minKey is the offset of the shortest word's last letter from its first: a
            // shortest word of 3 letters gives 2, which the edge tests multiply by the steps.
            minKey--;
            // Collects the letters read from the starting cell in the current direction; its text
            // is the key looked up in KeyVals at each step.
            StringBuilder searchHelper = new StringBuilder();
            String f;
            bool found;
            String letter;
            List<int> letterLoks;
            List<Keyword> lks;
            // Becomes true once the letters read lead to a key held by one word; after that each
            // new letter is checked against that word instead of against the index.
            bool ok;
            int readCol, readRow, span;
            // Column and row positions inside a vectors row.
            const int VTX = 0, VTY = 1;
            bool forwardMatch, reverseMatch;
            int colStep, rowStep;
            List<int> wordLoks;
            // Scans every cell row by row, and each cell can start a match in each of the four
            // directions.
            for (m = 0; m < arrayHeight; m++)
            {
                f = uArray[m];
                for (l = 0; l < arrayWidth; l++)
                {
                    letter = f[l].ToString();
                    // A cell whose letter on its own is a word spelling in Uwords is recorded with
                    // steps 0, 0, since a single letter has no direction; each occurrence adds
                    // another group.
                    if (Uwords.ContainsKey(letter))
                    {
                        // look up key
                        try
                        {
                            letterLoks = KeyLoks[letter];
                        }
                        catch
                        {
                            letterLoks = new List<int>();
                            KeyLoks[letter] = letterLoks;
                        }
                        // Every KeyLoks group is four ints: start column, start row, column step,
                        // row step.
                        letterLoks.Add(l);
                        letterLoks.Add(m);
                        letterLoks.Add(0);
                        letterLoks.Add(0);
                    }
                    // Only a cell whose letter is itself a key in KeyVals starts a directional
                    // search; other cells are passed over.
                    if (KeyVals.ContainsKey(letter))
                    {
                        // look up keys
                        for (k = 0; k < 4; k++)
                        {
                            // Each direction starts over with just the starting letter and the
                            // candidates filed under it.
                            searchHelper.Clear();
                            letter = f[l].ToString();

                            lks = KeyVals[letter];
                            searchHelper.Append(letter);

                            found = true;
                            // kW and ok are reset per direction; kW only matters in the block
                            // below when lks holds a single word.
                            kW = lks[0];
                            ok = false;
                            colStep = vectors[k, VTX];
                            rowStep = vectors[k, VTY];
                            readCol = l + colStep;
                            readRow = m + rowStep;
                            // Skip this direction when the next cell is off the grid or even the
                            // shortest word cannot fit. For example, in a 10-wide grid with a
                            // 3-letter shortest word (minKey 2), column 8 going right gives 8 + 2
                            // = 10, so nothing fits. The left edge is never checked, since the
                            // column step is 0 or 1.
                            if (readCol == arrayWidth || readRow == arrayHeight || readRow < 0 || l + colStep*minKey >= arrayWidth || m + rowStep *minKey < 0 || m + rowStep * minKey >= arrayHeight) found = false;
                            #region Get Complete String if there is only one keyword and it stays inside the array
                            // When the starting letter alone already points to one word, that word
                            // is checked letter by letter in this direction without reading the
                            // index any further.
                            if (lks.Count == 1 && found)
                            {
                                // span is the offset of the word's last letter, so the test below
                                // keeps the last cell inside the grid; a 4-letter word from column
                                // 7 going right in a 10-wide grid gives 7 + 3 = 10, which fails.
                                span = kW.Length - 1;
                                if (l + colStep * span < arrayWidth && m + rowStep * span >= 0 && m + rowStep * span < arrayHeight)
                                {
                                    forwardMatch = false;
                                    reverseMatch = false;
                                    // The word may start here forwards or end here backwards, so
                                    // both spellings are tracked at once and each drops out at its
                                    // first mismatching letter.
                                    if (kW.Upperword[0] == f[l]) forwardMatch = true;
                                    if (kW.ReverseWord[0] == f[l]) reverseMatch = true;
                                    // Letter 0 was just compared with the starting cell, so the
                                    // index and the read cell both begin one step past it.
                                    i = 1;
                                    readCol = l + colStep;
                                    readRow = m + rowStep;
                                    while ((forwardMatch || reverseMatch) && i <= span)
                                    {
                                        if (forwardMatch && kW.Upperword[i] != uArray[readRow][readCol])
                                            forwardMatch = false;
                                        if (reverseMatch && kW.ReverseWord[i] != uArray[readRow][readCol])
                                            reverseMatch = false;
                                        i++;
                                        readCol += colStep;
                                        readRow += rowStep;
                                    }
                                    // Forward wins when both spellings match, as with a
                                    // palindrome, so the word is stored only once for this start,
                                    // with the direction as read.
                                    if (forwardMatch)
                                    {
                                        try
                                        {
                                            wordLoks = KeyLoks[kW.OrigWord];
                                        }
                                        catch
                                        {
                                            wordLoks = new List<int>();
                                            KeyLoks[kW.OrigWord] = wordLoks;
                                        }
                                        wordLoks.Add(l);
                                        wordLoks.Add(m);
                                        wordLoks.Add(colStep);
                                        wordLoks.Add(rowStep);
                                    }
                                    else if (reverseMatch)
                                    {
                                        try
                                        {
                                            wordLoks = KeyLoks[kW.OrigWord];
                                        }
                                        catch
                                        {
                                            wordLoks = new List<int>();
                                            KeyLoks[kW.OrigWord] = wordLoks;
                                        }
                                        span = kW.OrigWord.Length - 1;
                                        // A reverse match means the word reads from the far end
                                        // back to this cell, so the start moves span steps along
                                        // and both steps are negated; a 3-letter word read
                                        // backwards going right from (2, 0) is stored as (4, 0,
                                        // -1, 0).
                                        wordLoks.Add(l + colStep * span);
                                        wordLoks.Add(m + rowStep * span);
                                        wordLoks.Add(colStep * -1);
                                        wordLoks.Add(rowStep * -1);
                                    }
                                    else found = false;
                                }
                            }
                            #endregion
                            // After a full-word check, readCol and readRow point just past the
                            // word's end; this stops reading when that cell, or the first next
                            // cell, is off the grid.
                            if (readCol == arrayWidth || readRow == arrayHeight || readRow < 0) found = false;
                            // Reads one more letter per pass and looks the growing string up in
                            // KeyVals. It stops when the string is no key, when a single-word key
                            // has been checked in full, or when the next cell is off the grid.
                            while (found)
                            {
                                // The read cell was checked to be inside the grid before the loop
                                // or at the end of the last pass.
                                searchHelper.Append(uArray[readRow][readCol]);
                                //If cache no longer contains some key then the key isn't valid so break to find next key
                                if (!KeyVals.ContainsKey(searchHelper.ToString()))
                                    found = false;
                                else
                                {
                                    lks = KeyVals[searchHelper.ToString()];
                                    //Case where a string is found again (works if that string is a key)
                                    if (lks.Count == 1)
                                    {
                                        // A key held by one word means no other word can fit here,
                                        // so this direction ends once that word is checked in
                                        // full, whatever the outcome.
                                        found = false;
                                        kW = lks[0];
                                        span = kW.Length;
                                        // span is a length here, not a last offset, hence <= and >=
                                        // -1. For example, a 4-letter word at row 3 going up gives
                                        // 3 - 4 = -1, which passes because its last letter lands
                                        // on row 0.
                                        if (l + colStep * span <= arrayWidth && m + rowStep * span >= -1 && m + rowStep * span <= arrayHeight)
                                        {
                                            forwardMatch = false;
                                            reverseMatch = false;
                                            // i is the number of letters already read, and both
                                            // spellings are first tested on that whole key. For a
                                            // 5-letter word with 2 letters read, i is stepped back
                                            // to 1 so the last read cell is compared again, and
                                            // the loop then compares letters 1 through 4.
                                            i = searchHelper.Length;
                                            if (kW.KeyVal(i) == searchHelper.ToString()) forwardMatch = true;
                                            if (kW.RevKeyVal(i) == searchHelper.ToString()) reverseMatch = true;
                                            i--;
                                            // Moves the read position back to the last letter read
                                            // so the loop below resumes from it; an off-grid
                                            // position here ends the direction.
                                            readCol = l + colStep * i;
                                            readRow = m + rowStep * i;
                                            if (readCol == arrayWidth || readRow == arrayHeight || readRow < 0)
                                            {
                                                forwardMatch = false;
                                                reverseMatch = false;
                                                found = false;
                                            }
                                            while ((forwardMatch || reverseMatch) && i < span)
                                            {
                                                if (forwardMatch && kW.Upperword[i] != uArray[readRow][readCol]) forwardMatch = false;
                                                if (reverseMatch && kW.ReverseWord[i] != uArray[readRow][readCol]) reverseMatch = false;
                                                readCol += colStep;
                                                readRow += rowStep;
                                                i++;
                                                // After each step the next cell must be inside the
                                                // grid, unless the word's last letter was just
                                                // compared (i == span), in which case that cell is
                                                // never read.
                                                if (i != span && (readCol == arrayWidth || readRow == arrayHeight || readRow < 0))
                                                {
                                                    forwardMatch = false;
                                                    reverseMatch = false;
                                                }
                                            }
                                            // Stored as in the single-candidate check: forwards
                                            // from this start, or from the far end with negated
                                            // steps.
                                            if (forwardMatch)
                                            {
                                                try
                                                {
                                                    wordLoks = KeyLoks[kW.OrigWord];
                                                }
                                                catch
                                                {
                                                    wordLoks = new List<int>();
                                                    KeyLoks[kW.OrigWord] = wordLoks;
                                                }
                                                wordLoks.Add(l);
                                                wordLoks.Add(m);
                                                wordLoks.Add(colStep);
                                                wordLoks.Add(rowStep);
                                            }
                                            else if (reverseMatch)
                                            {
                                                try
                                                {
                                                    wordLoks = KeyLoks[kW.OrigWord];
                                                }
                                                catch
                                                {
                                                    wordLoks = new List<int>();
                                                    KeyLoks[kW.OrigWord] = wordLoks;
                                                }
                                                // i is reused as the offset of the word's last
                                                // letter from this cell.
                                                i = kW.OrigWord.Length - 1;
                                                wordLoks.Add(l + colStep * i);
                                                wordLoks.Add(m + rowStep * i);
                                                wordLoks.Add(colStep * -1);
                                                wordLoks.Add(rowStep * -1);
                                            }
                                        }
                                        // Clearing searchHelper along with found marks this
                                        // direction as finished.
                                        found = false; searchHelper.Clear();
                                    }
                                    // While several words still share the key, the letters read
                                    // may already spell one of them whole, forwards or backwards.
                                    // Such a word is recorded here, and the read then goes on for
                                    // the longer candidates.
                                    if (found && Uwords.ContainsKey(searchHelper.ToString()))
                                    {
                                        // Only candidates whose full spelling equals the letters
                                        // read are recorded, forwards at this cell or reversed
                                        // from the far end.
                                        foreach (Keyword kw in lks)
                                        {
                                            if (kw.Upperword == searchHelper.ToString())
                                            {
                                                try
                                                {
                                                    wordLoks = KeyLoks[kw.OrigWord];
                                                }
                                                catch
                                                {
                                                    wordLoks = new List<int>();
                                                    KeyLoks[kw.OrigWord] = wordLoks;
                                                }
                                                wordLoks.Add(l);
                                                wordLoks.Add(m);
                                                wordLoks.Add(colStep);
                                                wordLoks.Add(rowStep);
                                            }
                                            else if (kw.ReverseWord == searchHelper.ToString())
                                            {
                                                try
                                                {
                                                    wordLoks = KeyLoks[kw.OrigWord];
                                                }
                                                catch
                                                {
                                                    wordLoks = new List<int>();
                                                    KeyLoks[kw.OrigWord] = wordLoks;
                                                }
                                                // i here is the offset of this word's last letter
                                                // from the starting cell, used to find its far end.
                                                i = kw.OrigWord.Length - 1;
                                                wordLoks.Add(l + colStep * i);
                                                wordLoks.Add(m + rowStep * i);
                                                wordLoks.Add(colStep * -1);
                                                wordLoks.Add(rowStep * -1);
                                            }
                                        }
                                        if (lks.Count == 1)
                                            found = false;
                                    }
                                    // span becomes the number of letters read, which the ok branch
                                    // turns into the index of the newest letter.
                                    span = searchHelper.Length;
                                    // Until a key held by one word is reached, each string read
                                    // must be a KeyVals key for the read to go on. Once it is, kW
                                    // is that word, and ok switches to comparing each newest
                                    // letter with kW in either spelling, stopping past kW's last
                                    // letter.
                                    if (!ok)
                                    {
                                        if (KeyVals.ContainsKey(searchHelper.ToString()))
                                        {
                                            lks = KeyVals[searchHelper.ToString()];
                                            if (lks.Count == 1)
                                            {
                                                ok = true;
                                                kW = lks[0]; 
                                            }
                                        }
                                        else
                                            found = false;
                                    }
                                    else
                                    {
                                        // After reading 4 letters span is 3, and the read goes on
                                        // only if kW has a letter at index 3 and searchHelper[3]
                                        // equals it in Upperword or in ReverseWord.
                                        span--;
                                        if (kW.Upperword.Length - 1 < span)
                                            found = false;
                                        else if (kW.Upperword[span] != searchHelper[span] && kW.ReverseWord[span] != searchHelper[span])
                                            found = false;
                                    }
                                    // The step past the last read cell is taken before the edge
                                    // test, so the next pass never reads outside the grid.
                                    readCol += colStep;
                                    readRow += rowStep;
                                    if(readCol == arrayWidth || readRow == arrayHeight || readRow < 0) found = false;
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            // The last reading closes the search phase.
            SectionTimes[2] = TimeSpan.FromTicks(HighResolutionDateTime.UtcNow.Ticks - nowTime);
            nowTime = HighResolutionDateTime.UtcNow.Ticks;
        }
        #endregion

        /// <summary>
        /// Follows the same steps as WonderWord on the same outputs, but tests each dictionary with
        /// ContainsKey before reading it instead of catching the indexer's exception.
        /// </summary>
        static void WonderWordWorks(String[] array, String[] words,
                out byte[,] used, out Dictionary<string, List<Keyword>> KeyVals, out Dictionary<string,List<int>> KeyLoks,
                out TimeSpan[] SectionTimes)
        {
            SectionTimes = new TimeSpan[3];
            long nowTime = HighResolutionDateTime.UtcNow.Ticks;
            KeyVals = new Dictionary<string, List<Keyword>>();
            KeyLoks = new Dictionary<string, List<int>>();
            Dictionary<string, bool> Uwords = new Dictionary<string, bool>();
            // arrayHeight is the number of row strings and arrayWidth the first row's length; the
            // loop below makes every row match it.
            int i, j, k, l, m, minKey = int.MaxValue, arrayHeight = array.GetLength(0), arrayWidth = array[0].Length;
            int[,] vectors = new int[,] { { 1, -1 }, { 1, 0 }, { 1, 1 }, { 0, 1 } };
            used = new byte[arrayWidth, arrayHeight];
            String[] uArray = new String[arrayHeight];
            //Hope that, at this level, these are painless.
            for (m = 0; m < arrayHeight; m++)
            {
                // The search reads only this uppercased copy; the caller's row strings are left as
                // given.
                uArray[m] = array[m].ToUpper();
                if (uArray[m].Length != arrayWidth) throw new Exception(String.Format("Passed array MUST have the same width. First: {0} This: {1}", arrayWidth, uArray[m].Length));
            }
            #region Initial Setup
            // Slot 0 covers uppercasing and the width check.
            SectionTimes[0] = TimeSpan.FromTicks(HighResolutionDateTime.UtcNow.Ticks - nowTime);
            nowTime = HighResolutionDateTime.UtcNow.Ticks;
            #endregion
            #region Evaluate Data
            int All;
            bool HasForward, HasReverse;
            String key, rkey;
            List<Keyword> lK, lK2;
            int KeyC;
            Keyword kW;
            // Empty words are skipped. A repeat still updates minKey before it is rejected, which
            // changes nothing, since a repeat or a reversed word has the same length as the word
            // it repeats.
            foreach (String w in words)
            {
                if (w.Length > 0)
                {
                    if (w.Length < minKey) minKey = w.Length;
                    kW = new Keyword(w);
                    if (Uwords.ContainsKey(kW.Upperword) == false)// ignore repeats
                    {
                        Uwords[kW.ReverseWord] = false;
                        Uwords[kW.Upperword] = true;
                        All = kW.Length + 1;
                        HasForward = true;
                        HasReverse = true;
                        // For each j the forward key is handled before the reverse one, which lets
                        // the reverse side take over the forward outcome when both keys are equal.
                        for (j = 1; j < All && (HasReverse || HasForward); j++)
                        {
                            key = kW.KeyVal(j);
                            rkey = kW.RevKeyVal(j);
                            if (HasForward)
                            {
                                // On a miss the new list is stored before the Add, so lK is always
                                // the list that KeyVals holds.
                                if (KeyVals.ContainsKey(key))
                                    lK = KeyVals[key];
                                else
                                {
                                    lK = new List<Keyword>();
                                    KeyVals[key] = lK;
                                }
                                lK.Add(kW);
                                KeyC = lK.Count;
                                // Words reaching the same key in turn see counts 1, 2, 3 and so
                                // on; only the third and later keep the direction going on to the
                                // next j.
                                if (KeyC == 1) HasForward = false;
                                else if (KeyC == 2)
                                {
                                    HasForward = false;
                                    AddKeys(key, KeyVals);
                                }
                                if (rkey == key)
                                    HasReverse = HasForward;
                            }
                            if (rkey != key && HasReverse)
                            {
                                if (KeyVals.ContainsKey(rkey))
                                    lK2 = KeyVals[rkey];
                                else
                                {
                                    lK2 = new List<Keyword>();
                                    KeyVals[rkey] = lK2;
                                }
                                lK2.Add(kW);
                                KeyC = lK2.Count;
                                if (KeyC == 1) HasReverse = false;
                                else if (KeyC == 2)
                                {
                                    HasReverse = false;
                                    AddKeys(rkey, KeyVals);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            #region Find all single characters
            // Slot 1 covers building KeyVals and Uwords.
            SectionTimes[1] = TimeSpan.FromTicks(HighResolutionDateTime.UtcNow.Ticks - nowTime);
            nowTime = HighResolutionDateTime.UtcNow.Ticks;
            // A shortest word of 4 letters gives 3, the number of cells it needs past the start in
            // any direction.
            minKey--;
            StringBuilder searchHelper = new StringBuilder();
            String f;
            bool found;
            String letter;
            List<int> letterLoks;
            List<Keyword> lks;
            bool ok;
            int readCol, readRow, span, rowStep, colStep;
            const int VTX=0, VTY=1;
            bool forwardMatch, reverseMatch;
            List<int> wordLoks;
            // Rows (m) outer and columns (l) inner, so each word's KeyLoks groups are added in the
            // order their starting cells are scanned.
            for (m = 0; m < arrayHeight; m++)
            {
                f = uArray[m];
                for (l = 0; l < arrayWidth; l++)
                {
                    letter = f[l].ToString();
                    // A one-letter word is stored under the letter taken from the uppercased grid,
                    // not under OrigWord.
                    if (Uwords.ContainsKey(letter))
                    {
                        //lookup key
                        if (KeyLoks.ContainsKey(letter))
                            letterLoks = KeyLoks[letter];
                        else
                        {
                            letterLoks = new List<int>();
                            KeyLoks[letter] = letterLoks;
                        }
                        letterLoks.Add(l);
                        letterLoks.Add(m);
                        letterLoks.Add(0);
                        letterLoks.Add(0);
                    }
                    if (KeyVals.ContainsKey(letter))
                    {
                        //look up keys
                        for (k = 0; k < 4; k++)
                        {
                            searchHelper.Clear();
                            letter = f[l].ToString();

                            lks = KeyVals[letter];
                            searchHelper.Append(letter);

                            // found stays true while the read in this direction can still lead to
                            // a word.
                            found = true;
                            // rowStep is the row step and colStep the column step, so colStep is
                            // never negative.
                            rowStep = vectors[k, VTY];
                            colStep = vectors[k, VTX];
                            readCol = l + colStep;
                            readRow = m + rowStep;
                            // For example, in a 6-high grid at row 1 going up-right with minKey 2,
                            // 1 - 2 = -1 fails, so no word of 3 or more letters is tried in that
                            // direction.
                            if ( readCol == arrayWidth || readRow == arrayHeight || readRow < 0 || l + colStep * minKey >= arrayWidth || m + rowStep * minKey < 0 || m + rowStep * minKey >= arrayHeight) found = false;
                            kW = lks[0];
                            ok = false;
                            #region Get Complete String if there is only one keyword and it stays inside the array
                            // A single candidate under the first letter is verified in place,
                            // comparing its first letter as well.
                            if (lks.Count == 1 && found)
                            {
                                span = kW.Length - 1;
                                // The last letter's cell is checked to lie inside the grid before
                                // any letter past the start is read, so the loop below needs no
                                // bounds checks of its own.
                                if (l + colStep * span < arrayWidth && m + rowStep * span >= 0 && m + rowStep * span < arrayHeight)
                                {
                                    forwardMatch = false;
                                    reverseMatch = false;
                                    if (kW.Upperword[0] == f[l]) forwardMatch = true;
                                    if (kW.ReverseWord[0] == f[l]) reverseMatch = true;
                                    i = 1;
                                    readCol = l + colStep;
                                    readRow = m + rowStep;
                                    // Stops as soon as neither spelling still matches, or once the
                                    // last letter (i == span) has been compared.
                                    while ((forwardMatch || reverseMatch) && i <= span)
                                    {
                                        if (forwardMatch && kW.Upperword[i] != uArray[readRow][readCol])
                                            forwardMatch = false;
                                        if (reverseMatch && kW.ReverseWord[i] != uArray[readRow][readCol])
                                            reverseMatch = false;
                                        i++;
                                        readCol += colStep;
                                        readRow += rowStep;
                                    }
                                    if (forwardMatch)
                                    {
                                        if (KeyLoks.ContainsKey(kW.OrigWord))
                                            wordLoks = KeyLoks[kW.OrigWord];
                                        else
                                        {
                                            wordLoks = new List<int>();
                                            KeyLoks[kW.OrigWord] = wordLoks;
                                        }
                                        wordLoks.Add(l);
                                        wordLoks.Add(m);
                                        wordLoks.Add(colStep);
                                        wordLoks.Add(rowStep);
                                    }
                                    else if (reverseMatch)
                                    {
                                        if (KeyLoks.ContainsKey(kW.OrigWord))
                                            wordLoks = KeyLoks[kW.OrigWord];
                                        else
                                        {
                                            wordLoks = new List<int>();
                                            KeyLoks[kW.OrigWord] = wordLoks;
                                        }
                                        // For example, a 4-letter word read backwards going down
                                        // from (1, 2) has its far end at (1, 5) and is stored as
                                        // (1, 5, 0, -1).
                                        span = kW.OrigWord.Length - 1;
                                        wordLoks.Add(l + colStep * span);
                                        wordLoks.Add(m + rowStep * span);
                                        wordLoks.Add(colStep * -1);
                                        wordLoks.Add(rowStep * -1);
                                    }
                                    else found = false;
                                }
                            }
                            #endregion
                            // A failed single-candidate check has already set found to false, so
                            // only a match or a start that was never checked in full gets here.
                            if (readCol == arrayWidth || readRow == arrayHeight || readRow < 0) found = false;
                            while (found)
                            {
                                searchHelper.Append(uArray[readRow][readCol]);
                                //If cache no longer contains some key then the key isn't valid so break to find next key
                                if (!KeyVals.ContainsKey(searchHelper.ToString()))
                                    found = false;
                                else
                                {
                                    lks = KeyVals[searchHelper.ToString()];
                                    //Case where a string is found again (works if that string is a key)
                                    if (lks.Count == 1)
                                    {
                                        found = false;
                                        kW = lks[0];
                                        span = kW.Length;
                                        // span is the word's length, so the bounds use <= and >= -1
                                        // to place its last letter inside the grid.
                                        if (l + colStep * span <= arrayWidth && m + rowStep * span >= -1 && m + rowStep * span <= arrayHeight)
                                        {
                                            forwardMatch = false;
                                            reverseMatch = false;
                                            // For example, with 3 letters read and a 6-letter kW,
                                            // both spellings are first tested on the 3-letter key;
                                            // i then becomes 2, and the loop compares indexes 2 to
                                            // 5 along the direction.
                                            i = searchHelper.Length;
                                            if (kW.KeyVal(i) == searchHelper.ToString()) forwardMatch = true;
                                            if (kW.RevKeyVal(i) == searchHelper.ToString()) reverseMatch = true;
                                            i--;
                                            readCol = l + colStep * i;
                                            readRow = m + rowStep * i;
                                            if (readCol == arrayWidth || readRow == arrayHeight || readRow < 0)
                                            {
                                                forwardMatch = false;
                                                reverseMatch = false;
                                                found = false;
                                            }
                                            while ((forwardMatch || reverseMatch) && i < span)
                                            {
                                                if (forwardMatch && kW.Upperword[i] != uArray[readRow][readCol]) forwardMatch = false;
                                                if (reverseMatch && kW.ReverseWord[i] != uArray[readRow][readCol]) reverseMatch = false;
                                                readCol += colStep;
                                                readRow += rowStep;
                                                i++;
                                                if (i != span && (readCol == arrayWidth || readRow == arrayHeight || readRow < 0))
                                                {
                                                    forwardMatch = false;
                                                    reverseMatch = false;
                                                }
                                            }
                                            if (forwardMatch)
                                            {
                                                if (KeyLoks.ContainsKey(kW.OrigWord))
                                                    wordLoks = KeyLoks[kW.OrigWord];
                                                else
                                                {
                                                    wordLoks = new List<int>();
                                                    KeyLoks[kW.OrigWord] = wordLoks;
                                                }
                                                wordLoks.Add(l);
                                                wordLoks.Add(m);
                                                wordLoks.Add(colStep);
                                                wordLoks.Add(rowStep);
                                            }
                                            else if (reverseMatch)
                                            {
                                                if (KeyLoks.ContainsKey(kW.OrigWord))
                                                    wordLoks = KeyLoks[kW.OrigWord];
                                                else
                                                {
                                                    wordLoks = new List<int>();
                                                    KeyLoks[kW.OrigWord] = wordLoks;
                                                }
                                                span = kW.OrigWord.Length - 1;
                                                wordLoks.Add(l + colStep * span);
                                                wordLoks.Add(m + rowStep * span);
                                                wordLoks.Add(colStep * -1);
                                                wordLoks.Add(rowStep * -1);
                                            }
                                        }
                                        found = false; searchHelper.Clear();
                                    }
                                    // Several words share this key here, and one of them may be
                                    // exactly the letters read so far. Each candidate whose full
                                    // spelling equals them is recorded, and the read goes on for
                                    // the longer candidates.
                                    if (found && Uwords.ContainsKey(searchHelper.ToString()))
                                    {
                                        foreach (Keyword kw in lks)
                                        {
                                            if (kw.Upperword == searchHelper.ToString())
                                            {
                                                if (KeyLoks.ContainsKey(kw.OrigWord))
                                                    wordLoks = KeyLoks[kw.OrigWord];
                                                else
                                                {
                                                    wordLoks = new List<int>();
                                                    KeyLoks[kw.OrigWord] = wordLoks;
                                                }
                                                wordLoks.Add(l);
                                                wordLoks.Add(m);
                                                wordLoks.Add(colStep);
                                                wordLoks.Add(rowStep);
                                            }
                                            else if (kw.ReverseWord == searchHelper.ToString())
                                            {
                                                if (KeyLoks.ContainsKey(kw.OrigWord))
                                                    wordLoks = KeyLoks[kw.OrigWord];
                                                else
                                                {
                                                    wordLoks = new List<int>();
                                                    KeyLoks[kw.OrigWord] = wordLoks;
                                                }
                                                span = kw.OrigWord.Length - 1;
                                                wordLoks.Add(l + colStep * span);
                                                wordLoks.Add(m + rowStep * span);
                                                wordLoks.Add(colStep * -1);
                                                wordLoks.Add(rowStep * -1);
                                            }
                                        }
                                        if (lks.Count == 1)
                                            found = false;
                                    }
                                    span = searchHelper.Length;
                                    // Each index is tested against both spellings separately, so
                                    // the newest letter may match Upperword at one index and
                                    // ReverseWord at another.
                                    if (!ok)
                                    {
                                        if (KeyVals.ContainsKey(searchHelper.ToString()))
                                        {
                                            lks = KeyVals[searchHelper.ToString()];
                                            if (lks.Count == 1)
                                            {
                                                ok = true;
                                                kW = lks[0]; 
                                            }
                                        }
                                        else
                                            found = false;
                                    }
                                    else
                                    {
                                        span--;
                                        if (kW.Upperword.Length - 1 < span)
                                            found = false;
                                        else if (kW.Upperword[span] != searchHelper[span] && kW.ReverseWord[span] != searchHelper[span])
                                            found = false;
                                    }
                                    readCol += colStep;
                                    readRow += rowStep;
                                    if(readCol == arrayWidth || readRow == arrayHeight || readRow < 0) found = false;
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            // Slot 2 covers the whole scan.
            SectionTimes[2] = TimeSpan.FromTicks(HighResolutionDateTime.UtcNow.Ticks - nowTime);
            nowTime = HighResolutionDateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Adds a further grid and its words to arrayadd and wordadd. The grid goes beside the rows
        /// already in arrayadd when both have the same number of rows and either their widths
        /// differ or the rows are taller than wide; otherwise its rows are stacked below. Returns
        /// 0, and every invalid input throws instead.
        /// </summary>
        static int AppendWords(String[] array, String[] words,
                List<String> arrayadd, List<String> wordadd, Dictionary<string, bool> Uwords)
        {
            // A width of -1 marks an empty arrayadd, and sideBySide then stays false: an empty
            // arrayadd has 0 rows, which could only equal an empty array, and that is rejected
            // first.
            int myArrayWidth = -1, myArrayHeight, addArrayHeight, addArrayWidth = -1;
            bool sideBySide = false;

            // Each of these checks throws before arrayadd, wordadd or Uwords is changed.
            if (array == null || array.Length == 0) throw new Exception("You must supply an array with data in it");
            if (arrayadd == null) throw new Exception("You must supply a new array");
            if (words.Length == 0) throw new Exception("You must supply words with data in it");
            if (arrayadd == null) throw new Exception("You must supply a defined arrayadd string list");
            if (wordadd == null) throw new Exception("You must supply a defined wordadd string list");
            if (Uwords == null) throw new Exception("You must supply a defined Uwords Dictionary of keywords");
            myArrayHeight = array.Length; addArrayHeight = arrayadd.Count; myArrayWidth = array[0].Length;
            if (addArrayHeight > 0) addArrayWidth = arrayadd[0].Length;
            // A 3-row, 4-wide array beside a 3-row, 5-wide arrayadd gives 3 rows of 9. Two grids
            // of 5 rows and 3 columns go side by side as 5 rows of 6, because 5 > 3. Two 3-by-3
            // grids are stacked into 6 rows of 3.
            if (myArrayHeight == addArrayHeight && (myArrayWidth != addArrayWidth || myArrayHeight > myArrayWidth))
                sideBySide = true;
            if (sideBySide)
            {
                StringBuilder sb = new StringBuilder();
                int addedWidth = myArrayWidth + addArrayWidth;
                for (int i = 0; i < myArrayHeight; i++)
                {
                    // Each arrayadd row is replaced by array's row followed by itself, so the new
                    // grid's letters come first on every row.
                    sb.Clear(); sb.Append(array[i]); sb.Append(arrayadd[i]); arrayadd[i] = sb.ToString();
                    // The joined length must equal the two first-row widths added together, which
                    // catches a ragged row in either grid; rows joined before the bad one are
                    // already replaced when this throws.
                    if (arrayadd[i].Length != addedWidth) throw new Exception("When adding widths together in arrays, both widths must be consistent");
                }
            }
            else
            {
                // Stacked rows must match the width of arrayadd's first row, or of array's first
                // row when arrayadd is empty.
                int stackWidth;
                if (addArrayHeight > 0) stackWidth = addArrayWidth; else stackWidth = myArrayWidth;
                foreach (String s in array)
                {
                    // A mismatch throws after earlier rows were added.
                    if (s.Length != stackWidth) throw new Exception(String.Format("You must supply a consistent width array for words, {0} should match {1}", s.Length, stackWidth));
                    arrayadd.Add(s);
                }
            }
            // Uwords is the caller's dictionary, so words accepted in earlier calls with the same
            // dictionary, or their reverses, also count as repeats; wordadd gets each new word as
            // given.
            foreach (String w in words)
            {
                Keyword kW = new Keyword(w);
                if (Uwords.ContainsKey(kW.Upperword) == false)// ignore repeats
                {
                    // Reverse first, then forward, so a palindrome ends up mapped to true.
                    Uwords[kW.ReverseWord] = false;
                    Uwords[kW.Upperword] = true;
                    wordadd.Add(w);
                }
            }
            return 0;
        }

        /// <summary>
        /// Always stacks array's rows below arrayadd and adds new words. Empty input or a missing
        /// list is reported by returning -1 before anything is changed, while a ragged row still
        /// throws after the earlier rows were added.
        /// </summary>
        static int AppendWordsOldVersion(String[] array, String[] words,
                List<String> arrayadd, List<String> wordadd, Dictionary<string, bool> Uwords)
        {
            if (array.Length == 0) return -1;
            if (words.Length == 0) return -1;
            if (arrayadd == null) return -1;
            if (wordadd == null) return -1;
            if (Uwords == null) return -1;
            int aW;
            // The width comes from arrayadd's first row, or from array's own first row when
            // arrayadd is empty.
            if (arrayadd.Count > 0) aW = arrayadd[0].Length; else aW = array[0].Length;
            foreach (String s in array)
            {
                if (s.Length != aW) throw new Exception(String.Format("You must supply a consistent width array for words, {0} should match {1}", s.Length, aW));
                arrayadd.Add(s);
            }
            // Same repeat rule as AppendWords, through the same Uwords dictionary.
            foreach (String w in words)
            {
                Keyword kW = new Keyword(w);
                if (Uwords.ContainsKey(kW.Upperword) == false)// ignore repeats
                {
                    Uwords[kW.ReverseWord] = false;
                    Uwords[kW.Upperword] = true;
                    wordadd.Add(w);
                }
            }
            // 0 means the rows and new words were all added.
            return 0;
        }

    }
}
