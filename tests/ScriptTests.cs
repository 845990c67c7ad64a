/*
 * Tests components and the high score file directly, with no scene loaded: Tate's mesh change on a
 * two-letter text, the animation state behaviours that destroy or keep their objects, and
 * HighScore.Load's fallback to the old copy. Objects are built by hand, and one Engine.Frame is
 * run where a destruction must have taken effect.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Evrotra.Sonanoka.Tests
{
    /// <summary>T1, A1 and the high score file's fallback: no scene needed.</summary>
    public class ScriptTests : SceneTest
    {
        static UIVertex[] Quad(float x, float w, float h)
        {
            // Corners of a w by h rectangle starting at x; the quads below are 10 wide and 20
            // tall.
            return new[] { new Vector3(x, 0), new Vector3(x, h), new Vector3(x + w, h), new Vector3(x + w, 0) }
                .Select(p => new UIVertex { position = p }).ToArray();
        }

        [Fact]
        public void TateTurnsKanaQuadsAndLeavesLatinLetters()
        {
            var g = new GameObject("Text", typeof(RectTransform), typeof(Text), typeof(Tate));
            g.GetComponent<Text>().text = "あA";
            var helper = new VertexHelper();
            helper.AddUIVertexQuad(Quad(0, 10, 20));
            helper.AddUIVertexQuad(Quad(10, 10, 20));

            g.GetComponent<Tate>().ModifyMesh(helper);

            var stream = new List<UIVertex>();
            helper.GetUIVertexStream(stream);
            var kana = stream.Take(6).Select(v => v.position).ToList();
            // The first six stream vertices are the kana's two triangles; after the change they
            // span 20 in x and 10 in y, the quad turned.
            Assert.Equal(20, kana.Max(p => p.x) - kana.Min(p => p.x), 3);
            Assert.Equal(10, kana.Max(p => p.y) - kana.Min(p => p.y), 3);
            // The Latin letter's quad is left alone: its corners in triangle order 0,1,2,2,3,0
            // give x 10,10,20,20,20,10.
            Assert.Equal(new[] { 10f, 10f, 20f, 20f, 20f, 10f }, stream.Skip(6).Select(v => v.position.x));
        }

        [Fact]
        public void AnimationStatesDestroyTheirObjects()
        {
            // Each Tile starts with Left_ set; Left5 picks between the two ChartSelectorAllClear
            // cases.
            Animator Make(bool left5)
            {
                var a = new GameObject("Tile").AddComponent<Animator>();
                a.SetBool("Left_", true);
                a.SetBool("Left5", left5);
                return a;
            }
            var judge = Make(false);
            var leaving = Make(false);
            var cleared = Make(false);
            var last = Make(true);
            new JudgeAnimation().OnStateEnter(judge, default, 0);
            new ChartSelectorAnimation().OnStateExit(leaving, default, 0);
            new ChartSelectorAllClear().OnStateEnter(cleared, default, 0);
            new ChartSelectorAllClear().OnStateEnter(last, default, 0);
            // Destroy takes effect at the end of a frame, so one frame runs before the checks.
            Engine.Frame();

            Assert.True(judge.gameObject == null && leaving.gameObject == null && last.gameObject == null);
            // With Left5 unset the all-clear state keeps its object and clears both flags; with it
            // set the object goes.
            Assert.True(cleared.gameObject != null);
            Assert.False(cleared.GetBool("Left_") || cleared.GetBool("Left5"));
        }

        [Fact]
        public void HighScoreLoadReadsTheOldCopyWhenTheFileIsBroken()
        {
            var old = new HighScore();
            old.Scores["song"] = new Score { Scores = new Dictionary<Difficult, HighScoreData> { { Difficult.Hard, new HighScoreData { ExcellentCount = 3 } } } };
            File.WriteAllText("sonanokadata-old", JsonUtility.ToJson(old));
            File.WriteAllText("sonanokadata", "{ broken");

            // The main file is unreadable, so the Total comes from the old copy: 3 Excellent give
            // 450.
            Assert.Equal(450, HighScore.Load().Scores["song"].Scores[Difficult.Hard].Total);
        }
    }
}
