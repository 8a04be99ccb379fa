using Xunit;

namespace Game.Tests
{
    public class MetaTests
    {
        [Fact]
        public void Meta2Prep()
        {
            if (System.Environment.GetEnvironmentVariable("META2_PREP") == null) return;
            using (GameRun run = GameRun.ReturningUser())
            {
                System.IO.File.WriteAllText("/tmp/meta2/prepdir.txt", run.Dir);
            }
        }
    }
}
