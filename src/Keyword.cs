using System;

namespace WonderWord
{
    /// <summary>
    /// One word of the list, with the spellings that the search compares against the
    /// upper-cased grid.
    /// </summary>
    class Keyword
    {
        // The word as it was given; KeyLoks is keyed by it.
        public readonly String OrigWord;
        // The word upper-cased, compared letter by letter with the upper-cased grid.
        public readonly String Upperword;
        // Upperword reversed, matched when the word runs against the step.
        public readonly String ReverseWord;
        // The number of letters.
        public readonly int Length;

        public Keyword(String word)
        {
            OrigWord = word;
            Upperword = word.ToUpper();
            char[] letters = Upperword.ToCharArray();
            Array.Reverse(letters);
            ReverseWord = new String(letters);
            Length = Upperword.Length;
        }

        /// <summary>
        /// The first length letters of Upperword: the word's key of that length.
        /// </summary>
        public String KeyVal(int length)
        {
            return Upperword.Substring(0, length);
        }

        /// <summary>
        /// The first length letters of ReverseWord: the reversed word's key of that length.
        /// </summary>
        public String RevKeyVal(int length)
        {
            return ReverseWord.Substring(0, length);
        }
    }
}
