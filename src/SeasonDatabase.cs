/*
 * Serializable data shapes for seasons: a list of seasons, each with a start and finish time and a
 * set of rewards tied to a range of player positions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
class DbSeasonReward
{
    public string rewardId;
    public string icon;
    public string smallicon;
    public string localizationName;
    public string localizationDescr;
    public int playerPositionMin;
    public int playerPositionMax;

}

[Serializable]
class DbSeason
{
    public int season;
    public long startTime;
    public long finishTime;
    public List<DbSeasonReward> rewards;
}

[Serializable]
class DbSeasons
{
    public List<DbSeason> seasons;
}
