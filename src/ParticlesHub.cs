/*
 * Empty ScriptableObject base that LaboratoryParticlesHub extends.
 */
using UnityEngine;

public class ParticlesHub : ScriptableObject
{
}
