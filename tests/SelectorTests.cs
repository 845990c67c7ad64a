/*
 * Builds a charts folder before starting the selector: song has metadata with credits plus normal
 * and hard charts, other has only an easy chart and an x.extreme.schart holding '{}'. The start-up
 * output is kept in Log, and the tests read the selector's tiles and panel through the player's
 * show command.
 */
using System.IO;
using UnityEngine.UI;
using Xunit;

namespace Evrotra.Sonanoka.Tests
{
    /// <summary>S1 and S2: the chart selector scene as the player builds it.</summary>
    public class SelectorTests : SceneTest
    {
        string Log;

        public SelectorTests()
        {
            Directory.CreateDirectory("charts/song");
            Directory.CreateDirectory("charts/other");
            File.WriteAllText("charts/song/song.smeta", "{\"Title\":\"Song\",\"Author\":\"me\",\"Composer\":\"comp\",\"Description\":\"A test song\"}");
            Chart("charts/song/song.normal.schart");
            Chart("charts/song/song.hard.schart");
            Chart("charts/other/other.easy.schart");
            // The start-up output is expected to name this file's 'extreme'.
            File.WriteAllText("charts/other/x.extreme.schart", "{}");
            Log = Start("ChartSelector２");
        }

        [Fact]
        public void SongsAreListedAfterTheFixedEntriesAndABadDifficultyIsSkipped()
        {
            var tiles = Run("show Canvas");
            Assert.Contains("'extreme'", Log);
            // other has no metadata, so its tile is expected to show the folder name.
            foreach (var title in new[] { "譜面エディタ", "ストーリー", "操作説明", "Song", "other" })
                Assert.Contains("\"" + title + "\"", tiles);
            // Song tiles come after the fixed entries, checked against one fixed entry's position.
            Assert.True(tiles.IndexOf("操作説明") < tiles.IndexOf("\"Song\"") && tiles.IndexOf("操作説明") < tiles.IndexOf("\"other\""));
        }

        [Fact]
        public void TurningShowsTheEntrysCreditsAndOnlyItsDifficulties()
        {
            Select("A test song");
            var panel = Run("show ChartPanel");
            Assert.Contains("譜面作成者:me", panel);
            Assert.Contains("作曲者:comp", panel);
            Assert.Contains("Normal", panel);
            Assert.Contains("Hard", panel);
            // Easy belongs to other, so it must not show for song.
            Assert.DoesNotContain("Easy", panel);

            // Turning right moves to another entry.
            Run("key RightArrow", "wait 1");
            Assert.NotEqual("A test song", Find<Text>("Description").text);
        }
    }
}
