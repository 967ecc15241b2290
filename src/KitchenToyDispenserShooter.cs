/*
 * Launches toys from the dispenser and tracks them until they reach the end of a spline. ShootToy
 * places a toy at the muzzle with a randomized velocity and spin, turns its colliders off and adds
 * it to a tracking list. Each Tick finds the nearest spline parameter for every tracked toy and
 * keeps its z on the spline. At 0.98 or more, it flattens z to 0, turns colliders back on and
 * hands the toy to the dispenser's active set.
 */
using System;
using System.Collections.Generic;
using PlaygroundSplines;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class KitchenToyDispenserShooter : SubComponent {
    // ===================================================================== VARIABLES
    public Transform       shootDirection;
    public PlaygroundSpline shotSpline;
    
    // ===================================================================== INTERNAL
    private KitchenToyDispenser _dispenser;
    List<KitchenToy> _shootKitchenToys;

    // ===================================================================== CONSTANTS
    private const float SHOOT_SPEED           = 28;
    private const float SHOOT_VARIANCE        = 3;
    private const float SHOOT_ANGULAR_SPEED   = 720f;
    private const float SHOOT_HEIGHT_VARIANCE = 0.4f;

    // ===================================================================== INIT / SETUP
    public override void Init() {
        base.Init();
        _dispenser = master as KitchenToyDispenser;
    }
    
    public override void Setup() {
        _shootKitchenToys = new List<KitchenToy>();
    }

    // ===================================================================== UPDATE
    public override void Tick() {
        for (int i = _shootKitchenToys.Count - 1; i >= 0; i--) {
            KitchenToy toy = _shootKitchenToys[i];

            Vector3 newPos = toy.transform.position;
            float time = shotSpline.ClosestTimeFromPoint(newPos, 10);
            // Reaching 98% along the spline counts as arrival.
            if (time >= 0.98f) {
                newPos.z = 0;
                toy.transform.position = newPos;
                toy.EnableColliders(true);
                _shootKitchenToys.Remove(toy);
                _dispenser.AddToActive(toy);
            }
            else {
                // Only z follows the spline; x and y stay under rigidbody motion.
                newPos.z = shotSpline.GetPoint(time).z;
            }

            toy.transform.position = newPos;
        }
    }
    
    // ===================================================================== CONTROL
    // +++++++++++++++++ SHOOT
    public void ShootToy(KitchenToy toy) {
        Vector3 pos = shootDirection.transform.position;
        // The launch height varies by up to 0.4 either way.
        pos.y                    += Random.Range(-SHOOT_HEIGHT_VARIANCE, SHOOT_HEIGHT_VARIANCE);
        toy.transform.position    = pos;
        toy.transform.rotation    = Quaternion.Euler(0, 0, Random.Range(0, 360));
        toy._rigidbody.isKinematic = false;
        toy.EnableColliders(false);
        // Example with shootDirection.right along x: 28 times 0.9..1.1 gives 25.2..30.8, then ±3
        // gives 22.2..33.8.
        Vector3 shootForce        = shootDirection.right * SHOOT_SPEED;
        shootForce.y             *= Random.Range(0.9f, 1.1f);
        shootForce.x             *= Random.Range(0.9f, 1.1f);
        shootForce.y             += Random.Range(-SHOOT_VARIANCE, SHOOT_VARIANCE);
        shootForce.x             += Random.Range(-SHOOT_VARIANCE, SHOOT_VARIANCE);

        toy._rigidbody.velocity        = shootForce;
        // Spin is a scalar between 648 and 792.
        toy._rigidbody.angularVelocity = SHOOT_ANGULAR_SPEED * Random.Range(0.9f, 1.1f);
        
        // The check stops a toy shot twice from being tracked twice.
        if (!_shootKitchenToys.Contains(toy)) {
            _shootKitchenToys.Add(toy);
        }
        
        toy.OnShootOut();
    }
}
