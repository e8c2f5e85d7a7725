/*
 * Decides when a kill or other event earns a drop, which drop item spawns and how many warpstones
 * it gives. Each drop kind keeps a static counter that IncrementCreatureDrop and the other
 * Increment methods advance. A drop comes from a percentile roll against the kind's rate, or is
 * forced when the counter reaches its cap, and either way the counter resets. Rates and caps come
 * from one of three DropRate tables, chosen by the current campaign scenario. Init should run
 * before the counters are used, so each one starts at a random point below its cap.
 */
using System;
using UnityEngine;

public static class DropItem
{
	public const float MAX_MODIFIER = 3f;

	private static int _monsterKilledIndex;

	private static int _daemonKilledIndex;

	private static int _arcaneFulcrumIndex;

	private static int _unstoppableForceIndex;

	private static DropRate[] _dropRates;

	public static int MonsterKilledIndex
	{
		get
		{
			return _monsterKilledIndex;
		}
		private set
		{
			_monsterKilledIndex = value;
			// The cap is read live from the current table, so a counter left above a smaller cap
			// after a table change wraps to 0 on its next assignment.
			if (_monsterKilledIndex > MaxMonsterKilled)
			{
				_monsterKilledIndex = 0;
			}
		}
	}

	public static int DaemonKilledIndex
	{
		get
		{
			return _daemonKilledIndex;
		}
		private set
		{
			_daemonKilledIndex = value;
			if (_daemonKilledIndex > MaxDaemonsKilled)
			{
				_daemonKilledIndex = 0;
			}
		}
	}

	public static int ArcaneFulcrumIndex
	{
		get
		{
			return _arcaneFulcrumIndex;
		}
		private set
		{
			_arcaneFulcrumIndex = value;
			if (_arcaneFulcrumIndex > MaxArcaneFulcrum)
			{
				_arcaneFulcrumIndex = 0;
			}
		}
	}

	public static int UnstoppableForceIndex
	{
		get
		{
			return _unstoppableForceIndex;
		}
		private set
		{
			_unstoppableForceIndex = value;
			if (_unstoppableForceIndex > MaxUnstoppableForce)
			{
				_unstoppableForceIndex = 0;
			}
		}
	}

	public static int MaxMonsterKilled
	{
		get
		{
			return CurrentDropRate.MaxMonsterKilledValue;
		}
	}

	public static int MaxDaemonsKilled
	{
		get
		{
			return CurrentDropRate.MaxDaemonKilledValue;
		}
	}

	public static int MaxArcaneFulcrum
	{
		get
		{
			return CurrentDropRate.MaxArcaneFulcrumValue;
		}
	}

	public static int MaxUnstoppableForce
	{
		get
		{
			return CurrentDropRate.MaxUnstoppableForceValue;
		}
	}

	public static float MonsterDropRate
	{
		get
		{
			return CurrentDropRate.MonsterRate;
		}
	}

	public static float DaemonDropRate
	{
		get
		{
			return CurrentDropRate.DaemonRate;
		}
	}

	public static float ArcaneFulcrumDropRate
	{
		get
		{
			return CurrentDropRate.ArcaneFulcrumRate;
		}
	}

	public static float UnstoppableForceDropRate
	{
		get
		{
			return CurrentDropRate.UnstoppableForceRate;
		}
	}

	public static float GoldPackPercent
	{
		get
		{
			// Falls back to 4 percent when no campaign scenario is running; PlunderPackPercent
			// does the same with 25.
			return (CampaignScenarioInstance.Current != null) ? CampaignScenarioInstance.Current.Data.GoldPackPercent : 4f;
		}
	}

	public static float GoldPackBoostPercent
	{
		get
		{
			// Adds 6 percent to the first band of GetDropItem, but only while the inventory's
			// container list is empty.
			return Game.Inventory.ContainerItems.Count == 0 ? 6 : 0;
		}
	}

	public static float PlunderPackPercent
	{
		get
		{
			return (CampaignScenarioInstance.Current != null) ? CampaignScenarioInstance.Current.Data.PlunderPackPercent : 25f;
		}
	}

	public static int NextWarpstoneAmount { get; set; }

	private static DropRate CurrentDropRate
	{
		get
		{
			if (_dropRates == null)
			{
				// Built once on first access; each entry's caps are derived from its rates by
				// MaxKilledFor.
				_dropRates = new DropRate[3]
				{
					new DropRate(10f, 40f, 40f, 50f),
					new DropRate(12.5f, 45f, 45f, 55f),
					new DropRate(15f, 50f, 50f, 60f)
				};
			}
			int num = 0;
			if (CampaignScenarioInstance.Current != null)
			{
				// The scenario's DropRate must convert to 0, 1 or 2 to index this table; with no
				// scenario the first table is used.
				num = (int)CampaignScenarioInstance.Current.Data.DropRate;
			}
			return _dropRates[num];
		}
	}

	public static void Init()
	{
		// The int overload of Random.Range excludes its upper bound, so each counter starts
		// between 0 and its cap minus 1, which staggers the first forced drop.
		MonsterKilledIndex = UnityEngine.Random.Range(0, MaxMonsterKilled);
		DaemonKilledIndex = UnityEngine.Random.Range(0, MaxDaemonsKilled);
		ArcaneFulcrumIndex = UnityEngine.Random.Range(0, MaxArcaneFulcrum);
		UnstoppableForceIndex = UnityEngine.Random.Range(0, MaxUnstoppableForce);
	}

	public static bool IncrementCreatureDrop(CreatureInstance creature)
	{
		if (Tutorial.IsActive)
		{
			return false;
		}
		bool result = false;
		// Outside the tutorial, wizards always drop and leave both counters untouched; any type
		// not listed returns false.
		switch (creature.Type)
		{
			case CreatureType.Monster:
			{
				MonsterKilledIndex++;
				// The roll is an integer from 0 to 99, so a rate of 10 passes on 90 to 99, which
				// is ten values out of a hundred.
				float num = UnityEngine.Random.Range(0, 100);
				if (MonsterKilledIndex == MaxMonsterKilled || num >= 100f - MonsterDropRate)
				{
					MonsterKilledIndex = 0;
					result = true;
				}
				break;
			}
			case CreatureType.Wizard:
				return true;
			case CreatureType.Spellcaster:
			{
				DaemonKilledIndex++;
				float num = UnityEngine.Random.Range(0, 100);
				if (DaemonKilledIndex == MaxDaemonsKilled || num >= 100f - DaemonDropRate)
				{
					DaemonKilledIndex = 0;
					result = true;
				}
				break;
			}
		}
		return result;
	}

	public static bool IncrementArcaneFulcrumDrop()
	{
		if (Tutorial.IsActive)
		{
			return false;
		}
		ArcaneFulcrumIndex++;
		float num = UnityEngine.Random.Range(0, 100);
		if (ArcaneFulcrumIndex == MaxArcaneFulcrum || num >= 100f - ArcaneFulcrumDropRate)
		{
			ArcaneFulcrumIndex = 0;
			return true;
		}
		return false;
	}

	public static bool IncrementUnstoppableForceDrop()
	{
		if (Tutorial.IsActive)
		{
			return false;
		}
		UnstoppableForceIndex++;
		float num = UnityEngine.Random.Range(0, 100);
		if (UnstoppableForceIndex == MaxUnstoppableForce || num >= 100f - UnstoppableForceDropRate)
		{
			UnstoppableForceIndex = 0;
			return true;
		}
		return false;
	}

	public static DropItemData GetDropItem()
	{
		int num = UnityEngine.Random.Range(0, 100);
		float goldPackPercent = GoldPackPercent;
		float goldPackBoostPercent = GoldPackBoostPercent;
		float plunderPackPercent = PlunderPackPercent;
		DropItemData result;
		// With the default percentages and the boost, rolls 0 to 9 give drop item 36, 10 to 28
		// give item 20 and 29 to 99 give item 37. Without the boost the first band is 0 to 3 and
		// the second is 4 to 28, because the second band's upper bound leaves out the boost.
		if ((float)num < goldPackPercent + goldPackBoostPercent)
		{
			result = GameResources.GetDropItem(36);
		}
		else if ((float)num >= goldPackPercent + goldPackBoostPercent && (float)num < goldPackPercent + plunderPackPercent)
		{
			result = GameResources.GetDropItem(20);
		}
		else
		{
			result = GameResources.GetDropItem(37);
		}
		return result;
	}

	public static int GetWarpstoneAmount()
	{
		// A preset amount is used once and then cleared; otherwise the amount is 1 to 3.
		if (NextWarpstoneAmount > 0)
		{
			int nextWarpstoneAmount = NextWarpstoneAmount;
			NextWarpstoneAmount = 0;
			return nextWarpstoneAmount;
		}
		return 1 + UnityEngine.Random.Range(0, 3);
	}

	/// <summary>
	/// Holds one difficulty table: four percentage rates and, for each rate, the kill count at
	/// which a drop is forced.
	/// </summary>
	private struct DropRate
	{
		private readonly int _maxMonsterKilledValue;

		private readonly int _maxDaemonKilledValue;

		private readonly int _maxArcaneFulcrumValue;

		private readonly int _maxUnstoppable;

		private readonly float _monsterRate;

		private readonly float _daemonRate;

		private readonly float _arcaneFulcrumRate;

		private readonly float _unstoppableRate;

		public DropRate(float monsterRate, float daemonRate, float arcaneFulcrumRate, float unstoppableRate)
		{
			_monsterRate = monsterRate;
			_maxMonsterKilledValue = MaxKilledFor(monsterRate);
			_daemonRate = daemonRate;
			_maxDaemonKilledValue = MaxKilledFor(daemonRate);
			_arcaneFulcrumRate = arcaneFulcrumRate;
			_maxArcaneFulcrumValue = MaxKilledFor(arcaneFulcrumRate);
			_unstoppableRate = unstoppableRate;
			_maxUnstoppable = MaxKilledFor(unstoppableRate);
		}

		public int MaxMonsterKilledValue
		{
			get
			{
				return _maxMonsterKilledValue;
			}
		}

		public int MaxDaemonKilledValue
		{
			get
			{
				return _maxDaemonKilledValue;
			}
		}

		public int MaxArcaneFulcrumValue
		{
			get
			{
				return _maxArcaneFulcrumValue;
			}
		}

		public int MaxUnstoppableForceValue
		{
			get
			{
				return _maxUnstoppable;
			}
		}

		public float MonsterRate
		{
			get
			{
				return _monsterRate;
			}
		}

		public float DaemonRate
		{
			get
			{
				return _daemonRate;
			}
		}

		public float ArcaneFulcrumRate
		{
			get
			{
				return _arcaneFulcrumRate;
			}
		}

		public float UnstoppableForceRate
		{
			get
			{
				return _unstoppableRate;
			}
		}

		private static int MaxKilledFor(float rate)
		{
			// The cap is the expected number of tries per drop, rounded up, times MAX_MODIFIER,
			// rounded up again. For example, a rate of 40 gives 2.5, rounded to 3, times 3 is 9; a
			// rate of 50 gives 2 times 3, which is 6.
			int expectedKills = Mathf.CeilToInt(1f / (rate / 100f));
			return Mathf.CeilToInt(expectedKills * MAX_MODIFIER);
		}
	}
}
