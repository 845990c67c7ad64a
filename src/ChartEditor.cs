/*
 * Runs a Unity timeline editor for a Chart. Mouse positions in pixels and keyboard input become
 * notes stored by start tick in Notes, and each note is paired in EditorEvents with an
 * instantiated prefab whose width shows its length. Pixels and ticks are linked by
 * TimebaseNoteSize pixels per Timebase ticks, and QuantizeTick and QuantizeNoteSize give the grid
 * step in each of those spaces. Edits that take a snapshot push a ChartBuffer onto UndoBuffer and
 * clear RedoBuffer. Charts are saved and opened as JSON at the ChartFileName path, and Play
 * streams the clip from the cursor while it sounds notes and lets keys add new ones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;
using UnityEngine.SceneManagement;
using System;

namespace Evrotra.Sonanoka
{
    /// <summary>
    /// One undoable step, which restores its state through the editor passed in.
    /// </summary>
    public abstract class ChartBuffer
    {
        public abstract void Undo(ChartEditor c);
        public abstract void Redo(ChartEditor c);
    }

    public class ChartEditor : MonoBehaviour
    {
        /// <summary>
        /// Ticks per beat; LoadChart replaces it with the chart's value.
        /// </summary>
        [SerializeField]
        public int Timebase   = 960;

        [SerializeField]
        public Transform EditorText;

        [SerializeField]
        public Transform NotePrefab;

        [SerializeField]
        public Canvas MeasureCanvas;

        [SerializeField]
        public Canvas NoteCanvas;

        [SerializeField]
        public RectTransform ScrollContent;

        [SerializeField]
        public Transform ContextMenu;

        [SerializeField]
        public Canvas RootCanvas;

        /// <summary>
        /// Cursor position in ticks. It is the origin for pastes, the start of playback and the
        /// place where key-added notes go.
        /// </summary>
        internal int CursorTick;


        Dictionary<Note, EditorEvent> EditorEvents = new Dictionary<Note, EditorEvent>();
        /// <summary>
        /// Keyed by start tick, so only one note can start at a given tick; adding at a taken tick
        /// replaces the old note.
        /// </summary>
        internal Dictionary<int, Note> Notes = new Dictionary<int, Note>();
        internal double BPM       = 120;
        /// <summary>
        /// Time signature parts. A measure lasts Rhythm / Note * 240 / BPM seconds, so 4/4 at 120
        /// BPM gives 2 s.
        /// </summary>
        internal double Note      = 4;
        internal double Rhythm    = 4;
        /// <summary>
        /// Song length in seconds, replaced by the clip length once music loads.
        /// </summary>
        double Length    = 60 * 6;

        public Toggle SushiToggle;
        public Toggle ToyToggle;
        public Toggle MakizushiToggle;

        /// <summary>
        /// Pixels per grid step, per measure, and per Timebase ticks. Start sets 400 px per measure
        /// and, with Rhythm 4, 100 px per beat.
        /// </summary>
        internal double QuantizeNoteSize;
        internal double MeasureSize;
        internal double TimebaseNoteSize;
        /// <summary>
        /// Grid step in ticks, set by SetQuantizeNote and recomputed on load.
        /// </summary>
        int QuantizeTick = 0;
        /// <summary>
        /// Arrow-key auto-repeat state that Update shares between both arrows.
        /// </summary>
        float keyDownTime = 0;
        bool keyUp = false;
        /// <summary>
        /// Cleared every frame and set while either shift key is held.
        /// </summary>
        public bool Shift = false;

        /// <summary>
        /// Keys checked by name during playback, where Update does not run its own handling.
        /// </summary>
        string SushiKey = "z";
        string ToyKey = "x";
        string MakizushiKey = "c";

        public Camera MainCamera;
        AudioSource AudioSource = null;
        AudioClip AudioClip     = null;

        public InputField BPMInputField;
        public InputField NoteInputField;
        public InputField RhythmInputField;
        public InputField StartSecondsInputField;
        public InputField MusicFileInputField;
        public InputField ChartFileName;

        public GameObject SaveDialog;
        public GameObject OpenDialog;

        public AudioClip Chop;
        public AudioClip Chew;
        public Scrollbar HorizontalScrollbar;

        Stack<ChartBuffer> UndoBuffer = new Stack<ChartBuffer>();
        Stack<ChartBuffer> RedoBuffer = new Stack<ChartBuffer>();

        /// <summary>
        /// Holds references to the notes that were selected at copy time; Paste builds new notes
        /// from them.
        /// </summary>
        List<Note> Clipboard = null;


        public RectTransform Cursor;
        public GameObject MetaDataEditor;
        public GameObject CloseDialog;

        public NoteType CurrentNoteType
        {
            // The toggles are checked in order and the first one that is on wins; with none on,
            // the result is None.
            get 
            {
                if (SushiToggle.isOn)
                {
                    return NoteType.Sushi;
                }
                else if(ToyToggle.isOn)
                {
                    return NoteType.Toy;
                }
                else if (MakizushiToggle.isOn)
                {
                    return NoteType.Makizushi;
                }
                else return NoteType.None;
            }
        }

        /// <summary>
        /// Removal comes first and records the one snapshot, so a single undo brings the old note
        /// back.
        /// </summary>
        internal void UpdateNote(Note old, Note b, bool snapshot)
        {
            RemoveNote(old, snapshot);
            AddNote(b);
        }

        /// <summary>
        /// Snaps down to a grid line; with a 100 px step, 260 becomes 200.
        /// </summary>
        double QuantizeNote(double x)
        {
            return ((int)(x / QuantizeNoteSize)) * QuantizeNoteSize;
        }

        /// <summary>
        /// Snaps to the nearest grid line; with a 100 px step, 260 becomes 300.
        /// </summary>
        double QuantizeNoteRound(double x)
        {
            return ((int)Math.Round(x / QuantizeNoteSize)) * QuantizeNoteSize;
        }

        /// <summary>
        /// Rounds ticks to the nearest grid multiple; with a 240-tick step, 500 becomes 480.
        /// </summary>
        int Quantize(int x)
        {
            return (int)Math.Round((double)x / QuantizeTick) * QuantizeTick;
        }

        /// <summary>
        /// Matches only a note that starts on the same tick, not one that covers it.
        /// </summary>
        Note FindNote(Note note)
        {
            if (Notes.ContainsKey(note.Tick))
            {
                return Notes[note.Tick];
            }
            return null;
        }

        internal void AddNote(Vector2 pressPosition, bool snapshot = false)
        {
            AddNote(pressPosition, CurrentNoteType, snapshot);
        }

        /// <summary>
        /// Snaps first, then converts pixels to ticks: with 100 px per 960 ticks, x 260 snaps to
        /// 300, giving tick 2880.
        /// </summary>
        internal void MoveCursor(Vector2 pressPosition)
        {
            double x = QuantizeNoteRound(pressPosition.x);  
            CursorTick  = (int)(x / TimebaseNoteSize * Timebase);
            Cursor.localPosition = new Vector3((float)x, 0, 0);
        }



        /// <summary>
        /// Places a one-step note at a clicked pixel position. xtick is the click's raw tick and
        /// tick is the tick snapped down to the grid. When the spot is taken or lies inside a note,
        /// the new note is moved to the end of an earlier note instead.
        /// </summary>
        internal void AddNote(Vector2 pressPosition, NoteType type, bool snapshot = false)
        {

            int xtick = (int)(pressPosition.x / TimebaseNoteSize * Timebase);
            double x = QuantizeNote(pressPosition.x);
            int tick = (int)(x / TimebaseNoteSize * Timebase);
            var n = new Note(type, QuantizeTick, tick);
            var n2 = FindNote(n);
            if (n2 != null)
            {
                // The note already at this tick covers the whole grid cell, so nothing is added.
                if (n2.Tick <=tick && n2.Tick + n2.Length >= tick + QuantizeTick)
                {
                    return;
                }

                Note last = null;
                foreach(var m in Notes)
                {
                    var y = m.Value;
                    var yend = y.Tick + y.Length;
                    if (xtick >= yend)
                    {
                        if (last == null ||
                            last.Tick + y.Length < yend)
                        {
                            last = y;
                        }
                    }
                }

                // No earlier note ends before the click, so there is nowhere to shift to and
                // nothing is added.
                if (last == null) return;

                n.Tick = last.Tick + last.Length;
                // The pixel position is recomputed from the moved tick so that the prefab lines up
                // with it.
                x = ((double)n.Tick / Timebase) * TimebaseNoteSize;
            }
            else
            {
                Note last = null;
                bool isInNote = false;
                foreach(var m in Notes)
                {
                    var y = m.Value;
                    // The end is inclusive, so a tick exactly at a note's end counts as inside and
                    // the new note gets shifted.
                    if (y.Tick <= tick && y.Tick + y.Length >= tick)
                    {
                        isInNote = true;
                    }

                    var yend = y.Tick + y.Length;

                    if(xtick >= yend)
                    {
                        if (last == null||
                            last.Tick + y.Length < yend)
                        {
                            last = y;
                        }
                    }
                }

                if(isInNote && last != null)
                {
                    n.Tick = last.Tick + last.Length;
                    x = ((double)n.Tick / Timebase) * TimebaseNoteSize;

                }
            }
            n.Type = type;
            AddNote(x, n, snapshot);
        }

        public void AddNote(Note item, bool snapshot = false)
        {

            // Tick to pixels: tick 1920 at Timebase 960 and 100 px per beat gives 200 px.
            double x = ((double)item.Tick / Timebase) * TimebaseNoteSize;
            AddNote(x, item, snapshot);
        }

        /// <summary>
        /// Returns the note with the smallest start tick after note.Tick, or null. The == check is
        /// a reference test for "nothing found yet".
        /// </summary>
        internal Note FindNearNote(Note note)
        {
            Note nearNote = note;
            foreach(var n in Notes)
            {
                if (note.Tick < n.Value.Tick)
                {
                    if (n.Value.Tick <= nearNote.Tick ||
                        note == nearNote)
                    {
                        nearNote = n.Value;
                    }
                }
            }

            return nearNote == note ? null : nearNote;
        }

        /// <summary>
        /// Rounds the length to the grid when asked, ignores non-positive results and clamps the
        /// length to the next note's start. For example, a note at 0 with the next one at 720,
        /// asked for 960, gets 720. The note must already have an entry in EditorEvents.
        /// </summary>
        internal void ResizeNote(Note note, int length, bool quantize = true, bool snapshot = false)
        {
            if (quantize)
            {
                length = Quantize(length);
            }
            if (length <= 0)
            {
                return;
            }
            var n = FindNearNote(note);
            if (n == null)
            {
                // With snapshot, an unchanged length returns before any snapshot is pushed.
                if (snapshot && note.Length == length)
                {
                    return;
                }
                ResizeNote(EditorEvents[note], length, snapshot);
                note.Length = length;
                return;
            }
            var x = Math.Min(n.Tick - note.Tick, length);
            if (snapshot && note.Length == x)
            {
                return;
            }
            ResizeNote(EditorEvents[note], x, snapshot);
            note.Length = x;
        }

        public void RemoveNote(Note note, bool snapshot = false)
        {
            if (snapshot)
            {
                AddSnapshot();
            }
            // Removes whatever note is stored at this tick, and then the note's own display
            // object.
            Notes.Remove(note.Tick);
            Destroy(EditorEvents[note].gameObject);
            EditorEvents.Remove(note);
        }

        /// <summary>
        /// Sets the prefab width in pixels and pushes a snapshot only when the width really
        /// changes.
        /// </summary>
        void ResizeNote(EditorEvent editorEvent, int length, bool snapshot = false)
        {
            var e = editorEvent.GetComponent<RectTransform>();
            float x = (float)((double)length / Timebase * TimebaseNoteSize);
            if (e.sizeDelta.x == x)
            {
                return;
            }

            if (snapshot)
            {
                AddSnapshot();
            }
            e.sizeDelta = new Vector2(x, e.sizeDelta.y);
        }

        void Start()
        {
            MeasureSize   = 400;
            // Rhythm 4 gives 100 px per beat, and TimebaseNoteSize equals it, so Timebase ticks
            // span 100 px; SetQuantizeNote(4) then makes the grid step one beat and builds the
            // timeline.
            QuantizeNoteSize = (float)(MeasureSize / Rhythm);
            TimebaseNoteSize = QuantizeNoteSize;
            SetQuantizeNote(4);
        }

        void UpdateTimeline()
        {
            // Seconds per measure; 360 s at 2 s per measure gives 180 measures and content 72000
            // px wide.
            var beattime = Rhythm / this.Note * 240.0 / BPM;
            int measure = (int)Math.Ceiling(Length / beattime);
            ScrollContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (float)MeasureSize * measure);
            var grid = MeasureCanvas.GetComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2((float)MeasureSize, grid.cellSize.y);
            var notegrid = NoteCanvas.GetComponent<GridLayoutGroup>();
            notegrid.cellSize = new Vector2((float)QuantizeNoteSize, notegrid.cellSize.y);

            // Old guides are destroyed before one guide per measure is added.
            foreach (Transform childTransform in MeasureCanvas.transform)
            {
                Destroy(childTransform.gameObject);
            }
            for(int i = 0; i < measure; i++)
            {
                // Adding the seconds to a zero DateTime lets mm:ss.fff format the time; measure 3
                // at 2 s per measure shows 00:04.000 and 3.1.00.
                var d = new System.DateTime().AddSeconds(beattime * i);
                
                AddGuide(d.ToString("mm:ss.fff") + "\n" + (i + 1).ToString() + ".1.00"); //mm:ss.fff小節.1.1
            }
        }

        void AddGuide(string text)
        {
            var t = Instantiate(EditorText);
            var n = t.GetComponent<Text>();
            n.text = text;
            t.transform.SetParent(MeasureCanvas.transform, false);
        }

        void AddNote(double x, Note note, bool snapshot = false)
        {
            // The snapshot comes before any replacement, so one undo also brings back a note
            // displaced at the same tick.
            if (snapshot)
            {
                AddSnapshot();
            }

            if (Notes.ContainsKey(note.Tick))
            {
                //既存のノーツと位置が重なる場合既存のノーツを消す。
                RemoveNote(Notes[note.Tick]);
            }
            Notes.Add(note.Tick, note);

            var t = Instantiate(NotePrefab);
            t.transform.SetParent(NoteCanvas.transform, false);
            var r = t.GetComponent<RectTransform>();
            // A bottom-left pivot puts the note's start edge at x.
            r.pivot = new Vector2(0.0f, 0.0f);
            r.anchoredPosition = new Vector2((float)x, 0.0f);

            var ev = t.gameObject.GetComponent<EditorEvent>();
            ev.Note = note;
            ev.NoteType = note.Type;
            EditorEvents.Add(note, ev);
            // Width comes from Length without re-quantizing, and the resize clamps it short of the
            // next note.
            ResizeNote(note, note.Length, false);
        }



        /// <summary>
        /// Handles editor keys each frame. It does nothing while the clip plays, because PlayUpdate
        /// reads keys then. Shortcuts with Control are checked first, and each handled action
        /// returns, so one key acts once per frame.
        /// </summary>
        void Update()
        {
            if(EventSystem.current == null)
            {
                return;
            }
            if(AudioSource != null && AudioSource.isPlaying)
            {
                return;
            }

            var currentSelected = EventSystem.current.currentSelectedGameObject;
            bool left = false;
            Shift = false;
            bool right = false;
            // An arrow moves once on press and again after it has been held 0.5 s, then roughly
            // every 0.05 s, limited by frame rate.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                keyDownTime = Time.time;
                keyUp = false;
                left = true;
            }
            if(Input.GetKeyDown(KeyCode.RightArrow))
            {
                keyDownTime = Time.time;
                keyUp = false;
                right = true;
            }
            if(Input.GetKey(KeyCode.LeftArrow))
            {
                if (keyUp)
                {
                    if (Time.time - keyDownTime > 0.05f)
                    {
                        left = true;
                        keyDownTime = Time.time;
                    }
                } else if (Time.time - keyDownTime > 0.5f)
                {
                        keyUp = true;
                        left = true;
                        keyDownTime = Time.time;
                }
            }
            if(Input.GetKey(KeyCode.RightArrow))
            {
                if(keyUp)
                {
                    if (Time.time - keyDownTime > 0.05f)
                    {
                        right = true;
                        keyDownTime = Time.time;
                    }
                } else if (Time.time - keyDownTime > 0.5f)
                    {
                        keyUp = true;
                        right = true;
                        keyDownTime = Time.time;
                    }
                
            }
            // Typing in an input field must not trigger shortcuts or note keys.
            if(currentSelected != null && currentSelected.GetComponent<InputField>() != null)
            {
                return;
            }
            if(Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
            {
                Shift = true;
            }

            if(Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl))
            {
                if(Input.GetKeyDown(KeyCode.C))
                {
                    Copy();
                    return;
                }
                if(Input.GetKeyDown(KeyCode.V))
                {
                    Paste();
                    return;
                }
                if(Input.GetKeyDown(KeyCode.X))
                {
                    Cut();
                    return;
                }
                if(Input.GetKeyDown(KeyCode.Z))
                {
                    Undo();
                    return;
                }
                if(Input.GetKeyDown(KeyCode.Y))
                {
                    Redo();
                    return;
                }
                // Control with an arrow jumps to note boundaries rather than grid steps.
                if(left)
                {
                    MovePrevNote();
                    return;
                }
                else if(right)
                {
                    MoveNextNote();
                    return;
                }
            }
            if(Input.GetKeyDown(KeyCode.Delete))
            {
                Delete();
                return;
            }

            if(Input.GetKeyDown(KeyCode.Escape))
            {
                Unselect();
                return;
            }
            if(Input.GetKeyDown(KeyCode.Home))
            {
                ScrollCursorTick(0);
                return;
            }
            if(Input.GetKeyDown(KeyCode.End))
            {
                ScrollCursorTick(-1);
                return;
            }
            if(Input.GetKeyDown(KeyCode.Z))
            {
                // Adds a one-step note at the cursor with a snapshot, then advances the cursor one
                // step.
                AddNote(new Note(NoteType.Sushi, QuantizeTick, CursorTick), true);
                ScrollCursorTick(Math.Max(CursorTick + QuantizeTick, 0));
            }
            if(Input.GetKeyDown(KeyCode.X))
            {
                AddNote(new Note(NoteType.Toy, QuantizeTick, CursorTick), true);
                ScrollCursorTick(Math.Max(CursorTick + QuantizeTick, 0));
            }
            if(Input.GetKeyDown(KeyCode.C))
            {
                AddNote(new Note(NoteType.Makizushi, QuantizeTick, CursorTick), true);
                ScrollCursorTick(Math.Max(CursorTick + QuantizeTick, 0));
            }

            if (left)
            {
                ScrollCursorTick(Math.Max(CursorTick - QuantizeTick, 0));
                return;
            }
            else if (right)
            {
                ScrollCursorTick(Math.Max(CursorTick + QuantizeTick, 0));
                return;
            }
        }

        void MovePrevNote()
        {
            // Finds the latest note start strictly before the cursor; with none, the cursor goes
            // to tick 0.
            var prevTick = int.MinValue;
            foreach(var n in Notes)
            {
                var note = n.Value;
                if(note.Tick < CursorTick)
                {
                    if(prevTick < note.Tick)
                    {
                        prevTick = note.Tick;
                    }
                }
            }
            if(prevTick == int.MinValue)
            {
                ScrollCursorTick(0);
                return;
            }
            ScrollCursorTick(prevTick);
        }

        void MoveNextNote()
        {
            // Finds the nearest note end after the cursor; with none, -1 sends the cursor to the
            // song end.
            var nextTick = int.MaxValue;
            foreach (var n in Notes)
            {
                var note = n.Value;
                if (note.Tick + note.Length > CursorTick)
                {
                    if (nextTick > note.Tick + note.Length)
                    {
                        nextTick = note.Tick + note.Length;
                    }
                }
            }
            if (nextTick == int.MaxValue)
            {
                ScrollCursorTick(-1);
                return;
            }
            ScrollCursorTick(nextTick);
        }

        void Unselect()
        {
            // Both corners at -1 px give a negative tick range, so n.Tick < ex fails for every
            // note with a non-negative tick and each of them is unselected.
            Select(new Vector3(-1, -1), new Vector3(-1, -1));
        }

        public void Click()
        {

        }


        public void OnQuantizeEndEdit(InputField text)
        {
            // Empty text is ignored; int.Parse throws on text that is not a whole number.
            if(text.text == string.Empty)
            {
                return;
            }
            int y = int.Parse(text.text);
            SetQuantizeNote(y);

        }

        void SetQuantizeNote(int a)
        {   
            // a counts divisions of a whole note, so the step is 4/a beats: with Timebase 960 and
            // a = 8, 480 ticks and 50 px.
            QuantizeTick = (int)(Timebase * (4 / (double)a));
            QuantizeNoteSize = TimebaseNoteSize * (4 / (double)a);

            UpdateTimeline();
        }

        public void OnMusicLoadButtonClick()
        {
            StartCoroutine(MusicLoad()); 
        }

        string GetPath()
        {
            // Uses the current directory when no chart name is set, otherwise the directory part
            // of the chart name.
            var ret = string.Empty;
            ret = Path.Combine(Directory.GetCurrentDirectory(), ret);
            if(ChartFileName.text.Length != 0)
            {
                ret = Path.GetDirectoryName(ChartFileName.text);
            }
            return ret;
        }

        string GetMusicFile()
        {
            var dir = MusicFileInputField.text;

            // The music field is resolved against the chart's directory, so a saved bare file name
            // is found beside the chart.
            if (ChartFileName.text.Length != 0)
            {
                dir = Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), Path.GetDirectoryName(ChartFileName.text)), dir);
            }
            else
            {
                dir = Path.Combine(Directory.GetCurrentDirectory(), dir);
            }

            return dir;
        }

        /// <summary>
        /// Loads the music as a coroutine. Open errors end it quietly, it waits a frame at a time
        /// for completion, and then it sets the clip, Length and the camera's AudioSource and
        /// rebuilds the timeline.
        /// </summary>
        IEnumerator MusicLoad()
        {
            WWW www = null;
            try
            {
                var dir = GetMusicFile();
                www = TotemoSugoiWWW.OpenLocalFile(dir);
            }
            catch (Exception e)
            {
                yield break;
            } 
            if (www == null || www.error != null)
            {
                www?.Dispose();
                yield break;
            }

            while (!www.isDone)
            {
                yield return null;
            }

            try
            {
                this.AudioClip = UnityEngine.WWWAudioExtensions.GetAudioClip(www);
                // The timeline is rebuilt to the real clip length.
                Length = AudioClip.length;
                AudioSource = MainCamera.GetComponent<AudioSource>();
                AudioSource.clip = this.AudioClip;
                UpdateTimeline();
            } catch(Exception e)
            {
                Debug.Log(e);
            }
            // The clip holds its own copy of the data.
            www.Dispose();
            yield break;
        }

        public void OnBPMEditEnd(InputField text)
        {
            // Empty text is ignored; double.Parse throws on non-numeric text, and the timeline is
            // rebuilt because measure duration depends on BPM.
            if(text.text == string.Empty)
            {
                return;
            }
            BPM = double.Parse(text.text);
            UpdateTimeline();
        }


        Chart CreateChart()
        {
            var chart  = new Chart();
            // Only the file name is stored, so the music is looked for relative to the chart on
            // the next load.
            chart.MusicFile        = Path.GetFileName(MusicFileInputField.text);
            chart.BPM              = BPM;
            chart.Note             = this.Note;
            chart.Rhythm           = Rhythm;
            chart.Timebase         = Timebase;
            chart.Length           = Length;
            // An empty field leaves StartSeconds at 0.
            if(StartSecondsInputField.text != string.Empty)
            {
                chart.StartSeconds = double.Parse(StartSecondsInputField.text);
            }

            var notes = new List<Note>();
            // The list shares the editor's Note objects.
            foreach(var n in Notes)
            {
                notes.Add(n.Value);
            }
            chart.Notes = notes;
            return chart;
        }

        void LoadChart(Chart chart)
        {
            // Opening a chart starts a fresh undo history.
            UndoBuffer.Clear();
            RedoBuffer.Clear();
            BPM                     = chart.BPM;
            BPMInputField.text      = BPM.ToString();
            this.Note               = chart.Note;
            NoteInputField.text     = this.Note.ToString();
            Rhythm                  = chart.Rhythm;
            RhythmInputField.text   = Rhythm.ToString();
            Timebase                = chart.Timebase;
            // The grid and the cursor keep their places in pixels, so their ticks follow the new
            // Timebase.
            QuantizeTick            = (int)Math.Round(Timebase * QuantizeNoteSize / TimebaseNoteSize);
            CursorTick              = (int)(Cursor.localPosition.x / TimebaseNoteSize * Timebase);
            MusicFileInputField.text= chart.MusicFile;
            StartCoroutine(MusicLoad());
            Length                  = chart.Length;
            StartSecondsInputField.text = chart.StartSeconds.ToString();
            // Notes are cleared and the timeline is rebuilt before the loaded notes are added
            // without snapshots.
            ClearNotes();

            UpdateTimeline();
            foreach(var n in chart.Notes)
            {
                AddNote(n);
            }
        }

        void ClearNotes()
        {
            // Destroys every display object and swaps in new, empty maps.
            foreach(var n in EditorEvents)
            {
                Destroy(n.Value.gameObject);
            }
            Notes = new Dictionary<int, Note>();
            EditorEvents = new Dictionary<Note, EditorEvent>();
        }

        public void TrueUWAGAKI()
        {
            SaveDialog.SetActive(false);
            // Saves to the chart file name, the path Open reads; the music is looked for beside it.
            // TrueUWAGAKI writes without asking, and OnSaveButtonClick asks first when the file
            // already exists.
            string path = ChartFileName.text;
            Chart t = CreateChart();
            // JsonUtility writes the public fields of Chart, including the Notes list.
            string json = JsonUtility.ToJson(t);
            File.WriteAllText(path, json);
        }

        public void NoMoreUWAGAKI()
        {
            SaveDialog.SetActive(false);
        }

        public void OnSaveButtonClick()
        {
            string path = ChartFileName.text;
            // An existing file opens the confirm dialog, and its buttons call TrueUWAGAKI or
            // NoMoreUWAGAKI.
            if(File.Exists(path))
            {
                SaveDialog.SetActive(true);
                return;
            }

            TrueUWAGAKI();
        }

        public void TrueOpen()
        {
            OpenDialog.SetActive(false);
            // Read, parse or load failures are only logged, and the editor keeps whatever state it
            // had reached.
            try
            {
                var fileData = File.ReadAllText(ChartFileName.text);
                Chart chart = JsonUtility.FromJson<Chart>(fileData);
                LoadChart(chart);
            } catch(Exception e)
            {
                Debug.Log(e);
            }
        }

        public void OpenDameZettai()
        {
            OpenDialog.SetActive(false);
        }

        public void OnOpenButtonClick()
        {
            // Any undo or redo history counts as edits, so the dialog asks first; its buttons call
            // TrueOpen or OpenDameZettai.
            if (UndoBuffer.Count != 0 || RedoBuffer.Count != 0)
            {
                OpenDialog.SetActive(true);
            }
            else
            {
                TrueOpen();
            }
        }

        public void TestPlay()
        {
            // Passes the current chart, the chart's directory from GetPath and the chart name.
            Game.TestPlay(CreateChart(), GetPath(), ChartFileName.text);
        }

        public void Play()
        {
            // Nothing happens until MusicLoad has set a clip; a call while playing stops playback.
            if(AudioClip == null)
            {
                return;
            }
            if(AudioSource.isPlaying )
            {
                AudioSource.Stop();
                return;
            }
            StartCoroutine(PlayUpdate());
        }

        IEnumerator PlayUpdate()
        {
            // Seconds per tick, 60 / BPM / Timebase: at 120 BPM and 960, 0.5 s spread over 960
            // ticks.
            double TickTime = (240.0 / (BPM * 4)) / Timebase;
            // An empty start seconds field counts as 0, as in CreateChart; other text that is not a
            // number throws.
            var startSeconds = StartSecondsInputField.text != string.Empty ? float.Parse(StartSecondsInputField.text) : 0;
            // A sorted list of notes from the cursor onward, taken once; notes added during
            // playback are not sounded in this run.
            var notes = Notes.Values.Where(x=>x.Tick >= CursorTick).OrderBy( x=> x.Tick).ToArray();
            int ni = 0;
            // The audio starts at the cursor's time plus the start offset.
            AudioSource.time = (float)(CursorTick * TickTime) + startSeconds;
            AudioClip.LoadAudioData();
            while (AudioSource.clip.loadState == AudioDataLoadState.Loading)
            {
                yield return null;
            }
            AudioSource.Play();
            while (AudioSource.isPlaying)
            {
                float t = AudioSource.time - startSeconds;
                if (t < 0)
                {
                    yield return null;
                }
                var n = ni < notes.Length ? notes[ni] : null; 
                double tick = (t / TickTime);
                // At most one due note is sounded per frame, so several notes due together sound
                // on consecutive frames.
                if(n != null && n.Tick <= tick)
                {
                    if (n.Type == NoteType.Makizushi)
                    {
                        AudioSource.PlayOneShot(Chew);
                    }
                    else if (n.Type == NoteType.Sushi)
                    {
                        AudioSource.PlayOneShot(Chew);
                    }
                    else if (n.Type == NoteType.Toy)
                    {
                        AudioSource.PlayOneShot(Chop);
                    }
                    ni++;
                }

                // Playback time turned back into pixels, used both for scrolling and as the
                // position of key-added notes.
                Vector2 v = new Vector2((float)(tick * TimebaseNoteSize / Timebase), 0.0f);

                // With content 72000 px, view 1000 px and x 7100, the value is 0.1.
                HorizontalScrollbar.value = v.x / (ScrollContent.sizeDelta.x - HorizontalScrollbar.GetComponent<RectTransform>().rect.width);
                // Keys add notes at the playing position without snapshots.
                if(Input.GetKeyDown(SushiKey))
                {
                    AudioSource.PlayOneShot(Chew);
                    AddNote(v, NoteType.Sushi);
                }
                if (Input.GetKeyDown(ToyKey))
                {
                    AudioSource.PlayOneShot(Chop);
                    AddNote(v, NoteType.Toy);
                }
                if (Input.GetKeyDown(MakizushiKey))
                {
                    AudioSource.PlayOneShot(Chew);
                    AddNote(v, NoteType.Makizushi);
                }
                yield return null;
            }
            yield break;
        }

        /// <summary>
        /// t == -1 で曲の終わり
        /// </summary>
        /// <param name="t"></param>
        public void ScrollCursorTick(int t)
        {
            if (t == -1)
            {
                // The song end becomes the last grid step: 360 s at 120 BPM and Timebase 960 is
                // 691200 ticks, minus 960 gives 690240.
                double tickTime = ((240.0 / BPM) / 4) / Timebase;
                t = Quantize((int)(Length / tickTime)) - QuantizeTick;
            }
            CursorTick = t;
            Cursor.localPosition = new Vector3((float)((double)t / Timebase * TimebaseNoteSize), 0, 0);

            var curpos = new Vector2((float)(CursorTick * TimebaseNoteSize / Timebase), 0.0f);
            var screen = HorizontalScrollbar.value * (ScrollContent.sizeDelta.x - HorizontalScrollbar.GetComponent<RectTransform>().rect.width);
            // The view scrolls only when the cursor lies outside the visible range, and then it
            // places the cursor at the left edge.
            if (screen <= curpos.x && curpos.x <= screen + HorizontalScrollbar.GetComponent<RectTransform>().rect.width)
            {
                return;
            }
            HorizontalScrollbar.value = curpos.x / (ScrollContent.sizeDelta.x - HorizontalScrollbar.GetComponent<RectTransform>().rect.width);
        }

        public void Copy()
        {
            var list = new List<Note>();
            foreach (var n in GetSelectedNotes())
            {
                list.Add(n);
            }
            // An empty selection keeps the earlier clipboard.
            if (list.Count == 0) 
            {
                return;
            }
            Clipboard = list; // コピーする
        }

        public void Delete()
        {
            // A snapshot is taken even when nothing is selected.
            AddSnapshot();
            // ToArray is needed because RemoveNote changes Notes, and a Dictionary throws if it is
            // changed while being enumerated.
            foreach (var n in GetSelectedNotes().ToArray())
            {
                RemoveNote(n);
            }
        }

        public void Cut()
        {
            // The clipboard is filled before Delete removes the notes.
            Copy();
            Delete();
        }

        public void Paste()
        {
            if (Clipboard == null)
            {
                return;
            }
            // One snapshot covers the whole paste.
            AddSnapshot();
            var notes = Clipboard.OrderBy( x => x.Tick).ToArray();
            int firstTick = notes[0].Tick;
            foreach (var n in notes)
            {
                // Ticks are offset from the earliest clipboard note: ticks 960 and 1440 pasted at
                // cursor 3840 land at 3840 and 4320, replacing notes that start there.
                var tick = CursorTick + n.Tick - firstTick;
                var nn = new Note(n.Type, n.Length, tick);
                AddNote(nn);
            }
        }

        public IEnumerable<Note> GetSelectedNotes()
        {
            // Lazily yields; callers that change Notes must copy the result first.
            foreach (var note in Notes)
            {
                var n = note.Value;
                var ee = EditorEvents[n];
                if (ee.IsSelected)
                {
                    yield return n;
                }
            }
        }

        public void Select(Vector3 s, Vector3 e)
        {
            var sx = (int)(s.x / TimebaseNoteSize * Timebase);
            var ex = (int)(e.x / TimebaseNoteSize * Timebase);
            foreach(var note in Notes)
            {
                var n = note.Value;
                var ee = EditorEvents[n];
                // Only x is used; a note whose end touches the start still counts, and each note
                // is either selected or unselected.
                if (n.Tick + n.Length >= sx && n.Tick < ex)
                {
                    ee.Select();
                }
                else 
                {
                    ee.Unselect();
                }

           }
        }

        public void AddSnapshot()
        {
            // Pushes the current notes and cursor; a new edit discards any redo history.
            var c = new ChartSnapshot(Notes, CursorTick);
            UndoBuffer.Push(c);
            RedoBuffer.Clear();
        }

        public void Undo()
        {
            if(UndoBuffer.Count == 0)
            {
                return;
            }
            var c = UndoBuffer.Pop();
            c.Undo(this);
            // The popped step moves to the redo stack.
            RedoBuffer.Push(c);
        }

        public void Redo()
        {
            if(RedoBuffer.Count == 0)
            {
                return;
            }
            var c = RedoBuffer.Pop();
            // The step goes back on the undo stack before it is reapplied.
            UndoBuffer.Push(c);
            c.Redo(this);
        }

        public void ShowMetaDataEditor()
        {
            this.MetaDataEditor.SetActive(true);
        }

        public void BackSelector()
        {
            // Any undo or redo history opens the confirm dialog, and its buttons call TrueBack or
            // TrueFalseBack.
            if (UndoBuffer.Count == 0 && RedoBuffer.Count == 0)
            {
                TrueBack();
            }
            else
            {
                CloseDialog.SetActive(true);
            }
        }

        public void TrueBack()
        {
            SceneManager.LoadScene("ChartSelector２");
        }

        public void TrueFalseBack()
        {
            CloseDialog.SetActive(false);
        }
    }
}
