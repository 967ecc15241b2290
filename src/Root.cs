/*
 * Static registry of the current root object and the MasterBehaviours registered under it. Adds
 * and removes are ignored until SetRoot has run. SetRoot also drops all earlier registrations by
 * replacing the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Root
{
	public static object root;

	public static List<MasterBehaviour> MasterBehaviours;

	public static void AddMaster(MasterBehaviour masterBehaviour)
	{
		if (root == null)
		{
			return;
		}
		if (MasterBehaviours == null)
		{
			MasterBehaviours = new List<MasterBehaviour>();
		}
		// There is no duplicate check, so a master added twice appears twice in the list.
		MasterBehaviours.Add(masterBehaviour);
	}

	internal static void RemoveMaster(MasterBehaviour masterBehaviour)
	{
		if (root == null)
		{
			return;
		}
		if (MasterBehaviours == null)
		{
			MasterBehaviours = new List<MasterBehaviour>();
		}
		MasterBehaviours.Remove(masterBehaviour);
	}

	internal static void SetRoot(object rootBehaviour)
	{
		MasterBehaviours = new List<MasterBehaviour>();
		root = rootBehaviour;
	}
}
