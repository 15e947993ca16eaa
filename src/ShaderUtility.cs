using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// The Evmevo shader's properties. A material is an Evmevo shader material when it carries the
    /// EvmevoShaderType tag; its flips are the _FlipX and _FlipY properties, 1 when flipped.
    /// </summary>
    internal static class ShaderUtility
    {
        private const string FlipXProperty = "_FlipX";
        private const string FlipYProperty = "_FlipY";

        internal static bool DetectEvmevoShaderMaterial(Material material)
        {
            return material != null && !string.IsNullOrEmpty(material.GetTag("EvmevoShaderType", false));
        }

        internal static int DetectShaderFlipX(Material material) { return material.GetInt(FlipXProperty); }

        internal static int DetectShaderFlipY(Material material) { return material.GetInt(FlipYProperty); }

        internal static void ApplyFlips(Material material, bool flipX, bool flipY)
        {
            material.SetInt(FlipXProperty, flipX ? 1 : 0);
            material.SetInt(FlipYProperty, flipY ? 1 : 0);
        }

        /// <summary>Sets the read order and visible width on the material, and the media class keywords on keywordMaterial.</summary>
        internal static void UpdateEvmevoShaderWithNewInfo(Material material, int readOrder, float visibleNormWidth, int mediaClass, Material keywordMaterial)
        {
            material.SetInt("_ShouldSwitchRB", readOrder);
            material.SetFloat("_VisibleNormWidth", visibleNormWidth);

            var isVideo = mediaClass == MediaClass.VideoLoader;
            keywordMaterial.DisableKeyword(isVideo ? "MEDIA_CLASS_IMAGE" : "MEDIA_CLASS_VIDEO");
            keywordMaterial.EnableKeyword(isVideo ? "MEDIA_CLASS_VIDEO" : "MEDIA_CLASS_IMAGE");
        }
    }
}
