// The "Game" scene's contents, built in code.
using UnityEngine;
using UnityEngine.UI;
using static Evrotra.Sonanoka.Player.Build;

namespace Evrotra.Sonanoka.Player
{
    public static partial class Scenes
    {
        public static void Game()
        {
            // The clips are made by Clip and hold only their names.
            var game = Go("Game", null).AddComponent<Game>();
            game.Chop = Clip("Chop");
            game.Chew = Clip("Chew");
            game.WindNoise = Clip("WindNoise");
            game.ClipboardAudio1 = Clip("ClipboardAudio1");
            game.ClipboardAudio2 = Clip("ClipboardAudio2");

            game.MainCamera = MainCamera();
            // A second camera, tagged "Lane Camera", with no AudioSource, unlike the one
            // MainCamera makes.
            Go("Lane Camera", null).AddComponent<Camera>().tag = "Lane Camera";

            // Rumia's SpriteRenderer and Animator share one object. RumiaArm is its child, so it
            // moves with Rumia's transform.
            game.Rumia = Go("Rumia", null).AddComponent<SpriteRenderer>();
            game.Rumia.gameObject.AddComponent<Animator>();
            game.RumiaArm = Go("RumiaArm", game.Rumia.transform).AddComponent<SpriteRenderer>();
            // The eight particle systems stay roots of the scene, not prefabs. Each gets a
            // half-second duration from Particle.
            game.SushiFailBody = Particle("SushiFailBody");
            game.SushiFailArm = Particle("SushiFailArm");
            game.SushiSuccessBody = Particle("SushiSuccessBody");
            game.SushiSuccessArm = Particle("SushiSuccessArm");
            game.ToyFailBody = Particle("ToyFailBody");
            game.ToyFailArm = Particle("ToyFailArm");
            game.ToySuccessBody = Particle("ToySuccessBody");
            game.ToySuccessArm = Particle("ToySuccessArm");

            var lane = Go("SushiLane", null);
            game.SushiLaneObject = lane.AddComponent<SushiLane>();
            // The lane and the measure line each get their own Quad mesh.
            lane.AddComponent<MeshFilter>().mesh = Quad();
            lane.AddComponent<MeshRenderer>();
            var line = Go("MeasureLine", null);
            line.AddComponent<MeshFilter>().mesh = Quad();
            line.AddComponent<MeshRenderer>();
            // Prefab returns the MeasureLine component, while the component's object leaves the
            // scene.
            game.MeasureLine = Engine.Prefab(line.AddComponent<MeasureLine>());

            // Item returns the object, and its transform is made the prefab. SushiObject is then
            // added to that prefab object, and ToyObject likewise below.
            game.Sushi = Engine.Prefab(Item("Sushi", 1).transform);
            game.Sushi.gameObject.AddComponent<SushiObject>();
            game.Toy = Engine.Prefab(Item("Toy", 1).transform);
            game.Toy.gameObject.AddComponent<ToyObject>();
            // The makizushi root is 0 wide. Its child 巻きずし, 1 wide, holds a child 皿 with its own
            // SpriteRenderer, and the whole tree becomes one prefab.
            var maki = Item("Makizushi", 0);
            maki.AddComponent<MakizushiObject>();
            Go("皿", Item("巻きずし", 1, maki.transform).transform).AddComponent<SpriteRenderer>();
            game.Makizushi = Engine.Prefab(maki.transform);
            // The judgement prefabs are empty objects made by Go with no component types.
            game.BadPrefab = Engine.Prefab(Go("Bad", null));
            game.OkPrefab = Engine.Prefab(Go("Ok", null));
            game.GreatPrefab = Engine.Prefab(Go("Great", null));
            game.ExcellentPrefab = Engine.Prefab(Go("Excellent", null));

            // At (-640, -360) and 1280 by 720, the canvas is centred on the origin. Only its
            // transform is kept.
            var canvas = Ui<Canvas>("Canvas", null, -640, -360, 1280, 720).transform;
            game.RootCanvas = canvas;
            game.TitleText = Text("TitleText", canvas, "", 20, 680, 800);
            // The four counts stack 40 apart, from Excellent at y 120 down to Bad at 0.
            var board = Ui<ScoreBoard>("ScoreBoard", canvas, 1000, 500, 260, 160);
            board.ExcellentScore = Text("Excellent", board.transform, "", 0, 120);
            board.GreatScore = Text("Great", board.transform, "", 0, 80);
            board.OkScore = Text("Ok", board.transform, "", 0, 40);
            board.BadScore = Text("Bad", board.transform, "", 0, 0);
            game.ScoreBoard = board;

            // Hidden at first. Its rows go down from y 400 in steps of 80 to 160, with the total
            // at 40.
            game.Clipboard = Ui<Image>("Clipboard", canvas, 340, 100, 600, 500);
            Inactive(game.Clipboard.gameObject);
            // The out arguments are Game's own fields, so Row fills both texts of a row straight
            // into them.
            game.ClipboardExcellent = Row(game.Clipboard, "Excellent", 400, out game.ClipboardExcellentScore2, out game.ClipboardExcellentScore);
            game.ClipboardGreat = Row(game.Clipboard, "Great", 320, out game.ClipboardGreatScore2, out game.ClipboardGreatScore);
            game.ClipboardOk = Row(game.Clipboard, "Ok", 240, out game.ClipboardOkScore2, out game.ClipboardOkScore);
            game.ClipboardBad = Row(game.Clipboard, "Bad", 160, out game.ClipboardBadScore2, out game.ClipboardBadScore);
            game.ClipboardTotal = Ui<CanvasGroup>("Total", game.Clipboard.transform, 0, 40, 600, 60);
            game.ClipboardTotalScore = Text("Score", game.ClipboardTotal.transform, "", 300, 0);
            // Only the text's GameObject is kept, hidden until shown.
            game.HighScoreText = Inactive(Text("HighScoreText", canvas, "ハイスコア更新!", 540, 620).gameObject);
            game.EndGameAnimation = Inactive(Ui<Animator>("EndGameAnimation", canvas).gameObject);

            // The overlay covers the whole canvas. The menu is centred on it at ((1280 - 400) / 2,
            // (720 - 200) / 2) = (440, 260).
            game.Overlay = Inactive(Ui<Image>("Overlay", canvas, 0, 0, 1280, 720).gameObject);
            game.Menu = Inactive(Ui<Image>("Menu", canvas, 440, 260, 400, 200).gameObject);
            Text("Text", game.Menu.transform, "中断しますか?", 0, 120);
            // The buttons are named Yes and No, so "click Yes" reaches game.Yes while the menu is
            // active.
            Button("Yes", game.Menu.transform, game.Yes, 40, 20);
            Button("No", game.Menu.transform, game.No, 260, 20);

            game.TestPlayGUI = Ui<Canvas>("TestPlayGUI", canvas, 0, 0, 300, 120);
            // The test-play buttons stack at y 80 and 40, with the toggle at 0 of the 300 by 120
            // TestPlayGUI.
            Button("OnTestPlayEndClick", game.TestPlayGUI.transform, game.OnTestPlayEndClick, 0, 80);
            Button("OnTestPlayPauseClick", game.TestPlayGUI.transform, game.OnTestPlayPauseClick, 0, 40);
            game.AutoToggle = Ui<Toggle>("AutoToggle", game.TestPlayGUI.transform);
            // The toggle's new value is dropped, and TestPlayAutoToggleChanged is called with no
            // arguments.
            game.AutoToggle.onValueChanged.AddListener(_ => game.TestPlayAutoToggleChanged());
            game.TestGUI = Ui<Image>("TestGUI", canvas, 0, 0, 600, 40).gameObject;
            var path = Field("ChartPath", game.TestGUI.transform);
            // The lambda hands over the ChartPath field itself. So a "type ChartPath ..." line
            // followed by "click OnLoadButtonClick" loads what was typed.
            Button("OnLoadButtonClick", game.TestGUI.transform, () => game.OnLoadButtonClick(path), 500, 0);
        }

        static ParticleSystem Particle(string name)
        {
            var p = Go(name, null).AddComponent<ParticleSystem>();
            // Sets the main module's duration to half a second; nothing else of the system is set.
            p.main.duration = 0.5f;
            return p;
        }

        static Mesh Quad()
        {
            // The four corners of a unit square centred on the object. Each uv is its corner's
            // position plus 0.5, so (-0.5, -0.5) maps to (0, 0) and (0.5, 0.5) to (1, 1).
            return new Mesh
            {
                vertices = new[] { new Vector3(-0.5f, -0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f), new Vector3(-0.5f, 0.5f) },
                uv = new[] { new Vector2(0, 0), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 1) },
            };
        }

        static GameObject Item(string name, float width, Transform parent = null)
        {
            var g = Go(name, parent);
            var s = g.AddComponent<SpriteRenderer>();
            // Both the sprite's size and its renderer's bounds are set to width by 1, with no
            // depth.
            s.size = new Vector2(width, 1);
            s.bounds.size = new Vector3(width, 1, 0);
            return g;
        }

        static CanvasGroup Row(Image board, string name, float y, out Text count, out Text score)
        {
            // A 600 by 60 row at the given y. Its count text sits at x 0 and its score at x 300.
            var row = Ui<CanvasGroup>(name, board.transform, 0, y, 600, 60);
            count = Text("Count", row.transform, "", 0, 0);
            score = Text("Score", row.transform, "", 300, 0);
            return row;
        }
    }
}
