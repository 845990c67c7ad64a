/*
 * Lays out UI Text vertically by turning glyph quads in the text mesh. A static table indexed by
 * UTF-16 code unit marks which characters are left untouched and which get an extra offset.
 * ModifyMesh pulls the text's vertex stream, ModifyVertices rotates each remaining glyph 90
 * degrees about its centre, and the stream is written back. OnValidate asks the Graphic to rebuild
 * so edits show at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Evrotra.Sonanoka {
    [RequireComponent(typeof(Text))]
    internal class Tate : UIBehaviour, IMeshModifier
    {
        private Text textComponent;
        char[] Characters;

        static List<ShiftCharacter> NonRotatableCharacters;

        static Tate()
        {
            NonRotatableCharacters = new List<ShiftCharacter>();
            // One entry per possible char value, so any character indexes the table directly;
            // default entries are rotated with no offset.
            for(int i = 0; i < 0x10000; i++)
            {
                NonRotatableCharacters.Add(default(ShiftCharacter));
            }

            var data = "ー〜゠–～!\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~ ¡¢£¤¥¦§¨©ª«¬00AD®¯°±²³´¶·¸¹º»¼½¾¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåææ̀çèéêëìíîïðñòóôõö÷øùúûüýþÿĀāĂăĄąĆćĈĉČčĎďđĒēĘęĚěĜĝĤĥħĪīĴĵĹĺĽľŁłŃńŇňŋŌōŐőŒœŔŕŘřŚśŜŝŞşŠšŢţŤťŪūŬŭŮůŰűŹźŻżŽžƓǂǍǎǐǑǒǔǖǘǚǜǸǹǽɐɑɒɓɔɔ̀ɔ́ɕɖɗɘəə̀ə́ɚɚ̀ɚ́ɜɞɟɠɡɤɥɦɧɨɬɭɮɯɰɱɲɳɵɹɺɻɽɾʁʂʃʄʈʉʊʋʌʌ̀ʌ́ʍʎʐʑʒʔʕʘʝʡʢˇˈˌːˑ˘˙˛˝˞˥˥˩˦˧˨˩˩˥̴̘̙̜̝̞̟̠̤̥̩̪̬̯̰̹̺̻̼̀́̂̃̄̆̈̋̌̏̽̚͡ΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩαβγδεζηθικλμνξοπρςστυφχψωЁАБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдежзийклмнопрстуфхцчшщъыьэюяёḾḿὰάὲέ‐–—‖‘’“”†‡•‥…‰′″‾‿⁂⁑€ℏ℧Åℵ⅓⅔⅕←↑→↓↔↖↗↘↙⇄⇒⇔⇦⇧⇨⇩∀∂∃∅∇∈∉∋−∓√∝∞∟∠∥∦∧∨∩∪∫∬∮∴∵∽≃≅≈≒≠≡≢≦≧≪≫≶≷⊂⊃⊄⊅⊆⊇⊊⊋⊕⊖⊗⊥⋚⋛⌅⌆⌒⌘⏎␣①②③④⑤⑥⑦⑧⑨⑩⑪⑫⑬⑭⑮⑯⑰⑱⑲⑳ⓐⓑⓒⓓⓔⓕⓖⓗⓘⓙⓚⓛⓜⓝⓞⓟⓠⓡⓢⓣⓤⓥⓦⓧⓨⓩ⓫⓬⓭⓮⓯⓰⓱⓲⓳⓴⓵⓶⓷⓸⓹⓺⓻⓼⓽⓾■□▱▲△▶▷▼▽◀◁◆◇○◎●◐◑◒◓◦◯☀☁☂☃★☆☎☞♀♂♠♡♢♣♤♥♦♧♩♪♫♬♭♮♯✓❖❶❷❸❹❺❻❼❽❾❿⤴⤵⧺⧻㉑㉒㉓㉔㉕㉖㉗㉘㉙㉚㉛㉜㉝㉞㉟㊱㊲㊳㊴㊵㊶㊷㊸㊹㊺㊻㊼㊽㊾㊿";
            foreach (char x in data)
            {
                // Characters listed here keep their orientation, because ModifyVertices skips
                // entries with Rotate set.
                NonRotatableCharacters[x] = new ShiftCharacter() { Rotate = true };
            }

            var bracket = "‘“（〔［｛〈《「『【｟〘〖«〝’”）〕］｝〉》」』】｠〙〗»〟";
            foreach (char x in bracket)
            {
                NonRotatableCharacters[x] = new ShiftCharacter() { Rotate = true };
            }
            // These two code points are rotated and also offset by 1.5 times the quad's diagonal x
            // extent before turning, which moves them upward after the turn.
            NonRotatableCharacters[0x3002] = new ShiftCharacter()
            {
                Rotate = false, X = 1.5f,
            };
            NonRotatableCharacters[0x3001] = new ShiftCharacter()
            {
                Rotate = false, X = 1.5f, 
            };
        }

        protected override void Start()
        {
            base.Start();
        }
        
        public void OnValidate()
        {
            textComponent = GetComponent<Text>();
            Graphic graphic = GetComponent<Graphic>();
            if (graphic != null) {
                graphic.SetVerticesDirty();
            }
        }

        public void ModifyMesh(Mesh mesh)
        {
        }

        public void ModifyMesh(VertexHelper verts)
        {
            if (!IsActive()) {
                return;
            }
            List<UIVertex> vertexList = ListPool<UIVertex>.Get();
            verts.GetUIVertexStream(vertexList);
            ModifyVertices(vertexList);
            // The stream is a triangle list, so it is cleared and re-added rather than edited in
            // place.
            verts.Clear();
            verts.AddUIVertexTriangleStream(vertexList);
        }

        private void ModifyVertices(List<UIVertex> vertexList) {
            if (textComponent == null) {
                textComponent = GetComponent<Text>();
            }
            Characters = textComponent.text.ToCharArray();

            if (Characters.Length == 0) {
                return;
            }

            // Each glyph quad is six triangle-list vertices, so vertex block i / 6 is taken as
            // character i / 6 of the text.
            for (int i = 0, count = vertexList.Count; i < count; i += 6)
            {
                var index = i / 6;
                var c = Characters[index];
                var shift = NonRotatableCharacters[c];
                if (shift.Rotate) continue;

                // The first and fourth vertices of the block are used as opposite corners to find
                // the glyph centre.
                Vector2 center = Vector2.Lerp(vertexList[i].position, vertexList[i + 3].position, 0.5f);

                Vector3 diagonal = vertexList[i + 3].position - vertexList[i].position;
                for (int j = 0; j < 6; j++)
                {
                    UIVertex vertex = vertexList[i + j];

                    Vector3 origin = vertex.position - (Vector3)center;
                    // A 90-degree turn maps (x, y) to about (-y, x); for example, a corner at (2,
                    // 1) from the centre ends near (-1, 2).
                    Vector2 result = new Vector2(
                        ((origin.x + diagonal.x * shift.X) * Mathf.Cos(90 * Mathf.Deg2Rad)) - ((origin.y + diagonal.y * shift.Y) * Mathf.Sin(90 * Mathf.Deg2Rad)),
                        ((origin.x + diagonal.x * shift.X) * Mathf.Sin(90 * Mathf.Deg2Rad)) + ((origin.y + diagonal.y * shift.Y) * Mathf.Cos(90 * Mathf.Deg2Rad)));

                    vertex.position = result + center;
                    vertexList[i + j] = vertex;
                }
            }
        }
    }

    internal struct ShiftCharacter
    {
        /// <summary>
        /// Offsets in units of the glyph quad's diagonal, applied before rotation.
        /// </summary>
        public float X;
        public float Y;
        public bool Rotate;
    }
}
