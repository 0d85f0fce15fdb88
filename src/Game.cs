/*
 * Hosts the running game as a single scene object. Once the bootstrap step calls back, it
 * instantiates one prefab "context" from a configured list as its child, destroys the previous one
 * and notifies listeners on each swap. It also runs deferred work for other code: actions queued
 * for the next frame, timed callbacks, image downloads and form posts, all through its own Update
 * loop and coroutines. The static Singleton and Context members can only be used after Start has
 * run. Small extension helpers for layers and sprite sorting sit alongside.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Ralnorex.Common;
using Ralnorex.Paradigm;
using UnityEngine.Purchasing;


public class Game : MonoBehaviour
{
    public static Game Singleton;

    /// <summary>
    /// Filled by WaitOneFrame and drained in Update; 10 is only the initial capacity.
    /// </summary>
    private Queue<Action> _NextFrameActions = new Queue<Action>(10);

    private GameObject _context;

    [SerializeField]
    private List<GameObject> _contexts;
    [SerializeField]
    private int _initialContext;

    public static User Me = null;

    /// <summary>
    /// Receives the old and the new context. The old one has already been passed to Destroy, which
    /// Unity carries out at the end of the frame, so it can still be read inside the handler.
    /// </summary>
    public event Action<GameObject, GameObject> onContextChange;


	void Start ()
    {
        Singleton = this;

        // BootStrap gets ready as its completion callback; no context is created until it calls
        // back.
        new BootStrap(ready);
	}

    private void ready()
    {
        if (this._contexts.Count == 0)
        {
            Debug.LogError("NO CONTEXTS HAVE BEEN CONFIGURED!");
        }

        else
        {
            this.toContext(this._initialContext);
        }
    }

    /// <summary>
    /// Destroys the current context first. A negative index therefore leaves no context and returns
    /// null without raising onContextChange, and an index at or past the list count throws from the
    /// list indexer after the old context is already gone.
    /// </summary>
    public GameObject toContext(int contextIndex)
    {
        GameObject oldContext = _context;

        if (_context != null)
        {
            GameObject.Destroy(_context);
            this._context = null;
        }

        if (contextIndex < 0)
            return null;

        this._context = GameObject.Instantiate(_contexts[contextIndex]);
        // Copies the prefab name so the instance has no "(Clone)" suffix and matches the lookup in
        // toContext(string).
        this._context.name = this._contexts[contextIndex].name;

        // With worldPositionStays false, the prefab's local transform is kept relative to this
        // object.
        this._context.transform.SetParent(this.gameObject.transform, false);

        if (this.onContextChange != null)
            this.onContextChange(oldContext, this._context);

        return this._context;
    }

    /// <summary>
    /// Back to the context the game starts in.
    /// </summary>
    public GameObject toContext()
    {
        return toContext(_initialContext);
    }

    /// <summary>
    /// Same swap, but by prefab name, and the first match wins. When no name matches, the old
    /// context is still destroyed, null is returned and no event is raised.
    /// </summary>
    public GameObject toContext(string contextName)
    {
        GameObject oldContext = _context;

        if (_context != null)
        {
            GameObject.Destroy(_context);
            this._context = null;
        }

        foreach (GameObject context in this._contexts)
        {
            if (context.name == contextName)
            {
                this._context = GameObject.Instantiate(context);
                this._context.name = contextName;
                this._context.transform.SetParent(this.gameObject.transform, false);
                
                if (this.onContextChange != null)
                    this.onContextChange(oldContext, this._context);

                return this._context;
            }
        }

        return null;
    }
    /// <summary>
    /// Unlike toContext, this raises no onContextChange.
    /// </summary>
    public void clearContext()
    {
        if (this._context != null)
        {
            GameObject.Destroy(this._context);
            this._context = null;
        }
    }

    public static GameObject Context
    {
        get
        {
            // Throws a NullReferenceException if read before Start has set Singleton.
            return Singleton._context;
        }
    }

    
    #region MonoBehaviour

    private void OnApplicationQuit()
    {
        Paradigm.OnApplicationQuit();
    }

    private void OnApplicationPause()
    {
        Paradigm.OnApplicationPause();
    }

    private void Update()
    {
        // Count is read once before the loop, so actions queued by these callbacks wait for the
        // next Update. For example, with 2 queued, a callback that enqueues a third leaves it for
        // the following frame.
        for (int i = 0, n = _NextFrameActions.Count; i < n; i++)
        {
            _NextFrameActions.Dequeue()();
        }
    }

    #endregion

    #region Utils

    public void WaitOneFrame(Action callback)
    {
        _NextFrameActions.Enqueue(callback);
    }

    /// <summary>
    /// delay is in scaled game seconds, since WaitForSeconds follows Time.timeScale.
    /// </summary>
    public void DelayedCallback(Action callback, float delay)
    {
        StartCoroutine(Delay(callback, delay));
    }

    #region Coroutines

    private IEnumerator Delay(Action callback, float delay)
    {
        yield return new WaitForSeconds(delay);

        callback();
    }
    #endregion

    #endregion

    #region Requests
    public void LoadImage(string url, Action<Material> callback)
    {
        StartCoroutine(LoadImageR(url, callback));
    }
    /// <summary>
    /// The callback is only called when the shader is found; otherwise the caller never hears back.
    /// A failed download gives it null.
    /// </summary>
    private IEnumerator LoadImageR(string url, Action<Material> callback)
    {
        WWW loader = new WWW(url);
        
        yield return loader;

        // On an error the material is still built, but with no texture, and the callback receives
        // null.
        Texture2D texture = loader.error == null ? loader.texture : null;
        loader.Dispose();

        Shader shader = Shader.Find("Unlit/Transparent Colored");
        
        if (shader != null)
        {
            Material material = new Material(shader);
            material.mainTexture = texture;
            callback(texture == null ? null : material);
        }
    }
    /// <summary>
    /// The timeout action runs on any request error, not only on a timeout.
    /// </summary>
    public void Request(string url, WWWForm form, Action<WWW> callback, System.Action timeout = null)
    {
        StartCoroutine(RunReq(url, form, callback, timeout));

    }
    private IEnumerator RunReq(string url, WWWForm form, Action<WWW> callback, System.Action socketError)
    {
        WWW www = new WWW(url, form);
        // Sums scaled frame deltas, so the 15-second limit is game time; at 30 fps that is about
        // 450 frames.
        float timer = 0;
        bool failed = false;
        while (!www.isDone)
        {
            if (timer > 15)
            {
                failed = true;
                break;
            }

            timer += Time.deltaTime;
            yield return null;
        }

        if (failed || www.error != null)
        {
            // Only the failure path disposes the request; on success the caller receives the WWW
            // undisposed and owns it.
            www.Dispose();

            if (socketError != null)
                socketError();
        }
        else
        {
            callback(www);
        }
    }
    #endregion
}

public static class TransformExtensions
{
    /// <summary>
    /// Recurses depth-first, so every descendant gets the layer, not just the direct children.
    /// </summary>
    public static void SetLayer(this Transform trans, int layer)
    {
        trans.gameObject.layer = layer;
        foreach (Transform child in trans) {
            child.SetLayer(layer);
        }
    }

    public static void SetCanvasLayer(this Transform t, CanvasManager.Layer layer, bool worldPositionStays = false)
    {
        // Reparents under the transform CanvasManager returns for that layer; with
        // worldPositionStays false the local position, rotation and scale are kept.
        t.SetParent(CanvasManager.GetLayer(layer), worldPositionStays);
    }
}

public static class SpriteRendererExtensions
{
    public static void SetSortingRecursive(this SpriteRenderer s, string sortingLayer, int sortingOrder)
    {
        // Includes s's own renderer, and with this overload only active children, so inactive ones
        // keep their sorting.
        SpriteRenderer[] sRenderers = s.gameObject.GetComponentsInChildren<SpriteRenderer>();

        foreach (SpriteRenderer sRenderer in sRenderers)
        {
            sRenderer.sortingLayerName = sortingLayer;
            sRenderer.sortingOrder = sortingOrder;
        }
    }
}
