/*
 * On Awake, deactivates its own GameObject unless the screen's width-to-height ratio matches the
 * category chosen in the inspector.
 */
using UnityEngine;

public class AspectRatioFilter : MonoBehaviour
{
  public enum AspectType
  {
    None,
    iPad,
    iPhone,
  };
  
  public AspectType aspect;
  
  void Awake()
  {
    float aspect = ((float)Screen.width/(float)Screen.height);
    AspectType thisAspect = AspectType.iPhone;
    
    // Ratios below 1.4666667 count as iPad. For example, 4:3 (1.333) is iPad and 16:9 (1.777) is
    // iPhone. A portrait screen, below 1, is also iPad. With AspectType.None the object is always
    // hidden.
    if(aspect < 1.4666667f)
    {
      thisAspect = AspectType.iPad;
    }
    else
    {
      thisAspect = AspectType.iPhone;
    }
    
    gameObject.SetActive(this.aspect == thisAspect);
  }
}
