using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The shipped data as DataStorage and the statics parser read it, and the user model on it.</summary>
    public class DataTests
    {
        [Fact]
        public void TheShippedDataHoldsWhatANewUsersFirstFarmJobNeeds()
        {
            using (GameRun run = new GameRun())
            {
                Assert.True(run.SignIn());
                DbResParam seed = DataStorage.Resources.Values.First(r => r.Cultivation != null);
                Assert.True(seed.Cultivation.Time > 0);
                Assert.Contains(DataStorage.MapObjs.Values, o => o.Type == MapObjType.Garden);
                Assert.Contains(DataStorage.User.Things, t => t.Model.Type == MapObjType.Garden);
                foreach (DbRes start in DataStorage.Constants.PlayerStart.Res)
                    Assert.Equal(start.Val, DataStorage.User.GetRes(start.Id).Val);
            }
        }

        [Fact]
        public void EnoughExperienceRaisesTheLevelAndGivesItsReward()
        {
            using (GameRun run = new GameRun())
            {
                Assert.True(run.SignIn());
                User user = DataStorage.User;
                int gold = user.GetRes("gold").Val;
                DbPlayerLevel next = DataStorage.Constants.PlayerLevels[user.Level + 1];
                user.GainReward("xp", next.NeedExp - 1);
                Assert.Equal(1, user.Level);
                user.GainReward("xp", 1);
                Assert.Equal(2, user.Level);
                Assert.Equal(gold + next.Reward.Res.First(r => r.Id == "gold").Val, user.GetRes("gold").Val);
            }
        }
    }
}
