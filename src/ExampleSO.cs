/*
 * Empty asset type, referenced by ImporterTemplateScript.
 */
using UnityEngine;

public class ExampleSO : ScriptableObject
{
}
