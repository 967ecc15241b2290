/*
 * Specializes the lab ingredient container for base LabIngredient items, adding no members.
 */
using UnityEngine;

public class JarContainer : LabIngredientContainer<LabIngredient>
{
}
