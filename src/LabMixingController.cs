/*
 * Turns ingredient mixes into monster transformations. Mixes are queued by
 * PrepareMixResultOnMonster and taken one at a time, oldest first, by ApplyMixResultOnMonster,
 * which the monster's animation event handler calls; the queue length reaches the animator through
 * GetPendingTransformations. GetLabMixResult builds a LabMixResult either from the first matching
 * special recipe or by blending every fluid blueprint whose components are all in the mix.
 * ApplyResultOnMonster then writes that result onto the monster using a Random seeded with the mix
 * id. A thrown mix also sends tracking, checks achievements, saves and plays room effects, while
 * LoadMixOnMonster applies a mix with none of those side effects and no animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class LabMixingController : MasterBehaviour
{
	private LabMonster _labMonster;
	private LabLightingController _labLighting;

	public LabFluidDataHub labFluidHub;
	
	public MixingValues mixingValues;

	private ApplicationDataManager _applicationDataManager;

	/// <summary>
	/// Filled once in Setup from labFluidHub; GetLabMixResult reads both lists on every call, so
	/// Setup must run before any mix is evaluated.
	/// </summary>
	private List<LabFluidData> _fluidDatas;
	private List<LabFluidSpecialMixData> _specialFluidDatas;

	/// <summary>
	/// Never reassigned; ApplyMixResultOnMonster and LoadMixOnMonster update it with Set, and
	/// GetLastAppliedMix returns it.
	/// </summary>
	private LabMix _lastAppliedMix = new LabMix();

	private int _debugTransformSelectedIndex;
	private int _debugTransformSelectedRegexp;
	private int _debugTransformScaleSelectedIndex;
	
	/// <summary>
	/// Holds the most recent result from ApplyMixResultOnMonster so ApplyDebug can replay it with
	/// the default seed of -1.
	/// </summary>
	private LabMixResult _debugResult = new LabMixResult();

	/// <summary>
	/// First-in, first-out queue: entries are added at the end and removed from index 0.
	/// </summary>
	private List<LabMix> _mixWaitList = new List<LabMix>();

	/// <summary>
	/// Holds the mix being applied only for the length of one ApplyMixResultOnMonster call; it is
	/// set from the queue front and cleared back to null before that call returns.
	/// </summary>
	private LabMix _monsterMixResultToChangeTo = null;
	
	/// <summary>
	/// Working copy of the persisted transformation counter, loaded in Setup and written back to
	/// CharacterData whenever it is incremented.
	/// </summary>
	private int nrTransformations;
	
	int _allIngredientsMix1;
	int _allIngredientsMix2;
	
	//----------------------------------------------------------------------------------------
	public override void Setup()
	{
		var laboratoryRoom = RootBehaviour<Game>.Instance.laboratoryRoom;
		_labMonster = laboratoryRoom.labMonster;
		_labLighting = laboratoryRoom.labLightingController;

		_applicationDataManager = RootBehaviour<Game>.Instance.applicationDataManager;
		// Read once here, so changes made to CharacterData elsewhere after Setup are not seen by
		// this controller.
		nrTransformations = CharacterData.Instance.FrancisTransformations;

		_fluidDatas = labFluidHub.GetBlueprints();
		_specialFluidDatas = labFluidHub.specialMixes;

		// Each mask combines three component types; ApplyMixResultOnMonster tests a mix's bitMask
		// against them for an achievement.
		var mix1 = new[]{ LabFluidComponentType.Eye, LabFluidComponentType.Salt, LabFluidComponentType.Flower};
		_allIngredientsMix1 = LabMix.LabMixToBitMask(mix1);

		var mix2 = new[] {LabFluidComponentType.Pink, LabFluidComponentType.Yellow, LabFluidComponentType.Cyan};
		_allIngredientsMix2 = LabMix.LabMixToBitMask(mix2);

		SetDebug();
	}

	//----------------------------------------------------------------------------------------
	public override void Tick()
	{
	}

	//----------------------------------------------------------------------------------------
	private void ApplyMix(LabFluidSpecialMixData specialMixData)
	{
		// Copies the recipe into a new mix, queues it and applies at once; because the queue is
		// consumed from the front, the mix applied is this one only when nothing else was already
		// waiting.
		var mix = new LabMix();

		for (int i = 0; i < specialMixData.recipe.Count; i++)
		{
			mix.Add(specialMixData.recipe[i]);
		}

		PrepareMixResultOnMonster(mix);
		ApplyMixResultOnMonster();
	}

	//----------------------------------------------------------------------------------------
	public void PrepareMixResultOnMonster(LabMix mix)
	{
		_mixWaitList.Add(mix);
	}

	//----------------------------------------------------------------------------------------
	public void ApplyMixResultOnMonster()
	{
		// Takes the oldest pending mix. With an empty queue the field stays null (it is cleared at
		// the end of every call), so the guard below returns without doing anything.
		if (_mixWaitList.Count > 0)
		{
			_monsterMixResultToChangeTo = _mixWaitList[0];
			_mixWaitList.RemoveAt(0);
		}

		if (_monsterMixResultToChangeTo == null)
			return;
		
		var result = GetLabMixResult(_monsterMixResultToChangeTo);

		_debugResult = result;
		
		Tracking.SendEvent(Tracking.UserThrowedPotionAtMonster, 
			new String[]
			{
				"Location Name", SingleBehaviour<LevelManager>.Instance.GetCurrentLevel().levelName,
				"Potion Ingredient", _monsterMixResultToChangeTo.ToString()
			});
		
		// Requires the mix to be full (MAX_MIX_COUNT entries) and every entry to be a Flower.
		if (_monsterMixResultToChangeTo.mix.Count == LabMix.MAX_MIX_COUNT && _monsterMixResultToChangeTo.AreAllIngredients(LabFluidComponentType.Flower))
		{
			Achievements.SetAchievementCompleted(Achievements.AchievementsList.francisTiny);
		}

		// With four or more entries, the mask must hold all of Eye, Salt and Flower and at least
		// one of Pink, Yellow or Cyan; for example Eye|Salt|Flower|Pink passes, while
		// Eye|Salt|Pink|Cyan fails for lacking Flower.
		if (_monsterMixResultToChangeTo.mix.Count >= 4)
		{
			int mixMask = _monsterMixResultToChangeTo.bitMask;
			if ((mixMask & _allIngredientsMix1) == _allIngredientsMix1 &&
			    (mixMask & _allIngredientsMix2) != 0)
			{
				Achievements.SetAchievementCompleted(Achievements.AchievementsList.potionFive);
			}
		}
		
		// The last applied mix is updated before the save call, and the seed passed below is the
		// mix id, so the same mix always draws the same random choices.
		_lastAppliedMix.Set(_monsterMixResultToChangeTo);
		
		var laboratoryRoom = RootBehaviour<Game>.Instance.laboratoryRoom;
        laboratoryRoom.UpdateSaveData();
        
        ApplyResultOnMonster(result, _monsterMixResultToChangeTo.id);

        // Cleared after use so a later call with an empty queue hits the null guard instead of
        // reapplying this mix.
        _monsterMixResultToChangeTo = null;
		
		laboratoryRoom.throwingAreaController.Explode(1f);
		laboratoryRoom.tableAreaController.Explode(0.25f);
		laboratoryRoom.mainFlask.Explode(0.5f);
		
		
		// Camera id 0 halves the shake: amplitude 0.25 becomes 0.125, 15 becomes 7.5 and 0.15
		// becomes 0.075.
		var shakefactor = laboratoryRoom.labCCameraTargetController.GetCameraCurrentID() == 0 ? 0.5f : 1f;

		laboratoryRoom.cameraController.ScreenShake(0.25f*shakefactor, 15*shakefactor, 0.15f*shakefactor);
		
		// Below 20 the counter is incremented and saved; from 20 on, every application sets the
		// achievement. Starting from 0, twenty applications bring the counter to 20 and the
		// twenty-first sets the achievement.
		if (nrTransformations >= 20)
		{
			Achievements.SetAchievementCompleted(Achievements.AchievementsList.francisTwenty);
		}
		else if (nrTransformations < 20)
		{
			++nrTransformations;
			CharacterData.Instance.FrancisTransformations = nrTransformations;
		}
	}

	//----------------------------------------------------------------------------------------
	public void ApplyAnimationSetOnMonster(LabMix mix)
	{
		// Seeding with the mix id keeps the chosen hit and reaction animations repeatable for the
		// same mix.
		var result = GetLabMixResult(mix);

		Random rand = new Random(mix.id);
		
		// ApplyResultOnMonster records the seed as lastAppliedPotionID, so a mix whose id matches
		// the previously applied one gets the Indiferent reaction instead of its configured
		// reaction.
		if (mix.id == _labMonster.monsterTransformer.lastAppliedPotionID)
		{
			result.animationModification.reactionAnimation =
				LabMixAnimationModification.LabMonsterAnimationReactionEnum.Indiferent;
		}
		_labMonster.monsterAnimator.SetAnimationModification(result.animationModification, rand);
	}

	//----------------------------------------------------------------------------------------
	public void LoadMixOnMonster(LabMix mix)
	{
		// Applies the visual result with animate set to false, skipping the lighting, flash and
		// flask effects as well as the queue, tracking, achievements, save and counter handled by
		// ApplyMixResultOnMonster.
		var result = GetLabMixResult(mix);

		ApplyResultOnMonster(result, mix.id, false);
		
		_lastAppliedMix.Set(mix);
	}
	
	//----------------------------------------------------------------------------------------
	public LabMix GetLastAppliedMix()
	{
		return _lastAppliedMix;
	}

	//----------------------------------------------------------------------------------------
	private void ApplyResultOnMonster(LabMixResult result, int randomSeed = -1, bool animate = true)
	{
		// Every random choice below draws from this one seeded generator in a fixed order, so
		// adding, removing or reordering a draw changes what a given mix id produces.
		Random rand = new Random(randomSeed);
		
		_labMonster.monsterTransformer.lastAppliedPotionID = randomSeed;
		
		// Previous modifications are undone first, so successive potions replace each other's
		// changes instead of stacking them.
		_labMonster.monsterTransformer.UndoModifications();

		LabMixRenderModification renderingModification = result.renderingModification;
		LabMonsterRenderer monsterRenderer = _labMonster.monsterRenderer;
		
		if (renderingModification.materialModification != null)
		{
			monsterRenderer.SetMaterial(renderingModification.materialModification, MonsterMaterilFilterEnum.Switchable);
		}
		
		// Without applyColorSet the renderer's current color set is kept, and the animation branch
		// below still needs this value to pick its color.
		int colorSet = 0;
		
		if (renderingModification.applyColorSet)
		{
			colorSet = Mathf.RoundToInt(renderingModification.colorSetChange.value(rand, renderingModification.colorSetChangeStrength));
		}
		else
		{
			colorSet = monsterRenderer.colorSet;
		}
		
		monsterRenderer.SetColorSet(colorSet);
		
		if (renderingModification.textureModification != null)
		{
			Texture2D texture = renderingModification.textureModification;
			// The texture at index 1 means a random pick from index 2 onward: 2 + floor(r *
			// (Length - 2)); with five textures r in [0, 1) gives index 2, 3 or 4.
			if (texture == mixingValues.renderValues.textures[1].texture)	// OutlineWithEye
			{
				texture =
					mixingValues.renderValues.textures[2 +	// Normal, OutlineWithEye
					                                   (int)(rand.NextDouble() * (mixingValues.renderValues.textures.Length - 2))]
						.texture;
			}
			else if (texture == mixingValues.renderValues.textures[0].texture)	// Normal
			{
				// The texture at index 0 sets no main texture.
				texture = null;
			}

			monsterRenderer.SetMainTex(texture);
		}

		// Head blend shape
		var blendShapeEnums = Enum.GetValues(typeof(LabMonsterBlendShapeEnum)) as LabMonsterBlendShapeEnum[];
		// headBlendShapes is a bit set; each enum value sharing a bit with it becomes a candidate,
		// one candidate is chosen uniformly, and Normal is used when none match.
		List<LabMonsterBlendShapeEnum> shapeAvailable = new List<LabMonsterBlendShapeEnum>();
		for (var i = 0; i < blendShapeEnums.Length; i++)
		{
			var e = blendShapeEnums[i];
			if ((e & renderingModification.headBlendShapes) != 0)
			{
				shapeAvailable.Add(e);
			}
		}

		LabMonsterBlendShapeEnum blendShape = LabMonsterBlendShapeEnum.Normal;
		
		if (shapeAvailable.Count > 0)
		{
			// NextDouble is below 1, so idx stays within 0 to Count - 1.
			int idx = Mathf.FloorToInt((float) rand.NextDouble() * shapeAvailable.Count);
			blendShape = shapeAvailable[idx];	
		}

		_labMonster.monsterRenderer.SetBlendShape(blendShape);
		
		// Arm blend shape
		_labMonster.monsterRenderer.SetArmBlendShapes(renderingModification.armBlendShapes);
		
		// Attachments
		var attachmentsModification = result.attachmentsModification;

		_labMonster.monsterAttachments.SetFurModification(attachmentsModification, rand);
		
		// Transform
		var transformModification = result.transformModification;

		if (transformModification.applyModification)
		{
			_labMonster.monsterTransformer.ApplyModification(transformModification, rand);
		}

		// Animation
		if (animate)
		{
			// The first color of the chosen color set, with alpha forced to 0, tints the throwing
			// area lighting, the flash (scaled by 2.5) and the flask reaction material.
			var color = RootBehaviour<Game>.Instance.laboratoryRoom.labMonsterColorSetController
				.ColorSetToColors(colorSet)
				.colors[0];

			color.a = 0f;
			_labLighting.AddLightingColor(color, LightingGroupEnum.ThrowingArea);
			SingleBehaviour<Flash>.Instance.Animate(color * 2.5f);
			
			var reactionController = RootBehaviour<Game>.Instance.laboratoryRoom.labFlaskReactionController;
			reactionController.SetColor(Shader.PropertyToID("_ColorSet1"), color, LabFlaskReactionController.MaterialType.Throw);
			reactionController.DoTransformEffectReaction();
		}
	}

	//----------------------------------------------------------------------------------------
	public LabMixResult GetLabMixResult(LabMix mix)
	{
		LabMixResult mixResult = new LabMixResult();
		// Starts from the hub's default values at strength 0 before any fluid is blended in.
		mixResult.MixFrom(labFluidHub.defaultFluidDataValues.labMixResult, 0f);
		
		// Special mixes are checked in list order and the first match alone is blended at strength
		// 1; returning here skips the per-fluid blending entirely.
		for (int i = 0; i < _specialFluidDatas.Count; ++i)
		{
			if (_specialFluidDatas[i].IsMatch(mix))
			{
				mixResult.MixFrom(_specialFluidDatas[i].labMixResult, 1f);
				
				return mixResult;
			}
		}
		
		for (int i = 0; i < _fluidDatas.Count; i++)
		{
			// A blueprint applies only when every one of its component bits is present in the mix;
			// extra components in the mix do not block it.
			var fluidBitMask = (int) _fluidDatas[i].labFluidComponentType;
			var matchedBits = mix.bitMask & fluidBitMask;

			if (matchedBits == fluidBitMask)
			{
				// For example, a blueprint of Eye and Salt in a mix holding amounts of 1 Eye and 2
				// Salt is blended with strength 3.
				var strength = GetStrength(mix, fluidBitMask);

				mixResult.MixFrom(_fluidDatas[i].labMixResult, strength);
			}
		}
		return mixResult;
	}

	//----------------------------------------------------------------------------------------
	private float GetStrength(LabMix mix, int fluidBitMask)
	{
		// Sums the amount of every component type whose bits overlap the blueprint mask; types not
		// in the mask contribute nothing.
		var componentTypes = Enum.GetValues(typeof(LabFluidComponentType)) as LabFluidComponentType[];
		float value = 0.0f;

		for (int i = 0; i < componentTypes.Length; i++)
		{
			var componentType = componentTypes[i];
			if (((int) componentType & fluidBitMask) != 0)
			{
				value += mix.GetComponentAmount(componentType);
			}
		}

		return value;
	}

	//----------------------------------------------------------------------------------------
	private void ApplyDebug()
	{
		ApplyResultOnMonster(_debugResult);
	}

	//----------------------------------------------------------------------------------------
	public int GetPendingTransformations()
	{
		// Read by LabMonsterAnimator each Tick to set its PendingTransformationsCount parameter.
		return _mixWaitList.Count;
	}

	//----------------------------------------------------------------------------------------
	private void SetDebug()
	{
	}
}
