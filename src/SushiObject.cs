/*
 * Sushi note hit with button1: a press inside the hit window plays the chew sound and is consumed.
 * Under auto play it chews once as it crosses the hit line.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evrotra.Sonanoka {
    public class SushiObject : SushiBaseObject {
        bool AutoPlayed = false;

        internal override bool CheckHit(ref bool button1, ref bool button2)
        {
            // A frame in which button2 is also pressed never hits this note.
            if (!button2) {
                if (button1 && Game.Hit(Distance)) {
                    Game.AudioSource.PlayOneShot(Game.Chew);
                    button1 = false;
                    return true;
                }
            }
            return false;
        }

        protected override void Update()
        {
            base.Update();
            var auto = Game.IsAutoPlay;
            if (auto && !AutoPlayed && IsHit()) {
                AutoPlayed = true;
                Game.AudioSource.PlayOneShot(Game.Chew);
            }
        }

        internal override void DestroyHitSushi() {
            Game.DestroySushi(this, false, true);
        }
    }
}
