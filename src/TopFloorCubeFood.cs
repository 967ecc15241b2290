using UnityEngine;
/*================================================================================================*/

public class TopFloorCubeFood : TopFloorFoodBase {
}
