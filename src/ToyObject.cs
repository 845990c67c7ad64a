/*
 * Toy note, the mirror of SushiObject: it is hit with button2 only when button1 is not also
 * pressed, plays the chop sound and consumes the press, and under auto play it chops once as it
 * crosses the hit line.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evrotra.Sonanoka {
    public class ToyObject : SushiBaseObject {
        bool AutoPlayed = false;

        internal override bool CheckHit(ref bool button1, ref bool button2)
        {
            if (!button1) {
                if (button2 && Game.Hit(Distance)) {
                    Game.AudioSource.PlayOneShot(Game.Chop);
                    button2 = false;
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
                Game.AudioSource.PlayOneShot(Game.Chop);
            }
        }
    }
}
