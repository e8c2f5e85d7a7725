using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

namespace GameTests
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

		[Fact]
		public void SavedSoundSettingsMuteTheirFabricGroupsAtLaunchAndWhenChanged()
		{
			Audio.SoundFXEnabled = false; // chosen in an earlier run: only the pref, no audio scene yet
			Audio.Init();
			Engine.RunUntil(() => Fabric.FabricManager.Instance != null, 10);
			Engine.RunFrames(2);
			System.Func<string, bool> muted = group => Fabric.FabricManager.Instance.transform.FindChild("Master/" + group).GetComponent<Fabric.Component>().Mute;
			Assert.True(muted("Sfx") && muted("Gui") && muted("Voice"));
			Assert.False(muted("Music"));

			Audio.MusicEnabled = false;
			Audio.SoundFXEnabled = true;
			Assert.True(muted("Music"));
			Assert.False(muted("Sfx") || muted("Gui") || muted("Voice"));
			Assert.Equal(0, PlayerPrefs.GetInt("Music", 1));
		}
	}
}
