/*
 * Converts between a range and the power it costs, using a multiplier chosen by column; GetRange
 * inverts GetPowerCost by counting how many range steps a power budget covers.
 */
using UnityEngine;

public static class GameMath
{
    public static float RangeTableMod(int column)
    {
        switch (column)
        {
            // Columns 1 to 8 give falling multipliers; any other column falls back to 2.0, the
            // same as column 1.
            case 1: return 2.0f;
            case 2: return 1.5f;
            case 3: return 1.25f;
            case 4: return 1.0f;
            case 5: return 0.75f;
            case 6: return 0.5f;
            case 7: return 0.375f;
            case 8: return 0.25f;
            default: return 2.0f;
        }
    }

    public static int GetPowerCost(int range, float mod)
    {
        int previous = 0;
        int result = 0;
        for (int i = 1; i <= range; ++i)
        {
            // Each step i adds round(mod × i × 10) to the running total, so with mod 1.0 the
            // ranges 1, 2 and 3 cost 10, 30 and 60; a range of zero or less costs 0.
            result = Mathf.RoundToInt(mod * i * 10) + previous;
            previous = result;
        }

        return result;
    }

    public static int GetPowerCost(int range, int speed)
    {
        float mod = RangeTableMod(speed);
        return GetPowerCost(range, mod);
    }

    public static int GetRange(int power, float mod)
    {
        if (power <= 0) return 0;

        int result = 0;
        int max = GetPowerCost(1, mod);
        // Returns the largest range whose total cost fits in the power: with mod 1.0 and power 35
        // the loop passes 10 and 30, stops at 60, and returns 2.
        while (power >= max)
        {
            ++result;
            max = GetPowerCost(result + 1, mod);
        }

        return result;
    }

    public static int GetRange(int power, int speed)
    {
        float mod = RangeTableMod(speed);
        return GetRange(power, mod);
    }
}
