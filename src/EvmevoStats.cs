/*
 * Draws an IMGUI overlay of an ad's statistics around the object, read from the AdBase of the
 * EvmevoAd on the same GameObject. OnEnable gathers the sibling components, the nearest ancestor
 * Canvas and two one-pixel textures, and OnDisable destroys those textures. Each OnGUI pass that
 * CanRenderStats allows does the following. It builds a placement section and a channel section as
 * colored rich text and centers one box on the object's screen position. It paints progress bars
 * over the lines the channel section reserves at its bottom, and places a box of interfering
 * collider names just below. The placement state picks the color of every placement value.
 */
using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// Draws a screen-space debug overlay for the EvmevoAd on the same object. It shows nothing
    /// until that ad is initialized and its AdBase reports it visible.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Evmevo/Evmevo Stats")]
    public class EvmevoStats : MonoBehaviour
    {
        #region Private members
        /// <summary>
        /// Null when no ancestor has a Canvas. In that case GetObjectScreenPosition projects the
        /// object through the active camera instead.
        /// </summary>
        private Canvas _canvas;
        private EvmevoAd _evmevoAd;
        private EvmevoMesh _evmevoMesh;
        /// <summary>
        /// A single background pixel whose color is rewritten in GetGUIStyle on every draw to
        /// follow BackgroundAlpha.
        /// </summary>
        private Texture2D _guiTexture;
        /// <summary>
        /// Kept white so that GUI.color alone decides the color of each bar drawn with it.
        /// </summary>
        private Texture2D _progressBarTexture;
        private RectTransform _rectTransform;
        /// <summary>
        /// Sizes are multiples of FontSize. For example, FontSize 15 gives 1.2 × 15 = 18 px per
        /// line and 12 × 15 = 180 px of box width.
        /// </summary>
        private const float _baseHeight = 1.2f;
        private const float _baseWidth = 12f;
        /// <summary>
        /// Pixel gap between the bottom of the main box and the interference box.
        /// </summary>
        private const float _guiVerticalGap = 2f;
        #endregion

        #region GUI variables
        public int GUIDepth = 1;
        public int FontSize = 15;
        /// <summary>
        /// Range only limits the inspector slider. DrawData also clamps this value for values set
        /// from code.
        /// </summary>
        [Range(0, 1)]
        public float BackgroundAlpha = 0.75f;

        [Header("Placement")]
        public bool ShowType = true;
        public bool ShowState = true;
        public bool ShowAngle = true;
        public bool ShowVisibility = true;
        public bool ShowViewability = true;
        public bool ShowImpressions = true;
        public bool ShowEmpties = true;

        [Header("Channel")]
        public bool ShowTotalImpressions = true;
        public bool ShowTotalEmpties = true;
        /// <summary>
        /// Each of these two flags adds a blank placeholder line to the channel text and draws a
        /// bar over that line.
        /// </summary>
        public bool ShowImpressionProgress = true;
        public bool ShowPlaybackTime = true;
        #endregion

        private void OnEnable()
        {
            _canvas = FindRectCanvas();
            _evmevoAd = GetComponent<EvmevoAd>();
            _evmevoMesh = GetComponent<EvmevoMesh>();
            _rectTransform = GetComponent<RectTransform>();
            _guiTexture = GenerateSimpleTexture();
            _progressBarTexture = GenerateSimpleTexture();
        }

        private void OnDisable()
        {
            _canvas = null;
            _evmevoAd = null;
            _evmevoMesh = null;
            _rectTransform = null;
            Destroy(_guiTexture);
            Destroy(_progressBarTexture);
            _guiTexture = null;
            _progressBarTexture = null;
        }

        /// <summary>
        /// Unity can call OnGUI several times per frame, once per GUI event, so every step below
        /// repeats per call.
        /// </summary>
        private void OnGUI()
        {
            bool initialized = CanRenderStats();

            if (initialized)
            {
                DrawData();
            }
        }

        private void DrawData()
        {
            GUI.depth = GUIDepth;

            // The clamped values are written back to the public fields, so an invalid setting is
            // corrected permanently rather than just for this draw.
            FontSize =
                (int)Mathf.Clamp(FontSize, 1, float.PositiveInfinity);
            BackgroundAlpha =
                Mathf.Clamp(BackgroundAlpha, 0, 1);

            GUIStyle style = GetGUIStyle();

            string placementData = GetPlacementData();
            string channelData = GetChannelData();
            string divider = GetContentDivider();

            // The placement section's trailing newline is removed, and the divider starts and ends
            // with its own newline. This puts the rule on a line of its own.
            string placementChannelData = placementData + divider + channelData;

            int lineCount =
                TextUtils.GetLineCount(placementChannelData);

            // For example, 8 lines at FontSize 15 give 8 × 1.2 × 15 = 144 px.
            float totalHeight =
                lineCount * _baseHeight * FontSize;

            Vector2 objectCenter =
                GetObjectScreenPosition();

            Rect rect = CalculateGUIRect(
                lineCount, objectCenter, totalHeight);
            GUI.Box(rect, placementChannelData, style);

            // Bars are counted upward from the bottom: slot 1 is the box's last line, slot 2 the
            // line above.
            int extraContentCount = 1;
            float lineHeight = totalHeight / lineCount;

            // The bottom edge of the main box in screen coordinates, where y grows upward.
            Vector2 extraContentBase = objectCenter -
                new Vector2(0, totalHeight) / 2;

            EvmevoChannelInfo channelInfo =
                _evmevoAd.AdBase.channelInfo;

            if (ShowPlaybackTime)
            {
                float playbackPercentage =
                    channelInfo.PlaybackFullness;

                // Tracing slot 1: the center is extraContentBase plus one lineHeight.
                // CalculateGUIRect then places it 0.6 px above the main box's last line. That line
                // holds the playback placeholder.
                Rect playbackLineRect = CalculateGUIRect(
                    1, extraContentBase +
                    new Vector2(0, lineHeight * extraContentCount),
                    _baseHeight);

                DrawProgressBar(playbackLineRect, playbackPercentage,
                    Color.blue);

                extraContentCount++;
            }

            // When ShowPlaybackTime is off, extraContentCount is still 1, so this bar takes the
            // last line. That is where the impression placeholder ends up.
            if (ShowImpressionProgress)
            {
                float impressionPercentage =
                    channelInfo.ImpressionFullness;

                Rect impLineRect = CalculateGUIRect(
                    1, extraContentBase +
                    new Vector2(0, lineHeight * extraContentCount),
                    _baseHeight);

                // Green only at exactly 1f. Anything less is drawn in yellow.
                Color barColor =
                    (impressionPercentage == 1f) ?
                        Color.green :
                        new Color(1, 1, 0);

                DrawProgressBar(impLineRect, impressionPercentage,
                    barColor);
            }

            string interferenceData = GetInterferenceData();

            // An empty string means no interfering colliders, so no box is drawn.
            if (interferenceData.Length > 0)
            {
                int interferenceLineCount =
                    TextUtils.GetLineCount(interferenceData);

                float interferenceHeight =
                    interferenceLineCount * _baseHeight * FontSize;

                // Subtracting half the box height plus the gap from the main box's bottom edge
                // puts this box's top 2 px below the main box.
                Vector2 interferenceObjectCenter = extraContentBase -
                    new Vector2(0, interferenceHeight / 2 + _guiVerticalGap);

                Rect interferenceRect = CalculateGUIRect(
                   interferenceLineCount, interferenceObjectCenter,
                   interferenceHeight);

                GUI.Box(interferenceRect, interferenceData, style);
            }
        }

        /// <summary>
        /// The result uses screen coordinates with the origin at the bottom-left. CalculateGUIRect
        /// flips it to GUI coordinates.
        /// </summary>
        private Vector2 GetObjectScreenPosition()
        {
            Vector2 objectCenter = Vector2.zero;

            if (_canvas == null)
            {
                ///<note> Canvas not found, try for default camera </note>
                Camera cam = EvmevoCamera.ActiveCamera;

                if (cam != null)
                {
                    // An EvmevoMesh's own center point is preferred over the transform pivot when
                    // one is present.
                    Vector3 position = 
                        (_evmevoMesh != null) ? 
                            _evmevoMesh.GetCenterPoint() : 
                            transform.position;

                    objectCenter =
                        cam.WorldToScreenPoint(position);
                }
            }
            else
            {
                if (_canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    ///<note> Screen space overlay canvas, rect transform information is in screen space </note>
                    objectCenter = transform.position;
                }

                else if (_canvas.renderMode == RenderMode.ScreenSpaceCamera)
                {
                    ///<note> Screen space camera canvas, get camera for ray conversion</note>
                    Camera cam = EvmevoCamera.ActiveCamera;
                    // The rect center is converted to world space first, because the camera
                    // projects world points.
                    Vector3 worldPosition =
                        _rectTransform.TransformPoint(_rectTransform.rect.center);

                    if (cam != null)
                    {
                        objectCenter = cam.WorldToScreenPoint(worldPosition);
                    }
                }
                else
                {
                    ///<note> World space canvas, position is left at zero </note>
                }
            }
            return objectCenter;
        }

        private string GetPlacementData()
        {
            // If adBase is null, only the header line is returned.
            AdBase adBase = _evmevoAd.AdBase;
            string name = gameObject.name;

            string text = StyleHeaderText("Placement: " + name);

            if (adBase != null)
            {
                // The state is computed once, and its color is reused for every placement value
                // below.
                GetPlacementState(out string placementText, out Color textColor);

                if (ShowType)
                {
                    string type = adBase.EvmevoChannel.StaticContent ? "Static" : "Dynamic";
                    text += StyleStatText("Type", type, textColor);
                }

                if (ShowState)
                {
                    text += StyleStatText("State", placementText, textColor);
                }

                if (ShowAngle)
                {
                    string angleText = adBase.Angle.ToString("0.0");
                    text += StyleStatText("Angle", angleText, textColor);
                }

                if (ShowVisibility)
                {
                    // Visibility and viewability are fractions, so 0.456 displays as "45.6%".
                    string visibilityText = (adBase.Visibility * 100).ToString("0.0");
                    string visibilityLiteral = visibilityText + "%";
                    text += StyleStatText("Visiblity", visibilityLiteral, textColor);
                }

                if (ShowViewability)
                {
                    string viewabilityText = (adBase.Viewability * 100).ToString("0.0");
                    string viewabilityLiteral = viewabilityText + "%";
                    text += StyleStatText("Viewability", viewabilityLiteral, textColor);
                }

                if (ShowImpressions)
                {
                    string impressionsText = adBase.Impressions.ToString();
                    text += StyleStatText("Impressions", impressionsText, textColor);
                }

                if (ShowEmpties)
                {
                    string emptiesText = adBase.Empties.ToString();
                    text += StyleStatText("Empties", emptiesText, textColor);
                }
            }

            // Only the final newline is stripped, so the divider can be joined without leaving a
            // blank line.
            return RemoveEmptyLines(text);
        }

        private string GetChannelData()
        {
            ///<note> Channel Data </note>
            string channelName = _evmevoAd.AdBase.EvmevoChannel.ChannelName;
            string text = StyleHeaderText("Channel: " + channelName);

            EvmevoChannelInfo channelInfo = _evmevoAd.AdBase.channelInfo;
            if (channelInfo != null)
            {
                if (ShowTotalImpressions)
                {
                    string totalImps = (channelInfo.TotalImpressions).ToString();
                    text += StyleStatText("Total Impressions", totalImps);
                }

                if (ShowTotalEmpties)
                {
                    string totalEmpties = (channelInfo.TotalEmpties).ToString();
                    text += StyleStatText("Total Empties", totalEmpties);
                }

                if (ShowImpressionProgress)
                {
                    ///<note> This is a placeholder for alignment purposes</note>
                    text += StyleStatText("", "");
                }

                if (ShowPlaybackTime)
                {
                    ///<note> This is a placeholder for alignment purposes</note>
                    text += StyleStatText("", "");
                }
            }

            return RemoveEmptyLines(text);
        }

        private string GetInterferenceData()
        {
            string interference = "";

            // Each collider object's name becomes one line of the returned text.
            var interferenceData = _evmevoAd.AdBase.GetInterferingColliders();

            if (interferenceData.Count > 0)
            {
                foreach (var property in interferenceData)
                {
                    interference += property.name;
                    interference += "\n";
                }

                // Drops the trailing newline added by the loop, so the line count used for the box
                // height matches the names.
                interference = interference.Substring(0, interference.Length - 1);
                interference = TextUtils.SetColor(interference, Color.red);
            }

            return interference;
        }

        private string StyleHeaderText(string input)
        {
            return TextUtils.MakeBold(TextUtils.SetColor(input, Color.cyan)) + "\n";
        }

        /// <summary>
        /// Values without an explicit color are green. The channel section relies on this default,
        /// while placement values pass the state color.
        /// </summary>
        private string StyleStatText(string title, string content, Color? color = null)
        {
            Color textColor = color.HasValue ? color.Value : Color.green;
            return TextUtils.SetColor(title + ": ", Color.white) +
                   TextUtils.SetColor(content, textColor) + "\n";
        }

        /// <summary>
        /// The leading newline ends the placement section's last line, because its own newline has
        /// been removed.
        /// </summary>
        private string GetContentDivider()
        {
            string text = "";

            text += TextUtils.SetColor("\n---------------------------" + "\n", Color.white);

            return text;
        }

        private string RemoveEmptyLines(string text)
        {
            if (text.EndsWith("\n"))
            {
                text = text.Substring(0, text.Length - 1);
            }

            return text;
        }

        /// <summary>
        /// Width depends only on FontSize. Height comes from lineCount. The vertical center comes
        /// from objectCenter and totalHeight.
        /// </summary>
        private Rect CalculateGUIRect(int lineCount, Vector2 objectCenter, float totalHeight)
        {
            float width = _baseWidth * FontSize;
            float height = lineCount * _baseHeight * FontSize;

            // Screen y grows upward but GUI y grows downward, hence the subtraction from
            // Screen.height. Subtracting half of totalHeight centers the box. For example, on a
            // 1080 px screen with objectCenter.y 540 and totalHeight 144, the box top lands at
            // 468.
            float positionY = Screen.height - objectCenter.y - totalHeight / 2;
            Rect rect = new Rect(objectCenter.x - width / 2, positionY,
                width, height);

            return rect;
        }

        /// <summary>
        /// Checks run in order and the first failing one wins. For example, an ad that is both
        /// under minimum viewability and at a bad angle reports HIDDEN. A paused SDK overrides
        /// every other state.
        /// </summary>
        private void GetPlacementState(out string returnText, out Color returnColor)
        {
            float maxAngle = LimitsUtility.GetMaxAngle();
            float minVisibility = LimitsUtility.GetMinVisibility();
            float minViewability = LimitsUtility.GetMinViewability();

            double angle = _evmevoAd.AdBase.Angle;
            double visibility = _evmevoAd.AdBase.Visibility;
            double viewability = _evmevoAd.AdBase.Viewability;
            bool isFallback = !_evmevoAd.AdBase.channelInfo.isFromLogic;

            if (EvmevoCore.State == SDKState.PAUSED)
            {
                returnColor = Color.red;
                returnText = TextUtils.SetColor("PAUSED", returnColor);
            }
            else if (isFallback)
            {
                returnColor = Color.yellow;
                returnText = TextUtils.SetColor("FALLBACK", returnColor);
            }
            else if (viewability < minViewability)
            {
                returnColor = Color.red;
                returnText = TextUtils.SetColor("HIDDEN", returnColor);
            }
            else if (visibility < minVisibility)
            {
                returnColor = Color.red;
                returnText = TextUtils.SetColor("TOO SMALL", returnColor);
            }
            else if (angle > maxAngle)
            {
                returnColor = Color.red;
                returnText = TextUtils.SetColor("BAD ANGLE", returnColor);
            }
            else
            {
                returnColor = Color.green;
                returnText = TextUtils.SetColor("OK", returnColor);
            }
        }

        private GUIStyle GetGUIStyle()
        {
            Color backgroundColor = new Color(0f, 0f, 0f, BackgroundAlpha);
            // Apply uploads the changed pixel. Without it, the new alpha would not appear on
            // screen.
            _guiTexture.SetPixel(0, 0, backgroundColor);
            _guiTexture.Apply();

            // A new style is built on each draw so that FontSize and alignment follow the current
            // field values.
            return new GUIStyle
            {
                normal = { background = _guiTexture },
                alignment = TextAnchor.MiddleCenter,
                fontSize = FontSize,
            };
        }

        private Texture2D GenerateSimpleTexture()
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            return texture;
        }

        /// <summary>
        /// A black full-width rectangle is drawn first, then the fill on top. For example, a
        /// progress of 0.5 in a 180 px bar fills 90 px.
        /// </summary>
        private void DrawProgressBar(Rect rect, float progress,
            Color progressBarColor)
        {
            GUI.color = Color.black;
            GUI.DrawTexture(rect, _progressBarTexture);
            GUI.color = progressBarColor;
            GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width * progress, rect.height),
                _progressBarTexture);
            // GUI.color is reset so that later GUI calls in this pass are not tinted.
            GUI.color = Color.white;
        }

        private bool CanRenderStats()
        {
            bool willRender = false;

            // Initialized is false whenever AdBase is null, so the AdBase access only runs when
            // one exists.
            if (_evmevoAd != null &&
                _evmevoAd.Initialized)
            {
                willRender = _evmevoAd.AdBase.GetVisibilityState();
            }

            return willRender;
        }

        private Canvas FindRectCanvas()
        {
            Canvas canvas = null;

            // The search starts at the parent, so a Canvas on this object itself is not found. The
            // nearest ancestor with a Canvas is returned, or null if none has one.
            Transform parent = transform.parent;
            while (parent != null)
            {
                canvas = parent.GetComponent<Canvas>();
                if (canvas != null)
                {
                    break;
                }

                parent = parent.parent;
            }

            return canvas;
        }
    }
}
