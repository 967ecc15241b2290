using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TopFloorTests : GameTest
{
	readonly TopFloorScene _topFloor = new TopFloorScene();
	TopFloor _room => _topFloor.Room;
	Camera _camera => _topFloor.Camera;

	// ---- driving the room ----

	TopFloorMagicObjectSelector Selector => _room.magicObjectSelector;

	/// <summary>A first visit: the scene starts and its late setup runs.</summary>
	void StartTopFloor()
	{
		_topFloor.Build();
		EngineHost.Frame();
	}

	/// <summary>Leaves the room and enters it again in the same run of the game.</summary>
	void Revisit()
	{
		EngineHost.Reset();
		EngineHost.LogWriter = null;
		EngineHost.SetPersistentDataPath(dataPath);
		StartTopFloor();
	}

	Vector2 ScreenOf(Vector3 world)
	{
		Vector3 screen = _camera.WorldToScreenPoint(world);
		return new Vector2(screen.x, screen.y);
	}

	/// <summary>Taps the shape on the selector and waits for the chosen object to start.</summary>
	/// <summary>Waits for the drifting wheel to show the object, then selects it.</summary>
	TopFloorMagicObject SelectOption(TopFloorMagicObject wanted)
	{
		for (int i = 0; i < 600 && Selector.options[Selector.GetSelectedIndex()].targetMagicObject != wanted; i++)
		{
			EngineHost.Frame(0.1f);
		}
		return SelectCurrentOption();
	}

	TopFloorMagicObject SelectCurrentOption()
	{
		TopFloorMagicObject chosen = Selector.options[Selector.GetSelectedIndex()].targetMagicObject;
		Tap(ScreenOf(Selector.transform.position));
		EngineHost.RunSeconds(1.5f, 0.1f);
		return chosen;
	}

	/// <summary>The debug button on the top floor completes the running stage.</summary>
	void PressNextSequence()
	{
		Tap(ScreenOf(_room.uiButton.transform.position));
	}

	/// <summary>
	/// Completes the stages before the ending with the debug button; the ending then runs for its
	/// duration, as the plates' eating needs it to.
	/// </summary>
	void SkipToEnding(TopFloorMagicObject magicObject)
	{
		// The fruit stage ends when the fruits the pulling stage threw have sat on the plates a while.
		TopFloorFruitPot pot = magicObject as TopFloorFruitPot;
		while (!TopFloorScene.EndingOf(magicObject).IsActive() && (pot == null || !pot.puttingFruitOnPlatesSequence.IsActive()))
		{
			PressNextSequence();
		}
		EngineHost.RunSeconds(pot == null ? 0 : 3.5f, 0.1f);
	}

	// ---- J45 ----

	[Fact]
	public void J45_TheFirstVisitPlaysTheIntroRitualAndLaterOnesSkipIt()
	{
		StartTopFloor();
		Assert.True(_room.enterRoomRitual.IsAnimating());
		Assert.False(Selector.gameObject.activeSelf);
		Assert.All(Selector.options, option => Assert.False(option.targetMagicObject.gameObject.activeSelf));
		EngineHost.RunSeconds(4, 0.1f);
		Assert.False(_room.enterRoomRitual.IsAnimating());
		Assert.True(Selector.gameObject.activeSelf);

		Revisit();
		Assert.False(_room.enterRoomRitual.IsAnimating());
		Assert.True(Selector.gameObject.activeSelf);

		Lobby.hasVisitedLobby = true;
		Revisit();
		Assert.True(_room.enterRoomRitual.IsAnimating());
		Assert.False(Lobby.hasVisitedLobby);
	}

	// ---- J46 ----

	[Fact]
	public void J46_TappingTheSelectorBringsOutItsCurrentMagicObject()
	{
		StartTopFloor();
		EngineHost.RunSeconds(4, 0.1f);

		// A sideways swipe only spins the shape: nothing is chosen.
		Vector2 centre = ScreenOf(Selector.transform.position);
		Drag(centre - Vector2.right * 300, centre + Vector2.right * 300);
		EngineHost.RunSeconds(1.5f, 0.1f);
		Assert.Null(Selector.GetSelectedObject());
		Assert.All(Selector.options, option => Assert.False(option.targetMagicObject.gameObject.activeSelf));

		TopFloorMagicObject chosen = SelectCurrentOption();

		Assert.Same(chosen, Selector.selectedMagicObject);
		Assert.True(chosen.gameObject.activeSelf);
		Assert.True(chosen.IsActive());
		Assert.Equal(0, chosen.GetCurrentSequenceIndex());
		Assert.All(Selector.options.Where(option => option.targetMagicObject != chosen), option => Assert.False(option.targetMagicObject.gameObject.activeSelf));
	}

	// ---- J53 ----

	TopFloorMagicObject MagicObject(TopFloorMagicObject.TopFloorMagicObjectType type)
	{
		return Selector.options.Select(option => option.targetMagicObject).First(magicObject => magicObject.magicObjectType == type);
	}

	[Theory]
	[InlineData(TopFloorMagicObject.TopFloorMagicObjectType.Cube, Achievements.AchievementsList.puzzleCube)]
	[InlineData(TopFloorMagicObject.TopFloorMagicObjectType.FruitPot, Achievements.AchievementsList.puzzleFruit)]
	[InlineData(TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine, Achievements.AchievementsList.puzzleTea)]
	public void J53_FinishingAMagicObjectIsSavedAndShownOnTheNextVisit(TopFloorMagicObject.TopFloorMagicObjectType type, Achievements.AchievementsList achievement)
	{
		StartTopFloor();
		EngineHost.RunSeconds(4, 0.1f);
		TopFloorMagicObject chosen = SelectOption(MagicObject(type));
		Assert.False(_room.saveDataController.IsObjectCompleted(type));
		SkipToEnding(chosen);
		EngineHost.RunSeconds(3.5f, 0.1f);

		Assert.False(chosen.IsActive());
		Assert.True(_room.saveDataController.IsObjectCompleted(type));
		Assert.True(Achievements.IsAchievementCompleted(achievement));
		Assert.All(Selector.options.Where(option => option.targetMagicObject != chosen), option => Assert.False(_room.saveDataController.IsObjectCompleted(option.targetMagicObject.magicObjectType)));

		// Pausing the app saves; the file read back holds the flag, and the next visit wears the ring.
		EngineHost.Pause(true);
		Assert.True(new ApplicationDataManager().GetRoomSaveData<TopFloorSaveData>().magicObjects.Single(info => info.magicObjectType == type).isFinished);
		Revisit();
		Assert.Equal(1, Selector.GetOption(type).ringAlpha);
		Assert.All(Selector.options.Where(option => option.targetMagicObject.magicObjectType != type), option => Assert.Equal(0, option.ringAlpha));
	}

	[Fact]
	public void HidingAMagicObjectMidRunResetsItsStagesAndTheDebugButtonThenDoesNothing()
	{
		StartTopFloor();
		EngineHost.RunSeconds(4, 0.1f);
		TopFloorTeaMachine tea = (TopFloorTeaMachine)SelectOption(_room.teaMachine);
		PressNextSequence();
		PressNextSequence();
		Assert.Equal(2, tea.GetCurrentSequenceIndex());
		Assert.True(tea.unlockByDragSequence.IsCompleted());
		Assert.True(tea.pumpingSequence.IsActive());

		tea.OnHideMagicObject();
		Assert.False(tea.IsActive());
		Assert.Equal(0, tea.GetCurrentSequenceIndex());
		Assert.False(tea.open.IsCompleted());
		Assert.False(tea.pumpingSequence.IsActive());
		tea.NextSequence();
		Assert.False(tea.open.IsCompleted());

		tea.StartSequence();
		Assert.True(tea.open.IsActive());
		Assert.False(tea.unlockByDragSequence.IsCompleted());
	}

	// ---- J47 ----

	[Fact]
	public void J47_TheCubePuzzlesRunInTurnFromInflatingToKnocking()
	{
		StartTopFloor();
		EngineHost.RunSeconds(4, 0.1f);
		TopFloorCube cube = (TopFloorCube)SelectOption(_room.cube);
		Assert.True(cube.inflateCube.IsActive());
		Assert.False(cube.graphicsPivot.gameObject.activeSelf);

		// Inflate: every tap blows it up a level; tapping on at the top makes it burst.
		TopFloorInflateCube inflate = (TopFloorInflateCube)cube.inflateCube.puzzleBase;
		for (int i = 0; i < 20 && cube.inflateCube.IsActive(); i++)
		{
			Tap(ScreenOf(inflate.graphicsPivot.position));
			EngineHost.RunSeconds(0.25f, 0.05f);
		}
		Assert.True(cube.inflateCube.IsCompleted());
		Assert.False(inflate.graphicsPivot.gameObject.activeSelf);
		Assert.True(cube.jumpCube.IsActive());
		Assert.Equal(1, cube.GetCurrentSequenceIndex());

		// Jump: the cube flies up out of the burst one (these curves give it no gravity); once it
		// takes touches, a tap on it in the air stops it where it is.
		TopFloorJumpCube jump = (TopFloorJumpCube)cube.jumpCube.puzzleBase;
		EngineHost.RunSeconds(0.5f);
		Tap(ScreenOf(jump.transform.position));
		float height = jump.transform.position.y;
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(height, jump.transform.position.y);

		// Unfold: a tap rolls the standing cube over an edge and drops its bottom face.
		PressNextSequence();
		Assert.True(cube.unfoldCube.IsActive());
		TopFloorUnfoldCube unfold = (TopFloorUnfoldCube)cube.unfoldCube.puzzleBase;
		Transform bottom = unfold.facesTransform[1];
		Tap(ScreenOf(unfold.transform.position + Vector3.right));
		Assert.Null(bottom.parent);
		Assert.All(unfold.facesTransform.Where(face => face != bottom), face => Assert.NotNull(face.parent));

		// Rhythm: a tap on the first beat launches its ball, and the next beat comes up to take it.
		PressNextSequence();
		Assert.True(cube.rythmCube.IsActive());
		TopFloorRythmCube rythm = (TopFloorRythmCube)cube.rythmCube.puzzleBase;
		Tap(ScreenOf(rythm.cubeBeats[0].transform.position));
		EngineHost.RunSeconds(1);
		Assert.True(rythm.cubeBeats[1].IsVisible());

		// Knock: a knock while a message is coming in turns it away; the ball that grows with it stays down.
		PressNextSequence();
		Assert.True(cube.knockCube.IsActive());
		TopFloorKnockCube knock = (TopFloorKnockCube)cube.knockCube.puzzleBase;
		Tap(ScreenOf(knock.transform.position));
		EngineHost.RunSeconds(0.5f);
		Assert.Equal(Vector3.zero, knock.topBall.renderer.transform.localScale);

		// The ending serves the cube food.
		PressNextSequence();
		Assert.True(cube.endingSequence.IsActive());
		Assert.All(_room.cubeFoodManager.foodInfos, info => Assert.True(info.food.HasJumped()));
	}

	// ---- J51 ----

	[Theory]
	[InlineData(TopFloorMonsterEatingOption.SendOutEyes)]
	[InlineData(TopFloorMonsterEatingOption.SendOutHat)]
	public void J51_AfterTheTeaTheTravellersCelebrateAndTheSelectorComesBackToAnUnfinishedObject(TopFloorMonsterEatingOption eating)
	{
		StartTopFloor();
		EngineHost.RunSeconds(4, 0.1f);
		TopFloorMagicObject tea = SelectOption(_room.teaMachine);
		TopFloorScene.EndingOf(tea).eatingOption = eating;
		SkipToEnding(tea);
		// The ending is the tea's sixth stage, on the sixth step of its music; the ritual takes the seventh.
		Assert.Equal(TopFloorInstrumentType.Drums, _room.musicSequencer.currentInstrumentsPlaying);

		bool musicStepped = false;
		for (int i = 0; i < 250 && Selector.selectedMagicObject != null; i++)
		{
			EngineHost.Frame(0.1f);
			musicStepped |= _room.musicSequencer.currentInstrumentsPlaying == TopFloorInstrumentType.DrumsFiddly;
		}

		Assert.Null(Selector.selectedMagicObject);
		Assert.True(musicStepped);
		Assert.Equal(TopFloorInstrumentType.Synth01, _room.musicSequencer.currentInstrumentsPlaying);
		Assert.False(tea.gameObject.activeSelf);
		Assert.False(tea.IsActive());
		Assert.False(_room.enterRoomRitual.IsAnimating());
		Assert.Equal(1, Selector.GetOption(TopFloorMagicObject.TopFloorMagicObjectType.TeaMachine).ringAlpha);
		Assert.NotSame(tea, Selector.options[Selector.GetSelectedIndex()].targetMagicObject);

		// The selector takes a new choice: the next object starts from its first stage.
		TopFloorMagicObject next = SelectCurrentOption();
		Assert.True(next.IsActive());
		Assert.Equal(0, next.GetCurrentSequenceIndex());
	}

}
