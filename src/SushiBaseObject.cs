/*
 * Base class for lane notes. Init must supply the game, width, spawn time and note before Start,
 * which reads them. Update slides the object left from Game.EdgeX at Game.LaneSpeed and removes it
 * once it has fully left the screen or the game stops. Distance and Judge compare the current time
 * with the note's scheduled time, and subclasses override CheckHit to consume button presses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Evrotra.Sonanoka {
    public enum JudgeType
    {
        Bad,
        Ok,
        Great,
        Excellent,
    }

    public abstract class SushiBaseObject : MonoBehaviour
    {
        protected float Width;
        protected Game Game;
        protected double StartTime;
        protected Note Note;

        public void Init(Game game, float width, double startTime, Note note)
        {
            Game = game;
            Width = width;
            StartTime = startTime;
            Note = note;
        }

        void Start()
        {
            Width = Game.GetNoteWidth(Note);
        }

        public virtual bool IsRange
        {
            get
            {
                return transform.position.x >= Game.SushiX;
            }
        }

        protected bool IsHit()
        {
            // True while the hit line's x lies between the object's left edge and that edge plus
            // Width.
            if (transform.position.x <= Game.SushiX) {
                if (transform.position.x + Width >= Game.SushiX) {
                    return true;
                }
            }
            return false;
        }

        public virtual double Distance
        {
            get
            {
                // Note time is Tick * TickTime plus the delay and chart start offset. For example,
                // Tick 8 at TickTime 0.25 with no offsets is due at 2 s, so Time 2.03 gives 0.03.
                return Math.Abs(Game.Time - Note.Tick * Game.TickTime - Game.DelayTime - Game.Chart.StartSeconds);
            }
        }

        public virtual JudgeType Judge()
        {
            return Game.Judge(Distance);
        }

        protected virtual void Update () {
            // 座標計算
            var time = Game.Time - StartTime - Game.Chart.StartSeconds;
            var x = Game.EdgeX - time * Game.LaneSpeed;
            transform.position = new Vector3((float)x, transform.position.y, transform.position.z);

            // 時間切れで消えるやつ
            if (x + Width < -Game.EdgeX || !Game.IsRunning) {
                Game.DestroySushi(this, true);
            }
        }

        internal virtual bool CheckHit(ref bool button1, ref bool button2)
        {
            return false;
        }

        internal virtual void DestroyHitSushi() {
            Game.DestroySushi(this, false, true);
        }
    }
}
