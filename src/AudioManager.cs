/*
 * Static entry points for playing one-shot effects and loops through the SimplyAudio singleton,
 * with stereo pan derived from a touch's screen x or from a world position projected by the main
 * camera. One-shot calls return null when the effect is null, when the audio singleton is absent
 * or while a level is loading. Loop calls scale their volume by levelLoadingVolume, a public
 * static other code can set. The many overloads funnel into a few methods that do the actual work.
 */
using UnityEngine;

public class AudioManager
{
    /// <summary>
    /// Returned in place of a source whenever the effect passed in is null.
    /// </summary>
    private static SASource EditorNullrefWarning()
    {
        return null;
    }

    /// <summary>
    /// Loading counts as true when SimplyAudio has no instance yet, so effects requested before it
    /// exists play nothing.
    /// </summary>
    private static bool IsLoadingScene()
    {
        if (SingleBehaviour<SimplyAudio>.Instance == null)
        {
            return true;
        }
        LevelManager levelManager = SingleBehaviour<LevelManager>.Instance;
        if (levelManager != null && levelManager.IsLoadingScene())
        {
            return true;
        }
        return false;
    }

    public static SASource PlayEffect(SAEffect effect, STTouch touch, float volume = -1f, float pitch = -1f)
    {
        if (effect != null)
        {
            if (!IsLoadingScene())
            {
                // Without a touch the effect plays centred.
                float pan = 0f;
                if (touch != null)
                {
                    pan = GetPan(touch.Position.x);
                }
                return PlayEffect(effect, pan, volume, pitch);
            }
            return null;
        }
        return EditorNullrefWarning();
    }

    public static SASource PlayEffect(SAEffect effect, Vector3 pos, float volume = -1f, float pitch = -1f)
    {
        if (effect != null)
        {
            if (!IsLoadingScene())
            {
                Vector3 screenPosition = Camera.main.WorldToScreenPoint(pos);
                // When the projected point has negative z, the point is behind the camera, and the
                // whole screen vector is negated before its x is turned into pan.
                if (screenPosition.z < 0f)
                {
                    screenPosition = -screenPosition;
                }
                // A volume of 0 or less, including the default -1, means the effect's BaseVolume
                // is used instead.
                return SingleBehaviour<SimplyAudio>.Instance.PlayEffectSetPan(effect, (!(volume > 0f)) ? effect.BaseVolume : volume, GetPan(screenPosition.x), pitch);
            }
            return null;
        }
        return EditorNullrefWarning();
    }

    public static SASource PlayEffect(SAEffect effect, float pan = 0f, float volume = -1f, float pitch = -1f)
    {
        if (effect != null)
        {
            if (!IsLoadingScene())
            {
                return SingleBehaviour<SimplyAudio>.Instance.PlayEffectSetPan(effect, (!(volume > 0f)) ? effect.BaseVolume : volume, pan, pitch);
            }
            return null;
        }
        return EditorNullrefWarning();
    }

    public static SASource PlayLoop(SALoop effect, SASource source, Vector3 pos)
    {
        return PlayLoop(effect, source, GetPan(pos, Camera.main));
    }

    public static SASource PlayLoop(SALoop effect, SASource source, STTouch touch)
    {
        return PlayLoop(effect, source, GetPan(touch.Position.x));
    }

    public static SASource PlayLoop(SALoop effect, SASource source, STTouch touch, float volumeMultiplier)
    {
        // float.MinValue marks "no pitch given"; the five-argument PlayLoop replaces it with 1
        // plus the loop's PitchOffset.
        return PlayLoop(effect, source, GetPan(touch.Position.x), volumeMultiplier, float.MinValue);
    }

    public static SASource PlayLoop(SALoop effect, SASource source, STTouch touch, float volumeMultiplier, float pitch)
    {
        return PlayLoop(effect, source, GetPan(touch.Position.x), volumeMultiplier, pitch);
    }

    public static SASource PlayLoop(SALoop effect, SASource source, float pan = 0f)
    {
        if (effect != null)
        {
            source = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(effect, source);
            if (source != null && source.Source != null)
            {
                source.Source.panStereo = pan;
                // In this overload, levelLoadingVolume is applied after SimplyAudio has set the
                // source volume, by multiplying that volume directly.
                source.Source.volume = source.Source.volume * AudioManager.levelLoadingVolume;
            }
            return source;
        }
        return EditorNullrefWarning();
    }

    public static SASource PlayLoop(SALoop effect, SASource source, float pan, float volumeMultiplier, float pitch = float.MinValue)
    {
        if (effect != null)
        {
            if (pitch == float.MinValue)
            {
                pitch = 1f + effect.PitchOffset;
            }
            // In this overload, levelLoadingVolume is folded into the multiplier passed to
            // SimplyAudio rather than applied to the source afterwards.
            volumeMultiplier *= AudioManager.levelLoadingVolume;
            source = SingleBehaviour<SimplyAudio>.Instance.PlayLoop(effect, source, volumeMultiplier, pitch);
            if (source != null && source.Source != null)
            {
                source.Source.panStereo = pan;
            }
            return source;
        }
        return EditorNullrefWarning();
    }

    public static SASource PlayLoop(SALoop effect, SASource source, Vector3 pos, float volumeMultiplier, float pitch)
    {
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(pos);
        if (screenPosition.z < 0)
        {
            screenPosition = -screenPosition;
        }
        float pan = GetPan(screenPosition.x);
        return PlayLoop(effect, source, pan, volumeMultiplier, pitch);
    }

    public static float GetPan(float horizontalPixelValue)
    {
        // Maps screen x to pan in -0.4..0.4. The left edge (x 0) gives (0 - 0.5) * 0.8 = -0.4, the
        // centre gives 0 and the right edge gives 0.4; an off-screen x goes past that range.
        return (horizontalPixelValue / (float)Screen.width - 0.5f) * 0.8f;
    }

    public static float GetPan(Vector3 position, Camera camera)
    {
        return GetPan(camera.WorldToScreenPoint(position).x);
    }

    public static float GetVolume(Vector3 position, Camera camera)
    {
        Vector3 screenPosition = camera.WorldToScreenPoint(position);
        // Volume stays 1 anywhere on screen and falls linearly to 0 between the screen edge and
        // one more screen width beyond it. At the centre, (0/0.5 - 1)/2 = -0.5, which Lerp clamps
        // to give 1. One width right of the screen, (1.5/0.5 - 1)/2 = 1, which gives 0.
        return Mathf.Lerp(1f, 0f, (Mathf.Abs(screenPosition.x / (float)Screen.width - 0.5f) / 0.5f - 1f) / 2f);
    }

    /// <summary>
    /// Shared by every loop call; the value 1 leaves loop volumes unchanged.
    /// </summary>
    public static float levelLoadingVolume = 1f;
}
