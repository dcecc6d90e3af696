using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace WonderWord.Tests
{
    /// <summary>
    /// Runs the program as its users do: puzzle files in a temp folder, passed to the entry
    /// point, with standard output and error captured.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly String folder = Directory.CreateTempSubdirectory("wonderword").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // Writes each puzzle to a file, runs the program on them in order and returns its exit
        // code, with the output lines before the times line in found and standard error in error.
        private int Run(out String[] found, out String error, params String[] puzzles)
        {
            String[] paths = puzzles.Select((p, i) => Path.Combine(folder, "p" + i + ".txt")).ToArray();
            for (int i = 0; i < puzzles.Length; i++)
                File.WriteAllText(paths[i], puzzles[i]);
            return RunFiles(out found, out error, paths);
        }

        private int RunFiles(out String[] found, out String error, params String[] paths)
        {
            StringWriter output = new StringWriter(), errors = new StringWriter();
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            Console.SetOut(output);
            Console.SetError(errors);
            int code;
            try
            {
                code = (int)Assembly.Load("WonderWord").EntryPoint.Invoke(null, new object[] { paths });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
            String[] lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            if (code == 0)
            {
                Assert.Matches(@"^times: \S+ \S+ \S+$", lines.Last());
                lines = lines.SkipLast(1).ToArray();
            }
            found = lines;
            error = errors.ToString();
            return code;
        }

        [Fact]
        public void SolvesOnePuzzleUnderTheGivenSpelling()
        {
            // Cat lies forward on row 0 and backward on row 2, from its far end; Dog lies down.
            Assert.Equal(0, Run(out String[] found, out String error, "catxd\nxxxxo\nxtacg\n\nCat\nDog\n"));
            Assert.Equal(new[] { "Cat: 0,0 1,0; 3,2 -1,0", "Dog: 4,0 0,1" }, found);
            Assert.Equal("", error);
        }

        [Fact]
        public void JoinsPuzzlesOfEqualHeightSideBySide()
        {
            // The second puzzle is joined in front of the first, so dog crosses the join.
            Assert.Equal(0, Run(out String[] found, out String error, "gab\nxyz\n\ndog\n", "do\npq\n\nqp\n"));
            Assert.Equal(new[] { "dog: 0,0 1,0", "qp: 1,1 -1,0" }, found);
        }

        [Fact]
        public void StacksPuzzlesOfEqualSize()
        {
            Assert.Equal(0, Run(out String[] found, out String error, "ab\ncd\n\nbdfh\n", "ef\ngh\n\nceg\n"));
            Assert.Equal(new[] { "bdfh: 1,0 0,1", "ceg: 0,1 0,1" }, found);
        }

        [Fact]
        public void ListsAWordGivenTwiceOrReversedOnce()
        {
            Assert.Equal(0, Run(out String[] found, out String error, "cat\n\ncat\nCAT\ntac\n"));
            Assert.Equal(new[] { "cat: 0,0 1,0" }, found);
        }

        [Fact]
        public void FindsWordsThatShareBeginningsOnlyWhereTheyLie()
        {
            // CAR and CARP share CAR and CAT shares CA; TAB lies up and CAT backward.
            Assert.Equal(0, Run(out String[] found, out String error, "carpx\ntacxb\nxxxxa\ncartt\n\nCAT\nCAR\nCARP\nTAB\n"));
            Assert.Equal(new[] { "CAR: 0,0 1,0; 0,3 1,0", "CARP: 0,0 1,0", "CAT: 2,1 -1,0", "TAB: 4,3 0,-1" }, found);
        }

        [Fact]
        public void RefusedInputEndsWithItsMessage()
        {
            String[] found;
            String error;
            Assert.Equal(1, Run(out found, out error, "abc\nabc\n"));
            Assert.Equal("You must supply words with data in it" + Environment.NewLine, error);
            Assert.Empty(found);
            Assert.Equal(1, Run(out found, out error, "abc\nab\n\ncat\n"));
            Assert.Equal("You must supply a consistent width array for words, 2 should match 3" + Environment.NewLine, error);
            // Stacked puzzles of different heights must also share one width.
            Assert.Equal(1, Run(out found, out error, "abc\ndef\n\nad\n", "ghij\nklmn\nopqr\n\nkop\n"));
            Assert.Equal("You must supply a consistent width array for words, 4 should match 3" + Environment.NewLine, error);
            Assert.Equal(1, RunFiles(out found, out error, Path.Combine(folder, "missing.txt")));
            Assert.StartsWith("Could not find file", error);
            Assert.DoesNotContain(" at ", error);
        }
    }
}
