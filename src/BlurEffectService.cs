/*
 * Shows a depth-of-field blur while the CameraShakeService effect is running with at least one
 * stack. It does this by setting the weight of a global HDRP Volume to 0.85 or to 0. On the first
 * Tick that needs blur, it builds the Volume, a VolumeProfile and a DepthOfField override and
 * keeps them alive across scene loads. After that it only changes the weight, so the objects are
 * reused and not rebuilt each time the effect ends. If the Volume or override turns out to be
 * destroyed, or Tick throws, all static references are dropped and the next Tick that needs blur
 * builds a fresh set.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace SOTFConsumable;

internal static class BlurEffectService
{
    private static GameObject? _volumeObject;
    private static Volume? _volume;
    private static VolumeProfile? _profile;
    private static DepthOfField? _depthOfField;

    /// <summary>
    /// Set only after Initialize fully succeeds. ResetReferences clears it, which forces a rebuild
    /// on the next Tick that needs blur.
    /// </summary>
    private static bool _initialized;

    private const float BlurWeight = 0.85f;

    internal static void Tick()
    {
        try
        {
            bool shouldBlur =
                CameraShakeService.IsRunning &&
                CameraShakeService.Stacks > 0;

            if (!shouldBlur)
            {
                // Outside the effect the Volume is kept but contributes nothing at weight 0. If it
                // was never built, nothing is created here.
                if (_initialized && _volume != null)
                    _volume.weight = 0f;

                return;
            }

            if (!_initialized)
            {
                if (!Initialize())
                    return;
            }

            // Unity's overloaded null check also catches objects the engine has destroyed, not
            // only references that were never set.
            if (_volume == null || _depthOfField == null)
            {
                ResetReferences();
                return;
            }

            _volume.weight = BlurWeight;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "[SOTFConsumable] Blur effect error: " + ex.Message);

            ResetReferences();
        }
    }

    private static bool Initialize()
    {
        try
        {
            _volumeObject = new GameObject(
                "SOTFConsumable_BlurVolume");

            // Without this the Volume would be destroyed on a scene change, and Tick would have to
            // build it again.
            UnityEngine.Object.DontDestroyOnLoad(_volumeObject);

            _volume = _volumeObject.AddComponent<Volume>();
            _volume.isGlobal = true;
            // Among volumes the higher priority wins, so this override takes precedence over other
            // depth-of-field settings in the scene.
            _volume.priority = 10000f;
            _volume.weight = BlurWeight;

            _profile =
                ScriptableObject
                    .CreateInstance<VolumeProfile>();

            _profile.name = "SOTFConsumable_BlurProfile";
            _volume.sharedProfile = _profile;

            _depthOfField =
                _profile.Add<DepthOfField>(true);

            if (_depthOfField == null)
            {
                System.Console.WriteLine(
                    "[SOTFConsumable] Unable to create " +
                    "HDRP DepthOfField.");

                // Removes the half-built GameObject and profile so a later attempt starts from
                // nothing.
                DestroyObjects();
                return false;
            }

            ConfigureDepthOfField();

            _initialized = true;

            System.Console.WriteLine(
                "[SOTFConsumable] Blur HDRP Volume initialized.");

            return true;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "[SOTFConsumable] Blur initialization error: " +
                ex);

            DestroyObjects();
            return false;
        }
    }

    private static void ConfigureDepthOfField()
    {
        if (_depthOfField == null)
            return;

        _depthOfField.active = true;

        _depthOfField.focusMode.value =
            DepthOfFieldMode.Manual;

        // Each parameter only takes effect when its overrideState is true. Otherwise the profile
        // leaves that setting to the underlying values.
        _depthOfField.focusMode.overrideState = true;

        // Near starts immediately and blurs small distances;
        // far starts close enough to be visible in the world.
        _depthOfField.nearFocusStart.value = 0f;
        _depthOfField.nearFocusStart.overrideState = true;

        _depthOfField.nearFocusEnd.value = 0.15f;
        _depthOfField.nearFocusEnd.overrideState = true;

        _depthOfField.farFocusStart.value = 0.35f;
        _depthOfField.farFocusStart.overrideState = true;

        _depthOfField.farFocusEnd.value = 8f;
        _depthOfField.farFocusEnd.overrideState = true;

        // These two are assigned directly, without a value and overrideState pair.
        _depthOfField.nearMaxBlur = 3f;
        _depthOfField.farMaxBlur = 5f;
    }

    internal static void ResetImmediate()
    {
        try
        {
            // Weight goes to 0 even though the effect's stack state may still be set. Errors are
            // swallowed so they do not reach the caller.
            if (_volume != null)
                _volume.weight = 0f;
        }
        catch
        {
        }
    }

    private static void ResetReferences()
    {
        _initialized = false;
        _volumeObject = null;
        _volume = null;
        _profile = null;
        _depthOfField = null;
    }

    private static void DestroyObjects()
    {
        try
        {
            if (_volumeObject != null)
                UnityEngine.Object.Destroy(_volumeObject);

            // The profile is a separate ScriptableObject, not a component of the GameObject, so it
            // has to be destroyed on its own.
            if (_profile != null)
                UnityEngine.Object.Destroy(_profile);
        }
        catch
        {
        }

        ResetReferences();
    }
}
