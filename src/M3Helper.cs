/*
 * Static setup steps for a stone field held as one pool list, indexed row by row. The steps pick
 * emitter cells, place statues and jewel targets from the level's target list, and link water
 * cells into ordered chains. Each method works only on the pool and the JSON passed in and keeps
 * no state of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using theGame;
using utils;

static class M3Helper
{
    /// <summary>
    /// Emitters are the non-hole cells marked as spawn or colour spawn points. If there are none,
    /// every non-hole cell of the first row (indices 0 to width-1) is used. If that also finds
    /// none, the first non-hole cell overall is used. A field made only of holes leaves the list
    /// empty.
    /// </summary>
    public static void UpdateEmmiters(List<int> emiters, int width, int height, List<StoneCell> pool)
    {
        int count = width * height;
        emiters.Clear();
        for (int i = 0; i < count; i++)
        {
            if (pool[i].IsHole) continue;

            if (pool[i].IsSpawnPoint || pool[i].IsColorSpawnPoint)
                emiters.Add(i);
        }

        if (emiters.Count == 0)
        {
            for (int i = 0; i < width; i++)
                if (!pool[i].IsHole)
                    emiters.Add(i);
        }

        if (emiters.Count == 0)
        {
            for (int i = 0; i < count; i++)
                if (!pool[i].IsHole)
                {
                    emiters.Add(i);
                    break;
                }
        }
    }

    /// <summary>
    /// Reads the count from the first TR_STATUE target, then places statues on random cells. Each
    /// success takes 2 off the count, so a count of 3 places two statues.
    /// </summary>
    public static void GenerateStatues(JSONNode level, int sz, List<StoneCell> pool)
    {
        int statues = 0;
        var targets = level.GetArray("targets");
        for (int i = 0; i < targets.Count; ++i)
        {
            int type = targets[i].GetInt("targetType");
            if (type == (int)PopupMatch3.TargetType.TR_STATUE)
            {
                statues = targets[i].GetInt("count");
                break;
            }
        }

        int zCnt = 10;
        while (statues > 0)
        {
            int idx = UnityEngine.Random.Range(0, sz);
            if (!pool[idx].PlaceStatue())
            {
                // After 10 failed tries in a row, it scans forward once from the last random index
                // for any cell that accepts a statue.
                zCnt--;
                if (zCnt <= 0)
                {
                    for (int i = 0; i < sz; ++i)
                    {
                        idx = (idx + 1) % sz;
                        if (pool[idx].PlaceStatue())
                        {
                            zCnt = 10;
                            statues -= 2;
                            break;
                        }
                    }

                    // A first failed scan leaves zCnt at 0, so the loop makes one more random try.
                    // If that try fails too, zCnt drops to -1, a second failed scan follows, and
                    // the loop ends.
                    if (zCnt < 0)
                        break;
                }
            }
            else
            {
                zCnt = 10;
                statues -= 2;
            }
        }
    }

    /// <summary>
    /// Reads the count from the first TR_EXIST_ITEM target. Jewels already on the field count
    /// toward it, and the rest are placed on randomly chosen dirt cells without repeats. A target
    /// of 5 with 2 existing jewels adds 3, or fewer if dirt runs out.
    /// </summary>
    public static void GenerateJems(JSONNode level, int sz, List<StoneCell> pool)
    {
        int targ = 0;
        var targets = level.GetArray("targets");
        for (int i = 0; i < targets.Count; ++i)
        {
            int type = targets[i].GetInt("targetType");
            if (type == (int)PopupMatch3.TargetType.TR_EXIST_ITEM)
            {
                targ = targets[i].GetInt("count");
                break;
            }
        }

        var dirth = new List<StoneCell>();
        if (targ > 0)
        {
            for (int i = 0; i < sz; ++i)
            {
                if (pool[i].Stone == Elements.DirthJem)
                    targ--;
                else if (pool[i].IsDirth)
                    dirth.Add(pool[i]);
            }
        }

        while (targ > 0 && dirth.Count > 0)
        {
            int i = UnityEngine.Random.Range(0, dirth.Count);
            dirth[i].ChangeContent(Elements.DirthJem);
            dirth.RemoveAt(i);
            --targ;
        }
    }

    private static bool ContainsWater(List<List<StoneCell>> waters, StoneCell water)
    {
        for (int i = 0; i < waters.Count; i++)
            if (waters[i].Contains(water)) return true;
        return false;
    }

    /// <summary>
    /// For each water cell not yet in a chain, it walks forward through GetWaterNeighbor and
    /// backward through GetWaterNeighborReverse. It prepends the backward cells, so each list runs
    /// in flow order.
    /// </summary>
    public static void BuildWaters(List<List<StoneCell>> waters, int sz, List<StoneCell> pool)
    {
        waters.Clear();
        for (int i = 0; i < sz; ++i)
        {
            var water = pool[i];
            if (water.IsWater && !ContainsWater(waters, water))
            {
                var start = water;
                var list = new List<StoneCell>();
                waters.Add(list);
                while (start != null)
                {
                    list.Add(start);
                    start = start.GetWaterNeighbor();
                    // The new list is already in waters, so this check also stops a walk that
                    // loops back into the chain being built.
                    if (ContainsWater(waters, start)) break;
                }

                start = water.GetWaterNeighborReverse();
                while (start != null)
                {
                    if (ContainsWater(waters, start)) break;
                    list.Insert(0, start);
                    start = start.GetWaterNeighborReverse();
                }
            }
        }
        // Logs every chain as a warning, listing its cells by name.
        for (int i = 0; i < waters.Count; i++)
        {
            var txt = "water" + i + ":";
            for (int j = 0; j < waters[i].Count; j++)
                txt += waters[i][j].name + ",";
            Debug.LogWarning(txt);
        }
    }
}
