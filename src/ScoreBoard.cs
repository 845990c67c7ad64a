/*
 * Keeps a live count per judge grade and mirrors each count into its UI Text. InitScore must run
 * before GetScore or Increment, since both index the dictionary it fills and throw on a missing
 * grade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Evrotra.Sonanoka;

namespace Evrotra.Sonanoka {
    public class ScoreBoard : MonoBehaviour {
        public Text BadScore, OkScore, GreatScore, ExcellentScore;

        Dictionary<JudgeType, ScoreData> Score = new Dictionary<JudgeType, ScoreData>();

        public void InitScore()
        {
            Score.Clear();
            // Coefficients match the point weights used by HighScoreData.Total.
            Score.Add(JudgeType.Bad, new ScoreData(0, BadScore, 0));
            Score.Add(JudgeType.Ok, new ScoreData(0, OkScore, 50));
            Score.Add(JudgeType.Great, new ScoreData(0, GreatScore, 100));
            Score.Add(JudgeType.Excellent, new ScoreData(0, ExcellentScore, 150));
        }

        public ScoreData GetScore(JudgeType t) {
            return Score[t];
        }

        public void Increment(JudgeType type) {
            var data = Score[type];
            ++data.Score;
            data.Text.text = data.Score.ToString();
        }
    }

    public class ScoreData {
        public int Score;
        public Text Text;
        public double Coefficient;

        public ScoreData(int score, Text text, double coefficient)
        {
            Score = score;
            Text = text;
            // Writing the text at construction is what resets each displayed counter to zero when
            // InitScore runs.
            Text.text = score.ToString();
            Coefficient = coefficient;
        }
    }
}
