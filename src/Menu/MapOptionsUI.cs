/*
 * Builds and drives the map-side filter panel. Build makes two screen-space overlay canvases: a
 * loading label, and a column with one row per filter holding its icon, a "cleared / total" text
 * and a FilterToggleButton. Update runs every frame and shows either nothing, the loading label or
 * the column, depending on whether the map is open and ModMapData is ready. It recounts icons only
 * when the scanner's Version changes. A single hover tooltip is shared by all rows: the last row
 * to call RequestDisplay owns it, and ClearRequest hides it only for that owner.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx.Configuration;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Meltavio.CompletionistMap.MapIcon;

namespace Meltavio.CompletionistMap.Menu
{
    // ReSharper disable once UnusedType.Global
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
    [SuppressMessage("ReSharper", "UnusedType.Global")]
    [SuppressMessage("ReSharper", "RedundantDelegateCreation")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public class MapOptionsUI : MonoBehaviour
    {
        /// <summary>
        /// Ties a built row to its filter and count text so Update can refresh or hide it.
        /// </summary>
        private class FilterDisplay
        {
            public GameObject Row;
            public IMapFilter Filter;
            public Text Text;
        }

        public MapScanner Scanner;
        private GameObject _ui;
        private GameObject _loadingUI;
        private ColorCarrier _carrier = new ColorCarrier();
        private List<FilterDisplay> _filters = new List<FilterDisplay>();
        private RectTransform _mouseHoverText;
        private Text _mouseText;

        /// <summary>
        /// Per-filter cleared and total counts, rebuilt from scratch on each recount.
        /// </summary>
        private Dictionary<IMapFilter, (int cleared, int total)> _counts = new Dictionary<IMapFilter, (int, int)>();
        /// <summary>
        /// CountKeys already counted per filter, so icons that share a key add only one to the
        /// total.
        /// </summary>
        private Dictionary<IMapFilter, HashSet<string>> _countKeys = new Dictionary<IMapFilter, HashSet<string>>();

        /// <summary>
        /// Last Scanner.Version counted; Update recounts when the two differ.
        /// </summary>
        private int _version;
        /// <summary>
        /// Current owner of the hover tooltip.
        /// </summary>
        private Object _requestMaker;

        private void Start()
        {
            Rebuild();
        }

        /// <summary>
        /// Old canvases are destroyed and _filters cleared first, so rows and canvases are not
        /// duplicated.
        /// </summary>
        private void Rebuild()
        {
            Destroy(_ui);
            Destroy(_loadingUI);
            _filters.Clear();
            Build();
        }

        private void OnDestroy()
        {
            Destroy(_ui);
            Destroy(_loadingUI);
        }

        /// <summary>
        /// When the font is not found, nothing is created and _ui stays unset, so Update calls
        /// Rebuild again on later frames until the font is loaded.
        /// </summary>
        private void Build()
        {
            Font desiredFont = Resources
                .FindObjectsOfTypeAll<Font>()
                .FirstOrDefault(x => x.name == "TrajanPro-Regular");

            if (desiredFont == null) return;

            var loadingCanvas = CreateTheCanvas();
            _loadingUI = loadingCanvas.gameObject;
            {
                RectTransform line = CreatePanel(loadingCanvas.transform);
                // Anchors are fractions of the screen: the label spans 6% to 26% of the width
                // along the top tenth.
                line.anchorMin = new Vector2(0.06f, 0.9f);
                line.anchorMax = new Vector2(0.26f, 1f);
                CreateTextPanel(line, desiredFont).text = "Loading Completionist Map...";
            }


            var canvas = CreateTheCanvas();
            _ui = canvas.gameObject;

            RectTransform root = CreatePanel(canvas.transform);
            // The column takes the left 6% of the screen, from 10% to 90% of its height.
            root.anchorMin = new Vector2(0.0f, 0.1f);
            root.anchorMax = new Vector2(0.06f, 0.9f);
            root.gameObject.AddComponent<RawImage>().color = Color.black * 1f;

            VerticalLayoutGroup layout = root.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = true;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childScaleHeight = true;
            layout.spacing = 5;

            // Created after the column root, so the tooltip is a later sibling and draws above the
            // rows.
            CreateHoverText(canvas, desiredFont);

            // Rows appear in MapFilters.All order.
            foreach (var filter in MapFilters.All)
            {
                RectTransform line = CreatePanel(root.transform);
                LayoutElement element = line.gameObject.AddComponent<LayoutElement>();
                element.flexibleHeight = 0;
                // With flexibleHeight 0, rows keep their preferred 40-unit height and stack from
                // the top instead of stretching to fill the column.
                element.preferredHeight = 40;
                element.minHeight = 0;
                element.flexibleWidth = 1;
                // The fully transparent image still receives raycasts, which makes the whole row
                // clickable for the button added below.
                line.gameObject.AddComponent<RawImage>().color = Color.white * 0f;

                HorizontalLayoutGroup horLayout = line.gameObject.AddComponent<HorizontalLayoutGroup>();
                horLayout.childForceExpandHeight = true;
                horLayout.childControlWidth = true;
                horLayout.childControlHeight = true;
                horLayout.spacing = 0;

                var holderElement = CreatePanel(line.transform);
                var holderLayout = holderElement.gameObject.AddComponent<LayoutElement>();
                holderLayout.preferredWidth = 40;

                var image = CreatePanel(holderElement.transform);
                image.pivot = new Vector2(0.5f, 0.5f);
                var fitter = image.gameObject.AddComponent<AspectRatioFitter>();
                // The icon's width follows the row height, so it stays square to the height.
                fitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
                Image img = image.gameObject.AddComponent<Image>();
                _carrier.Clear();
                filter.Style(img.gameObject, _carrier);
                img.color = _carrier.color;
                if (_carrier.sprite)
                {
                    img.sprite = _carrier.sprite;
                    img.preserveAspect = true;
                }
                else
                {
                    // With no sprite, the filter's colour fills a plain square, shrunk to half
                    // size.
                    img.transform.localScale *= 0.5f;
                }

                // The icon ignores raycasts so clicks reach the row.
                img.raycastTarget = false;

                Text text = CreateTextPanel(line, desiredFont);
                _filters.Add(new FilterDisplay() { Row = line.gameObject, Filter = filter, Text = text });

                FilterToggleButton button = line.gameObject.AddComponent<FilterToggleButton>();
                button.MapFilter = filter;
                button.HoverUI = this;
            }
        }

        /// <summary>
        /// Adds a 100-unit-wide text cell to a row; best fit lets the text shrink to any size and
        /// grow up to 36.
        /// </summary>
        private Text CreateTextPanel(RectTransform line, Font desiredFont)
        {
            Component textPanel = CreatePanel(line.transform);
            LayoutElement layout = textPanel.gameObject.AddComponent<LayoutElement>();
            layout.preferredWidth = 100;
            Text text = textPanel.gameObject.AddComponent<Text>();
            text.font = desiredFont;
            text.fontSize = 20;
            text.alignment = TextAnchor.MiddleLeft;
            text.raycastTarget = false;
            text.resizeTextForBestFit = true;
            text.resizeTextMaxSize = 36;
            text.resizeTextMinSize = 0;
            return text;
        }

        private void Update()
        {
            // While the map is closed, every canvas and the tooltip are hidden.
            if (!Utils.IsMapOpen())
            {
                if (_ui) _ui.SetActive(false);
                if (_loadingUI) _loadingUI.SetActive(false);
                if (_mouseHoverText) _mouseHoverText.gameObject.SetActive(false);
                return;
            }

            // Until the map data is ready, only the loading label shows.
            if (!ModMapData.Ready)
            {
                if (_loadingUI) _loadingUI.SetActive(true);
                if (_ui) _ui.SetActive(false);
                if (_mouseHoverText) _mouseHoverText.gameObject.SetActive(false);
                return;
            }

            // Build waits for the game's font; until it is loaded the panel stays hidden.
            if (!_ui) Rebuild();
            if (!_ui) return;
            // Build creates the loading canvas before _ui, so it exists whenever _ui does.
            _loadingUI.SetActive(false);
            _ui.SetActive(true);
            UpdateTextPosition();

            // Set each frame the panel is shown, so the game's input module passes mouse input
            // through to the row buttons.
            UIManager.instance.inputModule.allowMouseInput = true;


            bool recount = false;

            if (_version != Scanner.Version)
            {
                _version = Scanner.Version;
                recount = true;
            }

            // Counts, row visibility and text colours, including the toggle dimming, change only
            // on a recount.
            if (!recount) return;

            _counts.Clear();
            _countKeys.Clear();

            foreach (var icon in ModMapData.Icons)
            {
                if (icon.Filter == null) continue;
                if (icon.HiddenFromCount) continue;
                if (icon.HidesSelf) continue;

                // Icons with a null CountKey are always counted; a repeated key under the same
                // filter is skipped, so two icons keyed "A" count once.
                if (icon.CountKey != null)
                {
                    if (!_countKeys.TryGetValue(icon.Filter, out var set))
                    {
                        _countKeys[icon.Filter] = set = new HashSet<string>();
                    }

                    if (!set.Add(icon.CountKey)) continue;
                }

                // The tuple is a value type, so the changed copy must be written back at the end
                // of the loop.
                if (!_counts.TryGetValue(icon.Filter, out var counts))
                {
                    counts = (0, 0);
                }

                counts.total += 1;

                if (icon.CoordinateIsCleared())
                {
                    counts.cleared += 1;
                }

                _counts[icon.Filter] = counts;
            }

            foreach (FilterDisplay display in _filters)
            {
                int cleared;
                int total;
                // A filter's CustomCounting takes precedence over the icon tally. A filter with
                // neither is hidden.
                if (display.Filter.CustomCounting != null)
                {
                    (cleared, total) = display.Filter.CustomCounting();
                }
                else if (_counts.TryGetValue(display.Filter, out var counts))
                {
                    (cleared, total) = counts;
                }
                else
                {
                    display.Row.SetActive(false);
                    continue;
                }

                display.Row.SetActive(true);

                display.Text.text = $"{cleared} / {total}";
                if (ModOptions.Toggles.TryGetValue(display.Filter.NameKey, out var setting))
                {
                    // Enabled filters show white and disabled ones show 70% white.
                    display.Text.color = setting.Value ? Color.white : Color.white * 0.7f;
                }

                // A finished filter shows green whatever its toggle state; 0 / 0 also counts as
                // finished.
                if (cleared == total)
                {
                    display.Text.color = Color.green * 0.7f;
                }
            }
        }


        /// <summary>
        /// Canvases survive scene loads because of DontDestroyOnLoad, so Rebuild and OnDestroy
        /// remove them explicitly. Scaling expands from a 1920x1080 reference.
        /// </summary>
        private Canvas CreateTheCanvas()
        {
            var canvasRoot = new GameObject("ModMapOptionsUI");
            DontDestroyOnLoad(canvasRoot);
            var canvas = canvasRoot.AddComponent<Canvas>();
            canvasRoot.layer = LayerMask.NameToLayer("UI");

            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvasRoot.AddComponent<GraphicRaycaster>();
            canvas.additionalShaderChannels =
                AdditionalCanvasShaderChannels.Normal |
                AdditionalCanvasShaderChannels.TexCoord1 |
                AdditionalCanvasShaderChannels.Tangent;
            canvas.sortingLayerName = "HUD";

            CanvasScaler canvasScaler = canvasRoot.AddComponent<CanvasScaler>();
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            canvasScaler.referenceResolution = new Vector2(1920, 1080);

            return canvas;
        }

        /// <summary>
        /// The panel stretches over its whole parent with zero offsets and a bottom-left pivot;
        /// callers adjust anchors afterwards.
        /// </summary>
        private RectTransform CreatePanel(Transform parent)
        {
            GameObject rootObject = new GameObject("Panel", new[] { typeof(RectTransform) });
            rootObject.transform.SetParent(parent);
            RectTransform panelRoot = rootObject.GetComponent<RectTransform>();
            panelRoot.localPosition = Vector3.zero;
            panelRoot.sizeDelta = new Vector2(0, 0);
            panelRoot.anchorMin = new Vector2(0, 0);
            panelRoot.anchorMax = new Vector2(1, 1);
            panelRoot.pivot = new Vector2(0, 0);
            panelRoot.anchoredPosition = new Vector2(0, 0);
            return panelRoot;
        }

        private void CreateHoverText(Canvas canvas, Font desiredFont)
        {
            RectTransform root = CreatePanel(canvas.transform);
            // A top-left pivot makes the tooltip hang down and to the right of the position it is
            // given.
            root.pivot = new Vector2(0, 1);
            root.anchorMax = new Vector2(0, 0);
            root.anchoredPosition = new Vector2(0, 1);
            root.offsetMax = root.offsetMin = new Vector2(0, 0);
            root.sizeDelta = new Vector2(200, 60);
            RectTransform holder = CreatePanel(root);
            var background = holder.gameObject.AddComponent<RawImage>();
            background.color = Color.black * 0.95f;
            background.raycastTarget = false;
            var text = CreatePanel(holder).gameObject.AddComponent<Text>();
            text.font = desiredFont;
            text.fontSize = 20;
            // The tooltip starts hidden until a row requests it.
            root.gameObject.SetActive(false);
            text.raycastTarget = false;
            var sizeFitter = root.gameObject.AddComponent<ContentSizeFitter>();
            sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            sizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var layout = root.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(0, 0, 0, 0);
            layout.childAlignment = TextAnchor.MiddleCenter;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = false;

            var holderLayout = holder.gameObject.AddComponent<VerticalLayoutGroup>();
            var margin = 10;
            // Padding works out to 15 units left and right and 10 top and bottom; the two size
            // fitters grow the box to the text.
            holderLayout.padding = new RectOffset(margin + margin / 2, margin + margin / 2, margin, margin);
            holderLayout.childAlignment = TextAnchor.MiddleCenter;
            holderLayout.childControlWidth = true;
            holderLayout.childControlHeight = true;
            holderLayout.childForceExpandWidth = false;
            holderLayout.childForceExpandHeight = false;
            ContentSizeFitter holderFitter = holder.gameObject.AddComponent<ContentSizeFitter>();
            holderFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            holderFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            _mouseHoverText = root;
            _mouseText = text;
        }

        public void RequestDisplay(Object requestMaker, string text)
        {
            // Any previous owner's tooltip is cleared before the new owner takes over.
            ClearRequest(_requestMaker);
            _requestMaker = requestMaker;
            _mouseText.text = text;
            _mouseHoverText.gameObject.SetActive(true);
        }

        public void UpdateTextPosition()
        {
            // Falls back to the screen origin when there is no mouse provider. The null camera
            // suits a screen-space overlay canvas.
            Vector2 mousePos = InputManager.MouseProvider?.GetPosition() ?? Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_ui.GetComponent<RectTransform>(), mousePos, null, out Vector2 localMousePos);
            // Offset by (20, -20) so the tooltip sits right of and below the pointer.
            _mouseHoverText.localPosition = localMousePos + new Vector2(20, -20);
        }

        public void ClearRequest(Object requestMaker)
        {
            // A row that has lost ownership cannot hide the newer row's tooltip.
            if (_requestMaker != requestMaker) return;
            _mouseHoverText.gameObject.SetActive(false);
        }
    }
}
