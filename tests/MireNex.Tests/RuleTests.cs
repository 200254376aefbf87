/*
 * Checks the pure rules the jobs rely on: splitting release names, finding years, scoring
 * relevance, learning junk words, encoding and decoding characters, rewriting Apple trailer links,
 * and sorting list columns. None of it uses the network or the file system. The expected values
 * are worked cases that pin down each helper's edge behaviour.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MireNex.HDTrailers;
using MireNexWindowsServiceTester_Process;
using Xunit;

namespace MireNex.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, with no network.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SplitTextFindsTheWordAfterTheReleaseGroupMark()
        {
            // bad receives the index just past the word in front of the first release-group dash,
            // or the mark found after a space.
            int bad;
            Assert.Equal(new[] { "Alien", "1979", "DVDRip", "XviD", "aXXo" }, ServiceUtililty.SplitText("Alien.1979.DVDRip.XviD-aXXo", out bad));
            // The word before the first '-' is XviD, index 3, so the mark is 4.
            Assert.Equal(4, bad);
            // A mark after a space: the word before it is 1979, index 1.
            ServiceUtililty.SplitText("Alien 1979 - aXXo", out bad);
            Assert.Equal(2, bad);
            // An empty string gives null, not an empty array.
            Assert.Null(ServiceUtililty.SplitText("", out bad));
            // Brackets are separators, so "[x264]" yields the bare word.
            Assert.Equal(new[] { "The", "Movie", "x264" }, ServiceUtililty.SplitText("The Movie [x264]"));
        }

        [Fact]
        public void DetectYearTakesOnlyPlausibleFourDigitYears()
        {
            // The result is the index of the first plausible year. "1979" at index 1 wins over
            // "2001" at index 2.
            Assert.Equal(1, ServiceUtililty.DetectYear(new List<string> { "alien", "1979", "2001" }));
            // Every candidate is refused: "1920" is outside the accepted range, "(1979)" is not
            // four bare digits, and next year lies in the future, so -1 comes back.
            Assert.Equal(-1, ServiceUtililty.DetectYear(new List<string> { "1920", "(1979)", (DateTime.Now.Year + 1).ToString() }));
        }

        [Fact]
        public void RemoveIMDbYearSplitsOffPlainAndNumberedYears()
        {
            string year;
            Assert.Equal("Alien", ServiceUtililty.RemoveIMDbYearFromMovieTitle("Alien (1979)", out year));
            Assert.Equal("1979", year);
            // A numbered year such as "1995/I" is kept whole in year, not cut at the slash.
            Assert.Equal("Heat", ServiceUtililty.RemoveIMDbYearFromMovieTitle("Heat (1995/I)", out year));
            Assert.Equal("1995/I", year);
            Assert.Equal("Heat", ServiceUtililty.RemoveIMDbYearFromMovieTitle("Heat", out year));
            Assert.Null(year);
            // A parenthesised part that is not a year stays in the title and year stays null.
            Assert.Equal("Alien (V)", ServiceUtililty.RemoveIMDbYearFromMovieTitle("Alien (V)", out year));
            Assert.Null(year);
        }

        [Fact]
        public void CalculateRelevanceScoresMatchesAndPenalisesLengthDifference()
        {
            var reference = new List<string> { "alien", "1979", "dvdrip", "xvid" };
            Assert.Equal(100f, ServiceUtililty.CalculateRelevance(reference, new List<string> { "alien", "1979", "dvdrip", "xvid" }));
            // The candidate shares three of its six words with the four-word reference and is two
            // words longer. The expected score is 49.98, compared to three decimal places.
            Assert.Equal(50f - 0.02f, ServiceUtililty.CalculateRelevance(reference, new List<string> { "alien", "dvdrip", "xvid", "hdtv", "axxo", "eng" }), 3);
            // With 60 at both index 2 and index 3, the first highest entry is returned. An empty
            // list gives -1.
            Assert.Equal(2, ServiceUtililty.GetBestRelevantEntry(new List<float> { 10f, 50f, 60f, 60f }));
            Assert.Equal(-1, ServiceUtililty.GetBestRelevantEntry(new List<float>()));
        }

        [Fact]
        public void ExtractNewRubbishListTakesTheWordsAfterAMatchingTitle()
        {
            var title = new List<string> { "alien" };
            // The title word is matched regardless of case, and a year right after the title is
            // skipped before the remaining words are taken.
            Assert.Equal(new[] { "dvdrip", "fxg" }, ServiceUtililty.ExtractNewRubbishList(title, new List<string> { "Alien", "1979", "dvdrip", "fxg" }));
            // A title that already includes the year gives the same two words.
            Assert.Equal(new[] { "dvdrip", "fxg" }, ServiceUtililty.ExtractNewRubbishList(new List<string> { "alien", "1979" }, new List<string> { "Alien", "1979", "dvdrip", "fxg" }));
            Assert.Equal(new[] { "dvdrip" }, ServiceUtililty.ExtractNewRubbishList(title, new List<string> { "alien", "dvdrip" }));
            // Null comes back when the first word does not match the title ("aliens" is not
            // "alien") or when the entry is shorter than the title.
            Assert.Null(ServiceUtililty.ExtractNewRubbishList(title, new List<string> { "aliens", "1986" }));
            Assert.Null(ServiceUtililty.ExtractNewRubbishList(new List<string> { "the", "thing" }, new List<string> { "the" }));
        }

        [Fact]
        public void CharacterMappingEncodesSearchesAndDecodesPages()
        {
            // Search encoding turns spaces into '+' and '&' and the apostrophe into percent codes.
            Assert.Equal("Tom+%26+Jerry%27s", CharacterMapping.ReplaceSymbolsToHTMLCode("Tom & Jerry's"));
            Assert.Equal("Am%E9lie", CharacterMapping.ReplaceCharsInIMDBSearchString("Amélie"));
            var map = new CharacterMapping();
            // Hex numeric entities and the named entities amp and quot are all decoded in one
            // pass.
            Assert.Equal("Amélie & \"Co\"", map.ParseForCharCodesAndReplace("Am&#xE9;lie &amp; &quot;Co&quot;"));
            Assert.Equal('!', map.ReplaceChar("&#x21;"));
            // A zero code point is refused with a plain Exception. Assert.Throws needs that exact
            // type, not a subclass.
            Assert.Throws<Exception>(() => map.ReplaceChar("&#x00;"));
        }

        [Fact]
        public void AppleTrailerLinksAreRewrittenToTheServedAddress()
        {
            Assert.True(AppleTrailerURLModifierFilter.IsTrailerURLAnAppleTrailerURL("http://movies.apple.com/movies/fox/alien/alien_720p.mov"));
            Assert.False(AppleTrailerURLModifierFilter.IsTrailerURLAnAppleTrailerURL("http://www.hd-trailers.net/a.mov"));
            // The link's host is replaced, and the resolution part gets an 'h' in front of it.
            Assert.Equal("http://www.apple.com/movies/fox/alien/alien_h720p.mov", AppleTrailerURLModifierFilter.Modify("http://movies.apple.com/movies/fox/alien/alien_720p.mov"));
            // A name that already has the 'h' is not given a second one.
            Assert.Equal("http://www.apple.com/movies/x_h480p.mov", AppleTrailerURLModifierFilter.Modify("http://movies.apple.com/movies/x_h480p.mov"));
        }

        [Fact]
        public void ListViewColumnSorterComparesNumbersAsNumbersAndTextAsText()
        {
            var sorter = new ListViewColumnSorter();
            sorter.SortColumn = 1;
            var nine = new ListViewItem(new[] { "a", "9" });
            var ten = new ListViewItem(new[] { "b", "10" });
            var text = new ListViewItem(new[] { "c", "abc" });
            // While Order is left unset, Compare returns 0, so nothing is reordered.
            Assert.Equal(0, sorter.Compare(nine, ten));
            sorter.Order = SortOrder.Ascending;
            // "9" sorts before "10", so numeric strings are compared as numbers and not character
            // by character.
            Assert.True(sorter.Compare(nine, ten) < 0);
            // When one side is not a number, the values are compared as text.
            Assert.True(sorter.Compare(ten, text) < 0);
            sorter.Order = SortOrder.Descending;
            // Descending reverses the same comparison.
            Assert.True(sorter.Compare(nine, ten) > 0);
        }
    }
}
