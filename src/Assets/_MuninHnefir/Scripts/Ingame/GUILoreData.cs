/*
 * Picks a GUI colour for a lore of magic by finding a wind of magic the lore is part of and
 * returning that wind's fixed colour. None, or a lore that is part of no wind, gives white.
 */
using System;
using UnityEngine;

/// <summary>
/// GUI colours of the lores of magic: each lore shows the colour of the wind of magic it is part of.
/// </summary>
public static class GUILoreData
{
    public static Color ToColor(LoresOfMagic lore)
    {
        if (lore != LoresOfMagic.None)
        {
            // Enum.GetValues returns the winds in value order with Hysh first, so a lore that is
            // part of several winds takes the colour of the first one found.
            foreach (WindsOfMagic wind in Enum.GetValues(typeof(WindsOfMagic)))
            {
                if (wind != WindsOfMagic.None && lore.IsPartOfWind(wind))
                    return ToColor(wind);
            }
        }

        return Color.white;
    }

    /// <summary>
    /// Any wind without a case here falls back to white.
    /// </summary>
    private static Color ToColor(WindsOfMagic wind)
    {
        switch (wind)
        {
            case WindsOfMagic.Aqshy:
                return new Color(0.9f, 0.2f, 0.1f);
            case WindsOfMagic.Azur:
                return new Color(0.2f, 0.4f, 0.95f);
            case WindsOfMagic.Chamon:
                return new Color(0.95f, 0.8f, 0.2f);
            case WindsOfMagic.Ghur:
                return new Color(0.6f, 0.4f, 0.2f);
            case WindsOfMagic.Ghyran:
                return new Color(0.2f, 0.8f, 0.2f);
            case WindsOfMagic.Hysh:
                return new Color(0.95f, 0.95f, 0.85f);
            case WindsOfMagic.Shyish:
                return new Color(0.55f, 0.25f, 0.75f);
            case WindsOfMagic.Ulgu:
                return new Color(0.5f, 0.5f, 0.55f);
            default:
                return Color.white;
        }
    }
}
