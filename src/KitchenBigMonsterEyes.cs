/*
 * Turns touches on the monster's three eyes and its mouth into spring-like pulls on brain
 * segments. The most recently grabbed segment steers the inside flow, the node shapes and the
 * particle effects. Setup wraps each pivot's segment in a nested eye object and copies its shape
 * and flow settings from the matching EyeInfo. Touch callbacks go to every eye in array order. An
 * eye keeps the touches that started over it, drags its segment's extraOffset while held, and
 * springs back in Tick once released.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class KitchenBigMonsterEyes : KitchenBigMonsterSubComponent
{
   [Header("Eyes")]
   public Transform rightEyeTransform;
   public Transform middleEyeTransform;
   public Transform leftEyeTransform;
   public Transform mouthTransform;
   public EyeInfo[] eyeInfos;

   [Header("Config")]
   public AnimationCurve pullDampingCurve;
   public AnimationCurve maxPullLoopCurve;
   public AnimationCurve maxPullLoopSpeedDueToDistanceCurve;
   [NonSerialized] public float pullDampDuration;

   [Header("Eye Particles")]
   public AnimationCurve eyeCircularParticlesEmitRate;

   private KitchenBigMonsterEye _rightEye;
   private KitchenBigMonsterEye _middleEye;
   private KitchenBigMonsterEye _leftEye;
   private KitchenBigMonsterEye[] _eyes;

   SASource pokeAudioSource;

   float timer;

   public bool IsRightEyePoked()
   {
      return _rightEye.IsPoked();
   }

   public bool IsMiddleEyePoked()
   {
      return _middleEye.IsPoked();
   }

   public bool IsLeftEyePoked()
   {
      return _leftEye.IsPoked();
   }

   /// <summary>
   /// True when two or more of the four segments are held. The mouth counts here, although
   /// IsAnyEyePoked checks only the three eyes.
   /// </summary>
   public bool IsMultiplePoked()
   {
      int numbPoked = 0;
      for (int n = 0; n < _eyes.Length; n++)
      {
         if (_eyes[n].IsPoked())
         {
            numbPoked++;
         }
      }

      return numbPoked > 1;
   }

   public bool IsInterestedInTouch(STTouch touch)
   {
      for (int n = 0; n < _eyes.Length; n++)
      {
         if (_eyes[n].IsInterestedInTouch(touch))
         {
            return true;
         }
      }

      return false;
   }

   public bool IsAnyEyePoked()
   {
      return IsRightEyePoked() || IsMiddleEyePoked() || IsLeftEyePoked();
   }

   public bool IsTouchPartOfPoke(STTouch touch)
   {
      for (int n = 0; n < _eyes.Length; n++)
      {
         if (_eyes[n].IsTouchPartOfPoke(touch))
         {
            return true;
         }
      }

      return false;
   }

   public override void Init()
   {
      base.Init();
   }

   public override void Setup()
   {
      base.Setup();

      _rightEye = new KitchenBigMonsterEye(this, monster.brain.GetSegment(rightEyeTransform));
      _middleEye = new KitchenBigMonsterEye(this, monster.brain.GetSegment(middleEyeTransform));
      _leftEye = new KitchenBigMonsterEye(this, monster.brain.GetSegment(leftEyeTransform));

      var mouth = new KitchenBigMonsterEye(this, monster.brain.GetSegment(mouthTransform));

      // For the same pull, the mouth yields only half as far as an eye.
      mouth.pullDampFactor = 0.5f;

      // The value returned by Duration() on the damping curve also serves as a distance threshold:
      // pulls longer than it start the max-reach loop in OnTouchUpdate.
      pullDampDuration = pullDampingCurve.Duration();

      // Order matters. OnTouchStart offers each touch to the right eye first, and the first eye
      // that takes it marks it used, so the later eyes ignore it.
      _eyes = new KitchenBigMonsterEye[]
      {
         _rightEye,
         _middleEye,
         _leftEye,
         mouth
      };




      for (int n = 0; n < _eyes.Length; n++)
      {
         var eye = _eyes[n];
         // A segment with no matching EyeInfo keeps its default shape and flow settings.
         var eyeInfo = GetEyeInfo(eye.GetEyePivot());
         if (eyeInfo != null)
         {
            eye.shapeChangeEnum = eyeInfo.shapeEnum;
            eye.flowReactionEnum = eyeInfo.flowReactionEnum;
         }
      }


   }



   EyeInfo GetEyeInfo(Transform transform)
   {
      for (int n = 0; n < eyeInfos.Length; n++)
      {
         var item = eyeInfos[n];
         if (item.transform == transform)
         {
            return item;
         }
      }

      return null;
   }

   public enum BigBlobFlowReactionEnum
   {
      None, ClockWise, CounterClockWise
   }

   const float EYE_RADIUS = 0.5f;

   public override void Tick()
   {
      base.Tick();

      timer += Time.fixedDeltaTime;

      // Picks the shape-changing eye whose newest held touch started last. Segments that are not
      // held report -1, so they are never chosen. On a tie, the earlier eye in the array wins.
      float eyeLastTouchTime = -1;
      KitchenBigMonsterEye eyeBeingUsed = null;
      for (int n = 0; n < _eyes.Length; n++)
      {
         var item = _eyes[n];
         item.Tick();

         if (item.shapeChangeEnum != NodeShapeEnum.None)
         {
            if (item.LastTouchTime() > eyeLastTouchTime)
            {
               eyeLastTouchTime = item.LastTouchTime();
               eyeBeingUsed = item;
            }
         }
      }

      if (eyeBeingUsed != null)
      {
         // ClockWise passes true to CreateInsideFlow; None and CounterClockWise both pass false.
         monster.physics.CreateInsideFlow(eyeBeingUsed.flowReactionEnum == BigBlobFlowReactionEnum.ClockWise);
         monster.ChangeInsideNodesTo(eyeBeingUsed.shapeChangeEnum);

         var eyeInfo = GetEyeInfo(eyeBeingUsed.GetEyePivot());
         var nodeInfo = RootBehaviour<Game>.Instance.kitchenRoom.nodesManager.GetNodeTypeInfo(eyeInfo.shapeEnum);

         RootBehaviour<Game>.Instance.kitchenRoom.bigMonsterFlowStreamParticles.transform.forward = eyeInfo.emitStreamParticlesTransform.forward;
         RootBehaviour<Game>.Instance.kitchenRoom.bigMonsterFlowStreamParticles.transform.position = eyeInfo.emitStreamParticlesTransform.position;
         if (!RootBehaviour<Game>.Instance.kitchenRoom.bigMonsterFlowStreamParticles.isPlaying)
         {
            RootBehaviour<Game>.Instance.kitchenRoom.bigMonsterFlowStreamParticles.Play();
         }

         // Particle colours are only set when the driving eye changes. They take the node prefab
         // colour for that eye's shape.
         if (_lastTouchedEye != eyeBeingUsed)
         {
            _lastTouchedEye = eyeBeingUsed;
            _streamParticlesStartTime = Time.time;
            var main = RootBehaviour<Game>.Instance.kitchenRoom.bigMonsterFlowStreamParticles.main;
            main.startColor = nodeInfo.nodePrefab.color;

            main = RootBehaviour<Game>.Instance.kitchenRoom.bigMonsterFlowCircularParticles.main;
            main.startColor = nodeInfo.nodePrefab.color;
         }

         // Circular particles only start after the stream has played for more than EYE_RADIUS
         // seconds. A per-frame countdown then spaces out single emissions.
         if ((Time.time - _streamParticlesStartTime > EYE_RADIUS) && (_emitCircularParticleTime >= 0))
         {
            _emitCircularParticleTime -= Time.deltaTime;
            if (_emitCircularParticleTime < 0)
            {
               _emitCircularParticleTime = eyeCircularParticlesEmitRate.Evaluate(Time.time - _emitCircularParticleTime);
               RootBehaviour<Game>.Instance.kitchenRoom.bigMonsterFlowCircularParticles.Emit(1);
            }
         }
      }
      else
      {
         _lastTouchedEye = null;
         // The stream keeps playing for at least EYE_RADIUS seconds after it last switched eyes,
         // even if the touch ends sooner.
         if (Time.time - _streamParticlesStartTime > EYE_RADIUS)
            RootBehaviour<Game>.Instance.kitchenRoom.bigMonsterFlowStreamParticles.Stop();
      }
   }

   float _streamParticlesStartTime;
   KitchenBigMonsterEye _lastTouchedEye;
   float _emitCircularParticleTime;

   public override void OnTouchStart(STTouch touch)
   {
      for (int n = 0; n < _eyes.Length; n++)
      {
         var eye = _eyes[n];
         eye.OnTouchStart(touch);
      }
   }

   public override void OnTouchUpdate(STTouch touch)
   {
      for (int n = 0; n < _eyes.Length; n++)
      {
         var eye = _eyes[n];
         eye.OnTouchUpdate(touch);
      }
   }

   public override void OnTouchEnd(STTouch touch)
   {
      for (int n = 0; n < _eyes.Length; n++)
      {
         var eye = _eyes[n];

         eye.OnTouchEnd(touch);
      }
   }

   /// <summary>
   /// One pullable segment. It owns the list of touches holding it. Its segment's extraOffset is
   /// written by OnTouchUpdate while held and by Tick otherwise.
   /// </summary>
   class KitchenBigMonsterEye
   {
      KitchenBigMonsterEyes _eyes;
      KitchenBigMonsterBrain.Segment _segment;
      Transform _eyeTranform;
      List<STTouch> _pokeTouches;
   
      public bool IsPoked()
      {
         return _pokeTouches.Count > 0;
      }

      public bool IsTouchPartOfPoke(STTouch touch)
      {
         return _pokeTouches.Contains(touch);
      }

      /// <summary>
      /// Hit test in world XY against the pivot with a radius of 0.5; the Vector2 conversion drops
      /// Z.
      /// </summary>
      public bool CheckTouchOverlapping(Vector2 touchPosition)
      {
         return (Vector2.Distance(touchPosition, _eyeTranform.position) < EYE_RADIUS);
      }

      public KitchenBigMonsterEye(KitchenBigMonsterEyes eyes, KitchenBigMonsterBrain.Segment segment)
      {
         _eyes = eyes;
         _segment = segment;
         _eyeTranform = segment.pivot;
         _pokeTouches = new List<STTouch>();
      }

      public void OnTouchStart(STTouch touch)
      {
         if (IsInterestedInTouch(touch))
         {
            touch.Used = true;
            _pokeTouches.Add(touch);
            // isClosed flips on every touch this eye claims.
            isClosed = !isClosed;
         }
      }


      public bool IsInterestedInTouch(STTouch touch)
      {
         // The touch is projected at z 0 before the radius test. A touch already claimed by
         // another eye is refused.
         var screenTouch = (Vector2)touch.ScreenPositionAtZ(0f);
         return ((!touch.Used) && CheckTouchOverlapping(screenTouch));
      }

      Vector3 _offset;
      Vector3 _onReleaseOffset;
      Vector3 _releaseVelocity;
      float _toTargetFactor = 400f;
      float _dampFactor = 10f;
      float _pullMaxReachWeight;
      float _pullMaxReachLoopTime;

      public BigBlobFlowReactionEnum flowReactionEnum;
      public NodeShapeEnum shapeChangeEnum;
      public float pullDampFactor = 1f;
      public bool isClosed;

      public void OnTouchUpdate(STTouch touch)
      {
         if (_pokeTouches.Contains(touch))
         {
            // offset is the finger's pull away from the segment, measured in the plane of the
            // segment's original depth.
            var screenPos = touch.ScreenPositionAtZ(_segment.originalPosition.z);
            var offset = screenPos - _segment.position;
            offset.z = 0;

            float mag = offset.magnitude;
            // The pull is limited to the pullDampingCurve value at that distance times
            // pullDampFactor, then eased toward at a rate of 10 per second. For example, on the
            // mouth a curve value of 2 caps the pull at 1.
            _offset = Vector3.Lerp(_offset, Vector3.ClampMagnitude(offset, _eyes.pullDampingCurve.Evaluate(mag) * pullDampFactor), Time.deltaTime * 10f);

            float maxReachLoopSpeed = _eyes.maxPullLoopSpeedDueToDistanceCurve.Evaluate(mag);

            // Beyond pullDampDuration the weight eases toward 1 and the loop clock runs faster
            // with distance. This adds a wobble along the pull direction, scaled by 0.2 and by
            // maxPullLoopCurve.
            _pullMaxReachWeight = Mathf.Lerp(_pullMaxReachWeight, mag > _eyes.pullDampDuration ? 1f : 0f, Time.deltaTime * 10f);
            _pullMaxReachLoopTime += Time.deltaTime * _pullMaxReachWeight * maxReachLoopSpeed;
            _segment.extraOffset = _offset + offset.normalized * _pullMaxReachWeight * maxReachLoopSpeed * 0.2f * _eyes.maxPullLoopCurve.Evaluate(_pullMaxReachLoopTime);
         }
      }

      public void OnTouchEnd(STTouch touch)
      {
         if (_pokeTouches.Contains(touch))
         {
            _pokeTouches.Remove(touch);
            _onReleaseOffset = _segment.extraOffset;
            _offset = _onReleaseOffset;
            // Release velocity is the segment's last-frame velocity plus the vector from its pivot
            // to its original position, turned 2 to 10 degrees either way about Z. Each release
            // therefore springs back a little differently.
            _releaseVelocity = (_segment.position - _segment.prevPosition) / Time.deltaTime + Quaternion.AngleAxis(UnityEngine.Random.Range(2f, 10f) * Utils.RandomSign(), Vector3.forward) * (_segment.originalPosition - _segment.pivot.position);
         }
      }

      public void Tick()
      {
         if (!IsPoked())
         {
            // The step is capped at 1/15 s so that a long frame cannot make the spring overshoot.
            float delta = Mathf.Min(0.06666667f, Time.deltaTime);

            var eyePos = _segment.pivot.position;
            var target = _segment.parent.TransformPoint(_segment.originalLocalPosition);

            var toTarget = target - eyePos;
            toTarget.z = 0;
            // Damping is applied before the pull toward the rest point, and speed is capped at 30.
            // Z stays 0, so the spring acts only in the screen plane.
            _releaseVelocity -= _releaseVelocity * Mathf.Min(1, _dampFactor * delta);
            _releaseVelocity += toTarget * (_toTargetFactor * delta);
            _releaseVelocity = Vector3.ClampMagnitude(_releaseVelocity, 30);
            _offset += _releaseVelocity * delta;
            _offset.z = 0;

            _segment.extraOffset = _offset;
         }
      }

      public Transform GetEyePivot()
      {
         return _eyeTranform;
      }

      public float LastTouchTime()
      {
         // Start time of the most recently added held touch, or -1 when nothing holds this
         // segment.
         return (_pokeTouches.Count > 0) ? _pokeTouches[_pokeTouches.Count - 1].StartTime : -1;
      }

   }

   /// <summary>
   /// Inspector mapping from an eye pivot to its shape change, flow direction and stream emitter.
   /// GetEyeInfo finds an entry by comparing transforms.
   /// </summary>
   [Serializable]
   public class EyeInfo
   {
      public Transform transform;
      public NodeShapeEnum shapeEnum;
      public BigBlobFlowReactionEnum flowReactionEnum;
      public Transform emitStreamParticlesTransform;
   }

}
