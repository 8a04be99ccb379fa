/*
 * Holds a player's keeper with its experience and name, and selects its level data.
 */
using System.Linq;
using UnityEngine;

public class UserKeeper
{
    public DbKeeper Model;
    public DbKeeperLevel LevelData;
    public int Expa;
    public string Name;

    public void SetLevel(int level)
    {
        var aval_lvl = Model.Levels.FirstOrDefault(x => x.Level == level);
        // An unmatched level falls back to the last entry of Model.Levels.
        LevelData = aval_lvl == null ? Model.Levels[Model.Levels.Count-1] : aval_lvl;
    }
}
