/*
 * Plays the selector and Game scenes through the player's commands against one chart: Sushi at
 * beat 2, Toy at beat 4 and Sushi at beat 5, 960-tick notes at 120 BPM, so at 1, 2 and 2.5
 * seconds. Because the game advances in frames, the Until helpers step one frame at a time until a
 * condition holds, and hit timing is set by waiting for a note to pass a given x before pressing
 * its key.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Evrotra.Sonanoka.Tests
{
    /// <summary>S3 and G1 to G5: the selector and the Game scene as the player builds them.</summary>
    public class GameTests : SceneTest
    {
        public GameTests()
        {
            Directory.CreateDirectory("charts/song");
            File.WriteAllText("charts/song/song.smeta", "{\"Title\":\"Song\",\"Description\":\"A test song\"}");
            Chart("charts/song/song.normal.schart", (NoteType.Sushi, 2), (NoteType.Toy, 4), (NoteType.Sushi, 5));
            Wav("charts/song/song.wav", 4);
        }

        void Until(Func<bool> condition)
        {
            // Runs zero-length waits, one frame each, until the condition holds, failing after
            // 2000 tries so a stuck scene ends the test.
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < 2000, "timed out");
                Run("wait 0");
            }
        }

        /// <summary>
        /// Text of the ScoreBoard child named after that judgement.
        /// </summary>
        static string Count(string judge) { return Find<ScoreBoard>("ScoreBoard").transform.Find(judge).GetComponent<Text>().text; }

        /// <summary>Waits until the first item of that name is at x or left of it.</summary>
        void UntilAt(string name, float x)
        {
            Until(() => Find<Transform>(name) != null && Find<Transform>(name).position.x <= x);
        }

        /// <summary>
        /// Starts the Normal chart from the selector and returns once the Game object exists.
        /// </summary>
        void PlayNormal()
        {
            Start("ChartSelector２");
            Select("A test song");
            Run("key N");
            Until(() => Find<Game>("Game") != null);
        }

        [Fact]
        public void NStartsTheGameWithThatChartAfterTheWait()
        {
            Start("ChartSelector２");
            Select("A test song");
            // At 0.5 s the description reads loading and no Game exists yet; by 1.1 s the title
            // shows the song and difficulty.
            Run("key N", "wait 0.5");
            Assert.Equal("Now loading...", Find<Text>("Description").text);
            Assert.Null(Find<Game>("Game"));
            Run("wait 0.6");
            Assert.Equal("Song - Normal", Find<Text>("TitleText").text);
        }

        [Fact]
        public void NotesAndMeasureLinesRollAlongTheLaneWithTheMusic()
        {
            PlayNormal();
            Until(() => Find<Transform>("Sushi") != null);
            var x = Find<Transform>("Sushi").position.x;
            // Over 1.5 s the Sushi's x falls, as notes travel left along the lane.
            Run("wait 1.5");
            Assert.True(Find<Transform>("Sushi").position.x < x);
            Assert.NotNull(Find<MeasureLine>("MeasureLine"));
            Assert.True(Find<AudioSource>("Main Camera").isPlaying);
        }

        [Fact]
        public void KeysAreJudgedByTimeAndAMissCountsOnce()
        {
            PlayNormal();
            // Z once the first Sushi reaches x -4.9 is expected to judge Excellent.
            UntilAt("Sushi", -4.9f);
            Run("key Z");
            UntilAt("Toy", -5.3f);
            Run("key X");
            // The last Sushi is never hit and counts as exactly one Bad.
            Run("wait 4");
            Assert.Equal("1", Count("Excellent"));
            // X at -5.3 for the Toy lands in Great or Ok; the sum accepts either.
            Assert.Equal("1", (int.Parse(Count("Great")) + int.Parse(Count("Ok"))).ToString());
            Assert.Equal("1", Count("Bad"));
        }

        [Fact]
        public void ANewBestIsSavedWithTheOldCopyKeptAndShownInTheSelector()
        {
            // A previous record for song, which must survive byte for byte in sonanokadata-old.
            var before = "{\"names\":[\"song\"],\"scores\":[{\"names\":[1],\"scores\":[{\"BadCount\":3}]}]}";
            File.WriteAllText("sonanokadata", before);
            PlayNormal();
            UntilAt("Sushi", -4.9f);
            Run("key Z");
            Until(() => Find<CanvasGroup>("Total")?.alpha == 1);
            Assert.NotNull(Find<Text>("HighScoreText"));
            Assert.Equal(before, File.ReadAllText("sonanokadata-old"));
            Assert.Contains("\"ExcellentCount\":1", File.ReadAllText("sonanokadata"));
            Run("key Space", "wait 1.2");
            // Back in the selector the panel shows the new best, 150 for the one Excellent.
            Assert.Contains("Normal:150", Run("show ChartPanel"));
        }

        [Fact]
        public void EscPausesAndYesEndsTheRun()
        {
            PlayNormal();
            Until(() => Find<Transform>("Sushi") != null);
            Run("key Escape");
            // Escape pauses: the Sushi keeps its x over a second and the music stops.
            var x = Find<Transform>("Sushi").position.x;
            Run("wait 1");
            Assert.Equal(x, Find<Transform>("Sushi").position.x);
            Assert.False(Find<AudioSource>("Main Camera").isPlaying);
            // No resumes, so the Sushi moves again.
            Run("click No", "wait 0.2");
            Assert.True(Find<Transform>("Sushi").position.x < x);
            // A second Escape closes the pause menu.
            Run("key Escape", "key Escape", "wait 0.2");
            Assert.Null(Find<Transform>("Menu"));
            Run("key Escape", "click Yes", "wait 1.2");
            Assert.NotNull(Find<ChartSelector>("ChartSelector"));
        }

        [Fact]
        public void TheGameSceneAloneLoadsTheTypedChart()
        {
            Start("Game");
            // Without the selector, the Game scene loads whatever chart path is typed.
            Run("type ChartPath charts/song/song.normal.schart", "click OnLoadButtonClick");
            Until(() => Find<Transform>("Sushi") != null);
        }
    }
}
