using UnityEngine;
/*================================================================================================*/

public class TopFloorCubeFoodManager : TopFloorFoodManager {
}
