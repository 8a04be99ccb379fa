/*
 * Static helpers that prepare a PvP match-3 board held as a flat cell list whose first width
 * entries form one row: they pick the cells that spawn new stones, scatter statues counted from
 * the level JSON, group water cells into ordered chains, and choose a bot from the level's
 * targets. Each method works on its own; the caller passes the board size and the cell list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Combat
{
    static class M3HelperPvP
    {
        /// <summary>
        /// Rebuilds emiters in place, so callers keep the same list instance; pool must hold at
        /// least width*height cells.
        /// </summary>
        public static void UpdateEmmiters(List<int> emiters, int width, int height, List<StoneCellPvP> pool)
        {
            int sz = width * height;
            emiters.Clear();

            for (int j = 0; j < sz; j++)
            {
                if (!pool[j].IsHole && pool[j].IsSpawnPoint)
                {
                    emiters.Add(j);
                }
            }

            // Fallback when no spawn point exists: every non-hole cell of the first row. Example:
            // width 3, no spawn points, cell 0 a hole gives [1, 2].
            if (emiters.Count == 0)
            {
                for (int j = 0; j < width; j++)
                {
                    if (!pool[j].IsHole)
                        emiters.Add(j);
                }
            }

            // Last resort: the single lowest-index non-hole cell; if every cell is a hole the list
            // stays empty.
            if (emiters.Count == 0)
            {
                for (int j = 0; j < sz; j++)
                {
                    if (!pool[j].IsHole)
                    {
                        emiters.Add(j);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the count from the first target with targetType 6 and places statues at random
        /// cells through PlaceStatue, which reports whether the cell accepted one.
        /// </summary>
        public static void GenerateStatues(utils.JSONNode level, int sz, List<StoneCellPvP> pool)
        {
            int statuesForGenerate = 0;

            utils.JSONArray targets = level.GetArray("targets");
            for (int j = 0; j < targets.Count; j++)
            {
                int targetType = targets[j].GetInt("targetType", 0);
                if (targetType == 6)
                {
                    statuesForGenerate = targets[j].GetInt("count", 0);
                    break;
                }
            }

            const int MAX_TRY_COUNT = 10;
            int tryCount = MAX_TRY_COUNT;
            while (statuesForGenerate > 0)
            {
                int ri = UnityEngine.Random.Range(0, sz);

                if (!pool[ri].PlaceStatue())
                {
                    tryCount--;
                    // After ten random misses in a row, scan forward from the last random index,
                    // wrapping with modulo, and use the first cell that accepts a statue; a
                    // success restores the miss budget.
                    if (tryCount <= 0)
                    {
                        for (int j = 0; j < sz; j++)
                        {
                            ri = (ri + 1) % sz;
                            if (pool[ri].PlaceStatue())
                            {
                                tryCount = MAX_TRY_COUNT;
                                statuesForGenerate -= 2;
                                break;
                            }
                        }
                        // If the scan finds nothing, tryCount stays 0 and the loop goes on; the
                        // next miss makes it -1 and, after another fruitless scan, this ends
                        // generation.
                        if (tryCount < 0) break;
                    }
                    continue;
                }


                tryCount = MAX_TRY_COUNT;
                // Each placement lowers the remaining count by two, so a count of 3 takes two
                // placements and ends at -1.
                statuesForGenerate -= 2;
            }
        }

        static bool ContainsWater(List<List<StoneCellPvP>> waters, StoneCellPvP water)
        {
            for (int j = 0; j < waters.Count; j++)
            {
                if (waters[j].Contains(water))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each chain starts at a water cell not yet in any chain, extends forward through
        /// GetWaterNeighbor and backward through GetWaterNeighborReverse, and stops at null or at a
        /// cell already in a chain, so no cell is listed twice.
        /// </summary>
        public static void BuildWaters(List<List<StoneCellPvP>> waters, int sz, List<StoneCellPvP> pool)
        {
            waters.Clear();

            for (int j = 0; j < sz; j++)
            {
                var stone = pool[j];
                if (!stone.IsWater || ContainsWater(waters, stone)) continue;

                var water = new List<StoneCellPvP>();
                // The chain is added before it is filled so ContainsWater also sees its own cells
                // and a circular walk stops.
                waters.Add(water);

                var curStone = stone;
                while (curStone != null)
                {
                    water.Add(curStone);
                    curStone = curStone.GetWaterNeighbor();
                    if (ContainsWater(waters, curStone))
                    {
                        break;
                    }
                }

                curStone = stone.GetWaterNeighborReverse();
                while (curStone != null)
                {
                    if (ContainsWater(waters, curStone))
                    {
                        break;
                    }
                    // Inserting at the front keeps the chain ordered from its reverse end to its
                    // forward end.
                    water.Insert(0, curStone);
                    curStone = curStone.GetWaterNeighborReverse();
                }
            }

            for (int j = 0; j < waters.Count; j++)
            {
                string s = $"water{j}:";
                for (int k = 0; k < waters[j].Count; k++)
                {
                    s += $"{waters[j][k].name},";
                }

                Debug.LogWarning(s);
            }
        }


        /// <summary>
        /// Returns the bot for the first target whose type appears here; other types are skipped,
        /// and a plain Match3Bot is returned when none match or the list is empty.
        /// </summary>
        public static Match3Bot SelectBot(utils.JSONNode level)
        {
            utils.JSONArray targets = level.GetArray("targets");
            for (int j = 0; j < targets.Count; j++)
            {
                int targetType = targets[j].GetInt("targetType", 0);
                if (targetType == 7) return new Match3BotBoxes();
                if (targetType == 9) return new Match3BotBushes();
                if (targetType == 13) return new Match3BotIce();
                if (targetType == 8) return new Match3BotChain();
                if (targetType == 11) return new Match3BotNuts();
                if (targetType == 2) return new Match3BotUsins(Elements.Blue);
                if (targetType == 1) return new Match3BotUsins(Elements.Red);
                if (targetType == 4) return new Match3BotUsins(Elements.FirstColor);
                if (targetType == 3) return new Match3BotUsins(Elements.Yellow);
                if (targetType == 5) return new Match3BotUsins(Elements.Brown);
                if (targetType == 23) return new Match3BotUsins(Elements.Flower);
            }
            return new Match3Bot();
        }
    }
}
