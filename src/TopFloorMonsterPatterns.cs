/*
 * Reveals cloth patterns on the monster, one per magic object type, by driving a shader float on
 * the cloth material. A pattern fades in with the appear curve the first time it is shown and uses
 * the blink curve after that. LateSetup instantly shows patterns whose objects are completed in
 * save data and hides the others. An animated ShowPattern starts the fade, moves the single shared
 * particle system to that pattern's emitter and triggers a reaction. Tick drops the animating flag
 * once no pattern timer is running.
 */
using System;
using UnityEngine;

[Serializable]
public class TopFloorMonsterPatterns : MonsterSubComponent<TopFloorMonster>
{
    [Header("Animation")]
    public AnimationCurve patternAppearCurve;
    public AnimationCurve patternBlinkCurve;

    [Header("Pattern info")]
    public Pattern[] patterns;

    [NonSerialized]
    public float patternBlinkAnimationDuration;
    [NonSerialized]
    public float patternAppearAnimationDuration;
    public float startAnimatingDelay = 1.0f;

    private bool _isAnimating;
    [NonSerialized]
    public ParticleSystem appearPatternParticles;

    public override void Init()
    {
        base.Init();

        if (Application.isPlaying)
        {
            for (int i = 0; i < patterns.Length; i++)
            {
                Pattern pattern = patterns[i];
                // Back-reference so the pattern can reach the shared curves, durations, delay and
                // particles.
                pattern.patterns = this;
                master.InitPublicSubComponent(ref pattern);
            }

        }
        
    }

    public override void Setup()
    {
        base.Setup();
        // These durations serve as each timer's end point and as the jump-to-end value for instant
        // shows.
        patternBlinkAnimationDuration = patternBlinkCurve.Duration();
        patternAppearAnimationDuration = patternAppearCurve.Duration();

        appearPatternParticles = GameObject.Instantiate(Game.Instance.topFloor.particlesHub.patternAppearParticlesPrefab, null);
        // The shared particle system is parked far above the scene until a pattern moves it.
        appearPatternParticles.transform.position = Vector3.up * 666.0f;
    }

    public override void LateSetup()
    {
        for(int i = 0; i < patterns.Length; i++)
        {
            Pattern pattern = patterns[i];
            bool isCompleted = Game.Instance.topFloor.saveDataController.IsObjectCompleted(pattern.magicObjectType);
            if (isCompleted)
            {
                // Shown without animation, so the fade jumps to the curve's final value.
                pattern.ShowPattern(false);
            }
            else
            {
                pattern.HidePattern();
            }
        }
    }

    public override void Tick()
    {
        if (_isAnimating)
        {
            // Only rescans while the flag is raised. An animated ShowPattern raises it, and it
            // stays raised while any pattern's timer runs.
            _isAnimating = false;
            for (int i = 0; i < patterns.Length; i++)
            {
                Pattern pattern = patterns[i];
                if (pattern.IsAnimating())
                {
                    _isAnimating = true;
                    break;
                }
            }
        }
    }

    public void ShowPattern(TopFloorMagicObject.TopFloorMagicObjectType magicObjectType, bool animate = true)
    {
        // Every type passed in needs an entry in patterns. GetPattern returns null otherwise, and
        // the next line throws.
        Pattern pattern = GetPattern(magicObjectType);
        pattern.ShowPattern(animate);
        if (animate)
        {
            _isAnimating = true;
            monster.monsterAnimator.ReactionPattern(pattern.patternReactionOption);
        }
    }

    private Pattern GetPattern(TopFloorMagicObject.TopFloorMagicObjectType magicObjectType)
    {
        for (int i = 0; i < patterns.Length; i++)
        {
            Pattern pattern = patterns[i];
            if (pattern.magicObjectType == magicObjectType)
            {
                return pattern;
            }
        }
        return null;
    }

    public bool IsAnimating()
    {
        return _isAnimating;
    }

    [Serializable]
    public class Pattern : SubComponent
    {
        [NonSerialized]
        public TopFloorMonsterPatterns patterns;
        public TopFloorMagicObject.TopFloorMagicObjectType magicObjectType;
        public string patternName;
        private bool _isVisible;

        [Header("Configuration")]
        public TopFloorMonsterPatternReactionOption patternReactionOption;

        [Header("Particles")]
        public Transform particleEmitTransform;
        public Transform particleEmitFollowTransform;
        public float particlesRadius = 0.5f;

        private int _patternID;
        private float _patternAppearAnimationTime = -1.0f;
        private float _patternBlinkAnimationTime = -1.0f;

        public override void Setup()
        {
            // The pattern name is used as the shader property the fade writes to.
            _patternID = Shader.PropertyToID(patternName);

            // Parents the emitter under the follow transform so particles spawn where that
            // transform moves.
            particleEmitTransform.parent = particleEmitFollowTransform;
        }

        public override void Tick()
        {
            if (_patternAppearAnimationTime >= 0.0f)
            {
                _patternAppearAnimationTime += Time.deltaTime;
                // The fade starts startAnimatingDelay seconds after the show. With a 1 s delay and
                // a 0.5 s curve, the timer stops after about 1.5 s.
                float time = _patternAppearAnimationTime - patterns.startAnimatingDelay;
                float fade = patterns.patternAppearCurve.Evaluate(time);
                SetPatternFade(fade);

                if (time > patterns.patternAppearAnimationDuration)
                {
                    _patternAppearAnimationTime = -1.0f;
                }
            }

            if (_patternBlinkAnimationTime >= 0.0f)
            {
                _patternBlinkAnimationTime += Time.deltaTime;
                float time = _patternBlinkAnimationTime - patterns.startAnimatingDelay;

                float fade = patterns.patternBlinkCurve.Evaluate(time);
                SetPatternFade(fade);

                if (time > patterns.patternBlinkAnimationDuration)
                {
                    _patternBlinkAnimationTime = -1.0f;
                }
            }
        }
        private void SetPatternFade(float fade)
        {
            patterns.monster.monsterRenderer.SetClothFloat(_patternID, fade);
        }

        public void ShowPattern(bool animate)
        {
            if (_isVisible)
            {
                // Already visible, so it blinks instead of appearing again. The instant path sets
                // the timer to delay + duration, so the next Tick samples the curve's end.
                _patternBlinkAnimationTime = animate ? 0.0f : patterns.startAnimatingDelay + patterns.patternBlinkAnimationDuration; // start pattern blink
            }
            else
            {
                // First time on, Run the appearing animation
                _patternAppearAnimationTime = animate ? 0.0f : patterns.startAnimatingDelay + patterns.patternAppearAnimationDuration; // start pattern appear
            }

            _isVisible = true;

            if (!animate)
            {
                // Applies the final fade now and, since time passes the duration, ends the timer
                // in the same call. No particles or reaction occur.
                Tick();
                return;
            }

            ParticleSystem.ShapeModule shape = patterns.appearPatternParticles.shape;
            shape.radius = particlesRadius;
            // The one particle system is reparented to whichever pattern was shown last. It is
            // placed 0.85 units along the emitter's negative local x.
            patterns.appearPatternParticles.transform.parent = particleEmitTransform;
            patterns.appearPatternParticles.transform.SetPositionAndRotation(particleEmitTransform.position + (particleEmitTransform.rotation * new Vector3(-0.85f, 0.0f, 0.0f)), particleEmitTransform.rotation);
            patterns.appearPatternParticles.Play();
        }

        public void HidePattern()
        {
            _isVisible = false;
            SetPatternFade(0.0f);
        }


        public bool IsAnimating()
        {
            // True while either the appear timer or the blink timer is running.
            return _patternAppearAnimationTime >= 0.0f || _patternBlinkAnimationTime >= 0.0f;
        }



    }
}
