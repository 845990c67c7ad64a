/*
 * Runs one play session of a lane rhythm game and keeps each chart's best result per difficulty in
 * a JSON file under the persistent data path, with a one-step backup. GamePlay or TestPlay puts
 * the choice in static fields and loads the Game scene. Start reads settings and those fields, and
 * LoadChart sorts the notes, opens the music and starts the Play coroutine. Play spawns items and
 * measure lines against a clock that counts a lead-in and then follows the audio, while Update
 * matches key and touch input against the spawned items each frame. When the music ends,
 * ShowClipboard tallies the judgments, updates HighScore and hands off to EndGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evrotra.Sonanoka
{
    /// <summary>
    /// JsonUtility cannot serialize a Dictionary, so the two serialization callbacks mirror Scores
    /// into the parallel names and scores lists and rebuild it from them.
    /// </summary>
    [Serializable]
    public class HighScore : ISerializationCallbackReceiver
    {

        /// <summary>
        /// Cache shared by every Load call, so once set, the file is not read again during this
        /// run.
        /// </summary>
        static HighScore Score;

        public List<string> names = new List<string>();
        public List<Score> scores = new List<Score>();

        /// <summary>
        /// Working form of the data; the two lists above only matter while serializing.
        /// </summary>
        public Dictionary<string, Score> Scores = new Dictionary<string, Score>();

        public void OnBeforeSerialize()
        {
            // Both lists are cleared and refilled in one pass, so index i of names always pairs
            // with index i of scores.
            names.Clear();
            scores.Clear();
            if (Scores != null)
            {
                foreach (KeyValuePair<string, Score> item in Scores)
                {
                    names.Add(item.Key);
                    scores.Add(item.Value);
                }
            }
        }

        public void OnAfterDeserialize()
        {
            Scores = new Dictionary<string, Score>();

            // Pairs entries only up to the shorter list: 3 names and 2 scores give 2 entries. A
            // repeated name makes Dictionary.Add throw.
            for (int i = 0; i != Math.Min(names.Count, scores.Count); i++)
            {
                Scores.Add(names[i], scores[i]);
            }
        }

        /// <summary>
        /// Returns the cache if set. If the main file exists but reading or parsing it throws, the
        /// -old backup is read instead. If that also throws, the outer catch returns an empty
        /// record. A missing main file returns an empty record without looking at the backup.
        /// </summary>
        public static HighScore Load()
        {
            if (Score != null)
            {
                return Score;
            }

            var path = Path.Combine(Application.persistentDataPath, "sonanokadata");
            var oldpath = Path.Combine(Application.persistentDataPath, "sonanokadata-old");
            try
            {
                if (File.Exists(path))
                {
                    HighScore hs;
                    try
                    {
                        hs = JsonUtility.FromJson<HighScore>(File.ReadAllText(path));
                    }
                    catch
                    {
                        hs = JsonUtility.FromJson<HighScore>(File.ReadAllText(oldpath));
                    }

                    // The assignment fills the cache and returns the same instance.
                    return Score = hs;
                }
            }
            catch
            {
                return Score = new HighScore() { Scores = new Dictionary<string, Score>() };
            }

            return Score = new HighScore() { Scores = new Dictionary<string, Score>() };
        }

        public void Save()
        {
            var path = Path.Combine(Application.persistentDataPath, "sonanokadata");
            var oldpath = Path.Combine(Application.persistentDataPath, "sonanokadata-old");
            // The JSON is built before any file is touched, so a serialization failure leaves both
            // files as they were.
            var jsn = JsonUtility.ToJson(this);
            // Rotates the current file to -old before writing, so the backup holds the previous
            // save. The old backup is deleted first because File.Move throws when the destination
            // exists.
            if (File.Exists(path))
            {
                if (File.Exists(oldpath))
                {
                    File.Delete(oldpath);
                }
                File.Move(path, oldpath);
            }
            File.WriteAllText(path, jsn);
        }

    }

    public class Game : MonoBehaviour
    {
        /// <summary>
        /// Multiplies the settings lane speed per difficulty. For example, a setting of 6 on Hard
        /// gives 6 × 1.75 = 10.5 units per second.
        /// </summary>
        Dictionary<Difficult, float> LaneSpeedMultiplier = new Dictionary<Difficult, float> {
            {Difficult.Easy,1f},
            {Difficult.Normal,1.25f},
            {Difficult.Hard,1.75f},
            {Difficult.Lunatic,2.5f},
        };

        public Image Clipboard;
        public CanvasGroup ClipboardExcellent;
        public CanvasGroup ClipboardGreat;
        public CanvasGroup ClipboardOk;
        public CanvasGroup ClipboardBad;
        public CanvasGroup ClipboardTotal;
        public Text ClipboardExcellentScore;
        public Text ClipboardGreatScore;
        public Text ClipboardOkScore;
        public Text ClipboardBadScore;
        public Text ClipboardTotalScore;

        public Text ClipboardExcellentScore2;
        public Text ClipboardGreatScore2;
        public Text ClipboardOkScore2;
        public Text ClipboardBadScore2;
        public AudioClip ClipboardAudio1;
        public AudioClip ClipboardAudio2;

        public ParticleSystem SushiFailBody;
        public ParticleSystem SushiFailArm;
        public ParticleSystem SushiSuccessBody;
        public ParticleSystem SushiSuccessArm;
        public ParticleSystem ToyFailBody;
        public ParticleSystem ToyFailArm;
        public ParticleSystem ToySuccessBody;
        public ParticleSystem ToySuccessArm;

        public SpriteRenderer Rumia;
        public SpriteRenderer RumiaArm;

        public MonoBehaviour SushiLaneObject;
        public MeasureLine MeasureLine;
        private SushiLane SushiLane;
        internal float EdgeX = 10f;
        internal float SushiX = -5f;
        public float LaneSpeed { get; protected set; }
        public Camera MainCamera;
        /// <summary>
        /// Smoothed audio position written by HighResolutionAudioTimer and read by TimeEx.
        /// </summary>
        double HighResolutionAudioTime;
        /// <summary>
        /// Music download: disposed and replaced in LoadChart, disposed again in OnDestroy.
        /// </summary>
        WWW WWW;
        public Canvas TestPlayGUI;
        public Transform RootCanvas;
        /// <summary>
        /// When empty, GetMusicFile resolves the music file against the working directory instead
        /// of the chart's folder.
        /// </summary>
        string ChartFilePath = string.Empty;
        public bool IsRunning { get; protected set; }
        /// <summary>
        /// Set only in the GamePlay path. It decides whether results are saved as high scores and
        /// whether EndGame returns to the chart selector.
        /// </summary>
        bool FromGame;
        public GameObject TestGUI;
        Metadata Meta;

        /// <summary>
        /// Seconds per beat divided by 8. At BPM 120 it is 0.5 / 8 = 0.0625 s.
        /// </summary>
        internal double MakizushiInterval;

        /// <summary>
        /// These statics outlive the scene load, carrying the chosen difficulty and chart key into
        /// the new Game instance.
        /// </summary>
        static Difficult GameDifficult = Difficult.Normal;
        static string ChartName = string.Empty;
        AudioClip GameAudioClip;

        public GameObject HighScoreText;
        public GameObject EndGameAnimation;
        void Start()
        {
            // NextMeta is consumed once, so a later scene load without GamePlay gets no title.
            Meta = NextMeta;
            NextMeta = null;
            var st = new Settings();

            SushiKey = st.Key1;
            ToyKey = st.Key2;
            SushiKey2 = st.Key3;
            ToyKey2 = st.Key4;
            OkRange = st.OkRange;
            GreatRange = st.GreatRange;
            ExcellentRange = st.ExcellentRange;

            // The settings must be read before this line, and GameDifficult must already be set by
            // GamePlay or TestPlay.
            LaneSpeed = (float)st.LaneSpeed * LaneSpeedMultiplier[GameDifficult];

            // Makes the Game scene active so objects created with Instantiate land in it. This
            // matters in test play, where the scene is loaded additively next to the editor.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("Game"));

            SushiLane = SushiLaneObject.GetComponent<SushiLane>();
            AudioSource = MainCamera.GetComponent<AudioSource>();
            // Test play gets its own GUI and plays the chart object passed to TestPlay rather than
            // a file read from disk.
            if (IsTestPlay)
            {
                TestPlayGUI.gameObject.SetActive(true);
                AutoToggle.isOn = IsAutoPlay;
                ChartFilePath = GameChartFile;
                TestGUI.SetActive(false);
                LoadChart(TestPlayChart);
            }
            else
            {
                TestPlayGUI.gameObject.SetActive(false);
            }
            if (IsGame)
            {
                TestGUI.SetActive(false);
                FromGame = true;
                // Cleared so that a later load of this scene without GamePlay is not treated as a
                // normal game.
                IsGame = false;
                ChartFilePath = GameChartFile;
                if (Meta != null)
                {
                    TitleText.text = Meta.Title + " - " + GameDifficult.ToString();
                }
                LoadChart(JsonUtility.FromJson<Chart>(File.ReadAllText(GameChartFile)));
            }

        }

        /// <summary>
        /// AudioSource.time advances in coarse steps, so while the reading is unchanged, the game
        /// time elapsed since it last changed is added. A reading held at 3.20 that last changed at
        /// game time 10.00 gives 3.23 at 10.03. Nothing is updated during the lead-in or while the
        /// audio is stopped, so the value holds while paused.
        /// </summary>
        IEnumerator HighResolutionAudioTimer()
        {
            double lastReading = -1;
            double lastReadingAt = 0;
            while (true)
            {
                yield return null;
                if (UnityEngine.Time.time - StartTime < DelayTime)
                {
                    continue;
                }
                if (!AudioSource.isPlaying)
                {
                    continue;
                }

                var t = AudioSource.time;
                if (lastReading == t)
                {
                    HighResolutionAudioTime = t + (UnityEngine.Time.time - lastReadingAt);
                    continue;
                }
                lastReadingAt = UnityEngine.Time.time;
                lastReading = t;
                HighResolutionAudioTime = t;
            }
        }
        /// <summary>
        /// Forms one continuous timeline. During the lead-in it counts the seconds since StartTime,
        /// from 0 up to DelayTime, and afterwards it is the audio time plus DelayTime. With
        /// DelayTime 2, audio at 0 gives 2 and audio at 5 gives 7. It returns 0 until a clip is
        /// assigned.
        /// </summary>
        public double TimeEx
        {
            get
            {
                if (AudioSource == null || AudioSource.clip == null)
                {
                    return 0;
                }
                if (UnityEngine.Time.time - StartTime < DelayTime)
                {
                    return UnityEngine.Time.time - StartTime;
                }
                return HighResolutionAudioTime+DelayTime;
            }
        }

        public float Time
        {
            get
            {
                return (float)TimeEx;
            }
        }

        public Chart Chart
        {
            get;
            private set;
        }


        /// <summary>
        /// The music path is relative to the chart file's folder, which is itself relative to the
        /// working directory. A chart at charts/a/x.schart naming song.ogg resolves to
        /// &lt;cwd&gt;/charts/a/song.ogg. An absolute chart path wins, because Path.Combine keeps a
        /// rooted second argument.
        /// </summary>
        private string GetMusicFile()
        {
            var musicfile = Chart.MusicFile;
            if (ChartFilePath.Length != 0)
            {
                musicfile = Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), Path.GetDirectoryName(ChartFilePath)), musicfile);
            }
            else
            {
                musicfile = Path.Combine(Directory.GetCurrentDirectory(), musicfile);
            }
            return musicfile;
        }

        private void LoadChart(Chart chart)
        {
            Chart = chart;
            // Play walks the notes with a single index and spawns each when its time comes, so
            // they must be in tick order.
            chart.Notes = chart.Notes.OrderBy(x => x.Tick).ToList();
            if (WWW != null)
            {
                // The previous download is released before a new chart replaces it.
                WWW.Dispose();
            }
            WWW = TotemoSugoiWWW.OpenLocalFile(GetMusicFile());

            StartCoroutine(Play());
        }

        /// <summary>
        /// Lead-in seconds, set in Play before StartTime.
        /// </summary>
        public float DelayTime { get; private set; }
        /// <summary>
        /// Game time at which the timeline starts, which is the end of the setup frames in Play.
        /// </summary>
        public float StartTime { get; private set; }
        /// <summary>
        /// Seconds per chart tick, set at the start of Play.
        /// </summary>
        public double TickTime { get; private set; }

        private IEnumerator Play()
        {
            Animator rumiaanim = Rumia.GetComponent<Animator>();
            int animhash = Animator.StringToHash("Anim");
            ScoreBoard.InitScore();
            // 240 / BPM is the length of four beats, /4 gives one beat and /Timebase gives one
            // tick. At BPM 120 and Timebase 480 this is 2 / 4 / 480 ≈ 0.00104 s.
            TickTime = 240.0 / Chart.BPM / 4 / Chart.Timebase;

            while (!WWW.isDone)
                yield return null;

            MakizushiInterval = (TickTime*Chart.Timebase) / 8;

            var ac = WWW.GetAudioClip();
            GameAudioClip = ac;
            var error = WWW.error;

            // On a download error EndGame runs; in test play that does nothing, and the session
            // stays idle.
            if (error != null)
            {
                EndGame();
                yield break;
            }

            AudioSource.clip = ac;

            ac.LoadAudioData();

            // Waits until the clip is no longer loading, whether it loaded or failed.
            while (ac.loadState == AudioDataLoadState.Loading)
            {
                yield return null;
            }

            int i = 0;

            // The lead-in is the time an item needs to travel from EdgeX to SushiX at LaneSpeed. For
            // example, with (10 - (-5)) / 7.5 it is 2 s.
            DelayTime = (EdgeX - SushiX) / LaneSpeed;

            yield return null;

            StartTime = UnityEngine.Time.time;

            IsRunning = true;
            // One beat in ticks, so the Anim trigger fires once per beat.
            var animtick = Chart.Timebase;
            var nextAnimTick = Chart.Timebase;
            // Ticks per measure. With Timebase 480 and Note 4 it is 1920; nextMeasureTick starts
            // at 0, so the first line is at tick 0.
            var measureTick = (int) (Chart.Timebase * Chart.Note);
            var nextMeasureTick = 0;
            var timer = HighResolutionAudioTimer();
            StartCoroutine(timer);
            // Makes sure the audio is started once, on the first unpaused frame after the lead-in.
            var isPlayed = false;
            while (true)
            {
                try
                {

                    if (!isPlayed && !IsPause && !(UnityEngine.Time.time - StartTime < DelayTime))
                    {
                        isPlayed = true;
                        AudioSource.Play();
                    }

                    // The loop ends only when every note has been spawned and the audio has
                    // started, so an empty chart still plays its music.
                    if (Chart.Notes.Count <= i)
                    {
                        if (isPlayed)
                        {
                            break;
                        }
                    }
                    else
                    {
                        var note = Chart.Notes[i];
                        // An item spawns when TimeEx − StartSeconds reaches Tick × TickTime, which
                        // is DelayTime seconds of audio before that tick's moment. With DelayTime
                        // 2, StartSeconds 0.5 and a spawntime of 0.96, it spawns 1.46 s into the
                        // lead-in, and audio time reaches 1.46 two seconds later.
                        var spawntime = note.Tick * TickTime;
                        var time = (float)(Time - Chart.StartSeconds);
                        var etick = (int)(time / TickTime);

                        // Beat animation and measure lines are advanced at most once per frame,
                        // and only while notes remain to spawn.
                        if (etick - nextAnimTick >= 0)
                        {
                            rumiaanim.SetTrigger(animhash);
                            nextAnimTick += animtick;
                        }

                        if (etick - nextMeasureTick >= 0)
                        {
                            SpawnMeasureLine(nextMeasureTick * TickTime);
                            nextMeasureTick += measureTick;
                        }



                        // At most one note spawns per frame, so notes on the same tick appear on
                        // consecutive frames.
                        if (time >= spawntime)
                        {
                            StartCoroutine(SpawnSushi(note, spawntime));
                            i++;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    break;
                }
                yield return null;
            }

            // Waits out the rest of the clip plus one second: a 120 s clip at 95 s waits 26 s.
            // This is scaled time, so a pause stretches the wait.
            yield return new WaitForSeconds(ac.length - AudioSource.time + 1);

            IsRunning = false;
            StartCoroutine(ShowClipboard());
        }

        /// <summary>
        /// Shows the results board: each row appears one second apart with a sound, and the total
        /// appears after two more seconds. One key press cuts all remaining waits and sounds, and a
        /// further press leaves through EndGame.
        /// </summary>
        IEnumerator ShowClipboard()
        {
            HighScoreText.SetActive(false);

            ClipboardExcellent.alpha = 0;
            ClipboardGreat.alpha = 0;
            ClipboardOk.alpha = 0;
            ClipboardBad.alpha = 0;
            ClipboardTotal.alpha = 0;

            var es = ScoreBoard.GetScore(JudgeType.Excellent);
            var gs = ScoreBoard.GetScore(JudgeType.Great);
            var os = ScoreBoard.GetScore(JudgeType.Ok);
            var bs = ScoreBoard.GetScore(JudgeType.Bad);

            // The second text shows the raw count times the coefficient; the first text shows the
            // product.
            ClipboardExcellentScore2.text = string.Format("{0}×{1}", es.Score, es.Coefficient);
            ClipboardGreatScore2.text = string.Format("{0}×{1}", gs.Score, gs.Coefficient);
            ClipboardOkScore2.text = string.Format("{0}×{1}", os.Score, os.Coefficient);
            ClipboardBadScore2.text = string.Format("{0}×{1}", bs.Score, bs.Coefficient);

            ClipboardExcellentScore.text = (es.Score * es.Coefficient).ToString();
            ClipboardGreatScore.text = (gs.Score * gs.Coefficient).ToString();
            ClipboardOkScore.text = (os.Score * os.Coefficient).ToString();
            ClipboardBadScore.text = (bs.Score * bs.Coefficient).ToString();

            // The total is the sum of count × coefficient over all four judgments. With
            // hypothetical coefficients, 10 Excellent at 3 and 5 Great at 2 give 40.
            var total = es.Score * es.Coefficient
                + gs.Score * gs.Coefficient
                + os.Score * os.Coefficient
                + bs.Score * bs.Coefficient;
            // Uses the cached record if one exists and creates the chart entry on first play, so
            // the saved file gains a key under ChartName.
            var hs = HighScore.Load();
            if (hs.Scores == null)
            {
                hs.Scores = new Dictionary<string, Score>();
            }
            var highscoreupdated = false;
            if (FromGame)
            {
                if (!hs.Scores.ContainsKey(ChartName))
                {
                    hs.Scores.Add(ChartName, new Score() { Scores = new Dictionary<Difficult, HighScoreData>() });
                }

                var score = hs.Scores[ChartName];
                HighScoreData highscore = null;
                // Starts at -1 so that any total, even 0, beats a missing record. Stored records
                // keep only counts and are rescored with the current coefficients.
                var hightotal = -1.0;
                if (score.Scores.ContainsKey(GameDifficult))
                {
                    highscore = score.Scores[GameDifficult];
                    hightotal = highscore.ExcellentCount * es.Coefficient
                              + highscore.GreatCount * gs.Coefficient
                              + highscore.OkCount * os.Coefficient
                              + highscore.BadCount * bs.Coefficient;
                }

                // Only a strictly higher total replaces and saves; a tie keeps the old record.
                if (hightotal < total)
                {
                    score.Scores[GameDifficult] = new HighScoreData()
                    {
                        BadCount = bs.Score,
                        ExcellentCount = es.Score,
                        OkCount = os.Score,
                        GreatCount = gs.Score,
                    };
                    hs.Save();
                    highscoreupdated = true;
                }
            }

            ClipboardTotalScore.text = total.ToString();
            Clipboard.gameObject.SetActive(true);
            var wait = 1.0f;
            var time = 0f;
            var skipped = false;
            if (!skipped)
            {
                AudioSource.PlayOneShot(ClipboardAudio1);
            }
            ClipboardExcellent.alpha = 1;
            time = UnityEngine.Time.time + wait;
            // Input.anyKeyDown stays true for the whole frame. After a break, the following wait
            // loops run in the same frame and break at once, so one press reveals every row with
            // no further sounds.
            while (UnityEngine.Time.time < time)
            {
                if (Input.anyKeyDown)
                {
                    skipped = true;
                    break;
                }
                yield return null;
            }

            if (!skipped)
            {
                AudioSource.PlayOneShot(ClipboardAudio1);
            }
            ClipboardGreat.alpha = 1;
            time = UnityEngine.Time.time + wait;
            while (UnityEngine.Time.time < time)
            {
                if (Input.anyKeyDown)
                {
                    skipped = true;
                    break;
                }
                yield return null;
            }

            if (!skipped)
            {
                AudioSource.PlayOneShot(ClipboardAudio1);
            }
            ClipboardOk.alpha = 1;
            time = UnityEngine.Time.time + wait;
            while (UnityEngine.Time.time < time)
            {
                if (Input.anyKeyDown)
                {
                    skipped = true;
                    break;
                }
                yield return null;
            }
            if (!skipped)
            {
                AudioSource.PlayOneShot(ClipboardAudio1);
            }
            ClipboardBad.alpha = 1;

            time = UnityEngine.Time.time + wait * 2;
            while (UnityEngine.Time.time < time)
            {
                if (Input.anyKeyDown)
                {
                    skipped = true;
                    break;
                }
                yield return null;
            }
            if (!skipped)
            {
                AudioSource.PlayOneShot(ClipboardAudio2);
            }

            ClipboardTotal.alpha = 1;
            if (highscoreupdated)
            {
                HighScoreText.SetActive(true);
            }
            while (true)
            {
                // Yields before checking, so the press that skipped the reveal cannot also close
                // the board.
                yield return null;
                if (Input.anyKeyDown)
                {

                    break;
                }
            }
            EndGame();
        }

        /// <summary>
        /// Acts only after a normal game; test play is closed through EndTestPlay.
        /// </summary>
        void EndGame()
        {
            if (FromGame)
            {
                StartCoroutine(LoadChartSelector());
            }
        }

        /// <summary>
        /// The animator runs on unscaled time and the wait uses realtimeSinceStartup, so both still
        /// advance if the pause menu left timeScale at 0. The new scene is held back until one real
        /// second has passed and timeScale is back to 1.
        /// </summary>
        IEnumerator LoadChartSelector()
        {
            yield return null;
            EndGameAnimation.SetActive(true);
            EndGameAnimation.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
            AsyncOperation op = SceneManager.LoadSceneAsync("ChartSelector２", LoadSceneMode.Single);
            op.allowSceneActivation = false;

            var start = UnityEngine.Time.realtimeSinceStartup;
            while (UnityEngine.Time.realtimeSinceStartup - start < 1.0f)
            {
                yield return null;
            }
            UnityEngine.Time.timeScale = 1;

            op.allowSceneActivation = true;
        }


        /// <summary>
        /// Runs the action one frame after the coroutine starts.
        /// </summary>
        IEnumerator CoroutineWrapper(Action action)
        {
            yield return null;
            action();
        }


        /// <summary>
        /// Makizushi length in world units is Length ticks × TickTime × LaneSpeed; 480 ticks ×
        /// 0.001 × 7.5 = 3.6. InverseTransformVector turns that into the roll's local scale so the
        /// sprite spans the world length, and the dish is moved along by the same amount. Both
        /// children are looked up by name in the prefab.
        /// </summary>
        Transform InstantiateSushi(Note note)
        {
            switch (note.Type)
            {
                case NoteType.None:
                    return null;
                case NoteType.Sushi:
                    return Instantiate(Sushi);
                case NoteType.Toy:
                    return Instantiate(Toy);
                case NoteType.Makizushi:
                    var o = Instantiate(Makizushi);
                    var length = (float)(note.Length * TickTime * LaneSpeed);

                    var roll = o.Find("巻きずし");
                    var rollSprite = roll.GetComponent<SpriteRenderer>();
                    var t = roll.InverseTransformVector(new Vector3(length, 0, 0));
                    rollSprite.size = new Vector2(t.x, rollSprite.size.y);
                    var dish = roll.Find("皿");
                    dish.position = new Vector3(dish.position.x + length, dish.position.y, dish.position.z);
                    return o;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Must agree with InstantiateSushi: a roll uses the same length formula, and Sushi and Toy
        /// both use the Sushi prefab's sprite bounds.
        /// </summary>
        internal float GetNoteWidth(Note note)
        {
            switch (note.Type)
            {
                case NoteType.None:
                    return 0;
                case NoteType.Sushi:
                case NoteType.Toy:
                    return Sushi.gameObject.GetComponent<SpriteRenderer>().bounds.size.x;
                case NoteType.Makizushi:
                    return (float)(note.Length * TickTime * LaneSpeed);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Inclusive on both sides: an offset exactly equal to ±OkRange counts as a hit.
        /// </summary>
        public bool Hit(double time)
        {
            return time >= -OkRange && time <= OkRange;
        }

        /// <summary>
        /// True once the effect is within d seconds of its duration or has stopped. Passing the
        /// frame delta catches its last frame.
        /// </summary>
        bool IsParticleEnding(ParticleSystem ps, float d)
        {
            if (ps.time >= ps.main.duration - d)
            {
                return true;
            }

            return !ps.isPlaying;
        }

        /// <summary>
        /// Only the alpha changes; the sprites stay enabled.
        /// </summary>
        void HideRumia()
        {
            RumiaArm.color = new Color(1, 1, 1, 0);
            Rumia.color = new Color(1, 1, 1, 0);
        }

        void ShowRumia()
        {
            RumiaArm.color = new Color(1, 1, 1, 1);
            Rumia.color = new Color(1, 1, 1, 1);
        }

        void HideParticle(ParticleSystem ps)
        {
            ps.Stop();
            ps.Clear();
        }

        /// <summary>
        /// Stops and clears all eight effects and restores the base sprite, so no effect stays
        /// frozen under the pause menu.
        /// </summary>
        void HideAnimRumia()
        {
            HideParticle(SushiSuccessBody);
            HideParticle(SushiSuccessArm);
            HideParticle(ToySuccessBody);
            HideParticle(ToySuccessArm);
            HideParticle(SushiFailBody);
            HideParticle(SushiFailArm);
            HideParticle(ToyFailBody);
            HideParticle(ToyFailArm);
            ShowRumia();
        }

        void Update()
        {
            // While paused, the audio is held each frame and only Escape resumes, through No.
            if (IsPause)
            {
                if (AudioSource != null)
                {
                    AudioSource.Pause();
                }
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    No();
                }
                return;
            }

            var delta = UnityEngine.Time.deltaTime;
            // The base sprite returns only when all four arm effects are ending; the body effects
            // are not checked.
            if (IsParticleEnding(SushiFailArm, delta)
                 && IsParticleEnding(SushiSuccessArm, delta)
                 && IsParticleEnding(ToyFailArm, delta)
                 && IsParticleEnding(ToySuccessArm, delta))
            {
                ShowRumia();
            }

            // Input is ignored before Play has set up the timeline and after it finishes.
            if (!IsRunning)
            {
                return;
            }


            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ShowMenu();
            }

            var sushi = Input.GetKeyDown(SushiKey) || Input.GetKeyDown(SushiKey2);
            var toy = Input.GetKeyDown(ToyKey) || Input.GetKeyDown(ToyKey2);
            // The Pressed copies keep what was pressed this frame. CheckHit may clear sushi and toy
            // as it consumes them.
            var sushiPressed = sushi;
            var toyPressed = toy;
            if (Input.touchSupported)
            {
                foreach (var touch in Input.touches)
                {
                    if (touch.phase == TouchPhase.Began)
                    {

                        // A touch on the right half counts as toy and one on the left half as
                        // sushi. HalfWidth uses integer division.
                        var HalfWidth = Screen.width / 2;
                        if (touch.position.x > HalfWidth)
                        {
                            toy = true;
                        }
                        else
                        {
                            sushi = true;
                        }
                    }
                }
            }
            // Set again so that touches also count as pressed.
            toyPressed = toy;
            sushiPressed = sushi;

            SushiBaseObject e = null;
            var edst = 0.0;

            SushiBaseObject l = null;

            // SushiSet is in spawn order. The first item whose CheckHit returns true is the hit,
            // and it may clear the flags passed by ref. Among items before it, only the first one
            // out of range and judged Bad is removed as a miss, so at most one miss is counted per
            // frame.
            foreach (var item in SushiSet)
            {
                if (item.CheckHit(ref sushi, ref toy))
                {
                    edst = item.Distance;
                    e = item;
                    break;
                }
                if (l == null && !item.IsRange && item.Judge() == JudgeType.Bad)
                {
                    l = item;
                }
            }
            if (l != null)
            {
                InstantiateJudge(JudgeType.Bad);
                SushiSet.Remove(l);
            }

            if (e != null)
            {
                // The animation side follows the original press, preferring sushi when both were
                // pressed.
                if (sushiPressed)
                {
                    HideRumia();
                    SushiSuccessBody.Play();
                    SushiSuccessArm.Play();

                }
                else if (toyPressed)
                {
                    HideRumia();
                    ToySuccessBody.Play();
                    ToySuccessArm.Play();
                }
                // The judgment is taken before the item is destroyed, and InstantiateJudge adds it
                // to the score.
                var j = e.Judge();

                InstantiateJudge(j);
                e.DestroyHitSushi();
            }
            else
            {
                // The input was consumed without a judged hit item, so the success animation for
                // its side is shown.
                if (!sushi && sushiPressed)
                {
                    HideRumia();
                    SushiSuccessBody.Play();
                    SushiSuccessArm.Play();
                }
                else if (!toy && toyPressed)
                {
                    HideRumia();
                    ToySuccessBody.Play();
                    ToySuccessArm.Play();
                }
            }

            // Input still set here was not consumed by any item, so it plays the fail effect and
            // the wind noise, with sushi preferred when both sides are set.
            if (sushi || toy)
            {
                if (sushi)
                {
                    HideRumia();
                    SushiFailBody.Play();
                    SushiFailArm.Play();
                }
                else if (toy)
                {
                    HideRumia();
                    ToyFailBody.Play();
                    ToyFailArm.Play();
                }
                AudioSource.PlayOneShot(WindNoise);
            }

        }

        /// <summary>
        /// The windows are checked narrowest first. With Excellent 0.05, Great 0.1 and Ok 0.15, an
        /// offset of 0.07 is Great and -0.2 is Bad. If the settings break that nesting, the first
        /// window that matches still wins.
        /// </summary>
        public JudgeType Judge(double time)
        {
            if (time >= -ExcellentRange && time <= ExcellentRange)
            {
                return JudgeType.Excellent;
            }

            if (time >= -GreatRange && time <= GreatRange)
            {
                return JudgeType.Great;
            }

            if (time >= -OkRange && time <= OkRange)
            {
                return JudgeType.Ok;
            }

            return JudgeType.Bad;
        }

        void InstantiateJudge(JudgeType j)
        {

            // Every judgment is counted before its prefab is shown, including the Bad ones from
            // missed items.
            ScoreBoard.Increment(j);
            switch (j)
            {
                case JudgeType.Bad:
                    Instantiate(BadPrefab);
                    break;
                case JudgeType.Ok:
                    Instantiate(OkPrefab);
                    break;
                case JudgeType.Great:
                    Instantiate(GreatPrefab);
                    break;
                case JudgeType.Excellent:
                    Instantiate(ExcellentPrefab);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The item leaves SushiSet first, so Update stops matching it. A non-Bad item plays its
        /// Eat trigger instead of being destroyed here, unless it has no Animator.
        /// </summary>
        public void DestroySushi(SushiBaseObject s, bool isBad = false, bool showJudge = true)
        {
            var inSet = SushiSet.Remove(s);
            if (isBad)
            {
                // An item already judged and dropped from the set counts once.
                if (showJudge && inSet)
                {
                    InstantiateJudge(JudgeType.Bad);
                }
                Destroy(s.gameObject);
            }
            else
            {
                var anim = s.gameObject.GetComponent<Animator>();
                if (anim == null)
                {
                    Destroy(s.gameObject);
                    return;
                }
                anim.enabled = true;
                anim.SetTrigger("Eat");
            }
        }

        void SpawnMeasureLine(double startTime)
        {
            var o = Instantiate(MeasureLine);
            // Passes the measure start in seconds, which is the tick converted through TickTime.
            o.GetComponent<MeasureLine>().StartTime = startTime;
        }

        /// <summary>
        /// Finishes in the same call. The item is given the game, its width and its start time, and
        /// is then added to SushiSet so Update can judge it.
        /// </summary>
        IEnumerator SpawnSushi(Note note, double startTime)
        {

            var o = InstantiateSushi(note);
            var width = GetNoteWidth(note);
            var script = o.GetComponent<SushiBaseObject>();
            script.Init(this, width, startTime, note);
            SushiSet.Add(script);
            yield break;
        }

        public AudioSource AudioSource;

        public AudioClip Chop;
        public AudioClip Chew;

        public Transform Sushi;
        public Transform Toy;

        /// <summary>
        /// Live items in spawn order; Update and DestroySushi keep it current.
        /// </summary>
        List<SushiBaseObject> SushiSet = new List<SushiBaseObject>();

        public double MakizushiPerSecond = 5f;

        public Transform Makizushi;

        public GameObject BadPrefab;
        public GameObject OkPrefab;
        public GameObject GreatPrefab;
        public GameObject ExcellentPrefab;

        /// <summary>
        /// Key names for Input.GetKeyDown(string), copied from Settings in Start; each lane accepts
        /// two keys.
        /// </summary>
        internal string SushiKey;
        internal string ToyKey;
        internal string SushiKey2;
        internal string ToyKey2;

        private void OnDestroy()
        {
            if (WWW != null)
            {
                WWW.Dispose();
            }
        }

        /// <summary>
        /// Set by ShowMenu and cleared by No; while it is true, Update and the audio start in Play
        /// are held.
        /// </summary>
        bool IsPause;

        public AudioClip WindNoise;
        public ScoreBoard ScoreBoard;

        /// <summary>
        /// Judgment half-windows copied from Settings in Start, in the same unit as the offsets
        /// passed to Judge and Hit.
        /// </summary>
        double OkRange;
        double GreatRange;
        double ExcellentRange;


        public void OnTestPlayEndClick()
        {
            EndTestPlay();
        }

        /// <summary>
        /// Toggles only the audio; IsPause and timeScale are left alone.
        /// </summary>
        public void OnTestPlayPauseClick()
        {
            if (AudioSource.isPlaying)
            {
                AudioSource.Pause();
            }
            else
            {
                AudioSource.UnPause();
            }
        }

        /// <summary>
        /// ChartFilePath is set before LoadChart, so the music is found next to the typed chart
        /// path.
        /// </summary>
        public void OnLoadButtonClick(InputField i)
        {
            var path = i.text;

            var c = JsonUtility.FromJson<Chart>(File.ReadAllText(path));
            ChartFilePath = path;
            LoadChart(c);
        }

        /// <summary>
        /// Static fields carry the choice across the scene load. Start reads them and clears IsGame
        /// and NextMeta.
        /// </summary>
        internal static AsyncOperation GamePlay(string path, Difficult d, string c, Metadata meta)
        {
            IsGame = true;
            GameChartFile = path;
            GameDifficult = d;
            ChartName = c;
            NextMeta = meta;
            return SceneManager.LoadSceneAsync("Game", LoadSceneMode.Single) ;
        }


        /// <summary>
        /// Static so that TestPlay can hand the chart to the Game instance that Start creates after
        /// the scene load.
        /// </summary>
        static bool IsTestPlay = false;
        static Chart TestPlayChart = null;
        static Scene Scene;
        internal static string GameChartFile;
        internal static bool IsGame;

        /// <summary>
        /// Hides the editor scene's root objects and loads Game on top of it. GameChartFile is a
        /// dummy name inside the chart folder, so GetMusicFile resolves the music relative to that
        /// folder.
        /// </summary>
        internal static void TestPlay(Chart chart, string path, string chartFile)
        {
            TestPlayChart = chart;
            GameChartFile = Path.Combine(path, "dummy.schart");
            IsTestPlay = true;
            // Remembered so that EndTestPlay can reactivate and restore this scene.
            Scene = SceneManager.GetActiveScene();
            foreach (var item in Scene.GetRootGameObjects())
            {
                item.SetActive(false);
            }
            // The difficulty comes from the inner extension of the chart file name, without its
            // dot. If parsing fails, it stays Normal.
            var dname = Path.GetExtension(Path.GetFileNameWithoutExtension(chartFile)).TrimStart('.');
            GameDifficult = Difficult.Normal;
            try
            {
                // Parsing ignores case: "song.hard.schart" gives "song.hard", then ".hard", then
                // "hard", which matches Hard if Difficult has that member.
                GameDifficult = (Difficult) Enum.Parse(typeof(Difficult), dname, true);
            }
            catch
            {
            }
            SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive);
        }

        /// <summary>
        /// Polls the operation once per frame and calls back after it completes.
        /// </summary>
        static IEnumerator AsyncWaiter(AsyncOperation a, Action callback)
        {
            while (!a.isDone)
            {
                yield return null;
            }
            callback();
        }

        static Metadata NextMeta;

        /// <summary>
        /// Test play ends by unloading the Game scene. Objects holding a ChartEditor are
        /// reactivated at once and host the waiter, since this object goes away with the unloaded
        /// scene. Every root object is reactivated after the unload finishes.
        /// </summary>
        void EndTestPlay()
        {
            IsRunning = false;
            IsTestPlay = false;
            TestPlayChart = null;
            // The pause menu may have left timeScale at 0, which would freeze the editor.
            UnityEngine.Time.timeScale = 1;
            var op = SceneManager.UnloadSceneAsync("Game");
            SceneManager.SetActiveScene(Scene);
            foreach (var item in Scene.GetRootGameObjects())
            {
                var chartEditor= item.GetComponent<ChartEditor>();

                if (chartEditor!= null)
                {
                    item.SetActive(true);
                    chartEditor.StartCoroutine(AsyncWaiter(op, () =>
                    {
                        foreach (var gameobj in Scene.GetRootGameObjects())
                        {
                            gameobj.SetActive(true);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Static so the toggle state carries over between test plays; Start copies it into
        /// AutoToggle.
        /// </summary>
        public static bool IsAutoPlay { get; set; }

        public Toggle AutoToggle;

        public void TestPlayAutoToggleChanged()
        {
            IsAutoPlay = AutoToggle.isOn;
        }


        public GameObject Overlay;
        public GameObject Menu;
        public Text TitleText;
        /// <summary>
        /// Setting timeScale to 0 freezes Time.time, which holds the lead-in, TimeEx and spawning
        /// along with the audio.
        /// </summary>
        void ShowMenu()
        {
            HideAnimRumia();
            IsPause = true;
            AudioSource.Pause();
            Overlay.SetActive(true);
            Menu.SetActive(true);
            UnityEngine.Time.timeScale = 0;
        }

        /// <summary>
        /// Undoes ShowMenu step for step, with timeScale back to 1 and the audio resumed.
        /// </summary>
        public void No()
        {
            IsPause = false;
            Overlay.SetActive(false);
            Menu.SetActive(false);
            AudioSource.UnPause();
            UnityEngine.Time.timeScale = 1;
        }

        /// <summary>
        /// Stops input handling and calls EndGame. Outside a normal game, nothing else happens and
        /// timeScale stays as the menu left it.
        /// </summary>
        public void Yes()
        {
            IsRunning = false;
            EndGame();
        }
    }
}
