using System.Linq;
using GameAnalyticsSDK;
using Xunit;

namespace Game.Tests
{
	// The game's side of the services (J27, J28): achievements reported through Social, audio settings.
	public class ServiceRulesTests : RulesFixture
	{
		[Fact]
		public void AchievementIsReportedOnceSignedInButNotWhileATutorialRuns()
		{
			var inventory = Load();
			GameAnalytics.Events.Clear();
			System.Func<int> reported = () => GameAnalytics.Events.Count(e => e == "Design:Achievement:Unlocked:Own25Warpstones");
			var warpstones = new RewardItem { Type = RewardItemType.Warpstone, Amount = 25 };

			inventory.AddReward(warpstones);
			Assert.Equal(1, reported());

			inventory.Warpstones = 0;
			Tutorial.Init();
			inventory.AddReward(warpstones);
			Assert.Equal(1, reported());
		}
	}
}
