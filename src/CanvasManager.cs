/*
 * Builds one screen-space overlay canvas per Layer value in Awake and exposes static lookup and
 * toggling through the SINGLETON instance. Each layer copies its scaling settings from the scene
 * object named Canvas and starts hidden. It is switched on the first time its container is fetched
 * through GetLayer. LayerOn and LayerOff keep a per-layer count, so nested hides need as many
 * shows before the layer reappears. WorldSpaceOn and WorldSpaceOff keep a similar count for
 * rendering layers through the main camera.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The <c>CanvasManager</c> sets up all the layers at the start of play, and then helps
/// utility functions look up the exact layer needed.
/// </summary>
public class CanvasManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, and every static member reads layers through it, so none of them can be called
    /// before this component has woken.
    /// </summary>
    public static CanvasManager SINGLETON;

    /// <summary>
    /// Only its CanvasScaler is read, to copy the reference resolution and match setting into each
    /// layer.
    /// </summary>
    private Transform _canvas;
    /// <summary>
    /// Above zero, each layer gets a three-column layout and its container becomes the middle
    /// column; at zero the layer object itself is the container.
    /// </summary>
    [SerializeField]
    private float maxWidth;

    /// <summary>
    /// Declaration order is the sorting order: Awake gives ContextOverlay 0 and TopMost 4, so later
    /// values draw on top. WorldSpaceOn and WorldSpaceOff also walk the layers in this order.
    /// </summary>
    public enum Layer
    {
        ContextOverlay,
        BottomMost,
        UI,
        Modal,
        TopMost
    }

    private Dictionary<Layer, Transform> _layers = new Dictionary<Layer, Transform>();

    private void Awake()
    {
        SINGLETON = this;
        _canvas = GameObject.Find("Canvas").transform;
        System.Array sortedLayers = System.Enum.GetValues(typeof(Layer));
        
        int i = 0;
        foreach (object o in sortedLayers)
        {
            Layer t = (Layer)o;
            _layers[t] = MakeLayer().transform;
            _layers[t].gameObject.AddComponent<CanvasLayer>().setup(t, i++, maxWidth);
        }
    }

    public static Transform GetLayer(Layer layer)
    {
        // Going through isNotEmpty means the first fetch activates the hidden layer; later fetches
        // leave its count alone.
        return SINGLETON._layers[layer].GetComponent<CanvasLayer>().isNotEmpty().container;
    }

    private static Transform GetLayerQuiet(Layer layer)
    {
        // Returns the same container as GetLayer without activating a still-hidden layer.
        return SINGLETON._layers[layer].GetComponent<CanvasLayer>().container;
    }

    public static void LayerOn(Layer layer)
    {
        SINGLETON._layers[layer].GetComponent<CanvasLayer>().turnOn();
    }

    public static void LayerOff(Layer layer)
    {
        SINGLETON._layers[layer].GetComponent<CanvasLayer>().turnOff();
    }

    /// <summary>
    /// Walks from ContextOverlay up to and including untilLayer; for example, UI touches
    /// ContextOverlay, BottomMost and UI.
    /// </summary>
    public static void WorldSpaceOn(Layer untilLayer)
    {
        System.Array sortedLayers = System.Enum.GetValues(typeof(Layer));
        foreach (object o in sortedLayers)
        {
            Layer lay = (Layer)o;
            SINGLETON._layers[lay].GetComponent<CanvasLayer>().worldSpaceOn();

            if (lay == untilLayer) break;
        }
    }

    /// <summary>
    /// Needs the same untilLayer as the matching WorldSpaceOn, so each layer's count returns to
    /// where it was.
    /// </summary>
    public static void WorldSpaceOff(Layer untilLayer)
    {
        System.Array sortedLayers = System.Enum.GetValues(typeof(Layer));
        foreach (object o in sortedLayers)
        {
            Layer lay = (Layer)o;
            SINGLETON._layers[lay].GetComponent<CanvasLayer>().worldSpaceOff();

            if (lay == untilLayer) break;
        }
    }

    public static float LayerScale(Layer layer)
    {
        // Inverse of the layer's x scale; a layer scaled by 0.5 gives 2. Read from the layer
        // itself, not its container, and without switching it on.
        return 1.0f / SINGLETON._layers[layer].localScale.x;
    }

    public static Transform GetLayerOf(GameObject g)
    {
        CanvasLayer c = g.GetComponentInParent<CanvasLayer>();
        // The fallback returns ContextOverlay's container and activates that layer, while the
        // found path returns the layer's own transform.
        if (c == null)
        {
            // assume context overlay;
            return GetLayer(Layer.ContextOverlay).transform;
        }
        return c.transform;
    }

    // Has to be a layer
    class CanvasLayer : MonoBehaviour
    {
        /// <summary>
        /// The layer is active only while this is zero.
        /// </summary>
        private int _offCount;
        /// <summary>
        /// Counts outstanding worldSpaceOn calls; only the changes from 0 to 1 and from 1 to 0
        /// alter the canvas.
        /// </summary>
        private int _worldSpace;
        private bool _empty;
        private float _maxWidth;
        private GameObject _middle;

        internal void setup(Layer layer, int sortOrder, float maxWidth)
        {
            _maxWidth = maxWidth;
            name = layer.ToString();
            Canvas canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.pixelPerfect = false;
            canvas.targetDisplay = 0;
            canvas.sortingOrder = sortOrder;

            CanvasScaler cs = gameObject.AddComponent<CanvasScaler>();
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Requires the Canvas object to carry a CanvasScaler.
            cs.referenceResolution = SINGLETON._canvas.GetComponent<CanvasScaler>().referenceResolution;
            cs.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            cs.matchWidthOrHeight = SINGLETON._canvas.GetComponent<CanvasScaler>().matchWidthOrHeight;
            cs.referencePixelsPerUnit = 100f;

            GraphicRaycaster gr = gameObject.AddComponent<GraphicRaycaster>();
            gr.ignoreReversedGraphics = true;
            gr.blockingObjects = GraphicRaycaster.BlockingObjects.None;
            
            if (maxWidth > 0)
            {
                // The side blocks take flexible width 1 each and the middle prefers maxWidth, so
                // the sides split any width beyond it.
                HorizontalLayoutGroup layoutGroup = gameObject.AddComponent<HorizontalLayoutGroup>();
                GameObject c = new GameObject();
                c.name = "leftBlock";
                c.AddComponent<RectTransform>();
                c.transform.SetParent(gameObject.transform, false);
            
                LayoutElement e = c.AddComponent<LayoutElement>();
                e.flexibleWidth = 1f;

                c = new GameObject();
                c.name = "middle";
                c.AddComponent<RectTransform>();
                c.transform.SetParent(gameObject.transform, false);

                e = c.AddComponent<LayoutElement>();
                e.preferredWidth = _maxWidth;

                _middle = c;

                c = new GameObject();
                c.name = "rightBlock";
                c.AddComponent<RectTransform>();
                c.transform.SetParent(gameObject.transform, false);

                e = c.AddComponent<LayoutElement>();
                e.flexibleWidth = 1f;
            }

            // _empty is still false here, so this sets it and turnOff takes _offCount to 1, hiding
            // every new layer.
            isEmpty();
        }

        public Transform container
        {
            get
            {
                if (_maxWidth == 0)
                {
                    return gameObject.transform;
                }
                return _middle.transform;
            }
        }

        public CanvasLayer isEmpty()
        {
            if (!_empty)
            {
                _empty = true;
                turnOff();
            }
            return this;
        }

        public CanvasLayer isNotEmpty()
        {
            if (_empty)
            {
                _empty = false;
                turnOn();
            }
            return this;
        }

        public void turnOn()
        {
            _offCount--;
            if (_offCount == 0)
            {
                gameObject.SetActive(true);
            }
        }

        public void turnOff()
        {
            // Only the first of nested offs deactivates. From 0, two offs give 2; one turnOn
            // leaves 1 and the layer stays hidden, and the second returns it to 0 and shows it.
            _offCount++;
            if (_offCount == 1)
            {
                gameObject.SetActive(false);
            }
        }

        public void worldSpaceOn()
        {
            // Camera.main is read at this moment and layer 5 is added to its culling mask.
            _worldSpace++;
            if (_worldSpace == 1)
            {
                GetComponent<Canvas>().worldCamera = Camera.main;
                GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
                Camera.main.cullingMask = Camera.main.cullingMask | (1 << 5);
            }
        }

        public void worldSpaceOff()
        {
            _worldSpace--;
            if (_worldSpace == 0)
            {
                GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                // Clears layer 5 again once the bottom layer, which every WorldSpaceOn takes, is
                // back in overlay, so no layer still renders through the camera; the canvas keeps
                // its worldCamera, which overlay mode ignores.
                if (SINGLETON._layers[Layer.ContextOverlay].GetComponent<CanvasLayer>()._worldSpace == 0)
                {
                    Camera.main.cullingMask = Camera.main.cullingMask & ~(1 << 5);
                }
            }
        }
    }

    private static GameObject MakeLayer()
    {
        // Full-stretch anchors with zero size delta make the rect fill its parent.
        GameObject c = new GameObject();
        RectTransform r = c.AddComponent<RectTransform>();

        r.anchorMin = Vector2.zero;
        r.anchorMax = Vector2.one;
        r.sizeDelta = Vector2.zero;

        return c;
    }
}
