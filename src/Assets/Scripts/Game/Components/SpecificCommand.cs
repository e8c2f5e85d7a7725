/*
 * A game command carrying a type and a random seed, run as a coroutine. Run seeds
 * UnityEngine.Random from Seed before acting, so a command rebuilt from its IO form with the same
 * Seed starts the random generator from the same point.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpecificCommand : GameCommand
{
	public SpecificCommand(SpecificCommandType type)
	{
		SpecificType = type;
		// The seed is the current tick count cast to int.
		Seed = (int)DateTime.Now.Ticks;
	}

	public SpecificCommand(IOSpecificCommand io)
	{
		SpecificType = (SpecificCommandType)io.SpecificType;
		Seed = io.Seed;
	}

	public override GameCommandType Type
	{
		get { return GameCommandType.Specific; }
	}

	public SpecificCommandType SpecificType { get; private set; }

	public int Seed { get; private set; }

	public override IEnumerator Run()
	{
		UnityEngine.Random.seed = Seed;

		// ChangeWindDirection is the only type handled; any other type only reseeds the generator.
		switch(SpecificType)
		{
			case SpecificCommandType.ChangeWindDirection:
				GameController.Current.ChangeWindDirection();
				break;
		}

		yield return null;
	}
}
