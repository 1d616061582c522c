/*
 * Mutable state of one trick: the delays in seconds count down, and Counter counts up the seconds
 * the trick has scored. The copy constructor duplicates all five values, so a template copy can
 * change without touching the template. The Add methods take signed amounts, and negative ones do
 * the counting down.
 */
using UnityEngine;

namespace FennoRo.GamePlay
{
    public class TrickInfo
    {
        public TrickInfo()
        {
            Trick = Trick.None;
            StartDelay = 0f;
            EndDelay = 0f;
            ScoreMultiplier = 0f;
            Counter = 0f;
        }

        public TrickInfo(TrickInfo trickInfo)
        {
            Trick = trickInfo.Trick;
            StartDelay = trickInfo.StartDelay;
            EndDelay = trickInfo.EndDelay;
            ScoreMultiplier = trickInfo.ScoreMultiplier;
            Counter = trickInfo.Counter;
        }

        public Trick Trick { get; set; }

        public float StartDelay { get; set; }

        public float EndDelay { get; set; }

        public float ScoreMultiplier { get; set; }

        public float Counter { get; set; }

        public void AddToStartDelay(float amount)
        {
            StartDelay += amount;
        }

        public void AddToEndDelay(float amount)
        {
            EndDelay += amount;
        }

        public void AddToCounter(float amount)
        {
            Counter += amount;
        }
    }
}
