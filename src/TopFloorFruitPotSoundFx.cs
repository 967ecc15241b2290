/*
 * Holds the sound effect references for the top-floor fruit pot as a ScriptableObject asset, so
 * one configured set can be shared by every object that refers to the asset. The class has no
 * logic: each public field is serialized and assigned in the Inspector, and code elsewhere reads
 * the fields it needs. Each field is typed either SAEffect or SALoop, and the Header attributes
 * only group them into labelled sections in the Inspector.
 */
using UnityEngine;

/// <summary>
/// With no arguments, CreateAssetMenu adds an entry under Assets &gt; Create named after the class,
/// which is how instances of this asset are made in the editor.
/// </summary>
[CreateAssetMenu]
public class TopFloorFruitPotSoundFx : ScriptableObject
{
	//===========================================================
	// Sound effects
	//===========================================================
	[Header("Generic")]
	public SAEffect						generic_pokeEffect;
	
	/// <summary>
	/// Unity matches serialized values to field names, so renaming any field here drops its
	/// assignment in existing assets unless FormerlySerializedAs is added.
	/// </summary>
	[Header("Opening")]
	public SAEffect						opening_appearEffect;
	public SAEffect						opening_touchPressEffect;
	public SAEffect						opening_touchReleaseEffect;
	public SAEffect						opening_touchOutsideIndicationEffect;
	/// <summary>
	/// This field and the other SALoop fields are a different type from the SAEffect fields around
	/// them, so only an asset of that type can be assigned to them in the Inspector.
	/// </summary>
	public SALoop						opening_touchPullReachedLimitLoop;
	
	[Header("Plant seed planet")]
	public SAEffect						planting_openLidEffect;
	public SAEffect						planting_shootCloudTopEffect;
	public SAEffect						planting_shootCloudSideEffect;
	public SAEffect						planting_planetTouchPressEffect;
	public SAEffect						planting_planetTouchReleaseEffect;
	public SAEffect						planting_sunTouchPressEffect;
	public SAEffect						planting_sunTouchReleaseEffect;
	public SAEffect						planting_moonTouchPressEffect;
	public SAEffect						planting_moonTouchReleaseEffect;
	public SAEffect						planting_potHole_openDueToPlanetGrabEffect;
	public SAEffect						planting_potHole_closeDueToPlanetReleaseEffect;
	public SAEffect						planting_genericPlanet_putInPotStartEffect;
    public SAEffect                     planting_genericPlanet_PutInPotNegativeFeedbackEffect;
    public SAEffect						planting_genericPlanet_moveSwooshEffect;
	public SALoop						planting_genericPlanet_startOrbitLoop;
	public SALoop						planting_genericPlanet_orbitLoop;
	public SALoop						planting_genericPlanet_endOrbitLoop;
	public SAEffect						planting_plantedSeedPlanetEffect;
	public SAEffect						planting_cloudTouchPressEffect;
	public SAEffect						planting_cloudTouchReleaseEffect;
	public SALoop						planting_cloudRainLoop;
	public SAEffect						planting_cloudRainStartEffect;
	public SAEffect						planting_cloudRainHitEffect;
	
	/// <summary>
	/// Header only changes how the Inspector lays out the fields that follow; moving a field to
	/// another section does not change its serialized value.
	/// </summary>
	[Header("Watering plant")]
	public SAEffect						watering_bulbAppearEffect;
	public SAEffect						watering_bulbTouchPressEffect;
	public SAEffect						watering_bulbTouchReleaseEffect;
	public SALoop						watering_bulbTouchPullReachLimitLoop;
	public SAEffect                     watering_bulbTouchPullReachLimitReleaseEffect;
    public SAEffect						watering_bulbRainHitEffect;
	public SAEffect						watering_bulbOpenDueToRainEffect;
	public SAEffect						watering_rootsGrow;

	[Header("Growing plant")]
	public SAEffect						growingPlant_growLevelEffect;
	public SALoop						growingPlant_growLevelIndicatorLoop;
	public SALoop						growingPlant_growPlantScreekLoop;
	public SAEffect						growingPlant_openBulbReceivingEnergyStartEffect;
	public SALoop						growingPlant_openBulbReceivingEnergyLoop;
	public SAEffect						growingPlant_openBulbReceivingEnergyEndEffect;
	public SAEffect						growingPlant_openBulbGoingUpEffect;
	public SAEffect						growingPlant_openBulbGoingDownEffect;
	public SAEffect						growingPlant_openBulbPullCrackEffect;
	public SAEffect						growingPlant_openBulbDanglingCrackEffect;
	public SAEffect						growingPlant_openBulbTransformDueToEnergyEffect;
	public SAEffect						growingPlant_openBulbTransformDueToEnergyToBulbMediumEffect;
	public SAEffect						growingPlant_openBulbTransformDueToEnergyToBulbLargeEffect;
	public SAEffect						growingPlant_openBulbTransformDueToEnergyToFullyGrownEffect;

	[Header("Pulling fruit")]
	public SAEffect						pullingFruit_fullyGrownFruitTouchPressEffect;
	public SAEffect						pullingFruit_fullyGrownFruitTouchReleaseEffect;
	public SAEffect						pullingFruit_fullyGrownFruitJumpOffStemEffect;
	
	[Header("Eating sequence")]
	public SAEffect						eating_playerEffect;
	public SAEffect						eating_travellerEffect;
}
