/*
 * Stores per-difficulty high scores in a dictionary, which Unity's serializer cannot handle
 * directly. It is therefore mirrored into two parallel lists before saving and rebuilt from them
 * after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrotra.Sonanoka {
    [Serializable]
    public enum Difficult
    {
        Easy,
        Normal,
        Hard,
        Lunatic,
    }

    [System.Serializable]
    public class Score : ISerializationCallbackReceiver
    {
        public Dictionary<Difficult, HighScoreData> Scores;
        public List<Difficult> names = new List<Difficult>();
        public List<HighScoreData> scores = new List<HighScoreData>();

        public void OnBeforeSerialize()
        {
            // The lists are cleared first so repeated saves do not append duplicates; Scores must
            // be non-null here.
            names.Clear();
            scores.Clear();
            foreach (var kvp in Scores)
            {
                names.Add(kvp.Key);
                scores.Add(kvp.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Scores = new Dictionary<Difficult, HighScoreData>();
            // Pairs entries only up to the shorter list, and a repeated difficulty makes
            // Dictionary.Add throw.
            for (int i = 0; i != Math.Min(names.Count, scores.Count); i++)
            {
                Scores.Add(names[i], scores[i]);
            }
        }
    }

    [System.Serializable]
    public class HighScoreData
    {
        public int ExcellentCount;
        public int GreatCount;
        public int OkCount;
        public int BadCount;

        public int Total
        {
            get
            {
                // Bad hits add nothing. For example, 2 Excellent, 1 Great and 3 Ok give 300 + 100
                // + 150 = 550.
                return ExcellentCount * 150 + GreatCount * 100 + OkCount * 50;
            }
        }
    }
}
