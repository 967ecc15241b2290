// Stand-in for the Unity engine (UnityEngine.UI.GridLayoutGroup, ContentSizeFitter): no layout is computed.
namespace UnityEngine.UI
{
	public class GridLayoutGroup : MonoBehaviour
	{
	}

	public class ContentSizeFitter : MonoBehaviour
	{
		public void SetLayoutVertical()
		{
		}
	}
}
