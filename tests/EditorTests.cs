/*
 * Drives the Editor scene with the player's text commands and checks the outcome through three
 * readers: Notes lists the placed notes, Labels the timeline's measure labels and Cursor the
 * cursor's x in pixels. Every test starts from the constructor's state, an open Editor over a
 * charts/song folder holding a four-second silent WAV, so tests that load music or save charts
 * find their files there. Expected ticks are worked out from the pixel positions in the commands;
 * Z places a Sushi and X a Toy at the cursor, each stepping the cursor one grid line right.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Evrotra.Sonanoka.Tests
{
    /// <summary>
    /// S5 and E1 to E12: the Editor scene as the player builds it. A beat, 960 ticks, is 100 pixels;
    /// notes lie at y 0 to 100 and a click below y 160 adds one.
    /// </summary>
    public class EditorTests : SceneTest
    {
        /// <summary>
        /// The WAV lasts 4 seconds, which gives the two measure labels that
        /// MusicBpmAndQuantizeRelabelTheTimeline expects before the tempo changes.
        /// </summary>
        public EditorTests()
        {
            Directory.CreateDirectory("charts/song");
            Wav("charts/song/song.wav", 4);
            Start("Editor");
        }

        static string Notes()
        {
            // Takes the EditorEvent of every engine object that has one, sorts by tick and prints
            // each as Type@Tick+Length separated by spaces, so an empty chart gives an empty
            // string and creation order never matters.
            return string.Join(" ", Engine.All().Select(g => g.GetComponent<EditorEvent>()).Where(e => e != null)
                .Select(e => e.Note).OrderBy(n => n.Tick).Select(n => n.Type + "@" + n.Tick + "+" + n.Length));
        }

        static string Labels()
        {
            // Joins the Text of each MeasureCanvas child, in child order, with '|'; each label
            // holds a time and a measure.beat.tick position on two lines.
            return string.Join("|", Find<Canvas>("MeasureCanvas").transform.Cast<Transform>().Select(t => t.GetComponent<Text>().text));
        }

        /// <summary>
        /// Pixels, so 100 is one beat after tick 0.
        /// </summary>
        static float Cursor() { return Find<RectTransform>("Cursor").localPosition.x; }

        /// <summary>
        /// The dialog checks below read a null from Find as that dialog not being open.
        /// </summary>
        static bool Active(string name) { return Find<Transform>(name) != null; }

        [Fact]
        public void TheEditorEntryOpensTheEditor()
        {
            Start("ChartSelector２");
            Select("<size=20>譜面エディタ(おまけ)</size>");
            Run("click OpenEditorButton", "wait 0.1");
            Assert.NotNull(Find<ChartEditor>("ChartEditor"));
        }

        [Fact]
        public void ClicksAndKeysPlaceNotesWithoutOverlap()
        {
            // Clicks at y 120 add a note in the beat holding x, floored: 150 gives 960, 250 with
            // the right button a Toy at 1920, 350 with the middle button a Makizushi at 2880. The
            // click at y 180 only moves the cursor, rounding 470 to 500, and Z places a Sushi
            // there at 4800 and steps the cursor to 600.
            Run("point 150 120", "point 250 120 Right", "point 350 120 Middle", "point 470 180", "key Z");
            Assert.Equal(600, Cursor());
            // A second click in beat 1 leaves the chart unchanged, as the note already there
            // blocks an overlapping one.
            Run("point 150 130");
            Assert.Equal("Sushi@960+960 Toy@1920+960 Makizushi@2880+960 Sushi@4800+960", Notes());
        }

        [Fact]
        public void ClickingANoteRemovesOrChangesIt()
        {
            // Z, X and C fill beats 0 to 2. Per the expected result, clicking a note of the chosen
            // type removes it and one of another type turns into the chosen type: Sushi at 0 goes,
            // Toy at 960 becomes Sushi, and after switching to Makizushi the note at 1920 goes.
            Run("key Z", "key X", "key C", "point 50 50", "point 150 50", "click MakizushiToggle", "point 250 50");
            Assert.Equal("Sushi@960+960", Notes());
        }

        [Fact]
        public void DraggingANoteResizesItUpToTheNextNote()
        {
            // Notes at 0 and 2880 with beats 1 and 2 empty; dragging the first note from x 50 to
            // 210 stretches it to end at tick 1920.
            Run("key Z", "key RightArrow", "key RightArrow", "key Z", "drag 50 50 210 50");
            Assert.Equal("Sushi@0+1920 Sushi@2880+960", Notes());
            // Dragging to 560 would reach beat 5, but the length stops at 2880, where the next
            // note starts.
            Run("drag 50 50 560 50");
            Assert.Equal("Sushi@0+2880 Sushi@2880+960", Notes());
        }

        [Fact]
        public void CursorMovesByArrowsHomeEndNotesAndClicks()
        {
            // Right, Right, Left leaves the cursor at 100; Z puts a note at 960 and moves on to
            // 200.
            Run("key RightArrow", "key RightArrow", "key LeftArrow", "key Z");
            Assert.Equal(200, Cursor());
            Run("key End");
            Assert.True(Cursor() > 70000);
            // From Home at 0, Ctrl+Right lands on 200, the end of the note spanning 100 to 200.
            Run("key Home", "key LeftControl+RightArrow");
            Assert.Equal(200, Cursor());
            // Ctrl+Left lands on 100, that note's start.
            Run("key LeftControl+LeftArrow");
            Assert.Equal(100, Cursor());
            // A click above the note area rounds 330 to the nearest grid line, 300.
            Run("point 330 180");
            Assert.Equal(300, Cursor());
            // Holding the key for a second repeats the step, taking the cursor more than six lines
            // past 300.
            Run("hold RightArrow 1");
            Assert.True(Cursor() > 900);
        }

        [Fact]
        public void SelectionCopiesCutsPastesAndDeletes()
        {
            // Notes at 0, 960 and 1920; the drag at y 150 across x 10 to 150 selects the first
            // two, the click moves the cursor to 500 and the paste lays copies at 4800 and 5760,
            // keeping their spacing.
            Run("key Z", "key Z", "key Z", "drag 10 150 150 150", "key LeftControl+C", "point 510 180", "key LeftControl+V");
            Assert.Equal("Sushi@0+960 Sushi@960+960 Sushi@1920+960 Sushi@4800+960 Sushi@5760+960", Notes());
            // Two Shift+Right steps select the pasted pair, which Delete removes.
            Run("key Escape", "key LeftShift", "key LeftShift+RightArrow", "key LeftShift+RightArrow", "key Delete");
            Assert.Equal("Sushi@0+960 Sushi@960+960 Sushi@1920+960", Notes());
            // Cut removes the note at 0 and the paste at cursor 800 puts it at 7680.
            Run("drag 10 150 50 150", "key LeftControl+X", "point 810 180", "key LeftControl+V");
            Assert.Equal("Sushi@960+960 Sushi@1920+960 Sushi@7680+960", Notes());
        }

        [Fact]
        public void UndoAndRedoAnAddedAndARemovedNote()
        {
            Run("key Z", "key LeftControl+Z");
            Assert.Equal("", Notes());
            Run("key LeftControl+Y");
            Assert.Equal("Sushi@0+960", Notes());
            // Clicking the note removes it, so here undo restores it and redo removes it again.
            Run("point 50 50", "key LeftControl+Z");
            Assert.Equal("Sushi@0+960", Notes());
            Run("key LeftControl+Y");
            Assert.Equal("", Notes());
        }

        [Fact]
        public void MusicBpmAndQuantizeRelabelTheTimeline()
        {
            Run("type MusicFile charts/song/song.wav", "click OnMusicLoadButtonClick");
            // A measure lasts 2 s at the starting tempo, so the 4 s music gives labels for
            // measures 1 and 2 at 0 and 2 seconds.
            Assert.Equal("00:00.000\n1.1.00|00:02.000\n2.1.00", Labels());
            // At 60 BPM the first measure covers the whole 4 s and only its label remains;
            // Quantize 8 makes the grid step 480 of a beat's 960 ticks, the length Z then gives.
            Run("type BPM 60", "type Quantize 8", "key Z");
            Assert.Equal("00:00.000\n1.1.00", Labels());
            Assert.Equal("Sushi@0+480", Notes());
        }

        [Fact]
        public void SaveAsksBeforeOverwritingAndOpenBeforeDroppingEdits()
        {
            var path = "charts/song/song.normal.schart";
            // The second save, after X adds a Toy, finds the file the first save wrote and asks
            // before overwriting.
            Run("type ChartFileName " + path, "type MusicFile song.wav", "key Z", "click OnSaveButtonClick", "key X", "click OnSaveButtonClick");
            Assert.True(Active("SaveDialog"));
            // Declining leaves the file with only the first save's single note.
            Run("click NoMoreUWAGAKI");
            Assert.Single(JsonUtility.FromJson<Chart>(File.ReadAllText(path)).Notes);
            // Accepting writes both notes; C then makes an unsaved edit, so Open asks before
            // dropping it.
            Run("click OnSaveButtonClick", "click TrueUWAGAKI", "key C", "click OnOpenButtonClick");
            Assert.True(Active("OpenDialog"));
            Run("click TrueOpen");
            Assert.Equal("Sushi@0+960 Toy@960+960", Notes());

            // A bare chart name saves where Open reads it, whatever folder the music names.
            Run("type ChartFileName bare.schart", "type MusicFile charts/song/song.wav", "click OnSaveButtonClick", "key Delete", "key C", "click OnOpenButtonClick", "click TrueOpen");
            // Despite the Delete and C edits, reopening the bare name gives back the two notes
            // saved under it.
            Assert.Equal("Sushi@0+960 Toy@960+960", Notes());

            // The grid step and the cursor's tick follow an opened chart's Timebase.
            var at = (int)(Cursor() / 100 * 480);
            // Timebase 480 makes a beat 480 ticks instead of 960.
            File.WriteAllText("charts/song/tb.schart", "{\"MusicFile\":\"song.wav\",\"Timebase\":480,\"BPM\":120,\"Note\":4,\"Rhythm\":4,\"Length\":4,\"Notes\":[]}");
            // No edit follows the last open, so Open is expected to load the file with no
            // confirming click.
            Run("type ChartFileName charts/song/tb.schart", "click OnOpenButtonClick", "key Z");
            // at is the cursor's beat count times 480, so a cursor at 300 would expect
            // Sushi@1440+480.
            Assert.Equal("Sushi@" + at + "+480", Notes());
        }

        [Fact]
        public void PlayRecordsKeysAtThePlayhead()
        {
            // StartSeconds is cleared so playback begins at 0; after 1.2 s, 2.4 beats, X records a
            // Toy in the beat under the playhead, 1920, and the second Play stops playback.
            Run("type MusicFile charts/song/song.wav", "click OnMusicLoadButtonClick", "type StartSeconds ", "click Play", "wait 1.2", "key X", "click Play");
            Assert.Equal("Toy@1920+960", Notes());
            Assert.False(Find<AudioSource>("Main Camera").isPlaying);
        }

        [Fact]
        public void TestPlayRunsTheGameOverTheEditorAndEndComesBack()
        {
            // Right then Z puts a Sushi at 960 before test play.
            Run("type ChartFileName charts/song/x.hard.schart", "type MusicFile song.wav", "key RightArrow", "key Z", "click TestPlay", "wait 1");
            Assert.Null(Find<ChartEditor>("ChartEditor"));
            Assert.NotNull(Find<Transform>("Sushi"));
            Assert.Equal(6 * 1.75f, Find<Game>("Game").LaneSpeed);
            // Quitting from the pause menu leaves the clock stopped until test play ends.
            Run("key Escape", "click Yes", "click OnTestPlayEndClick", "wait 0.1");
            Assert.Equal(1, Time.timeScale);
            Assert.NotNull(Find<ChartEditor>("ChartEditor"));
            Assert.Null(Find<Game>("Game"));
            // The edited chart comes back unchanged after test play.
            Assert.Equal("Sushi@960+960", Notes());
        }

        [Fact]
        public void MetadataLoadsAndSaves()
        {
            File.WriteAllText("charts/song/song.smeta", "{\"Title\":\"Song\",\"Author\":\"me\"}");
            // Loading the file fills the fields, so Author shows me.
            Run("click ShowMetaDataEditor", "type FileName charts/song/song.smeta", "click Load");
            Assert.Equal("me", Find<InputField>("Author").text);
            // Save writes the typed Title under the new FileName; Close then hides the editor.
            Run("type Title New", "type FileName charts/song/new.smeta", "click Save", "click Close");
            Assert.Equal("New", JsonUtility.FromJson<Metadata>(File.ReadAllText("charts/song/new.smeta")).Title);
            Assert.False(Active("MetaDataEditor"));
        }

        [Fact]
        public void BackAsksFirstWhenThereAreEdits()
        {
            // Z makes the edit that makes Back ask.
            Run("key Z", "click BackSelector");
            Assert.True(Active("CloseDialog"));
            // The selector is expected only after the second Back and TrueBack.
            Run("click TrueFalseBack", "click BackSelector", "click TrueBack", "wait 0.1");
            Assert.NotNull(Find<ChartSelector>("ChartSelector"));
        }
    }
}
