/*
 * Connects a RawImage to RawImageAnimatedTextureBase. On enable it fetches the RawImage on the
 * same object and gives the base delegates that read and write that image's enabled state, UV
 * rect, texture, material and alpha, then calls InitializeBase. On disable it calls
 * UnInitializeBase only once an animated texture has been built.
 */
using UnityEngine;
using UnityEngine.UI;

namespace evmevo
{
    /// <summary>The Raw Image Animated Texture component: shows a channel on the RawImage beside it.</summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Evmevo/Raw Image Animated Texture")]
    public class RawImageAnimatedTexture : RawImageAnimatedTextureBase
    {
        private RawImage _rawImage;

        private void OnEnable()
        {
            // The RawImage is looked up again on every enable, so a RawImage added or removed
            // while the component was disabled is picked up.
            _rawImage = GetComponent<RawImage>();

            // Only this delegate and the presence one test _rawImage for null. This one also
            // requires the RawImage and its GameObject to be active.
            RawImageComponentPresentAndEnabledCallback = delegate { return _rawImage != null && _rawImage.isActiveAndEnabled; };
            GetRawImageEnabledCallback = delegate { return _rawImage.enabled; };
            SetRawImageEnabledCallback = delegate (bool enabled) { _rawImage.enabled = enabled; };
            GetRawImageUVRectCallback = delegate { return _rawImage.uvRect; };
            SetRawImageUVRectCallback = delegate (Rect newRect) { _rawImage.uvRect = newRect; };
            SetRawImageTextureCallback = delegate (Texture texture) { _rawImage.texture = texture; };
            RawImagePresentCallback = delegate { return _rawImage != null; };
            GetRawImageMaterialCallback = delegate { return _rawImage.material; };
            SetRawImageMaterialCallback = delegate (Material material) { _rawImage.material = material; };
            GetRawImageColorACallback = delegate { return _rawImage.color.a; };

            InitializeBase();
        }

        private void OnDisable()
        {
            // UnInitializeBase undoes what InitializeBase built, which stops short without a RawImage.
            if (animatedTexture != null)
            {
                UnInitializeBase();
            }
        }
    }
}
