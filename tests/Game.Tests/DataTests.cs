/*
 * Checks on a freshly signed-in user that experience raises the level only once the next level's
 * threshold is reached, and that reaching it adds the gold from that level's reward.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>The user model on the shipped data: experience, levels and their rewards.</summary>
    public class DataTests
    {
        [Fact]
        public void EnoughExperienceRaisesTheLevelAndGivesItsReward()
        {
            using (GameRun run = new GameRun())
            {
                Assert.True(run.SignIn());
                User user = DataStorage.User;
                int gold = user.GetRes("gold").Val;
                DbPlayerLevel next = DataStorage.Constants.PlayerLevels[user.Level + 1];
                // One point short of NeedExp must leave the level at 1; the single point after it
                // must reach 2.
                user.GainReward("xp", next.NeedExp - 1);
                Assert.Equal(1, user.Level);
                user.GainReward("xp", 1);
                Assert.Equal(2, user.Level);
                Assert.Equal(gold + next.Reward.Res.First(r => r.Id == "gold").Val, user.GetRes("gold").Val);
            }
        }
    }
}
