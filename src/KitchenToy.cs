/*
 * A pooled physics toy for the kitchen room that can be dragged by touch, held by monster
 * tentacles through 2D joints, and recycled. Setup caches the rigidbody and room managers, then
 * LateSetup builds the collider caches and shadow and registers dispensible toys. Each Tick adds
 * touch, collision and grab scale offsets onto the original graphics scale, wobbles held toys and
 * plays a swoosh on fast motion. Tentacles attach through ConnectToJoint and detach through
 * ReleaseFromJoint or DisconnectFromJoints, which update the group through the nodes manager. The
 * cracker subclass adds a fuse and an explosion, and the magnet subclass softens its relative
 * joint while dragged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
	public class KitchenToy : MasterBehaviour, IReusable, IDraggable
	{
		/// <summary>
		/// A toy counts as free only when it came from the dispenser and nothing touches, grabs or
		/// groups it, so one held or grabbed by a node stays out of the pool.
		/// </summary>
		public bool IsAvailableForRecycling()
		{
			return this.isDispensible && !this._hasTouch && !this._isGrabbing && !this._isGrabbingTarget && this.group == null && this.node == null;
		}

		/// <summary>
		/// connectedNodes is filled only by ConnectToJoint, so this is true while at least one
		/// joint attachment remains.
		/// </summary>
		public bool IsGrabbed()
		{
			return this.connectedNodes != null && this.connectedNodes.Count > 0;
		}

		/// <summary>
		/// OnEnable and CreateShadow depend on _rigidbody, which is first set here, so Setup has to
		/// run before LateSetup.
		/// </summary>
		public override void Setup()
		{
			this._rigidbody = base.GetComponent<Rigidbody2D>();
			this._weightToFrequencyFactorCurve = RootBehaviour<Game>.Instance.kitchenRoom.nodesManager.weightToFrequencyMultiplierCurve;
			this._toyManager = RootBehaviour<Game>.Instance.kitchenRoom.toysManager;
			if (this.graphicsPivot != null)
			{
				// These originals are the base that Tick rebuilds scale and rotation from every
				// frame, so the animation offsets never pile up.
				this._originalGraphicsLocalScale = this.graphicsPivot.localScale;
				this._originalGraphicsLocalRotation = this.graphicsPivot.localRotation;
			}
			// The offset is added rather than assigned, so each further call of Setup shifts the
			// center of mass again.
			this._rigidbody.centerOfMass += this.centerOfMassOffset;
			this.SetSoundEffects();
		}

		/// <summary>
		/// Only sound slots left empty are filled from the defaults for collisionType, so effects
		/// assigned per toy take priority.
		/// </summary>
		private void SetSoundEffects()
		{
			KitchenMonsterCollisionCharacteristic collisionCharacteristic = AudioHub.kitchen.GetCollisionCharacteristic(this.collisionType);
			if (this.collisionSoundEffect == null)
			{
				this.collisionSoundEffect = collisionCharacteristic.collisionEffect;
			}
			if (this.pickUpSoundEffect == null)
			{
				this.pickUpSoundEffect = collisionCharacteristic.pickupEffect;
			}
			if (this.releaseSoundEffect == null)
			{
				this.releaseSoundEffect = collisionCharacteristic.releaseEffect;
			}
		}

		public override void LateSetup()
		{
			this.CreateCollider();
			this.CreateShadow();
			if (this.isDispensible)
			{
				RootBehaviour<Game>.Instance.kitchenRoom.toyDispenser.Register(this);
			}
			this._tapCount = 0;
			// No earlier tap: Time.time minus float.MinValue lies outside any double tap window.
			this._lastTapTime = float.MinValue;
		}

		/// <summary>
		/// Disabling, including recycling through PrepareForRecycle, also drops every tentacle
		/// joint with the escape push and fades out the shadow.
		/// </summary>
		public void OnDisable()
		{
			this.DisconnectFromJoints();
			if (this._shadow != null)
			{
				this._shadow.DestroyWithAnimation();
				this._shadow = null;
			}
		}

		public void OnEnable()
		{
			// _rigidbody is unset only before Setup, so an enable that comes earlier skips the
			// shadow and LateSetup creates it instead.
			if (this._rigidbody != null)
			{
				this.CreateShadow();
			}
		}

		private void CreateShadow()
		{
			if (!KitchenToysManager.shadowsEnabled)
			{
				return;
			}
			// A toy that acts as a node, or that already has a shadow, gets no new one.
			if (this.graphicsPivot != null && this.node == null && this._shadow == null)
			{
				Vector3 size = new Vector3(1f, 1f, 1f);
				if (this.graphicsPivot == null)
				{
					size = this.GetRendererBounds();
				}
				this._shadow = ShadowManager.DoShadowFor(base.gameObject, size, 0.01f, ShadowShapeEnum.None);
				if (this.graphicsPivot != null)
				{
					Renderer pivotRenderer = this.graphicsPivot.GetComponent<Renderer>();
					this._shadow.FollowRendererBounds(new Renderer[]
					{
						pivotRenderer
					});
					// Height is halved and depth is divided by the renderer's depth, so a renderer
					// 0.25 deep gets a factor of 4.
					this._shadow.SetRendererBoundsScaleCorrection(new Vector3(1f, 0.5f, 1f / pivotRenderer.bounds.size.z));
				}
			}
		}

		public override void Tick()
		{
			// The timer counts below zero, and IsGrabbable turns true once it does. It starts at
			// 0, so the first Tick already makes the toy grabbable, and a release that sets 0.2
			// blocks regrabbing for about 0.2 s.
			if (this._releaseTimer >= 0f)
			{
				this._releaseTimer -= Time.deltaTime;
			}
			// GrabTick sets _isGrabbingTarget and this Tick clears it, so a grab lasts only while
			// GrabTick is called between every two Ticks. The first Tick without one ends the
			// grab.
			if (!this._isGrabbingTarget && this._isGrabbing)
			{
				this.OnGrabEnd();
				this._grabbingToy = null;
				this._isGrabbing = false;
			}
			this._isGrabbingTarget = false;
			if (this.graphicsPivot != null)
			{
				Vector3 localScale = this._originalGraphicsLocalScale;
				// An animation time of -1 means idle and 0 or more means running. Press and
				// release are exclusive, because each drag callback resets the other.
				if (this._touchAnimationTime >= 0f)
				{
					this._touchAnimationTime += Time.deltaTime;
					bool isHeld = this.connectedTentacles.Count > 0;
					// A toy held by a tentacle uses its own press curve.
					this._touchScale = ((!isHeld) ? this._toyManager.onTouchPressScaleCurve : this._toyManager.onTouchPressWhenGrabbedScaleCurve).Evaluate(this._touchAnimationTime, 1f);
					localScale += this._touchScale;
				}
				else if (this._touchReleaseAnimationTime >= 0f)
				{
					this._touchReleaseAnimationTime += Time.deltaTime;
					// The release fades the last press offset by a curve, so it shrinks back from
					// wherever the press stopped.
					localScale += this._touchScale * this._toyManager.onTouchReleaseScaleCurve.Evaluate(this._touchReleaseAnimationTime);
					if (this._touchReleaseAnimationTime > this._toyManager.touchReleaseAnimationDuration)
					{
						this._touchReleaseAnimationTime = -1f;
					}
				}
				if (this._onCollisionAnimationTime >= 0f)
				{
					this._onCollisionAnimationTime += Time.deltaTime;
					if (this._onCollisionAnimationTime > this._toyManager.collisionAnimationDuration)
					{
						this._onCollisionAnimationTime = -1f;
					}
					// The collision squash only changes x and y, scaled by collisionScaleFactor
					// per toy.
					localScale.x += this._toyManager.onCollisionScaleCurve.x.Evaluate(this._onCollisionAnimationTime) * this.collisionScaleFactor;
					localScale.y += this._toyManager.onCollisionScaleCurve.y.Evaluate(this._onCollisionAnimationTime) * this.collisionScaleFactor;
				}
				if (this._grabAnimationTime >= 0f)
				{
					this._grabAnimationTime += Time.deltaTime;
					this._grabScale = this._toyManager.onGrabScaleCurve.Evaluate(this._grabAnimationTime, 1f);
					localScale.x += this._grabScale.x;
					localScale.y += this._grabScale.y;
				}
				else if (this._grabReleaseAnimationTime >= 0f)
				{
					this._grabReleaseAnimationTime += Time.deltaTime;
					localScale += this._grabScale * this._toyManager.onGrabReleaseScaleCurve.Evaluate(this._grabReleaseAnimationTime);
					if (this._grabReleaseAnimationTime > this._toyManager.grabReleaseAnimationDuration)
					{
						this._grabReleaseAnimationTime = -1f;
						// Clearing _grabScale after the release ends keeps the next grab from
						// starting from an old offset.
						this._grabScale *= 0f;
					}
				}
				this.graphicsPivot.localScale = localScale;
				if (this.canDance)
				{
					bool isHeld = this.connectedTentacles.Count > 0;
					// The weight moves toward 1 while held and toward 0 otherwise at rate 10 per
					// second. At 60 fps each frame closes about a sixth of the remaining gap.
					this._bobbingWeight = Mathf.Lerp(this._bobbingWeight, (!isHeld) ? 0f : 1f, Time.deltaTime * 10f);
					float bobbingSign = 1f;
					if (isHeld)
					{
						// Mathf.Sign gives 1 or -1, and 1 for zero, so the wobble is mirrored when
						// the first tentacle's indicator faces against the pivot.
						bobbingSign = Mathf.Sign(Vector3.Dot(this.connectedTentacles[0].grabbedIndicator.transform.up, this.graphicsPivot.transform.up));
					}
					this._bobbingLerpedSign = Mathf.Lerp(this._bobbingLerpedSign, bobbingSign, Time.deltaTime * 10f);
					this.graphicsPivot.localRotation = this._originalGraphicsLocalRotation * Quaternion.AngleAxis(this._bobbingLerpedSign * this._bobbingWeight * this._toyManager.bobbingRotationCurve.Evaluate(Time.time), Vector3.forward);
				}
			}
			// Hysteresis: the swoosh fires once above 20 and re-arms only at 1 or below. For
			// speeds 25, 15, 25 it plays once; for 25, 0.8, 25 it plays twice.
			float magnitude = this._rigidbody.velocity.magnitude;
			if (!this._swooshTriggered)
			{
				if (magnitude > 20f)
				{
					this._swooshTriggered = true;
					this.PlaySwoosh();
				}
			}
			else
			{
				this._swooshTriggered = (magnitude > 1f);
			}
		}

		protected virtual void OnCollisionEnter2D(Collision2D collision)
		{
			this.PlayCollisionSound(collision);
			// A running collision animation is not restarted, and contacts at 0.5 or slower never
			// start one.
			if (collision.relativeVelocity.magnitude > 0.5f && this._onCollisionAnimationTime < 0f)
			{
				this._onCollisionAnimationTime = 0f;
			}
		}

		/// <summary>
		/// Expects at least one child renderer, because it indexes renderers[0]. The union of all
		/// bounds is enlarged by 1.5, tiny results fall back to a default, and the depth is always
		/// 0.5.
		/// </summary>
		private Vector3 GetRendererBounds()
		{
			Renderer[] renderers = base.GetComponentsInChildren<Renderer>();
			Bounds bounds = renderers[0].bounds;
			for (int i = 1; i < renderers.Length; i++)
			{
				bounds.Encapsulate(renderers[i].bounds);
			}
			Vector3 size = bounds.size * 1.5f;
			if (size.sqrMagnitude <= 0.1f)
			{
				size = new Vector3(0.8f, 0.8f, 0.2f);
			}
			size.z = 0.5f;
			return size;
		}

		public void ConnectToJoint(Joint2D joint, KitchenNodeMonster node, KitchenMonsterTentacle tentacle)
		{
			this._joints.Add(joint);
			joint.connectedBody = this._rigidbody;
			this.connectedNodes.Add(node);
			// The joint and node are appended on every call, while the tentacle is appended only
			// the first time.
			if (!this.connectedTentacles.Contains(tentacle))
			{
				this.connectedTentacles.Add(tentacle);
			}
		}

		public void ReleaseFromJoint(KitchenNodeMonster node, KitchenMonsterTentacle tentacle, bool pulled = false)
		{
			int tentacleIndex = -1;
			for (int i = 0; i < this.connectedTentacles.Count; i++)
			{
				if (this.connectedTentacles[i] == tentacle)
				{
					tentacleIndex = i;
					break;
				}
			}
			// A tentacle that is not attached leaves the joints and group unchanged, but a pulled
			// release below still triggers the impact.
			if (tentacleIndex > -1)
			{
				tentacle.ReleaseToy();
				this.connectedTentacles.RemoveAt(tentacleIndex);
				// connectedNodes, connectedTentacles and _joints are kept index-aligned, so one
				// index removes the same grab from all three; ConnectToJoint only keeps this if a
				// tentacle is never added twice.
				this.connectedNodes.RemoveAt(tentacleIndex);
				UnityEngine.Object.Destroy(this._joints[tentacleIndex]);
				this._joints.RemoveAt(tentacleIndex);
				this._releaseTimer = 0.2f;
				KitchenNodeMonsterGroup previousGroup = this.group;
				// The toy keeps the node's group only when that node lives on this same object.
				// Otherwise it leaves its group, and the old group is refreshed afterwards.
				if (node.gameObject == base.gameObject)
				{
					this.group = node.group;
				}
				else
				{
					this.group = null;
				}
				RootBehaviour<Game>.Instance.kitchenRoom.nodesManager.UpdateGroup(previousGroup);
			}
			if (pulled)
			{
				this.OnToyImpact(true);
			}
		}

		public void DisconnectFromJoints()
		{
			if (this._joints != null && this._joints.Count > 0)
			{
				// The push direction is straight up plus the offset from each holder to the toy,
				// so the toy is thrown away from its holders with an upward bias. Each holder's
				// body gets an opposite impulse of 100 times its offset.
				Vector2 escapeDirection = Vector2.up;
				Vector2 toyPosition = trans.position;
				for (int i = 0; i < this._joints.Count; i++)
				{
					Joint2D joint = this._joints[i];
					if (joint != null)
					{
						Vector2 offset = toyPosition - (Vector2)joint.transform.position;
						escapeDirection += offset;
						Rigidbody2D jointBody = joint.GetComponent<Rigidbody2D>();
						if (!ReferenceEquals(jointBody, null))
						{
							jointBody.AddForceAtPosition(-offset * 100f, toyPosition, ForceMode2D.Impulse);
						}
						UnityEngine.Object.Destroy(this._joints[i]);
					}
				}
				this._joints.Clear();
				for (int j = 0; j < this.connectedTentacles.Count; j++)
				{
					this.connectedTentacles[j].ReleaseToy();
				}
				this.connectedNodes.Clear();
				this.connectedTentacles.Clear();
				// The speed added is 10 to 20 along the summed direction, and the spin sign
				// follows its x component.
				Vector2 escapeVelocity = escapeDirection.normalized * UnityEngine.Random.Range(10f, 20f);
				this._rigidbody.velocity += escapeVelocity;
				this._rigidbody.angularVelocity += Mathf.Sign(escapeVelocity.x) * UnityEngine.Random.Range(10f, 20f);
				this._releaseTimer = 0.2f;
				KitchenNodeMonsterGroup previousGroup = this.group;
				this.group = null;
				RootBehaviour<Game>.Instance.kitchenRoom.nodesManager.UpdateGroup(previousGroup);
			}
		}

		public bool IsGrabbable()
		{
			return this._releaseTimer < 0f;
		}

		public bool IsNode()
		{
			// ReferenceEquals skips Unity's overloaded equality, so a destroyed node that is still
			// referenced counts as a node.
			return !ReferenceEquals(this.node, null);
		}

		public void OnShapeChange()
		{
			// The collider caches are filled only once in CreateCollider, so a change of child
			// colliders has to go through here.
			this._collider = base.GetComponentInChildren<Collider2D>();
			this._colliders = base.GetComponentsInChildren<Collider2D>();
		}

		/// <summary>
		/// For pooling, the active flag is the whole retain state. GetRetainCount reports 1 or 0,
		/// and Unretain changes nothing.
		/// </summary>
		public void PrepareForRecycle()
		{
			base.gameObject.SetActive(false);
		}

		public void Unretain()
		{
		}

		public void Retain()
		{
			base.gameObject.SetActive(true);
		}

		public int GetRetainCount()
		{
			return (!base.gameObject.activeSelf) ? 0 : 1;
		}

		public virtual void OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger)
		{
			// The dragger must be an ObjectDragger2D. Any other type makes the as-cast null, and
			// the call throws.
			this._dragJoint = (objectDragger as ObjectDragger2D).GetDragableJoint();
			// The saved frequency is the base that OnDragUpdate scales and that OnDragEnd
			// restores.
			this._originalFrequency = this._dragJoint.frequency;
			// Node toys skip the touch flag, the press animation and the tentacle notices.
			if (!this.IsNode())
			{
				this._hasTouch = true;
				// The pickup sound plays only when the press animation was idle, so a second
				// finger on a toy that is already pressed stays silent.
				if (this._touchAnimationTime < 0f)
				{
					this._touchAnimationTime = 0f;
					if (this.pickUpSoundEffect != null)
					{
						this.PlayEffect(this.pickUpSoundEffect, -1f, -1f);
					}
				}
				this._touchReleaseAnimationTime = -1f;
				for (int i = 0; i < this.connectedTentacles.Count; i++)
				{
					this.connectedTentacles[i].OnToyDragStart();
				}
			}
		}

		private void PlayEffect(SAEffect effect, float volume = -1f, float pitch = -1f)
		{
			float pan = AudioManager.GetPan(base.transform.position, RootBehaviour<Game>.Instance.mainCamera);
			AudioManager.PlayEffect(effect, pan, volume, pitch);
		}

		public virtual void OnDragUpdate(Vector3 dragPosition, ObjectDragger objectDragger)
		{
			// Outside a group the factor is 1; inside one, it comes from the nodes manager's curve
			// at the group's lifting weight.
			this._dragJoint.frequency = this._originalFrequency * ((this.group != null) ? this._weightToFrequencyFactorCurve.Evaluate(this.group.liftingWeight) : 1f);
		}

		public virtual void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
		{
			this._dragJoint.frequency = this._originalFrequency;
			float magnitude = this._rigidbody.velocity.magnitude;
			// This swoosh goes off at any release faster than 3 and does not use Tick's latch.
			if (magnitude > 3f)
			{
				this.PlaySwoosh();
			}
			if (!this.IsNode())
			{
				this._hasTouch = false;
				if (this._touchReleaseAnimationTime < 0f)
				{
					this._touchReleaseAnimationTime = 0f;
					this._touchAnimationTime = -1f;
					float pitch = -1f;
					if (this.toyShape == ToyShapeEnum.Ukelele)
					{
						// Random.Range with int arguments excludes its maximum, so notes 0 to 3
						// are picked.
						pitch = Utils.ComputeNotePitch(UnityEngine.Random.Range(0, 4));
					}
					if (this.releaseSoundEffect != null)
					{
						this.PlayEffect(this.releaseSoundEffect, -1f, pitch);
					}
				}
				for (int i = 0; i < this.connectedTentacles.Count; i++)
				{
					this.connectedTentacles[i].OnToyDragEnd();
				}
				// Every release, long drags included, stamps _lastTapTime. Two releases inside 1.5
				// times the tap time (0.3 s if that is 0.2) pull the toy off all joints. A slower
				// release instead flips joint motors: wheel motors reverse, hinge motors toggle,
				// and a hinge turned off halves the spin of its connected body.
				if (Time.time - this._lastTapTime < STTouch.timeForTap * 1.5f)
				{
					this._tapCount++;
					if (this._tapCount > 1)
					{
						this.DisconnectFromJoints();
					}
				}
				else
				{
					this._tapCount = 1;
					for (int j = 0; j < this._joints.Count; j++)
					{
						WheelJoint2D wheelJoint2D = this._joints[j] as WheelJoint2D;
						if (wheelJoint2D != null)
						{
							JointMotor2D motor = wheelJoint2D.motor;
							motor.motorSpeed = -motor.motorSpeed;
							wheelJoint2D.motor = motor;
						}
						else
						{
							HingeJoint2D hingeJoint2D = this._joints[j] as HingeJoint2D;
							if (hingeJoint2D != null)
							{
								hingeJoint2D.useMotor = !hingeJoint2D.useMotor;
								if (!hingeJoint2D.useMotor)
								{
									hingeJoint2D.connectedBody.angularVelocity *= 0.5f;
								}
							}
						}
					}
				}
				this._lastTapTime = Time.time;
			}
			// Each listed shape reports a touch to tracking, and shapes not listed report nothing.
			switch (this.toyShape)
			{
			case ToyShapeEnum.Straw:
				Tracking.CatchTouches(Tracking.FeatureTouches.Straw);
				break;
			case ToyShapeEnum.Apple:
				Tracking.CatchTouches(Tracking.FeatureTouches.Apple);
				break;
			case ToyShapeEnum.Banana:
				Tracking.CatchTouches(Tracking.FeatureTouches.Banana);
				break;
			case ToyShapeEnum.Bone:
				Tracking.CatchTouches(Tracking.FeatureTouches.Bone);
				break;
			case ToyShapeEnum.Carrot:
				Tracking.CatchTouches(Tracking.FeatureTouches.Carrot);
				break;
			case ToyShapeEnum.Fishbone:
				Tracking.CatchTouches(Tracking.FeatureTouches.Fishbone);
				break;
			case ToyShapeEnum.Knife:
				Tracking.CatchTouches(Tracking.FeatureTouches.Knife);
				break;
			case ToyShapeEnum.Watermelon:
				Tracking.CatchTouches(Tracking.FeatureTouches.Watermelon);
				break;
			case ToyShapeEnum.Cracker:
				Tracking.CatchTouches(Tracking.FeatureTouches.Cracker);
				break;
			case ToyShapeEnum.Magnet:
				Tracking.CatchTouches(Tracking.FeatureTouches.Magnet);
				break;
			case ToyShapeEnum.Feather:
				Tracking.CatchTouches(Tracking.FeatureTouches.Feather);
				break;
			case ToyShapeEnum.Diamond:
				Tracking.CatchTouches(Tracking.FeatureTouches.Diamond);
				break;
			case ToyShapeEnum.Crown:
				Tracking.CatchTouches(Tracking.FeatureTouches.Crown);
				break;
			case ToyShapeEnum.Ukelele:
				Tracking.CatchTouches(Tracking.FeatureTouches.Ukelele);
				break;
			case ToyShapeEnum.Star:
				Tracking.CatchTouches(Tracking.FeatureTouches.Star);
				break;
			case ToyShapeEnum.Pear:
				Tracking.CatchTouches(Tracking.FeatureTouches.Pear);
				break;
			case ToyShapeEnum.Moon:
				Tracking.CatchTouches(Tracking.FeatureTouches.Moon);
				break;
			case ToyShapeEnum.Shroom:
				Tracking.CatchTouches(Tracking.FeatureTouches.Shroom);
				break;
			case ToyShapeEnum.SuctionTentacle:
				Tracking.CatchTouches(Tracking.FeatureTouches.SuctionTentacle);
				break;
			case ToyShapeEnum.SodaBottle:
				Tracking.CatchTouches(Tracking.FeatureTouches.SodaBottle);
				break;
			case ToyShapeEnum.BlowTentacle:
				Tracking.CatchTouches(Tracking.FeatureTouches.BlowTentacle);
				break;
			case ToyShapeEnum.Sapphire:
				Tracking.CatchTouches(Tracking.FeatureTouches.Sapphire);
				break;
			case ToyShapeEnum.Fork:
				Tracking.CatchTouches(Tracking.FeatureTouches.Fork);
				break;
			}
		}

		public bool HasTouch()
		{
			// A node toy also counts as touched while its node reports a touch.
			return this._hasTouch || (this.IsNode() && this.node.HasTouch());
		}

		/// <summary>
		/// The asking tentacle is skipped, so only a touch or another tentacle pulling its own node
		/// keeps the toy held against it.
		/// </summary>
		public bool IsPulledBy(KitchenMonsterTentacle tentacle)
		{
			if (this.HasTouch())
			{
				return true;
			}
			for (int i = 0; i < this.connectedTentacles.Count; i++)
			{
				KitchenMonsterTentacle connectedTentacle = this.connectedTentacles[i];
				if (connectedTentacle != tentacle && connectedTentacle.IsNodePulled())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Called each frame while this toy grabs toy. A new target fires OnGrabStart, and
		/// _grabbingTime counts how long the grab has run.
		/// </summary>
		public void GrabTick(KitchenToy toy)
		{
			bool grabbingToyChanged = this._grabbingToy != toy;
			this._grabbingToy = toy;
			this._isGrabbingTarget = true;
			if (grabbingToyChanged)
			{
				this.OnGrabStart();
			}
			if (!this._isGrabbing)
			{
				this._grabbingTime = 0f;
				this._isGrabbing = true;
			}
			else
			{
				this._grabbingTime += Time.deltaTime;
			}
		}

		private void OnGrabStart()
		{
			// Node toys pass the grab on to their node; other toys start the grab scale unless it
			// is already running, and stop a running release.
			if (this.node != null)
			{
				this.node.OnGrabStart(this._grabbingToy);
			}
			else if (this._grabAnimationTime < 0f)
			{
				this._grabAnimationTime = 0f;
                this._grabReleaseAnimationTime = -1f;
			}
		}

		private void OnGrabUpdate()
		{
			if (this.node != null)
			{
				this.node.OnGrabUpdate(this._grabbingToy);
			}
		}

		private void OnGrabEnd()
		{
			if (this.node != null)
			{
				this.node.OnGrabEnd(this._grabbingToy);
			}
			else if (this._grabReleaseAnimationTime < 0f)
			{
				this._grabAnimationTime = -1f;
				this._grabReleaseAnimationTime = 0f;
			}
		}

		private void CreateCollider()
		{
			// Collider caches are filled only when empty, so later calls keep the first lookup.
			if (this._collider == null)
			{
				this._collider = base.GetComponentInChildren<Collider2D>();
			}
            if (this._colliders == null || this._colliders.Length == 0)
            {
                this._colliders = base.GetComponentsInChildren<Collider2D>();
            }
        }

        /// <summary>
        /// Depends on the _colliders cache filled in LateSetup.
        /// </summary>
        public void EnableColliders(bool enable)
        {
            for (int i = 0; i < this._colliders.Length; i++)
            {
                this._colliders[i].enabled = enable;
            }
        }

		/// <summary>
		/// Hook for subclasses; pulled is true when a tentacle tore the toy loose.
		/// </summary>
		public virtual void OnToyImpact(bool pulled = false)
		{
		}

		/// <summary>
		/// Sends the impact to this toy and then to every toy grabbed by any tentacle of its
		/// group's nodes. A toy held by several such tentacles is hit once for each.
		/// </summary>
		public virtual void OnImpactToyGroupGroup()
		{
			this.OnToyImpact(false);
			if (this.group == null)
			{
				return;
			}
			for (int i = 0; i < this.group.monsterNodes.Count; i++)
			{
				KitchenNodeMonster groupNode = this.group.monsterNodes[i];
				for (int j = 0; j < groupNode.tentacles.Count; j++)
				{
					KitchenToy grabbedToy = groupNode.tentacles[j].GetGrabbedToy();
					if (grabbedToy != null)
					{
						grabbedToy.OnToyImpact(false);
					}
				}
			}
		}

		private void PlaySwoosh()
		{
			SAEffect swooshEffect = AudioHub.kitchen.swooshEffect;
			float lowPitch = Utils.ComputeNotePitch(0);
			float highPitch = Utils.ComputeNotePitch(4);
			Vector2 velocity = this._rigidbody.velocity;
			// Lerp clamps its factor, so a horizontal speed of 0 or less gives the low note, 1 or
			// more the high note, and 0.5 the midpoint.
			float pitch = Mathf.Lerp(lowPitch, highPitch, velocity.x);
			this.PlayEffect(swooshEffect, -1f, pitch);
		}

		private void PlayCollisionSound(Collision2D collision)
		{
			if (this.node != null)
			{
				return;
			}
			// Contacts with monster nodes or the vacuum stay silent, and so does a toy acting as a
			// node.
			if (!ReferenceEquals(collision.collider.gameObject.GetComponent<KitchenNodeMonster>(), null))
			{
				return;
			}
			if (!ReferenceEquals(collision.collider.gameObject.GetComponent<KitchenVacuum>(), null))
			{
				return;
			}
			SAEffect collisionEffect = this.collisionSoundEffect;
			if (collisionEffect != null)
			{
				float volume = this._toyManager.soundToVelocityCurve.Evaluate(collision.relativeVelocity.magnitude) * collisionEffect.GetVolume();
				// The volume follows a curve of impact speed times the effect's own volume. Each
				// toy plays at most one collision sound per 0.1 s, and the manager may limit them
				// further.
				if (volume > 0f && Time.time - this._lastSoundEffectTriggerTime > 0.1f)
				{
					this._lastSoundEffectTriggerTime = Time.time;
					this._toyManager.PlayLimitedCollisionEffect(collisionEffect, volume, base.transform);
				}
			}
		}

		public virtual void OnRecycle()
		{
		}

		public virtual void OnShootOut()
		{
		}

		/// <summary>
		/// Copied from the nodes manager in Setup and read in OnDragUpdate.
		/// </summary>
		private AnimationCurve _weightToFrequencyFactorCurve;

		[Header("References")]
		public Transform graphicsPivot;

		[NonSerialized]
		public Collider2D _collider;

		[NonSerialized]
        public Collider2D[] _colliders;
        [NonSerialized]
		public Rigidbody2D _rigidbody;

		[NonSerialized]
		public ShadowManager.Shadow _shadow;

		[NonSerialized]
		public KitchenNodeMonsterGroup group;

		[NonSerialized]
		public KitchenNodeMonster node;

        /// <summary>
        /// True between this toy's drag start and drag end; node toys never set it.
        /// </summary>
        private bool _hasTouch;

		private KitchenToysManager _toyManager;

		[NonSerialized]
		public List<KitchenNodeMonster> connectedNodes = new List<KitchenNodeMonster>();

		[NonSerialized]
		public List<KitchenMonsterTentacle> connectedTentacles = new List<KitchenMonsterTentacle>();

		/// <summary>
		/// Each animation time below is -1 when idle and counts up from 0 while running.
		/// </summary>
		private float _onCollisionAnimationTime = -1f;

		private Vector3 _touchScale;

		private float _touchAnimationTime = -1f;

		private float _touchReleaseAnimationTime = -1f;

		private Vector3 _originalGraphicsLocalScale;

		private Quaternion _originalGraphicsLocalRotation;

		private Vector3 _grabScale;

		private float _grabAnimationTime = -1f;

		private float _grabReleaseAnimationTime = -1f;

		private float _bobbingWeight;

		private float _bobbingLerpedSign;

		public float collisionScaleFactor = 1f;

		[Header("Config")]
		public JointType jointType;

		public ToyShapeEnum toyShape;

		public bool isDispensible;

		public Vector2 centerOfMassOffset;

		public bool canDance = true;

		[Header("Sounds")]
		public KitchenMonsterCollisionType collisionType;

		private float _lastSoundEffectTriggerTime;

		public SAEffect collisionSoundEffect;

		public SAEffect pickUpSoundEffect;

		public SAEffect releaseSoundEffect;

		/// <summary>
		/// Kept index-aligned with connectedNodes so one index removes a whole attachment.
		/// </summary>
		private List<Joint2D> _joints = new List<Joint2D>();

		private int _tapCount;

		private float _lastTapTime;

		private float _releaseTimer;

		private float _grabbingTime;

		private bool _isGrabbing;

		/// <summary>
		/// Set by GrabTick and cleared by Tick; see Tick for the frame contract.
		/// </summary>
		private bool _isGrabbingTarget;

		private KitchenToy _grabbingToy;

		private bool _swooshTriggered;

		/// <summary>
		/// The dragger's joint, held from drag start so update and end can change its frequency.
		/// </summary>
		private TargetJoint2D _dragJoint;

		private float _originalFrequency;
	}
	public class KitchenToyCracker : KitchenToy
	{
		public override void Setup()
		{
			base.Setup();
			this._contactFilter = default(ContactFilter2D);
			this._contactFilter.layerMask = this.explosionLayers;
			this._contactFilter.useLayerMask = true;
			// Rest position that the fuse shake offsets from and returns to.
			this._graphicsOrigLocalPos = this.graphicsPivot.localPosition;
		}

		public override void Tick()
		{
			base.Tick();
			if (this._fuseLit)
			{
				this._fuseTime += Time.deltaTime;
				// The shake radius grows linearly from 0 to 0.2 over FUSE_TIME, so half a second
				// into a 1 s fuse it is 0.1.
				this.graphicsPivot.localPosition = this._graphicsOrigLocalPos + UnityEngine.Random.insideUnitSphere * Mathf.Lerp(0f, 0.2f, this._fuseTime / KitchenToyCracker.FUSE_TIME);
				if (this._fuseTime > KitchenToyCracker.FUSE_TIME)
				{
					this.BlowUp();
					// The fuse is cleared after BlowUp, which has already handed the toy to the
					// dispenser to recycle.
					this._fuseLit = false;
					this.graphicsPivot.localPosition = this._graphicsOrigLocalPos;
				}
			}
		}

		public override void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
		{
			base.OnDragEnd(dragPosition, objectDragger);
			// Only a release that the touch reports as a tap lights the fuse; a drag that runs
			// longer leaves it alone.
			if (objectDragger.GetTouch().Tapped)
			{
				this.LiteFuse();
			}
		}

		public override void OnToyImpact(bool pulled = false)
		{
			// A toy that is pulled loose explodes at once, while any other impact lights the fuse.
			if (pulled)
			{
				this.BlowUp();
			}
			else
			{
				this.LiteFuse();
			}
		}

		public void LiteFuse()
		{
			// Lighting a fuse that is already lit does not reset its timer, so repeated impacts
			// cannot delay the blast.
			if (!this._fuseLit)
			{
				this._fuseLit = true;
				this._fuseTime = 0f;
			}
		}

		private void BlowUp()
		{
			// Joints are dropped first so no tentacle stays attached to a toy that is about to be
			// recycled.
			this.DisconnectFromJoints();
			this._overlappResults = Physics2D.OverlapCircleAll(base.transform.position, KitchenToyCracker.EXPLOSION_RADIUS, this.explosionLayers);
			// Loops over colliders, so a body with several colliders in range gets one impulse of
			// 500 from each.
			for (int i = 0; i < this._overlappResults.Length; i++)
			{
				Collider2D nearbyCollider = this._overlappResults[i];
				if (nearbyCollider.attachedRigidbody != null && nearbyCollider.attachedRigidbody != this._rigidbody)
				{
					Vector3 pushForce = (nearbyCollider.transform.position - base.transform.position).normalized * KitchenToyCracker.EXPLOSION_FORCE;
					nearbyCollider.attachedRigidbody.AddForceAtPosition(pushForce, base.transform.position, ForceMode2D.Impulse);
					KitchenToy hitToy = nearbyCollider.attachedRigidbody.GetComponent<KitchenToy>();
					// Toys in the same group are spared. Other toys get an impact, so nearby
					// crackers light their fuses and can chain.
					if (hitToy != null && hitToy != this && (hitToy.group == null || hitToy.group != this.group))
					{
						hitToy.OnToyImpact(false);
					}
				}
			}
			this.EnableColliders(false);
			this.SetParticleSystems(true);
			AudioManager.PlayEffect(AudioHub.kitchen.toyCrackerExplodeEffect, base.transform.position, -1f, -1f);
			RootBehaviour<Game>.Instance.kitchenRoom.toyDispenser.RecycleToy(this);
		}

		/// <summary>
		/// Resets the fuse so a reused cracker starts unlit.
		/// </summary>
		public override void OnRecycle()
		{
			this._fuseLit = false;
			this._fuseTime = 0f;
		}

		private void SetParticleSystems(bool play)
		{
			if (play)
			{
				this.slimeCollisionParticles.Play();
				this.slimeShootingParticles.Play();
				this.crackerExplosionParticles.Play();
			}
			else
			{
				this.slimeCollisionParticles.Stop();
				this.slimeShootingParticles.Stop();
				this.crackerExplosionParticles.Stop();
			}
		}

		[Header("Cracker")]
		public LayerMask explosionLayers;

		private ContactFilter2D _contactFilter;

		[Header("Cracker Parricles")]
		public ParticleSystem slimeCollisionParticles;

		public ParticleSystem slimeShootingParticles;

		public ParticleSystem crackerExplosionParticles;

		private Collider2D[] _overlappResults;

		private Vector3 _graphicsOrigLocalPos;

		private bool _fuseLit;

		private float _fuseTime;

		private const float FUSE_TIME = 1f;

		private const float EXPLOSION_RADIUS = 2f;

		private const float EXPLOSION_FORCE = 500f;
	}
	public class KitchenToyMagnet : KitchenToy
	{
		public override void OnDragStart(Vector3 dragPosition, ObjectDragger objectDragger)
		{
			base.OnDragStart(dragPosition, objectDragger);
			// A weak joint while dragged lets the finger pull the magnet away; 50000 on release
			// holds it firmly again.
			this.relativeJoint2D.maxForce = 50f;
		}

		public override void OnDragEnd(Vector3 dragPosition, ObjectDragger objectDragger)
		{
			base.OnDragEnd(dragPosition, objectDragger);
			this.relativeJoint2D.maxForce = 50000f;
		}

		public override void FixedTick()
		{
			base.FixedTick();
		}

		[Header("Magnet specific")]
		public RelativeJoint2D relativeJoint2D;

		private Vector3 _up;
	}
