/*
 * Checks that Dice.D6 consumes a queued NextD6Roll once and raises D6Rolled with every roll;
 * parallel runs are off because the Dice state is static.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameTests
{
	public class DiceTests
	{
		[Fact]
		public void NextRollIsUsedOnceClampedAndReported()
		{
			int reported = 0;
			System.Action<int> onRoll = v => reported = v;
			Dice.D6Rolled += onRoll;
			try
			{
				// The queued 9 comes back as 6, so a queued value above the top face is clamped.
				Dice.NextD6Roll = () => 9;
				Assert.Equal(6, Dice.D6());
				Assert.Equal(6, reported);
				Assert.Null(Dice.NextD6Roll);
				for (int i = 0; i < 50; i++)
				{
					int roll = Dice.D6();
					Assert.InRange(roll, 1, 6);
					Assert.Equal(roll, reported);
				}
			}
			finally
			{
				Dice.D6Rolled -= onRoll;
			}
		}
	}
}
