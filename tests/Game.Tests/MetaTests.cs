/*
 * Drives a running game through its meta screens by clicking UI paths, and checks both the
 * on-screen labels and the user data in DataStorage. The screens covered are an achievement earned
 * by clearing garbage, buying and choosing a profile icon and renaming, the rating board's tables
 * and season prize code, the season-end screens, and the clan flag and rename. Each test opens a
 * GameRun, mostly at the farm, and works through its Click, RunUntil and Dir. Server-side state is
 * checked by reading the JSON user files under the run's server folder through ServerUser, polled
 * with RunUntil because the write lands some frames after the click. One test rewrites those files
 * between StopServer and StartServer, and another sets an environment variable and clears it in a
 * finally block so later tests don't inherit it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;
using utils;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
    /// <summary>Achievements, the player icon, the rating and seasons, the clan.</summary>
    public class MetaTests
    {
        /// <summary>The user as the server stand-in keeps it (null while its file is being written).</summary>
        private static JsonElement? ServerUser(GameRun run, int id)
        {
            // A read can overlap a write of the same file and fail as an I/O error or as
            // unparsable JSON; both give null, so a RunUntil poll simply tries again on a later
            // frame.
            try
            {
                // The path is the run's server folder plus user_, the numeric id and .json; for
                // example, id 7 reads server/user_7.json.
                return JsonDocument.Parse(File.ReadAllText(Path.Combine(run.Dir, "server", "user_" + id + ".json"))).RootElement;
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                return null;
            }
        }

        [Fact]
        public void ClearingGarbageCompletesAnAchievementWhosePopupShowsAndWhoseRewardIsTaken()
        {
            using (GameRun run = AtTheFarm(true))
            {
                // The balance is read before any click, so the later diamonds + 1 check measures
                // only the achievement's payout.
                int diamonds = Res("diamond");
                run.Click("FarmScene/grid/tree1-10");
                run.Click("Canvas/farm/clear/btn_clear");
                // The popup appears some frames after the clear, not on the click, so the test
                // waits for it with RunUntil.
                Assert.True(run.RunUntil(() => Screen() == "achiv_event"));
                Assert.Equal(Lang.Get("achiev_garbage"), Label("Canvas/achiv_event/txt_achiv_name"));
                run.Click("Canvas/achiv_event/btn_ok");
                Assert.Equal("farm", Screen());

                // The completed but unrewarded achievement is expected first in the list, at
                // item[0].
                run.Click("FarmScene/grid/achievements-3");
                Assert.Equal("achiv", Screen());
                Assert.Equal(Lang.Get("achiev_garbage"), Label("Canvas/achiv/list/item[0]/txt_achiv_name"));
                run.Click("Canvas/achiv/list/item[0]/btn_reward");
                Assert.Equal(diamonds + 1, Res("diamond"));
                Assert.True(DataStorage.User.Achievs.Single(a => a.Model.Id == "clearGarbage").Rewarded[0]);
                // The tab counters follow once the achievement's icon has flown to its new tab.
                Assert.True(run.RunUntil(() => Label("Canvas/achiv/tabs/btn_tab1/txt_btn_achiv_col1") == "1"));
                // Once rewarded, the garbage achievement no longer holds the first slot.
                Assert.NotEqual(Lang.Get("achiev_garbage"), Label("Canvas/achiv/list/item[0]/txt_achiv_name"));
            }
        }

        [Fact]
        public void TheProfileBuysALockedIconChoosesAnUnlockedOneAndRenamesTheUserOnTheServer()
        {
            using (GameRun run = AtTheFarm(true))
            {
                // The icon[1] purchase costs 20 diamonds. Choosing the already owned icon0 and
                // renaming cost nothing, so the balance stays at diamonds - 20 from here on.
                int diamonds = Res("diamond");
                run.Click("Canvas/farm/top/level/btn_star");
                Assert.Equal("avatar", Screen());
                Assert.Equal("20", Label("Canvas/avatar/icons/icon[1]/diamond/txt_price"));
                run.Click("Canvas/avatar/icons/icon[1]");
                Assert.Equal("icon1", DataStorage.User.IconId);
                Assert.Equal(diamonds - 20, Res("diamond"));
                run.Click("Canvas/avatar/icons/icon[0]");
                Assert.Equal("icon0", DataStorage.User.IconId);
                Assert.Equal(diamonds - 20, Res("diamond"));

                run.Click("Canvas/avatar/profile/name_root/btn_rename");
                Player.Program.Type("Canvas/avatar/profile/input_root/input_name", "Anna");
                run.Click("Canvas/avatar/profile/input_root/btn_ok_name");
                Assert.Equal("Anna", Label("Canvas/avatar/profile/name_root/txt_name"));
                Assert.Equal(diamonds - 20, Res("diamond"));
                // Both the new name and the currently chosen icon0 must reach the server's user
                // file before the poll succeeds.
                Assert.True(run.RunUntil(() =>
                {
                    JsonElement? user = ServerUser(run, DataStorage.User.UserId);
                    return user.HasValue && user.Value.GetProperty("Name").GetString() == "Anna" && user.Value.GetProperty("Icon").GetString() == "icon0";
                }));
            }
        }

        [Fact]
        public void TheRatingBoardShowsTheServersTablesAndTheLastSeasonsWinnerSendsThePromoCode()
        {
            // Seasons are week-long: elapsed seconds since the fixed base are divided by 604800 (7
            // * 86400) and one is added. So the first week is season 1, and 604800 seconds past
            // the base gives season 2.
            int season = (int)((DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1704067200) / (7 * 86400)) + 1;
            using (GameRun run = AtTheFarm(true, r =>
            {
                // Six other users rank above this one; only this one played the season before.
                r.StopServer();
                // The server is stopped first so the edited files are in place before it starts
                // again.
                string file = Path.Combine(r.Dir, "server", "user_1.json");
                Dictionary<string, object> me = JsonSerializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(file));
                // User 1 gets overall rating 10 and a score of 40 only in the previous season, so
                // it ranks last overall but is that season's sole entrant and winner.
                me["Rating"] = 10;
                me["SeasonRatings"] = new Dictionary<int, int> { { season - 1, 40 } };
                File.WriteAllText(file, JsonSerializer.Serialize(me));
                // Users 2 to 7 get rating 100 - id * 10 (80 for user 2 down to 30 for user 7, all
                // above 10). Their current-season score is 20 - id, e.g. 18 for user 2.
                for (int id = 2; id <= 7; id++)
                    File.WriteAllText(Path.Combine(r.Dir, "server", "user_" + id + ".json"), JsonSerializer.Serialize(new
                    {
                        UserId = id, DeviceId = "other" + id, Mode = 1, Name = "player" + id, Icon = "icon1", Level = 3,
                        Rating = 100 - id * 10, SeasonRatings = new Dictionary<int, int> { { season, 20 - id } }
                    }));
                r.StartServer();
            }))
            {
                // Each row reads as "name rating", for example "player2 80", taken from the
                // RatingTableItem children of the scroller content.
                Func<string[]> rows = () => GameObject.Find("Canvas/rating/list/scroller/content").GetComponentsInChildren<RatingTableItem>()
                    .Select(row => Label("view/txt_name", row.gameObject) + " " + Label("view/txt_rating", row.gameObject)).ToArray();
                run.Click("FarmScene/grid/ratingBoard-4");
                Assert.Equal("rating", Screen());
                Assert.Contains("player2 80", rows());
                // The list scrolls down to the user's own row.
                EngineHost.Wait(0.2f);
                // Zero is the bottom of a ScrollRect's vertical range, and user 1, with the lowest
                // rating, is the last row.
                Assert.Equal(0f, GameObject.Find("Canvas/rating/list/scroller").GetComponent<ScrollRect>().verticalNormalizedPosition);

                run.Click("Canvas/rating/tabs/tab1");
                Assert.Contains("player2 18", rows());
                run.Click("Canvas/rating/list/scroller/content/item_season[0]/view/btn_prize");
                Assert.Equal(Lang.Get("season_prize_1"), Label("Canvas/rating/prize_info/content/txt_name"));
                run.Click("Canvas/rating/prize_info/btn_close");

                run.Click("Canvas/rating/tabs/tab2");
                Assert.Equal(Lang.Get("season_prize_1"), Label("Canvas/rating/reward/txt_name"));
                Player.Program.Type("Canvas/rating/reward/input_code", "A12345");
                // The code field keeps only five characters, so the sixth typed one is dropped.
                Assert.Equal("A1234", GameObject.Find("Canvas/rating/reward/input_code").GetComponent<InputField>().text);
                run.Click("Canvas/rating/reward/btn_send");
                Assert.True(run.RunUntil(() =>
                {
                    JsonElement? user = ServerUser(run, 1);
                    // RatingKeys is keyed by season number written as a string, and the code must
                    // appear under the previous season's key.
                    return user.HasValue && user.Value.GetProperty("RatingKeys").TryGetProperty((season - 1).ToString(), out JsonElement key)
                        && key.GetString() == "A1234";
                }));
            }
        }

        [Fact]
        public void OnceTheSeasonsAreOverTheFarmShowsTheResultAndTheSeasonEndNotice()
        {
            // The variable is set before the GameRun is created so the server started by the run
            // sees a season count of 2.
            Environment.SetEnvironmentVariable("GAME_SERVER_SEASON_COUNT", "2");
            try
            {
                using (GameRun run = GameRun.ReturningUser())
                {
                    Assert.True(run.SignIn());
                    Lang.Instance.SetLang(SystemLanguage.English);
                    Assert.True(run.RunUntil(() => Screen() == "result_season"));
                    Assert.Equal(Lang.Get("i_season_end", 0), Label("Canvas/result_season/txt_season_end"));
                    run.Click("Canvas/result_season/btn_season_end");
                    Assert.Equal("season_end", Screen());
                    // The only user is first in the overall rating.
                    Assert.Equal(Lang.Get("i_season_end_reward", 2, 1), Label("Canvas/season_end/txt_info"));
                    run.Click("Canvas/season_end/btn_season");
                    Assert.Equal("rating", Screen());
                    Assert.Equal(string.Format(Lang.Get("i_season"), 1), Label("Canvas/rating/tabs/tab1/off/txt_season"));
                }
            }
            finally
            {
                // Cleared even when an assertion fails, so other tests run with the server's usual
                // season count.
                Environment.SetEnvironmentVariable("GAME_SERVER_SEASON_COUNT", null);
            }
        }

        [Fact]
        public void TheClanViewLeadsToTheFlagChoiceAndAPaidRename()
        {
            using (GameRun run = AtTheFarm(true))
            {
                run.Click("Canvas/farm/bottom/btn_clan");
                Assert.Equal("clan", Screen());
                // The title must match the clan name that ClanManager reports for the user.
                Assert.Equal(theGame.TheGame.GetComponent<theGame.ClanManager>().GetMyClan().clanName, Label("Canvas/clan/txt_clan_name"));

                run.Click("Canvas/clan/btn_change");
                Assert.Equal("clan_change_flag", Screen());
                run.Click("Canvas/clan_change_flag/btn_refresh_flags");
                Farm.ClanFlags chosen = GameObject.Find("Canvas/clan_change_flag/flags/flag1").GetComponent<Farm.ClanFlags>();
                Assert.NotNull(chosen.Get());
                run.Click("Canvas/clan_change_flag/flags/flag1/btn_select");
                // Assert.Same requires the main flag to hold the very object the picked flag held,
                // not an equal copy.
                Assert.Same(chosen.Get(), GameObject.Find("Canvas/clan_change_flag/main_flag").GetComponent<Farm.ClanFlags>().Get());

                // Fifty diamonds are granted first so the rename, which costs 50, can be paid
                // whatever the starting balance.
                DataStorage.User.GainReward("diamond", 50);
                int diamonds = Res("diamond");
                run.Click("Canvas/clan_change_flag/rename/name_root/btn_rename");
                Player.Program.Type("Canvas/clan_change_flag/rename/input_root/input_name", "Bees");
                run.Click("Canvas/clan_change_flag/rename/input_root/btn_accept");
                Assert.Equal(diamonds - 50, Res("diamond"));
                Assert.Equal("Bees", Label("Canvas/clan_change_flag/rename/name_root/txt_name"));
                // After accepting, the name row is back in view.
                Assert.NotNull(GameObject.Find("Canvas/clan_change_flag/rename/name_root"));

                run.Click("Canvas/clan_change_flag/btn_close");
                Assert.Equal("clan", Screen());
            }
        }
    }
}
