using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Combat
{
    /// <summary>
    /// The opponent in a bot game. On its turn it thinks for a moment, waits for the board to settle and plays one of
    /// the moves the board offers (StoneFieldPvP.GetTipsForBot): the best scored, a random one among equals. A match
    /// scores its size and a bomb the cells it reaches. A bot made for a level's goal (the subclasses) first sets off a
    /// bomb that reaches enough of the goal, and otherwise weighs each match by the goal cells it breaks.
    /// </summary>
    public class Match3Bot
    {
        private const float ThinkMin = 1f;
        private const float ThinkMax = 2.5f;

        /// <summary>
        /// A bomb goes off for the goal once it reaches this many goal cells.
        /// </summary>
        private const int BombHarvestMin = 2;

        /// <summary>
        /// One goal cell weighs as much as this many matched cells.
        /// </summary>
        private const int GoalWeight = 10;

        private readonly Elements[] _goal;
        private readonly bool _goalBesideMatch;

        public Match3Bot() : this(false)
        {
        }

        /// <summary>
        /// A bot for a goal: the contents the level asks for, and whether a match breaks them in the cells beside it
        /// (boxes, nuts) or in the matched cells themselves (ice, chains, bushes, colours).
        /// </summary>
        protected Match3Bot(bool goalBesideMatch, params Elements[] goal)
        {
            _goalBesideMatch = goalBesideMatch;
            _goal = goal;
        }

        public IEnumerator MakeMove(StoneFieldPvP field)
        {
            yield return new WaitForSeconds(Random.Range(ThinkMin, ThinkMax));
            while (!field.IsStatic())
            {
                yield return null;
            }

            StoneCellPvP from;
            StoneCellPvP to;
            if (FindGoalBomb(field, out from, out to) || SelectMove(field, out from, out to))
            {
                field.DoBotMove(from, to);
            }
        }

        private bool FindGoalBomb(StoneFieldPvP field, out StoneCellPvP from, out StoneCellPvP to)
        {
            from = null;
            to = null;
            foreach (Elements goal in _goal)
            {
                field.GetBombForHarvest(goal, BombHarvestMin, out from, out to);
                if (from != null)
                {
                    return true;
                }
            }
            return false;
        }

        private bool SelectMove(StoneFieldPvP field, out StoneCellPvP from, out StoneCellPvP to)
        {
            from = null;
            to = null;
            int best = int.MinValue;
            int ties = 0;
            foreach (KeyValuePair<StoneCellPvP, List<StoneCellPvP>> tip in field.GetTipsForBot())
            {
                int score = Score(tip.Key, tip.Value);
                if (score > best)
                {
                    best = score;
                    ties = 0;
                }
                // Each of the equally best moves is kept with the same chance.
                if (score == best && Random.Range(0, ++ties) == 0)
                {
                    from = tip.Key;
                    to = tip.Value[tip.Value.Count - 1];
                }
            }
            return from != null;
        }

        /// <summary>
        /// A tip's list is the matched cells with the swap target last; a bomb's list holds only its target (null: set
        /// off in place).
        /// </summary>
        private int Score(StoneCellPvP from, List<StoneCellPvP> move)
        {
            if (move.Count == 1)
            {
                return from.Stone == Elements.BigBomb ? 20 : 8;
            }

            int score = move.Count - 1;
            foreach (Elements goal in _goal)
            {
                score += GoalWeight * (_goalBesideMatch
                    ? StoneCellPvP.CountNeighboursContentForCombo(move, goal)
                    : StoneCellPvP.CountContentForCombo(move, goal));
            }
            return score;
        }
    }
}
