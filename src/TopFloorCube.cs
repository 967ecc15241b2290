/*
 * Builds the top-floor cube object from five puzzle stages and an ending sequence, which it
 * registers as subcomponents in Init. When the object is hidden, the food manager's objects are
 * reset. When it is shown, the cube's own graphics come back only if it is not active. The nested
 * enum names the stages, and the Debug field stores one of them.
 */
using UnityEngine;

public class TopFloorCube : TopFloorMagicObject
{
    [Header("Refs")]
    public Transform graphicsPivot;

    [Header("Sequence")]
    public TopFloorCubePuzzle inflateCube;
    public TopFloorCubePuzzle unfoldCube;
    public TopFloorCubePuzzle rythmCube;
    public TopFloorCubePuzzle knockCube;
    public TopFloorCubePuzzle jumpCube;

    public TopFloorCubeEndingSequence endingSequence;

    [Header("Debug")]
    public CubeSequence startingSequence;

    public override void Init()
    {
        // Registration order here follows the enum's order (inflate, jump, unfold, rythm, knock,
        // ending) rather than the order the fields are declared in.
        InitSubComponent( ref inflateCube);
        InitSubComponent( ref jumpCube);
        InitSubComponent( ref unfoldCube);
        InitSubComponent( ref rythmCube);
        InitSubComponent( ref knockCube);
        InitSubComponent( ref endingSequence);
     }

    public override void OnHideMagicObject()
    {
        base.OnHideMagicObject();
        Game.Instance.topFloor.cubeFoodManager.ResetObjects();
    }

    public override void OnShowMagicObject()
    {
        base.OnShowMagicObject();
        // TopFloorCubePuzzle.OnActivated turns graphicsPivot off while a puzzle stage is active,
        // so this is where the cube's own graphics are turned back on.
        if (!IsActive())
            graphicsPivot.gameObject.SetActive(true);
    }

    //============ ENUMS ============
    public enum CubeSequence
    {
        None,
        InflateCube,
        JumpCube,
        UnfoldCube,
        RythmCube,
        KnockCube,
        EndingSequence
    }
}
