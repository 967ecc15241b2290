/*
 * Drives the big monster's Animator from eye pokes, body taps and a random idle timer, and hides
 * parts of its mesh by depth. Setup caches renderers and their matching animated transforms and
 * fills the reaction pool. Tick mirrors the eye state into animator bools each frame and fires
 * idle breakers. LateTick, which runs after the animator has moved the bones, toggles renderers by
 * their local Z. Taps arrive through OnTouchEnd and are counted in _numberOfpokes, a counter that
 * UpdatePoke also clears while an eye poke is recent.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class KitchenBigMonsterAnimator : KitchenBigMonsterSubComponent
{
   // references -------
   [Header("Refs")]
   public Animator mainAnimation;

   [Header("SelectMeshOnZ")]
   public SelectMeshFromZ[] meshZ;

   /// <summary>
   /// Settings for one group of renderers. The four NonSerialized arrays are filled by
   /// SelectMeshSetup and share one index per renderer found under parentTransform.
   /// </summary>
   [System.Serializable]
   public class SelectMeshFromZ
   {
      public float minZ;
      public Transform parentTransform;
      public Transform[] alwaysVisibleTransforms;
      [System.NonSerialized] public Renderer[] renderers;
      [System.NonSerialized] public Transform[] transforms;
      [System.NonSerialized] public bool[] enabled;
      [System.NonSerialized] public bool[] cullMesh;

      /// <summary>
      /// Returns false for transforms listed in alwaysVisibleTransforms, so those renderers are
      /// never toggled by depth. Every other renderer can be toggled.
      /// </summary>
      public bool ShouldMeshBeCulled(Transform trans)
      {
         for (int n = 0; n < alwaysVisibleTransforms.Length; n++)
         {
            if (alwaysVisibleTransforms[n] == trans) return false;
         }
         return true;
      }
   }

   float _eyePokeTimestamp;
   float _multiEyesPokeTimestamp;
   List<int> _reactionsPool;

   int _numberOfpokes;
   float _pokeTimeStamp;

   const string RIGHT_EYE_POKED = "RightEyePoked";
   const string MIDDLE_EYE_POKED = "MiddleEyePoked";
   const string LEFT_EYE_POKED = "LeftEyePoked";
   const string POKE_TIME_OK = "PokeTimeOk";
   const string MULTI_POKE_TIME_OK = "MultiPokeTimeOk";
   const float EYE_POKE_TIME = 0.5f;
   const string REACTION_LAYER_NAME = "PokeReaction";
   const string REACTION_POKE = "ReactionPoke";
   const string REACTION_POKE_DONE = "ReactionPokeDone";
   const string REACTION_NUMBER = "ReactionNumber";
   const string REACTION_BURP = "ReactionBurp";
   const string REACTION_BURP_DONE = "ReactionBurpDone";

   const int NUMB_OF_REACTIONS = 2;
   const int NUMB_OF_POKES_TO_BRUP = 10;
   const float POKE_RESET_TIME = 4f;
   /// <summary>
   /// A value of -1 means no reaction has played yet, so GetNextReactionNumber has nothing to put
   /// back into the pool.
   /// </summary>
   int _latestReaction = -1;


   public override void Setup()
   {
      SelectMeshSetup();

      _reactionsPool = new List<int>();
      for (int n = 0; n < NUMB_OF_REACTIONS; n++)
      {
         _reactionsPool.Add(n);
      }

      // The first idle breaker is timed from Setup, using a delay drawn from _idleBreakerRange.
      _idleBreakerTimestamp = Time.time;
      _idleBreakerTime = _idleBreakerRange.Random();
   }

   public override void Tick()
   {
      UpdatePoke();
      UpdateIdleBreaker();
   }

   readonly Vector2 _idleBreakerRange = new Vector2(45f, 120f);
   float _idleBreakerTimestamp;
   float _idleBreakerTime;
   const string IDLE_BREAKER = "IdleBreaker";

   // breaks the idle animation 
   void UpdateIdleBreaker()
   {
      if (Time.time - _idleBreakerTimestamp > _idleBreakerTime)
      {
         if (monster.isVisible)
         {
            mainAnimation.SetTrigger(IDLE_BREAKER);
         }
         // The timer restarts even when the monster is not visible, so a skipped break waits for
         // the next full interval.
         _idleBreakerTimestamp = Time.time;
         _idleBreakerTime = _idleBreakerRange.Random();
      }
   }

   void UpdatePoke()
   {
      if (monster.eyes.IsMultiplePoked())
      {
         _multiEyesPokeTimestamp = Time.time;
      }

      if (monster.eyes.IsAnyEyePoked())
      {
         _eyePokeTimestamp = Time.time;
      }

      // While a poke is recent (within 0.5 s), pending tap reactions are cancelled and the tap
      // count starts over.
      if (Time.time - _eyePokeTimestamp <= EYE_POKE_TIME)
      {
         mainAnimation.ResetTrigger(REACTION_POKE);
         mainAnimation.ResetTrigger(REACTION_POKE_DONE);
         _numberOfpokes = 0;
      }

      mainAnimation.SetBool(RIGHT_EYE_POKED, monster.eyes.IsRightEyePoked());
      mainAnimation.SetBool(MIDDLE_EYE_POKED, monster.eyes.IsMiddleEyePoked());
      mainAnimation.SetBool(LEFT_EYE_POKED, monster.eyes.IsLeftEyePoked());
      // PokeTimeOk turns true once 0.5 s have passed since the last frame any eye was poked.
      // MultiPokeTimeOk does the same for frames when two or more segments were held at once.
      mainAnimation.SetBool(POKE_TIME_OK, (Time.time - _eyePokeTimestamp) > EYE_POKE_TIME);
      mainAnimation.SetBool(MULTI_POKE_TIME_OK, (Time.time - _multiEyesPokeTimestamp) > EYE_POKE_TIME);
   }

   public override void LateTick()
   {
      SelectMeshLateTick();
   }

   void SelectMeshSetup()
   {
      _mainAnimationTransform = mainAnimation.transform;

      for (int n = 0; n < meshZ.Length; n++)
      {
         var info = meshZ[n];
         info.renderers = info.parentTransform.GetComponentsInChildren<Renderer>();
         info.enabled = new bool[info.renderers.Length];
         info.cullMesh = new bool[info.renderers.Length];
         for (int c = 0; c < info.renderers.Length; c++)
         {
            info.enabled[c] = info.renderers[c].enabled;
            info.cullMesh[c] = info.ShouldMeshBeCulled(info.renderers[c].transform);
         }

         // The animated copy of the group is found by name under the Animator. SelectMeshLateTick
         // later reads transforms[c] together with renderers[c], so the two arrays are used index
         // for index.
         var matchingTrans = _mainAnimationTransform.FindMatchingRecursively(info.parentTransform.name);

         info.transforms = new Transform[info.renderers.Length];
         int i = 0;
         for (int c = 0; c < matchingTrans.childCount; c++)
         {
            var trans = matchingTrans.GetChild(c);
            info.transforms[i] = trans;
            i++;
            for (int t = 0; t < trans.childCount; t++)
            {
               info.transforms[i] = trans;
               i++;
            }
         }
      }
   }

   Transform _mainAnimationTransform;
   void SelectMeshLateTick()
   {
      for (int n = 0; n < meshZ.Length; n++)
      {
         var item = meshZ[n];
         // A renderer is only written when the wanted state differs from the cached flag. For
         // example, with minZ 0.2 a bone at z 0.1 turns its renderer off once, and nothing is
         // written again until z reaches 0.2.
         for (int c = 0; c < item.transforms.Length; c++)
         {
            if (item.cullMesh[c])
            {
               var localPos = item.transforms[c].localPosition;
               bool active = localPos.z >= item.minZ;
               if (active != item.enabled[c])
               {
                  item.enabled[c] = active;
                  item.renderers[c].enabled = active;
               }
            }
         }
      }
   }

   public override void OnTouchEnd(STTouch touch)
   {
      // Only taps made while no eye is held count as body pokes.
      if (touch.Tapped && !monster.eyes.IsAnyEyePoked())
      {
         bool reactionPoke = mainAnimation.GetBool(REACTION_POKE_DONE);
         bool reactionBurb = mainAnimation.GetBool(REACTION_BURP_DONE);

         // A gap of more than 4 seconds between taps restarts the burp count.
         if (Time.time - _pokeTimeStamp > POKE_RESET_TIME)
         {
            _numberOfpokes = 0;
         }

         // While either done flag is still set on the Animator, no new reaction starts, but the
         // tap is still counted below.
         if (!reactionPoke && !reactionBurb)
         {
            // Example: with gaps under 4 s and nothing blocking, taps 1 to 10 play poke reactions
            // and tap 11 burps. The count is then zeroed, and the increment below makes it 1.
            if (_numberOfpokes >= NUMB_OF_POKES_TO_BRUP)
            {
               _numberOfpokes++;
               mainAnimation.SetTrigger(REACTION_BURP);
               mainAnimation.SetTrigger(REACTION_BURP_DONE);
               _numberOfpokes = 0;
            }
            else
            {
               mainAnimation.SetTrigger(REACTION_POKE);
               mainAnimation.SetTrigger(REACTION_POKE_DONE);
               mainAnimation.SetInteger(REACTION_NUMBER, GetNextReactionNumber());
            }
         }

         _numberOfpokes++;
         _pokeTimeStamp = Time.time;

      }
   }

   /// <summary>
   /// Draws a reaction from the pool and returns the previous one to it, so the same reaction never
   /// plays twice in a row. With two reactions the pool starts as {0,1}. Drawing 1 leaves {0}. The
   /// next draw takes 0 and puts 1 back, giving {1}. From then on the two strictly alternate.
   /// </summary>
   int GetNextReactionNumber()
   {
      var lastReaction = _latestReaction;

      _latestReaction = _reactionsPool.GetRandomElement();

      _reactionsPool.Remove(_latestReaction);

      if (lastReaction != -1)
      {
         _reactionsPool.Add(lastReaction);
      }

      return _latestReaction;
   }
}
