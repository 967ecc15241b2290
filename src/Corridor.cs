/*
 * Room subtype that adds one serialized flag, true by default, for rail progression direction.
 */
using UnityEngine;

public class Corridor : Room {
    public bool railProgressionIsHorizontalPositive = true;
}
