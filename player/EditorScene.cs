// The "Editor" scene's contents, built in code. The note canvas lies at the origin: x is the
// timeline in pixels (100 a beat), notes sit at y 0 to 100, and below y 160 a click adds a note.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Evrotra.Sonanoka.Player.Build;

namespace Evrotra.Sonanoka.Player
{
    public static partial class Scenes
    {
        public static void Editor()
        {
            // The ChartEditor's fields are all filled in here, and the controls' handlers are its
            // own methods. Its object is tagged GameController.
            var editorObject = Go("ChartEditor", null);
            editorObject.tag = "GameController";
            var editor = editorObject.AddComponent<ChartEditor>();
            editor.Chop = Clip("Chop");
            editor.Chew = Clip("Chew");
            editor.MainCamera = MainCamera();
            Go("EventSystem", null).AddComponent<EventSystem>();

            // The canvas sits at y -400 and ScrollContent at 400 inside it. So ScrollContent, and
            // the note canvas at its (0, 0), land at the world origin: -400 + 400 = 0.
            var canvas = Ui<Canvas>("Canvas", null, 0, -400, 1280, 720);
            editor.RootCanvas = canvas;
            editor.ScrollContent = Ui<RectTransform>("ScrollContent", canvas.transform, 0, 400, 1280, 240);
            // 100000 pixels at 100 a beat gives room for 1000 beats. The note canvas is 200 high.
            editor.NoteCanvas = Ui<Canvas>("NoteCanvas", editor.ScrollContent, 0, 0, 100000, 200);
            editor.NoteCanvas.gameObject.AddComponent<GridLayoutGroup>();
            var canvasEvent = editor.NoteCanvas.gameObject.AddComponent<EditorCanvasEvent>();
            // A 2-pixel-wide line spanning the note canvas's full 200 height.
            editor.Cursor = Ui<RectTransform>("Cursor", editor.NoteCanvas.transform, 0, 0, 2, 200);
            // Made at zero size. Ui returns the Image, so its RectTransform is fetched for the
            // field.
            canvasEvent.DragPanel = Ui<Image>("DragPanel", editor.NoteCanvas.transform, 0, 0, 0, 0).GetComponent<RectTransform>();
            // Starts at y 200, right on top of the 200-high note canvas, and its 40 pixels fill
            // ScrollContent up to its 240.
            editor.MeasureCanvas = Ui<Canvas>("MeasureCanvas", editor.ScrollContent, 0, 200, 100000, 40);
            editor.MeasureCanvas.gameObject.AddComponent<GridLayoutGroup>();
            editor.HorizontalScrollbar = Ui<Scrollbar>("HorizontalScrollbar", canvas.transform, 0, 360, 1280, 20);

            // Engine.Prefab takes the text out of the scene, so Engine.All does not list it and it
            // is sent neither Start nor Update.
            editor.EditorText = Engine.Prefab(Ui<Text>("EditorText", null, 0, 0, 400, 40).transform);
            var note = Ui<Image>("Note", null, 0, 0, 100, 100);
            note.fillCenter = false;
            note.gameObject.AddComponent<EditorEvent>();
            // EditorEvent is added before the note becomes a prefab, so the prefab object carries
            // it.
            editor.NotePrefab = Engine.Prefab(note.transform);

            // The tool controls all keep Ui's default (0, 0) and overlap. The host reaches them by
            // name through click and type, not by position.
            var tools = Ui<RectTransform>("Tools", canvas.transform, 0, 0, 1280, 300);
            var group = tools.gameObject.AddComponent<ToggleGroup>();
            editor.SushiToggle = Ui<Toggle>("SushiToggle", tools);
            editor.ToyToggle = Ui<Toggle>("ToyToggle", tools);
            editor.MakizushiToggle = Ui<Toggle>("MakizushiToggle", tools);
            // One group serves the three toggles, with SushiToggle on at the start. Program.Click
            // turns the others off when one is clicked.
            editor.SushiToggle.group = editor.ToyToggle.group = editor.MakizushiToggle.group = group;
            editor.SushiToggle.isOn = true;
            // The BPM field calls OnBPMEditEnd with itself when editing ends. Note and Rhythm get
            // no handler.
            editor.BPMInputField = Field("BPM", tools, "120", editor.OnBPMEditEnd);
            editor.NoteInputField = Field("Note", tools, "4");
            editor.RhythmInputField = Field("Rhythm", tools, "4");
            // No editor field keeps the Quantize field, so its handler is its only link.
            Field("Quantize", tools, "4", editor.OnQuantizeEndEdit);
            editor.StartSecondsInputField = Field("StartSeconds", tools, "0");
            editor.MusicFileInputField = Field("MusicFile", tools);
            editor.ChartFileName = Field("ChartFileName", tools);
            // Each button is named after its handler's method name, so a button "Play" is made for
            // editor.Play, and that is the name a "click Play" line looks for.
            foreach (var b in new UnityEngine.Events.UnityAction[] { editor.OnSaveButtonClick, editor.OnOpenButtonClick, editor.OnMusicLoadButtonClick,
                editor.Play, editor.TestPlay, editor.ShowMetaDataEditor, editor.BackSelector })
                Button(b.Method.Name, tools, b);

            // Each dialog starts hidden. While hidden, its buttons are not found by name, since
            // lookups go only over active objects.
            editor.SaveDialog = Dialog(canvas, "SaveDialog", "上書きしますか?", editor.TrueUWAGAKI, editor.NoMoreUWAGAKI);
            editor.OpenDialog = Dialog(canvas, "OpenDialog", "保存されていない変更があります。開きますか?", editor.TrueOpen, editor.OpenDameZettai);
            editor.CloseDialog = Dialog(canvas, "CloseDialog", "保存されていない変更があります。戻りますか?", editor.TrueBack, editor.TrueFalseBack);

            // Inactive returns the panel's GameObject, and MetaDataEditor is added to it. The
            // panel starts hidden, and its fields and buttons all sit at its (0, 0).
            var meta = Inactive(Ui<Image>("MetaDataEditor", canvas.transform, 200, 100, 800, 500).gameObject).AddComponent<MetaDataEditor>();
            editor.MetaDataEditor = meta.gameObject;
            meta.Title = Field("Title", meta.transform);
            meta.Author = Field("Author", meta.transform);
            meta.Composer = Field("Composer", meta.transform);
            meta.Arranger = Field("Arranger", meta.transform);
            meta.Original = Field("Original", meta.transform);
            meta.Description = Field("Description", meta.transform);
            meta.FileName = Field("FileName", meta.transform);
            Button("Load", meta.transform, meta.Load);
            Button("Save", meta.transform, meta.Save);
            Button("Close", meta.transform, meta.Close);
        }

        static GameObject Dialog(Canvas canvas, string name, string text, UnityEngine.Events.UnityAction yes, UnityEngine.Events.UnityAction no)
        {
            // Centred on the 1280 by 720 canvas: (1280 - 400) / 2 = 440 and (720 - 200) / 2 = 260.
            var dialog = Inactive(Ui<Image>(name, canvas.transform, 440, 260, 400, 200).gameObject);
            Text("Text", dialog.transform, text, 0, 120, 400);
            // The yes and no buttons are named after their handlers' methods. They sit at x 40 and
            // 260 of the 400-wide dialog, below the text at y 120.
            Button(yes.Method.Name, dialog.transform, yes, 40, 20);
            Button(no.Method.Name, dialog.transform, no, 260, 20);
            return dialog;
        }
    }
}
