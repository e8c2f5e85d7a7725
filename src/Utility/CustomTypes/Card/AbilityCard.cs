/*
 * Wraps a CreatureAbility as a card. Name, description, rarity and ability type are read from the
 * ability, falling back to an empty string, Common and Unknown when there is none. The image is
 * found lazily and cached.
 */
using System.Linq;
using UnityEngine;

public class AbilityCard : Card
{
	private Texture2D _image;

	public AbilityCard(CreatureAbility ability)
	{
		Ability = ability;
	}

	public AbilityCard(IOAbilityCard io) : base(io)
	{
		Ability = io.Ability;
	}

	public override string ItemID
	{
		get
		{
			// An ability with ID 12 gives ABILITY_12; with no ability, the ID part is 0.
			var itemId = string.Format("ABILITY_{0}", Ability != null ? Ability.ID : 0);
			return itemId;
		}
	}

	public override CardType Type
	{
		get
		{
			return CardType.Ability;
		}
	}

	public override string Name
	{
		get
		{
			if (Ability != null)
			{
				return Ability.Name;
			}
			return string.Empty;
		}
	}

	public override string Description
	{
		get
		{
			if (Ability != null)
			{
				return Ability.Description;
			}
			return string.Empty;
		}
	}

	public override Texture2D Image
	{
		get
		{
			// A cached image is returned at once; when no image could be found, the lookup runs
			// again on every read.
			if (_image != null || Ability == null)
			{
				return _image;
			}

			if (Ability.PreviewImage != null)
			{
				// An explicit preview image takes priority over any attribute texture.
				_image = Ability.PreviewImage;
			}
			else if (Ability.CreatureAttributes.Count > 0)
			{
				// Use the image of the first creature attribute.
				var attribute = Ability.CreatureAttributes.First().Key;
				_image = GameResources.GetAttributeTexture(attribute);
			}

			return _image;
		}
	}

	public override bool IsValid
	{
		get
		{
			return false;
		}
	}

	public CreatureAbilityType AbilityType
	{
		get
		{
			if (Ability != null)
			{
				return Ability.AbilityType;
			}
			return CreatureAbilityType.Unknown;
		}
	}

	public override CardRarity Rarity
	{
		get
		{
			if (Ability != null)
			{
				return Ability.Rarity;
			}
			return CardRarity.Common;
		}
	}

	public override LoresOfMagic Lore
	{
		get
		{
			// Ability cards report no lore regardless of the ability.
			return LoresOfMagic.None;
		}
	}
    
    public CreatureAbility Ability { get; private set; }
    
	public bool CanBeAppliedTo(MonsterCard card)
	{
		if (!IsValid || card == null || !card.IsValid)
		{
			return false;
		}

		return Ability.CanBeAppliedTo(card.Monster);
	}
}
