/*
 * Turns a node monster into another shape by copying from that shape's prefab its physics
 * settings, meshes and their transforms, face pivot, toy joint type, curves, colours and collider.
 * A change can be queued with a delay counted down in Tick, forced early through ForceShapeChange,
 * or applied at once by shape enum through the manager's lookup. Each delayed change plays a sound
 * whose pitch steps through a cycle.
 */
using System;
using UnityEngine;

[Serializable]
public class KitchenNodeMonsterShapeChanger : MonsterSubComponent<KitchenNodeMonster> {
	[Header("References")]
	public MeshFilter bodyMeshFilter;
	public MeshFilter bubbleMeshFilter;

	private KitchenNodeMonsterManager.KitchenNodeTypeInfo _nodeTypeInfoTarget;

	/// <summary>
	/// Remaining delay of a queued change; -1 when none is pending.
	/// </summary>
	private float _changeShapeTimer = -1;
	/// <summary>
	/// Static, so the pitch step is shared by every shape changer; it counts from 0 to 8 and wraps,
	/// advancing once per delayed change.
	/// </summary>
	private static int _notePitch = 0;

	public override void Tick() {
		// Only a positive timer counts down; applying the change resets it to -1.
		if(_changeShapeTimer > 0f) {
			_changeShapeTimer -= Time.deltaTime;
			if(_changeShapeTimer <= 0f) {
				ChangeShape(_nodeTypeInfoTarget);

				float pan = AudioManager.GetPan(trans.position, Game.Instance.mainCamera);
				AudioManager.PlayEffect(AudioHub.kitchen.slimeBabyShapeChange, pan, -1, Utils.ComputeNotePitch(_notePitch));
				_notePitch++;
				if(_notePitch > 8) {
					_notePitch = 0;
				}
			}
		}
	}

	public void ChangeShapeTo(KitchenNodeMonsterManager.KitchenNodeTypeInfo nodeTypeInfo, float timer = -1) {
		// Ignored while a change is pending or when the node already has the target shape.
		if(_changeShapeTimer < 0 && nodeTypeInfo.nodePrefab.nodeShape != monster.nodeShape) {
			_nodeTypeInfoTarget = nodeTypeInfo;

			_changeShapeTimer = timer;
			monster.body.StartShapeChange();
		}
	}

	/// <summary>
	/// Applies the change at once, with no delay and no sound.
	/// </summary>
	public void ChangeShapeTo(NodeShapeEnum shapeEnum) {
		ChangeShape(Game.Instance.kitchenRoom.nodesManager.GetNodeTypeInfo(shapeEnum));
	}

	public void ForceShapeChange() {
		if(_changeShapeTimer > 0) {
			ChangeShape(_nodeTypeInfoTarget);
		}
	}

	/// <summary>
	/// Can run with the node's current shape, in which case it only stops the body animation and
	/// clears the timer.
	/// </summary>
	private void ChangeShape(KitchenNodeMonsterManager.KitchenNodeTypeInfo nodeTypeInfo) {
		KitchenNodeMonster nodeMonsterPrefab = nodeTypeInfo.nodePrefab;

		if(monster.nodeShape != nodeMonsterPrefab.nodeShape) {
			monster.nodeShape = nodeMonsterPrefab.nodeShape;

			// Physics values come from the prefab's Rigidbody2D, so mass and gravity follow the
			// new shape.
			Rigidbody2D rb2D = nodeMonsterPrefab.GetComponent<Rigidbody2D>();
			monster._rigidbody.mass = rb2D.mass;
			monster._rigidbody.angularDrag = rb2D.angularDrag;
			monster._rigidbody.sharedMaterial = rb2D.sharedMaterial;
			monster._rigidbody.gravityScale = rb2D.gravityScale;

			KitchenNodeMonsterShapeChanger shapeChanger = nodeMonsterPrefab.shapeChanger;
			bodyMeshFilter.sharedMesh = shapeChanger.bodyMeshFilter.sharedMesh;
			bubbleMeshFilter.gameObject.SetActive(shapeChanger.bubbleMeshFilter.gameObject.activeSelf);

			bodyMeshFilter.transform.localScale = shapeChanger.bodyMeshFilter.transform.localScale;
			bubbleMeshFilter.transform.localScale = shapeChanger.bubbleMeshFilter.transform.localScale;
			bubbleMeshFilter.transform.localPosition = shapeChanger.bubbleMeshFilter.transform.localPosition;
			bodyMeshFilter.transform.localPosition = shapeChanger.bodyMeshFilter.transform.localPosition;

			monster.faceAnimator.facePivot.localPosition = nodeMonsterPrefab.faceAnimator.facePivot.localPosition;

			monster.GetToy().jointType = nodeMonsterPrefab.GetComponent<KitchenToy>().jointType;

			monster.beadingCurve = nodeMonsterPrefab.beadingCurve;
			monster.liftingWeightCurve = nodeMonsterPrefab.liftingWeightCurve;

			monster.color = nodeMonsterPrefab.color;
			monster.lightColor = nodeMonsterPrefab.lightColor;

			PolygonCollider2D polygonCollider = nodeMonsterPrefab.GetComponent<PolygonCollider2D>();
			// A prefab with a polygon collider gives the node one, and otherwise a circle
			// collider. A collider of the wrong type is destroyed immediately and replaced, and
			// _collider is pointed at the new one.
			if(polygonCollider != null) {
				PolygonCollider2D monsterCollider = monster._collider as PolygonCollider2D;
				if(monsterCollider == null) {
					UnityEngine.Object.DestroyImmediate(monster._collider);
					monsterCollider = monster.gameObject.AddComponent<PolygonCollider2D>();
					monster._collider = monsterCollider;
				}
				monsterCollider.points = polygonCollider.points;
				monsterCollider.offset = polygonCollider.offset;
			} else {
				CircleCollider2D circleCollider = nodeMonsterPrefab.GetComponent<CircleCollider2D>();
				CircleCollider2D monsterCollider = monster._collider as CircleCollider2D;
				if(monsterCollider == null) {
					UnityEngine.Object.DestroyImmediate(monster._collider);
					monsterCollider = monster.gameObject.AddComponent<CircleCollider2D>();
					monster._collider = monsterCollider;
				}
				monsterCollider.radius = circleCollider.radius;
				monsterCollider.offset = circleCollider.offset;
			}

			monster.OnShapeChange();
		}
		monster.body.StopShapeChange();
		_changeShapeTimer = -1;
	}
}
