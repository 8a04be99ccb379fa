/*
 * Keeps the season and rating tables fresh. StartWork loads the season list from the server,
 * falling back to the bundled copy when parsing fails. UpdateDataSeasons then picks the current
 * and previous season and requests the rating tables. Once StartWork has run, Update repeats the
 * cycle every 360 seconds. The tables arrive asynchronously through the callbacks, so the getters
 * return null until the first response and the latest response after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CmdNet;
using UnityEngine;
using UnityEngine.Events;

namespace theGame
{
    public class RatingManager : TheGameComponent
    {
        private bool _startWork;
        private float _time;
        private const float _maxTime = 360.0f;

        public int PreviousSeason = -1;
        private jmRatingTableModel _ratingTable;
        private jmRatingTableModel _currentSeasonRatingTable;
        private jmRatingTableModel _previousSeasonRatingTable;
        private bool _loadingPrevSeasonRatingTable;
        private bool _loadingCurSeasonRatingTable;

        public bool ShowNewRatingWindow;
        public bool ShowOldRatingWindow;
        public bool IsOldSeasons;
        public int CurrentSeason;

        private void Update()
        {
            if (!_startWork)
            {
                return;
            }

            // When time runs out, ratings are requested with the current season values. StartWork
            // then reloads the seasons, and its callback requests the ratings again for the
            // recomputed seasons.
            _time += Time.deltaTime;
            if (_time > _maxTime)
            {
                _time = 0;
                UpdateRating();
                StartWork();
            }
        }

        public void StartWork()
        {
            _startWork = true;

            new CmdStaticData().Run((string text) =>
            {
                try
                {
                    DataStorage.Seasons = JsonUtility.FromJson<DbSeasons>(text);
                    UpdateDataSeasons();
                }
                catch (Exception)
                {
                    // If the server text fails to parse, the seasons bundled under db/seasons are
                    // used, so season selection still runs.
                    DataStorage.Seasons = JsonUtility.FromJson<DbSeasons>(ResStorage.GetText("db/seasons"));
                    UpdateDataSeasons();
                    Debug.LogWarning("Read local seasons text");
                }
            }, (List<int> errors) =>
            {
                foreach (var error in errors)
                {
                    Debug.LogError("error := " + error);
                }
            });
        }

        public void UpdateDataSeasons()
        {
            long currentTime = Helper.TimeStamp;
            var seasons = DataStorage.Seasons.seasons;
            // seasons refers to the same list, so the searches below see it sorted by start time.
            DataStorage.Seasons.seasons.Sort((f1, f2) => f1.startTime.CompareTo(f2.startTime));

            int currentSeasonIndex = -1;
            int previousSeasonIndex = -1;

            currentSeasonIndex = seasons.FindIndex(x => x.startTime <= currentTime && currentTime <= x.finishTime);
            // When no season is running, the last season that started before now is used. Example
            // with seasons 1 (0-100) and 2 (200-300): at 150 the first future season is index 1,
            // so index 0 and season 1 are used. At 400 no season is in the future, so the last
            // one, season 2, is used. At 250 season 2 is current and season 1 is previous.
            if (currentSeasonIndex == -1)
            {
                previousSeasonIndex = seasons.FindIndex(x => currentTime < x.startTime);
                if (previousSeasonIndex == -1)
                {
                    previousSeasonIndex = seasons.Count - 1;
                }
                else if (previousSeasonIndex > 0)
                {
                    previousSeasonIndex -= 1;
                }
            }

            if (currentSeasonIndex >= 0)
            {
                CurrentSeason = DataStorage.Seasons.seasons[currentSeasonIndex].season;
                // PreviousSeason is overwritten only when an earlier season exists; otherwise it
                // keeps its last value.
                if ((currentSeasonIndex - 1) >= 0)
                {
                    PreviousSeason = DataStorage.Seasons.seasons[currentSeasonIndex - 1].season;
                }
            }
            else if (previousSeasonIndex >= 0)
            {
                CurrentSeason = DataStorage.Seasons.seasons[previousSeasonIndex].season;
                if ((previousSeasonIndex - 1) >= 0)
                {
                    PreviousSeason = DataStorage.Seasons.seasons[previousSeasonIndex - 1].season;
                }
            }
            else
            {
                // This is reached only with an empty season list, where Count - 1 gives -1, and it
                // leaves seasons and ratings unchanged.
                Debug.LogError("OMFG Rating manager!!!");
                return;
            }

            // True whenever no season is running at this moment.
            IsOldSeasons = previousSeasonIndex != -1;
            UpdateRating();
        }

        public void UpdateImmediately()
        {
            // Any value above _maxTime makes the next Update refresh, but only after StartWork has
            // enabled updates.
            _time = 361f;
        }

        private void UpdateRating()
        {
            new CmdGetSeasonRating().Run(CurrentSeason, CurrentSeasonRatingData, RatingDataError);
            // Skipped until a season before the current one has been found.
            if (PreviousSeason != -1)
            {
                new CmdGetSeasonRating().Run(PreviousSeason, PreviousSeasonRatingData, RatingDataError);
            }

            new CmdGetRating().Run(RatingData, RatingDataError);
        }

        private void PreviousSeasonRatingData(string data)
        {
            _previousSeasonRatingTable = JsonUtility.FromJson<jmRatingTableModel>(data);
        }

        private void CurrentSeasonRatingData(string data)
        {
            _currentSeasonRatingTable = JsonUtility.FromJson<jmRatingTableModel>(data);
        }

        private void RatingData(string data)
        {
            _ratingTable = JsonUtility.FromJson<jmRatingTableModel>(data);
        }

        private void RatingDataError(List<int> data)
        {
            if (data == null)
            {
                return;
            }

            foreach (var d in data)
            {
                Debug.Log("Error := " + d);
            }
        }

        public jmRatingTableModel GetRating()
        {
            return _ratingTable;
        }

        public jmRatingTableModel GetCurrentSeasonRatingTable()
        {
            return _currentSeasonRatingTable;
        }

        public jmRatingTableModel GetPreviousSeasonRatingTable()
        {
            return _previousSeasonRatingTable;
        }

        public bool IsRunSeasons(int curSeasons)
        {
            var s = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == curSeasons);
            var currentTime = Helper.TimeStamp;
            // Uses strict bounds, so at a season's exact start or finish time this returns false,
            // even though UpdateDataSeasons counts that season as current.
            if (s != null && s.startTime < currentTime && currentTime < s.finishTime)
            {
                return true;
            }

            return false;
        }

        public bool IsWinerSeason(int numberSeason, int position)
        {
            var s = DataStorage.Seasons.seasons.FirstOrDefault(x => x.season == numberSeason);
            if (s != null)
            {
                foreach (var t in s.rewards)
                {
                    // Brackets are inclusive: with a reward for positions 1 to 10, position 10
                    // wins and 11 does not. An unknown season gives false.
                    if (t.playerPositionMin <= position && position <= t.playerPositionMax)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void Init()
        {
            base.Init();
        }
    }
}
