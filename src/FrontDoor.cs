/*
 * Opens both leaves together and reports fully open only once each leaf reports it.
 */
using UnityEngine;

public class FrontDoor : MasterBehaviour
{
		public FrontDoorSingle leftDoor;

		public FrontDoorSingle rightDoor;

		public void Open()
		{
				leftDoor.Open();
				rightDoor.Open();
		}

		public bool IsFullyOpen()
		{
				return leftDoor.IsFullyOpen() && rightDoor.IsFullyOpen();
		}
}
