/*
 * Handles a held roll note spanning Note.Length ticks. While its span crosses the judge window,
 * each button press counts as a bite, shortens the roll sprite and plays a chew sound.
 * CheckHit(ref b1, ref b2) runs the single-button check for each button in turn, and the note ends
 * once a press lands within the hit window of its tail. Judge then needs both enough bites per
 * second and an accurate first bite. Under auto play, Update repeats the chew sound every
 * Game.MakizushiInterval while the note overlaps the hit line.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrotra.Sonanoka {
    public class MakizushiObject : SushiBaseObject
    {
        bool AutoPlayed;
        private double start = double.NaN;
        float OldTime;

        double End;
        int Count;

        Settings Settings;

        void Start() {
            Makizushi = gameObject.transform.Find("巻きずし").GetComponent<SpriteRenderer>();
            Dish = Makizushi.gameObject.transform.Find("皿").GetComponent<SpriteRenderer>();
        }

        private bool isRange = true;
        public override bool IsRange
        {
            get
            {
                // Returns false only once the span has passed (positive signed distance) and the
                // overshoot no longer counts as a hit, so a late roll drops out of range.
                if (SignedSpanDistance > 0 && !Game.Hit(SpanDistance)) {
                    return false;
                }
                return true;
            }
        }

        double SignedSpanDistance
        {
            get
            {
                // Seconds since the note's head time, with 0 anywhere inside the span. For
                // example, Tick 10, TickTime 0.5, no delay or chart offset and Length 4 give a
                // span of 5 s to 7 s, so Time 6 yields 0, Time 7.2 yields 0.2 and Time 4.9 yields
                // -0.1.
                var x = Game.Time - Note.Tick * Game.TickTime - Game.DelayTime - Game.Chart.StartSeconds;
                if(x > 0 && x < Note.Length * Game.TickTime) {
                    return 0;
                }
                return x;
            }
        }

        public double SpanDistance { get {
                var x = Game.Time - Note.Tick * Game.TickTime - Game.DelayTime - Game.Chart.StartSeconds;
                if (x > 0 && x < Note.Length * Game.TickTime) {
                    return 0;
                }
                // Same as SignedSpanDistance but unsigned, so early and late gaps both come out
                // positive.
                return Math.Abs(x);
            } }

        public override double Distance
        {
            get
            {
                var width = GetComponent<SpriteRenderer>().bounds.size.x;
                // Time offset from the note's tail, shifted earlier by the sprite width converted
                // to seconds at the lane speed.
                var d = (Game.Time - Note.Tick * Game.TickTime - Game.DelayTime - Game.Chart.StartSeconds - Note.Length * Game.TickTime + width / Game.LaneSpeed);
                return Math.Abs(d);
            }
        }

        public override JudgeType Judge()
        {
            if (IsEnd) {
                var s = Note.Length * Game.TickTime;
                // Bites per second over the whole span. With Length 8 and TickTime 0.125 (s = 1)
                // and MakizushiPerSecond 4, three bites give 3 < 4 and a Bad.
                if(Count / s < Game.MakizushiPerSecond) {
                    return JudgeType.Bad;
                }
                // Accuracy is taken from the first bite's time, not from when the note ended.
                var x = start - Note.Tick * Game.TickTime - Game.DelayTime - Game.Chart.StartSeconds;
                return Game.Judge(x);
            }
            return JudgeType.Bad;
        }

        SpriteRenderer Makizushi;
        SpriteRenderer Dish;

        bool IsEnd = false;

        bool DishPositionFlag = false;
        float DishPosition;

        bool CheckHit(ref bool button1)
        {
            // The dish's offset from the note root is captured once, so the dish can be pinned
            // there while the roll sprite moves.
            if (!DishPositionFlag) {
                DishPosition = Dish.transform.position.x - transform.position.x;
                DishPositionFlag = true;
            }
            if (button1 && Game.Hit(SpanDistance)) {
                if( Game.Hit(Distance)) {
                    IsEnd = true;
                    return true;
                }
                // Elapsed ticks since the head. With Length 4 and t = 1, tick is 3 remaining
                // ticks; at TickTime 0.5 and LaneSpeed 6 the roll moves 3 world units right and
                // shrinks to 9 units wide.
                var i = (Game.Time - Game.DelayTime - Game.Chart.StartSeconds) / Game.TickTime;
                var t = i - Note.Tick;
                float tick = (float)(Note.Length - t);
                if (t > 0) {
                    var x = (float)((Note.Length - tick) * Game.TickTime * Game.LaneSpeed);
                    tick = (float)(tick * Game.TickTime * Game.LaneSpeed);
                    var tr = Makizushi.transform;
                    var s = tr.GetComponent<SpriteRenderer>();
                    // The width is converted into the roll's local space because
                    // SpriteRenderer.size is measured there.
                    var y = tr.InverseTransformVector(new Vector3(tick, 0, 0));
                    tr.position = new Vector3(transform.position.x + x, tr.position.y, tr.position.z);
                    s.size = new Vector2(y.x, s.size.y);

                    var o = Dish.transform;
                    o.position = new Vector3(transform.position.x + DishPosition, o.position.y, o.position.z);

                }
                if (double.IsNaN(start)) {
                    start = Game.Time;
                }
                Count++;
                End = Game.Time;

                Game.AudioSource.PlayOneShot(Game.Chew);
                // Clearing the caller's flag consumes the press so the same input is not counted
                // again.
                button1 = false;

                // Re-checked after counting, so a bite that reaches the tail both counts and ends
                // the note.
                if (Game.Hit(Distance)) {
                    IsEnd = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both buttons are tried, button1 first, and each consumed press adds one bite.
        /// </summary>
        internal override bool CheckHit(ref bool button1, ref bool button2)
        {
            // Button1
            var c1 = CheckHit(ref button1);

            // Button2
            var c2 = CheckHit(ref button2);

            return c1 || c2;
        }

        protected override void Update () {
            base.Update();
            var auto = Game.IsAutoPlay;
            // Re-arms the auto-play sound once MakizushiInterval has passed since the last chew.
            if (IsHit() && (Game.Time - OldTime) >= Game.MakizushiInterval) {
                AutoPlayed = false;
            }
            if (auto && !AutoPlayed && IsHit()) {
                OldTime = Game.Time;

                AutoPlayed = true;
                Game.AudioSource.PlayOneShot(Game.Chew);
            }
        }
    }
}
