/*
 * Serializable set of per-axis translation, rotation and scale modifiers with a name, a
 * transformRegExp string and a flag to invert the translation.
 */
using System;
using UnityEngine;

[Serializable]
public struct TransformModification
{
	public string name;

	public string transformRegExp;

	public Vector3 translationModifier;

	public Vector3 rotationModifier;

	public Vector3 scaleModifier;

	public bool invertTranslationModifier;
}
