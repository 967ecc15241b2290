/*
 * Component holding a single serialized reference to an ExampleSO asset.
 */
using UnityEngine;

public class ImporterTemplateScript : MonoBehaviour
{
    public ExampleSO baseSO;
}
