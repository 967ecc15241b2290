/*
 * Applies an achievement's saved completion state to scene objects when this component starts. It
 * passes its inspector lists to Achievements.SetAchievementObjectStatus, which shows or hides them
 * and turns the collider on or off.
 */
using UnityEngine;

public class AchievementObject : MonoBehaviour
{
  public Achievements.AchievementsList         achievementType;
  public Transform[]                  onAchievementEnabledObjects;
  public Transform[]                  onAchievementDisabledObjects;
  public Collider                     toggleInteractionCollider;
  
  // Use this for initialization
  void Start()
  {
    Achievements.SetAchievementObjectStatus( achievementType, onAchievementEnabledObjects, onAchievementDisabledObjects, toggleInteractionCollider );
  }
}
