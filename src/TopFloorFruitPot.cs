/*
 * Top-level magic object for the fruit pot scene. It holds the pot, plant, cloud spawner and orbit
 * components plus one sequence object per pot stage, and registers each of them in Init. Orbit
 * queries are forwarded to the orbitable component, while the bodies entering and leaving orbit
 * are tracked in orbitingObjects. For touch, the plant's pieces are asked first and then the pot,
 * and all touches are refused once the pulling-fruit sequence has completed. Hiding the object
 * resets both the pot objects and the fruit.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class TopFloorFruitPot : TopFloorMagicObject, ITopFloorOrbitable {

	public enum PotSequence
	{
		None,
		Opening,
		PlantingPlanet,
		WateringPlanet,
		GrowingPlant,
		PullingFruit,
		PuttingFruitOnPlates,
		Ending
	}

	#region Components

    [Header("Components")]
    public TopFloorPot pot;
    public TopFloorFruitPotPlant plant;
    public TopFloorFruitPotCloudSpawner cloudSpawner;
    public TopFloorOrbitable orbitable;

    #endregion

	#region Sound Fx

    [Header("Sound Fx")]
    public TopFloorFruitPotSoundFx soundFXs;

    #endregion

    #region Sequence

    [Header("Sequence")]
    public TopFloorFruitPotOpening openingSequence;
    public TopFloorFruitPotPlanting plantingSequence;
    public TopFloorFruitPotWatering wateringSequence;
    public TopFloorFruitPotGrowing growingSequence;
    public TopFloorFruitPullingFruit pullingFruitSequence;
    public TopFloorFruitPotFruitOnPlates puttingFruitOnPlatesSequence;
    public TopFloorFruitPotEndingSequence endingSequence;

    #endregion


	#region Debug

    [Header("Debug")]
    public PotSequence startingSequence;

    #endregion

	[NonSerialized]
    public Collider potCollider;

	[NonSerialized]
	public List<TopFloorOrbitObject> orbitingObjects = new List<TopFloorOrbitObject>();




    public override void Init()
    {
        InitSubComponent(ref openingSequence);
        InitSubComponent(ref plantingSequence);
        InitSubComponent(ref wateringSequence);
        InitSubComponent(ref growingSequence);
        InitSubComponent(ref pullingFruitSequence);
        InitSubComponent(ref puttingFruitOnPlatesSequence);
        InitSubComponent(ref endingSequence);

        InitSubComponent(ref pot);
        InitSubComponent(ref plant);
        InitSubComponent(ref cloudSpawner);
        InitSubComponent(ref orbitable);
    }


    public override void Setup()
    {
        base.Setup();

        potCollider = GetComponent<Collider>();
    }

    public override void OnHideMagicObject()
    {
        base.OnHideMagicObject();

        TopFloor topFloor = Game.Instance.topFloor;
        // Resets on hide so the next showing starts from fresh pot objects and fruit.
        topFloor.fruitPotObjectManager.ResetObjects();
        topFloor.fruitManager.ResetObjects();
    }

    public override void OnShowMagicObject()
    {
        base.OnShowMagicObject();
        var potAudioHub = SceneAudioHub.topFloorAudioHub.fruitPot;
        AudioManager.PlayEffect(potAudioHub.opening_appearEffect);
    }




    #region Orbit

    public Vector3 GetOrbitLocation()
    {
        // All four orbit queries delegate to the orbitable component through the interface.
        return ((ITopFloorOrbitable)orbitable).GetOrbitLocation();
    }

    public Vector3 GetOrbitNormal()
    {
        return ((ITopFloorOrbitable)orbitable).GetOrbitNormal();
    }

    public float GetOrbitRadius()
    {
        return ((ITopFloorOrbitable)orbitable).GetOrbitRadius();
    }

    public Transform GetOrbitable()
    {
        return ((ITopFloorOrbitable)orbitable).GetOrbitable();
    }

    public void OnOrbitStart(TopFloorOrbitObject orbit)
    {
        // An orbit started again without an end (a body set up while hidden, then shot up into
        // orbit) is listed once, so its one end takes it off.
        if (!orbitingObjects.Contains(orbit))
        {
            orbitingObjects.Add(orbit);
        }
    }

    public void OnOrbitEnd(TopFloorOrbitObject orbit)
    {
        // Removing an orbit that was never listed does nothing, so an unmatched end is harmless.
        orbitingObjects.Remove(orbit);
    }
    #endregion

    #region Touch

    public override bool CanReceiveTouches()
    {
        // After the pulling sequence completes, IsInterestedInTouch also returns false for every
        // touch.
        return !pullingFruitSequence.IsCompleted();
    }

    public bool IsInterestedInTouch(STTouch touch, float depth)
    {
        if(CanReceiveTouches()){
            bool isInterested = plant.IsInterestedInTouch(touch, depth);
            if(!isInterested){
                // Falls back to the pot area only when no plant piece wants the touch.
                isInterested = plant.IsPotInterestedInTouch(touch, false);
            }

            return isInterested;
        }

        return false;
    }

    #endregion
}
