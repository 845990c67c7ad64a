// The scenes' contents, built in code: what each scene's scripts read, wired as the scenes wire it.
using UnityEngine;
using UnityEngine.UI;
using static Evrotra.Sonanoka.Player.Build;

namespace Evrotra.Sonanoka.Player
{
    public static partial class Scenes
    {
        public static void ChartSelector()
        {
            // The selector's AudioSource is on its own object, and its OK and Seek clips are made
            // by Clip.
            var selectorObject = Go("ChartSelector", null);
            var selector = selectorObject.AddComponent<ChartSelector>();
            selector.AudioSource = selectorObject.AddComponent<AudioSource>();
            selector.OK = Clip("OK");
            selector.Seek = Clip("Seek");

            // Centred on the origin: (-640, -360) plus 1280 by 720.
            var canvas = Ui<Canvas>("Canvas", null, -640, -360, 1280, 720);
            selector.RootCanvas = canvas;
            selector.Description = Text("Description", canvas.transform, "", 40, 40, 1200, 120);
            selector.VersionText = Text("VersionText", canvas.transform, "", 1100, 690, 180, 30);
            // Hidden until needed, with an Animator on the same text object.
            selector.WaitAnim = Inactive(Text("WaitAnim", canvas.transform, "Now loading...", 540, 340).gameObject);
            selector.WaitAnim.AddComponent<Animator>();
            // Left and Right sit at x 20 and 1160, on the tiles' row at y 560.
            Button("Left", canvas.transform, selector.Left, 20, 560);
            Button("Right", canvas.transform, selector.Right, 1160, 560);

            // The panels and tiles are prefabs: ChartSelector instantiates them.
            selector.ChartPanel = Panel("ChartPanel");
            // The difficulty buttons have no handler. Each one's x is 200 times the Difficult
            // value parsed from its name.
            var buttons = Ui<Canvas>("Canvas", selector.ChartPanel, 0, 0, 800, 40).transform;
            foreach (var d in new[] { "Easy", "Normal", "Hard", "Lunatic" })
                Button(d, buttons, null, 200 * (int)System.Enum.Parse<Difficult>(d), 0);
            selector.OpenEditorPanel = Panel("OpenEditorPanel");
            // An OpenEditor component is added to the panel prefab, and its OpenEditorButton
            // method becomes the button's action. DownloadButton is wired the same way below.
            Button("OpenEditorButton", selector.OpenEditorPanel, selector.OpenEditorPanel.gameObject.AddComponent<OpenEditor>().OpenEditorButton);
            selector.StoryPanel = Panel("StoryPanel");
            selector.NewsPanel = Panel("NewsPanel");
            Button("DownloadButton", selector.NewsPanel, selector.NewsPanel.gameObject.AddComponent<Download>().DownloadButton);

            // ItaList needs at least five slots. The tiles land at x 40, 240, 440, 640 and 840,
            // the middle one 200 wide and the rest 150, with Ita0 at -160 and ItaR at 1040.
            for (int i = 0; i < 5; i++)
                selector.ItaList[i] = Tile("Ita" + (i + 1), 440 + 200 * (i - 2), i == 2 ? 200 : 150);
            selector.Ita0 = Tile("Ita0", 440 - 600, 150);
            selector.ItaR = Tile("ItaR", 440 + 600, 150);
        }

        static RectTransform Panel(string name)
        {
            // Prefab takes the panel out of the scene. Its Text child leaves a 20-pixel margin at
            // the sides and top and 60 below: 400 - 60 - 320 = 20.
            var panel = Engine.Prefab(Ui<Image>(name, null, -400, -260, 800, 400).GetComponent<RectTransform>());
            panel.gameObject.AddComponent<Animator>();
            Text("Text", panel, "", 20, 60, 760, 320);
            return panel;
        }

        static RectTransform Tile(string name, float x, float w)
        {
            // Each tile is 80 high at y 560, with a Text filling it exactly.
            var tile = Engine.Prefab(Ui<Image>(name, null, x, 560, w, 80).GetComponent<RectTransform>());
            tile.gameObject.AddComponent<Animator>();
            Text("Text", tile, "", 0, 0, w, 80);
            return tile;
        }
    }
}
