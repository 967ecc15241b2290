/*
 * Makes an object ignore touch handling and never be vacuumable.
 */
using UnityEngine;

public class KitchenToyDispenserNotIntrestedInTouch : MonoBehaviour, IInterestedInTouch, IKitchenVacuumable {
    public bool IsInterestedInTouch(STTouch touch) {
        return false;
    }

    public bool Vacuumable() {
        return false;
    }
}
