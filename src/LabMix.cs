/*
 * Tracks the ordered list of up to five fluid components in a flask and keeps two derived keys in
 * step with it: a bit mask of the components present and an id that encodes the ordered sequence.
 * Adding a gameplay item also updates the mix panel, the flask particle reaction and the table
 * lighting through the laboratory room, then raises labMixItemAdded. Set copies another mix, Empty
 * clears the mix and the panel, and the other helpers answer questions about counts and
 * composition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//keeps track of an entire mix
public class LabMix
{
	public delegate void LabMixItemAddedEvent(LabFluidComponentType componentType);

	public const int MAX_MIX_COUNT = 5;//max number of items in a mix

	private static string[] _componentNames;
	private static System.Text.StringBuilder _stringBuilder;

	[NonSerialized] public List<LabFluidComponentType> mix = new List<LabFluidComponentType>();
	public int id { get; private set; }
	public int bitMask { get; private set; }

	public event LabMixItemAddedEvent labMixItemAdded;

	public void Add(LabFluidComponentType component)
	{
		mix.Add(component);
		//keep list to max items
		if (mix.Count > MAX_MIX_COUNT)
		{
			// When a sixth item arrives the oldest one is dropped, so the mix always holds the
			// latest five adds.
			mix.RemoveAt(0);
		}

		// The id is a base-N number, where N is the number of enum values and each digit is the
		// bit position of a component. With N = 4, values 1 then 4 give 1*0 + 4*2 = 8.
		int componentsCount = Enum.GetValues(typeof(LabFluidComponentType)).Length;//different items possible
		int placeValue = 1;
		bitMask = 0;
		id = 0;
		for (int i = 0; i < mix.Count; i++)
		{
			int componentBit = (int)mix[i];
			bitMask |= componentBit;
			id += placeValue * (int)Mathf.Log(componentBit, 2);
			placeValue *= componentsCount;
		}
	}

	public void Add(LabMixItem mixItem)
	{
		Add(mixItem.componentType);

		Laboratory laboratory = Game.Instance.laboratoryRoom;
		laboratory.mixPanel.AddIngredient(mixItem.componentType);
		laboratory.flaskReactionController.DoEffectReaction(mixItem.flaskEffectReaction);
		laboratory.labLightingController.AddLightingColor(mixItem.flaskEffectReaction.color, LightingGroupEnum.Table);

		if (labMixItemAdded != null)
		{
			labMixItemAdded(mixItem.componentType);
		}
	}

	public void Set(LabMix labMix)
	{
		this.id = labMix.id;
		this.bitMask = labMix.bitMask;
		mix.Clear();
		for (int i = 0; i < labMix.mix.Count; i++)
		{
			mix.Add(labMix.mix[i]);
		}
	}

	public void Empty(LiquidContainer.DisappearDirectionEnum liquidDisappearDirection)
	{
		bitMask = 0;
		id = 0;
		mix.Clear();

		Game.Instance.laboratoryRoom.mixPanel.EmptyAllIngredients(liquidDisappearDirection);
	}

	public override string ToString()
	{
		if (_componentNames == null)
		{
			// The builder is sized for five names of about six characters plus separators, and it
			// grows if the names are longer.
			int maxItemLength = 6;
			int componentsCount = MAX_MIX_COUNT;
			int maxCommaCount = (componentsCount - 1) * 2;
			_stringBuilder = new System.Text.StringBuilder((maxItemLength * componentsCount) + maxCommaCount);

			_componentNames = Enum.GetNames(typeof(LabFluidComponentType));
		}

		_stringBuilder.Length = 0;
		for (int i = 0; i < mix.Count; i++)
		{
			int componentIndexFlag = (int)Mathf.Log((float)mix[i], 2);
			_stringBuilder.Append(_componentNames[componentIndexFlag]);
			if (i != mix.Count - 1)
			{
				_stringBuilder.Append(", ");
			}
		}
		return _stringBuilder.ToString();
	}

	public float GetComponentAmount(LabFluidComponentType componentType)
	{
		float count = 0;
		for (int i = 0; i < mix.Count; i++)
		{
			if (componentType == mix[i])
			{
				count++;
			}
		}
		// The amount is a fraction of the full capacity, not of the current count: two matching
		// items give 2/5 = 0.4 even when the mix holds only those two.
		return count / MAX_MIX_COUNT;
	}

	public bool AreAllIngredients(LabFluidComponentType labFluidComponentType)
	{
		for (int i = 0; i < mix.Count; i++)
		{
			if (mix[i] != labFluidComponentType)
			{
				return false;
			}
		}
		return true;
	}

	public bool AreAllIngredientsDifferent()
	{
		int foundMask = 0;
		for (int i = 0; i < mix.Count; i++)
		{
			int bit = (int)mix[i];
			if ((foundMask & bit) != 0)
			{
				return false;
			}
			else
			{
				foundMask |= bit;
			}
		}
		return true;
	}

	public static int LabMixToBitMask(LabFluidComponentType[] mixItems)
	{
		int bitMask = 0;
		for (int i = 0; i < mixItems.Length; i++)
		{
			bitMask |= (int)mixItems[i];
		}
		return bitMask;
	}
}
