/*
 * Declares the note kinds a chart can hold and a serializable bundle of default player settings:
 * four key names, a roll bite rate and judge ranges.
 */
using System;

namespace Evrotra.Sonanoka {
    [Serializable]
    public enum NoteType
    {
        None,
        Sushi,
        Toy,
        Makizushi,
    }

    [Serializable]
    internal class Settings
    {
        public string Key1 = "z";
        public string Key2 = "x";
        public string Key3 = "n";
        public string Key4 = "m";
        public double MakizushiPerSecond = 4;
        /// <summary>
        /// The ranges narrow from Ok to Excellent, each half of the one before.
        /// </summary>
        public double OkRange = 0.1f;
        public double GreatRange = 0.05f;
        public double ExcellentRange = 0.025f;
        public double LaneSpeed = 6;
    }
}
