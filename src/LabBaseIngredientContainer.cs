/*
 * Plays the container's intro clip and, outside scene loading and transitions, an intro sound
 * panned by where the container sits relative to the main camera.
 */
using System;
using UnityEngine;

[Serializable]
public class LabBaseIngredientContainer : MasterBehaviour
{
    public Animation animation;
    public AnimationClip introductionClip;

    [Header("Sounds")]
    public SAEffect introEffect;

    public void PlayIntro()
    {
        if (animation != null)
        {
            // The sound is skipped during loading or transitions, but the clip still plays.
            if (!LevelManager.Instance.IsLoadingScene() && !LevelManager.Instance.IsTransitioning())
            {
                var pan = AudioManager.GetPan(trans.position, Game.Instance.mainCamera);
                AudioManager.PlayEffect(introEffect, pan: pan);
            }

            animation.Play(introductionClip.name);
        }
    }
}
