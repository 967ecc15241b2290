/*
 * Uses the base container unchanged, including the default "isTouched" pull clip.
 */
using UnityEngine;

public class SkullContainer : LabIngredientContainer<LabIngredient>
{
}
