/*
 * Drives a looping carousel menu of charts. On start it scans the charts folder for metadata and
 * chart files, puts fixed menu entries and an optional update notice in front of them, and lays
 * out five tiles with the middle one selected. The arrow keys or the public Left and Right methods
 * shift the tiles by one: coroutines tween each tile to its neighbour's slot, and the large detail
 * panel is swapped for the new centre entry. Index, AnimCount, Preparing and EndAnimationFlag are
 * shared between the input methods and the coroutines. Choosing a difficulty starts an
 * asynchronous scene load that is released after a short real-time delay.
 */
namespace Evrotra.Sonanoka
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.UI;

	public class ChartSelector : MonoBehaviour
	{
		public AudioSource AudioSource;
		public AudioClip OK;
		public AudioClip Seek;
		public RectTransform ChartPanel;
		public RectTransform OpenEditorPanel;
		public RectTransform StoryPanel;
		public RectTransform NewsPanel;
		public GameObject CurrentChartPanel;

		public Text Description;

		public RectTransform Ita0;
		public RectTransform ItaR;
		public RectTransform[] ItaList = new RectTransform[5];
		public Canvas RootCanvas;

		/// <summary>
		/// Slot of the selected tile in Item; MoveLeft also compares a tile's slot against it to
		/// pick the resize phase.
		/// </summary>
		private int Center = 2;
		/// <summary>
		/// Tiles on screen, left to right; each carries an ItemIndex holding the ItemList position
		/// it shows.
		/// </summary>
		private List<GameObject> Item = new List<GameObject>();
		private List<ViewItem> ItemList;
		private string ChartsPath;
		public Text VersionText;

		private HighScore highScore;

		/// <summary>
		/// Entry in the detail panel. UpdateChartPanel sets it, and CreateDescriptionText, the
		/// SelectChart methods and PlayGame read it.
		/// </summary>
		private ViewItem Current;
		/// <summary>
		/// Set when Right is called mid-animation; Update keeps calling Right while it stays set,
		/// and rightQueued does the same for Left.
		/// </summary>
		private bool leftQueued;
		private bool rightQueued;
		private float animAval;

		/// <summary>
		/// Groups files under ./charts, subfolders included, by base name: "x.smeta" supplies
		/// metadata and "x.&lt;difficulty&gt;.schart" adds a chart. A file that fails to read or
		/// parse is logged and skipped without stopping the scan.
		/// </summary>
		private void GetChartList()
		{
			ChartsPath = "./charts/";
			if (!Directory.Exists(ChartsPath))
			{
				try
				{
					Directory.CreateDirectory(ChartsPath);
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}
			var avails = new Dictionary<string, ViewItem>();
			// If the folder could not be created, nothing is scanned and the list ends up empty.
			var files = Directory.Exists(ChartsPath) ? Directory.GetFiles(ChartsPath, "*", SearchOption.AllDirectories) : new string[0];
			foreach (var file in files)
			{
				try
				{
					var ext = Path.GetExtension(file);
					if (ext.Equals(".smeta", StringComparison.OrdinalIgnoreCase))
					{
						var name = Path.GetFileNameWithoutExtension(file);
						var m = JsonUtility.FromJson<Metadata>(File.ReadAllText(file));
						// A .smeta read after its charts replaces the title-only placeholder that
						// the .schart branch created.
						if (avails.ContainsKey(name)) avails[name].Metadata = m;
						else avails.Add(name, new ViewItem() { Metadata = m, Difficult = new List<ChartFile>(), ChartPanel = this.ChartPanel });
					}
					else if (ext.Equals(".schart", StringComparison.OrdinalIgnoreCase))
					{
                        string nameWithDifficulty = Path.GetFileNameWithoutExtension(file);
						// For "song.hard.schart", nameWithDifficulty is "song.hard", diff is
						// ".hard" (parsed case-insensitively to Difficult.Hard) and the base name
						// is "song". A missing or unknown suffix throws, so that file is skipped.
						var diff = Path.GetExtension(nameWithDifficulty);
						var difficult = (Difficult)Enum.Parse(typeof(Difficult), diff.Substring(1), true);
						var name = Path.GetFileNameWithoutExtension(nameWithDifficulty);
                        // Charts with no .smeta still get an entry, titled with the base name.
                        if (!avails.ContainsKey(name)) avails.Add(name, new ViewItem() { Metadata = new Metadata() { Title = name }, Difficult = new List<ChartFile>(), ChartPanel = this.ChartPanel });
						avails[name].Difficult.Add(new ChartFile() { Difficult = difficult, Path = file });
					}
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}
			ItemList = avails.Select(x => x.Value).ToList();
		}

		/// <summary>
		/// Any exception is swallowed, so the menu still loads without the notice.
		/// </summary>
		private void GetNews()
		{
			try
			{
				var ver = SonanokaVersion.DownloadLatestVersion();
				if (SonanokaVersion.IsLatest(ver)) return;
				var info = SonanokaVersion.DownloadInfo(ver);
				// Position 3 is right after the three fixed entries that Start inserts before
				// calling this.
				ItemList.Insert(3, new ViewItem() { ChartPanel = this.NewsPanel, Metadata = new Metadata() { Title = "更新案内", Description = info } });
			}
			catch { }
		}

		private void Start()
		{
			VersionText.text = "1.1.0f";
			highScore = HighScore.Load();
			GetChartList();
			ItemList.Insert(0, new ViewItem()
				{
					ChartPanel = this.OpenEditorPanel,
					Metadata = new Metadata()
					{
						Title = "譜面エディタ",
						Description = "<size=20>譜面エディタ(おまけ)</size>"
					}
				});
			ItemList.Insert(1, new ViewItem()
				{
					ChartPanel = this.StoryPanel,
					Metadata = new Metadata()
					{
						Title = "ストーリー",
						Description = "にとりが寿司屋作ったよ。\n"
							+ "にとり作の寿司職人マシーンが狂ってリズミカルに寿司とお子様セット用おもちゃをレーンに出すようになっちゃったよ。\n"
							+ "これは面白そうなゲームが作れそうだと思ったにとりはルーミアをテストプレイヤーに呼んだよ。"
					}
				});
			ItemList.Insert(2, new ViewItem()
				{
					ChartPanel = this.StoryPanel,
					Metadata = new Metadata()
					{
						Title = "操作説明",
						Description = "<i><b>譜面選択画面</b></i>\r\n"
							+ "←→キーまたは矢印ボタンで譜面選択\r\n"
							+ "クリックまたはLキーでLunatic HキーでHard NキーでNormal EキーでEasy\r\n"
							+ "<i><b>ゲーム</b></i>\r\n"
							+ "ZまたはN:寿司を食べる\r\n"
							+ "XまたはM:おもちゃを弾く\r\n"
							+ "巻きずしは寿司キーとおもちゃキー連打 Escで中断\r\n"
							+ "Alt+Enterでフルスクリーン"
					}
				});
			GetNews();
			const int def = 5;
			// Index is static and keeps its value across instances; from its initial 5 it becomes
			// 0 here. With five ItaList entries the loop builds tiles for items 0 to 4, leaves
			// Index at 5 (one past the rightmost tile) and stores 2, the centre tile's item, in
			// index.
			Index -= def;
			int index = Index - Center - 1;
			int cnt = 0;
			foreach (var item in ItaList)
			{
				if (cnt == Center)
					index = Index;
				Item.Add(Add(item, Index++));
				++cnt;
			}
			var rect = GameObject.Instantiate<RectTransform>(GetViewItem(index).ChartPanel);
			rect.SetParent(RootCanvas.transform, true);
			rect.localScale = Vector3.one;
			CurrentChartPanel = rect.gameObject;
			GameObject.Destroy(CurrentChartPanel.GetComponent<Animator>());
			UpdateChartPanel(index);
		}

		/// <summary>
		/// Wraps any integer onto ItemList so the carousel loops. With 7 items, -3 gives 7 - 3 = 4
		/// and 9 gives 2. For -7 the first step gives 7, which the second check turns into 0. The
		/// fixed entries are inserted before any call, so Count is not zero.
		/// </summary>
		private ViewItem GetViewItem(int index)
		{

			if (index < 0) index = ItemList.Count - (-index % ItemList.Count);
            if (index >= ItemList.Count) index %= ItemList.Count;
			return ItemList[index];
		}

		/// <summary>
		/// Current is set first because CreateDescriptionText reads it. A panel lacking a Canvas
		/// child with an Easy button stops once its text is set. Otherwise all four difficulty
		/// buttons are hidden, and only those the entry has charts for are re-shown and wired to
		/// the matching SelectChart method.
		/// </summary>
		private void UpdateChartPanel(int index)
		{
			var item = GetViewItem(index);
			this.Current = item;
			if (item.Metadata == null) return;
			this.Description.text = item.Metadata.Description;
			var cp = CurrentChartPanel.GetComponent<RectTransform>();
			cp.GetComponentInChildren<Text>().text = CreateDescriptionText(item.Metadata);
			var trans = cp.Find("Canvas");
			if(trans == null) return;
			if(trans.Find("Easy") == null) return;
			trans.Find("Easy").gameObject.SetActive(false);
			trans.Find("Hard").gameObject.SetActive(false);
			trans.Find("Normal").gameObject.SetActive(false);
			trans.Find("Lunatic").gameObject.SetActive(false);
			foreach (var files in item.Difficult)
			{
				if(files.Difficult == Difficult.Easy)
				{
					var canvas = trans.Find("Easy");
					canvas.gameObject.SetActive(true);
					canvas.GetComponent<Button>().onClick.AddListener(SelectChartE);
				}
				if (files.Difficult == Difficult.Hard)
				{
					var canvas = trans.Find("Hard");
					canvas.gameObject.SetActive(true);
					canvas.GetComponent<Button>().onClick.AddListener(SelectChartH);
				}
				if (files.Difficult == Difficult.Normal)
				{
					var canvas = trans.Find("Normal");
					canvas.gameObject.SetActive(true);
					canvas.GetComponent<Button>().onClick.AddListener(SelectChartN);
				}
				if (files.Difficult == Difficult.Lunatic)
				{
					var canvas = trans.Find("Lunatic");
					canvas.gameObject.SetActive(true);
					canvas.GetComponent<Button>().onClick.AddListener(SelectChartL);
				}
			}
		}

		private string CreateDescriptionText(Metadata m)
		{
			// Entries without a chart list show only their description. Chart entries list
			// whichever credits are set, then their high scores.
			if (Current.Difficult == null) return m.Description;
			string text = string.Empty;
			if(!string.IsNullOrEmpty(m.Author)) text += "\n譜面作成者:" + m.Author;
			if (!string.IsNullOrEmpty(m.Composer)) text += "\n作曲者:" + m.Composer;
			if (!string.IsNullOrEmpty(m.Original)) text += "\n原曲:" + m.Original;
			if (!string.IsNullOrEmpty(m.Arranger)) text += "\n編曲者:" + m.Arranger;
			if (Current.Difficult.Count > 0)
			{
				// Stripping both extensions from the first chart's path gives the song's base
				// name. PlayGame builds the same name, and it is used here as the score key, with
				// one line per stored difficulty.
				var name = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(this.Current.Difficult[0].Path));
				if (highScore != null && highScore.Scores != null && highScore.Scores.ContainsKey(name))
				{
					var scores = highScore.Scores[name];
					if (scores != null && scores.Scores != null)
					{
						text += "\nハイスコア";
						foreach (var difficultyScore in scores.Scores)
						{
							text += string.Format("\n{0}:{1}", difficultyScore.Key, difficultyScore.Value.Total);
						}
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Each change gets a fresh copy of the entry's panel prefab, so listeners added by
		/// UpdateChartPanel never pile up from earlier entries.
		/// </summary>
		private void ChangeChartPanel(int index)
		{
			GameObject.Destroy(CurrentChartPanel);
			var item = GetViewItem(index);
			var rect = GameObject.Instantiate<RectTransform>(item.ChartPanel);
			rect.SetParent(RootCanvas.transform, true);
			rect.localScale = Vector3.one;
			CurrentChartPanel = rect.gameObject;
			UpdateChartPanel(index);
		}

		/// <summary>
		/// The stored position is unwrapped and may be negative or past the end; GetViewItem wraps
		/// it.
		/// </summary>
		private class ItemIndex : MonoBehaviour
		{
			public int Index;
		}

		/// <summary>
		/// Passing false to SetParent keeps the template's local layout under the root canvas.
		/// Removing the Animator leaves the tile's motion to the MoveLeft coroutines.
		/// </summary>
		private GameObject Add(RectTransform item, int index)
		{
			var r = GameObject.Instantiate<RectTransform>(item);
			r.SetParent(RootCanvas.transform, false);
			GameObject.Destroy(r.gameObject.GetComponent<Animator>());
			var viewItem = GetViewItem(index);
			r.gameObject.AddComponent<ItemIndex>().Index = index;
			r.GetComponentInChildren<Text>().fontSize = 26;
			r.GetComponentInChildren<Text>().text = viewItem.Metadata.Title;
			return r.gameObject;
		}
		/// <summary>
		/// One past the ItemList position of the rightmost tile. Left uses it and increments it;
		/// Right decrements it.
		/// </summary>
		static int Index = 5;
		/// <summary>
		/// During a shift this only queues itself and makes running tweens jump to their end.
		/// Otherwise each tile tweens to its right neighbour's slot, the last one fades out, and a
		/// tile from Ita0 is inserted at the left.
		/// </summary>
		public void Right()
		{
			int N = 1;
			if (Preparing || AnimCount > 0)
			{
				this.leftQueued = true;
				EndAnimationFlag = true;
				return;
			}
			AudioSource.PlayOneShot(Seek);
			Preparing = true;
			EndAnimationFlag = false;
			leftQueued = false;
			rightQueued = false;
			// Coroutines count this down as they finish; Left and Right are deferred while it is
			// positive.
			AnimCount = Item.Count;
			foreach (var item in Item)
			{
				StartCoroutine(MoveLeft(item, N - 1, N != Item.Count ? Item[N] : null, true));
				++N;
			}
			Item.Remove(Item[Item.Count - 1]);
			// With Index 5 and tiles 0 to 4, Item.Count is 4 after the removal, so the new tile
			// shows 5 - 4 - 2 = -1, the item left of 0. Index becomes 4, again one past the new
			// rightmost tile, 3.
			var i = Add(Ita0, Index -- - Item.Count - 2);
			Item.Insert(0, i);
			ChangeChartPanel(Item[Center].GetComponent<ItemIndex>().Index);
			StartCoroutine(MoveLeft(i, 1, Item[1], true));
			// The coroutines wait on Preparing, so all of them read their start and end states
			// before any tile moves.
			Preparing = false;
		}
		/// <summary>
		/// Mirrors Right: tiles tween to their left neighbour's slot, the first fades out, and a
		/// tile from ItaR showing item Index is appended.
		/// </summary>
		public void Left()
		{
			int N = 1;
			if (Preparing || AnimCount > 0)
			{
				this.rightQueued = true;
				EndAnimationFlag = true;
				return;
			}
			AudioSource.PlayOneShot(Seek);
			Preparing = true;
			rightQueued = false;
			EndAnimationFlag = false;
			leftQueued = false;
			AnimCount = Item.Count;
			foreach (var item in Item)
			{
				StartCoroutine(MoveLeft(item, N - 1, N - 2 != -1 ? Item[N - 2] : null, false));
				++N;
			}
			Item.Remove(Item[0]);
			var i = Add(ItaR, Index++);
			Item.Add(i);
			ChangeChartPanel(Item[Center].GetComponent<ItemIndex>().Index);
			StartCoroutine(MoveLeft(i, Item.Count - 1, Item[Item.Count - 2], false));
			Preparing = false;
		}

		private void PlayOK()
		{
			AudioSource.PlayOneShot(OK);
			this.Description.text = "Now loading...";
		}

		/// <summary>
		/// The load starts with activation held. WaitGame releases it once WaitTime seconds of real
		/// time pass, a clock that ignores the time scale, while the OK sound, the loading text and
		/// WaitAnim show.
		/// </summary>
		public void PlayGame(ChartFile chartFile, Difficult d)
		{
			PlayOK();
			WaitAnim.SetActive(true);
			var op = Game.GamePlay(chartFile.Path, d, Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(chartFile.Path)), Current.Metadata);
			op.allowSceneActivation = false;
			StartCoroutine(WaitGame(op, this.WaitTime));
		}

		private float WaitTime = 1f;
		private IEnumerator WaitGame(AsyncOperation op, float time)
		{
			float start = Time.realtimeSinceStartup;
			
			while (Time.realtimeSinceStartup - start < time)
			{
				yield return null;
			}
			op.allowSceneActivation = true;
		}


		public void SelectChartE()
		{
			// With no chart list or no chart of this difficulty, this does nothing, so the key has
			// no effect on non-chart entries; the other three SelectChart methods work the same
			// way.
			var files = Current.Difficult?.Where(x => x.Difficult == Difficult.Easy).FirstOrDefault();
			if (files == null) return;
			PlayGame(files, Difficult.Easy);
		}

		public void SelectChartN()
		{
			var files = Current.Difficult?.Where(x => x.Difficult == Difficult.Normal).FirstOrDefault();
			if (files == null) return;
			PlayGame(files, Difficult.Normal);
		}
		public void SelectChartH()
		{
			var files = Current.Difficult?.Where(x => x.Difficult == Difficult.Hard).FirstOrDefault();
			if (files == null) return;
			PlayGame(files, Difficult.Hard);
		}
		public void SelectChartL()
		{
			var files = Current.Difficult?.Where(x => x.Difficult == Difficult.Lunatic).FirstOrDefault();
			if (files == null) return;
			PlayGame(files, Difficult.Lunatic);
		}
		IEnumerator Wait(GameObject item)
		{
			yield return null;
			item.GetComponent<Animator>().SetBool("Left_", true);
		}
		/// <summary>
		/// Smoothstep: maps 0..1 to 0..1 with zero slope at both ends. For example, 0.25 gives
		/// 0.15625 and 0.5 gives 0.5.
		/// </summary>
		private float easeineaseout(float t)
		{
			return t * t * (3 - 2 * t);
		}

		/// <summary>
		/// When set, every tween loop in MoveLeft uses t = 1 and ends on its next step.
		/// </summary>
		private bool EndAnimationFlag = false;

		/// <summary>
		/// Tweens a tile toward old's position, size, colours and label position. With no old, the
		/// tile moves 100 units (left when left is true) while fading to transparent, then is
		/// destroyed. Targets are read before waiting on Preparing. The tile leaving the centre
		/// resizes over 0.1 s before its 0.5 s move; the one arriving (slot Center-1 if left, else
		/// Center+1) resizes after.
		/// </summary>
		private IEnumerator MoveLeft(GameObject item, int i, GameObject old, bool left)
		{
			var r = item.GetComponent<RectTransform>();
			Image image = item.GetComponent<Image>();
			Color cs = image.color;
			Vector3 s = r.localPosition;
			Vector3 e;
			Vector3 te = new Vector3();
			Vector2 ss = r.sizeDelta;
			Vector2 se;
			Color ce;
			Text text = item.GetComponentInChildren<Text>();
			RectTransform tr = item.GetComponentInChildren<Text>().GetComponent<RectTransform>();
			Vector3 ts = new Vector3();
			Color tcs = new Color();
			if (text != null)
			{
				ts = text.GetComponent<RectTransform>().localPosition;
				tcs = text.color;
			}

			Color tce = new Color();

			if (old == null)
			{
				e = s;
				e.x += left ? -100 : 100;
				se = ss;
				ce = new Color(1, 1, 1, 0);
				tce = new Color(0, 0, 0, 0);
			}
			else
			{
				ce = old.GetComponent<Image>().color;
				e = old.GetComponent<RectTransform>().localPosition;
				se = old.GetComponent<RectTransform>().sizeDelta;
				// If the target has no label, this tile's label is left unchanged in every phase.
				if (old.GetComponentInChildren<Text>() == null) text = null;
				else
				{
					te = old.GetComponentInChildren<Text>().GetComponent<RectTransform>().localPosition;
					tce = old.GetComponentInChildren<Text>().color;
				}
			}
			while (Preparing) yield return null;
			float times = 0f;
			if (i == Center)
			{
				times = Time.time;
				while (true)
				{
					float t = (Time.time - times) / 0.1f;
					if (EndAnimationFlag) t = 1f;
					if (t >= 1f) t = 1f;
					r.sizeDelta = new Vector2(ss.x + easeineaseout(t) * (se.x - ss.x), ss.y + easeineaseout(t) * (se.y - ss.y));
					if (text != null) tr.localPosition = new Vector2(ts.x + easeineaseout(t) * (te.x - ts.x), ts.y + easeineaseout(t) * (te.y - ts.y));
					if (t == 1f) break;
					yield return null;
				}
			}
			times = Time.time;
			while (true)
			{
				float t = (Time.time - times) / 0.5f;
				if (t >= 1f) t = 1f;
				if (EndAnimationFlag) t = 1f;
				r.localPosition = new Vector2(s.x + easeineaseout(t) * (e.x - s.x), s.y + easeineaseout(t) * (e.y - s.y));
				image.color = new Color(cs.r + easeineaseout(t) * (ce.r - cs.r), cs.g + easeineaseout(t) * (ce.g - cs.g), cs.b + easeineaseout(t) * (ce.b - cs.b), cs.a + easeineaseout(t) * (ce.a - cs.a));
				if (text != null) text.color = new Color(tcs.r + easeineaseout(t) * (tce.r - tcs.r), tcs.g + easeineaseout(t) * (tce.g - tcs.g), tcs.b + easeineaseout(t) * (tce.b - tcs.b), tcs.a + easeineaseout(t) * (tce.a - tcs.a));
				if (t == 1f) break;
				yield return null;
			}
			if (i == Center - (left ? 1 : -1))
			{
				times = Time.time;
				while (true)
				{
					float t = (Time.time - times) / 0.1f;
					if (t >= 1f) t = 1f;
					if (EndAnimationFlag) t = 1f;
					r.sizeDelta = new Vector2(ss.x + easeineaseout(t) * (se.x - ss.x), ss.y + easeineaseout(t) * (se.y - ss.y));
					if (text != null) tr.localPosition = new Vector2(ts.x + easeineaseout(t) * (te.x - ts.x), ts.y + easeineaseout(t) * (te.y - ts.y));
					if (t == 1f) break;
					yield return null;
				}
			}
			// Only the tile pushed off an end has no target; the others stay in Item.
			if (old == null) Destroy(item);
			--AnimCount;
		}
		/// <summary>
		/// A queued shift is retried every frame until Right or Left accepts it, which clears both
		/// queue flags.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.L))
			{
				SelectChartL();
			}
			if (Input.GetKeyDown(KeyCode.H))
			{
				SelectChartH();
			}
			if (Input.GetKeyDown(KeyCode.N))
			{
				SelectChartN();
			}
			if (Input.GetKeyDown(KeyCode.E))
			{
				SelectChartE();
			}
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				Left();
			}
			if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				Right();
			}
			if (rightQueued)
			{
				Left();
			}
			if (leftQueued)
			{
				Right();
			}
		}
		int AnimCount = 0;
		/// <summary>
		/// True only while Right or Left is starting coroutines, and cleared before that call
		/// returns.
		/// </summary>
		bool Preparing = false;
		public GameObject WaitAnim;
	}
}
