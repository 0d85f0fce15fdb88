/*
 * A scrolling list that keeps its item objects under the first LayoutGroup among its children.
 * Items are built by instantiating a prefab and dispatching a TieIn.DataSource to its
 * TieInDispatcher, or added and removed as ready objects; changes raise OnAdd, OnRemove and
 * OnChange and refresh the empty and loading messages. LazyFiller queues data sources and adds
 * them in blocks, keeping an empty holder after the last item that loads the next block once it is
 * on screen. ScrollToChicklet tweens the content so a chosen item comes into view, then removes
 * itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using Ralnorex.Paradigm;

[Serializable]
public class MonoTrayEvent:UnityEvent<GameObject>
{
}

public class MonoTray:MonoBehaviour
{
    /// <summary>
    /// Several methods re-find _grid when it is null, so they also work if called before Awake has
    /// run.
    /// </summary>
    private LayoutGroup _grid;
    private ScrollRect _scrollRect;
    public MonoTrayEvent OnAdd;
    public MonoTrayEvent OnRemove;
    public UnityEvent OnChange;
    public GameObject ChickletPrefabDefault;
    private bool _filling;
    [SerializeField]
    private GameObject _emptyMessage;
    [SerializeField]
    private GameObject _loadingMessage;

    private void Awake(){
        _grid=gameObject.GetComponentInChildren<LayoutGroup>();
        _scrollRect=GetComponentInParent<ScrollRect>();
        if(_scrollRect!=null){
            _scrollRect.scrollSensitivity=50;
        }
        updateMessages();
    }

    public Transform chicklets{
        get{return _grid.transform;}
    }

    /// <summary>
    /// Only this overload returns the created objects, in row order.
    /// </summary>
    public List<GameObject> fillWith(IEnumerable<TypeRow> typeRows){
        var result=new List<GameObject>();
        foreach(TypeRow row in typeRows){
            result.Add(addDefaultChicklet(new TieIn.DataSource(row)));
        }
        return result;
    }

    public void fillWith(IEnumerable<ParadigmRow> rowSet){
        foreach(ParadigmRow row in rowSet){
            addDefaultChicklet(new TieIn.DataSource(row));
        }
    }

    public void fillWith(List<object> list){
        for(int i=0;i<list.Count;i++){
            // Elements that are not Dictionary<string,object> are passed on as null by the as
            // cast.
            addDefaultChicklet(new TieIn.DataSource(list[i] as Dictionary<string,object>));
        }
    }

    public void fillWith(IEnumerable<TieIn.DataSource> dataSources){
        foreach(var dataSource in dataSources){
            addDefaultChicklet(dataSource);
        }
    }

    /// <summary>
    /// With no data source the prefab is placed without dispatching anything to it.
    /// </summary>
    public GameObject addDefaultChicklet(TieIn.DataSource datasource=null){
        if(_grid==null){
            _grid=gameObject.GetComponentInChildren<LayoutGroup>();
        }
        var chicklet=Instantiate(ChickletPrefabDefault);
        chicklet.transform.SetParent(_grid.transform,false);
        if(datasource!=null){
            chicklet.GetComponent<TieInDispatcher>().dispatch(datasource);
        }
        if(OnAdd!=null)OnAdd.Invoke(chicklet);
        if(OnChange!=null)OnChange.Invoke();
        updateMessages();
        return chicklet;
    }

    /// <summary>
    /// An index of -1 appends at the end; sendEvents false places the object silently, without
    /// events or message refresh.
    /// </summary>
    public void addChicklet(GameObject c,int index=-1,bool sendEvents=true){
        if(_grid==null){
            _grid=gameObject.GetComponentInChildren<LayoutGroup>();
        }
        c.transform.SetParent(_grid.transform,false);
        if(index!=-1){
            c.transform.SetSiblingIndex(index);
        }
        if(sendEvents){
            if(OnAdd!=null)OnAdd.Invoke(c);
            if(OnChange!=null)OnChange.Invoke();
            updateMessages();
        }
    }

    public void remove(GameObject c,bool sendEvents=true){
        // Moves the object to the bottom-most canvas layer, keeping its world position, rather
        // than destroying it; messages refresh a frame later.
        c.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.BottomMost),true);
        if(sendEvents){
            if(OnRemove!=null)OnRemove.Invoke(c);
            if(OnChange!=null)OnChange.Invoke();
            Game.Singleton.WaitOneFrame(updateMessages);
        }
    }

    public void clear(){
        if(_grid==null){
            _grid=gameObject.GetComponentInChildren<LayoutGroup>();
        }
        // Destroy only takes effect at the end of the frame, so DetachChildren empties the grid
        // now and childCount reads 0 at once.
        foreach(Transform t in _grid.transform){
            Destroy(t.gameObject);
        }
        _grid.transform.DetachChildren();
        if(OnChange!=null)OnChange.Invoke();
        Game.Singleton.WaitOneFrame(updateMessages);
    }

    private void updateMessages(){
        if(_grid==null){
            _grid=gameObject.GetComponentInChildren<LayoutGroup>();
        }
        if(_loadingMessage!=null){
            _loadingMessage.SetActive(_filling);
        }
        if(_emptyMessage!=null){
            // Loading shows while filling; the empty message shows only when not filling and the
            // grid has no children.
            _emptyMessage.SetActive(_filling==false && _grid.transform.childCount==0);
        }
    }

    public bool filling{
        set{_filling=value;updateMessages();}
    }

    /// <summary>
    /// The helper works in LateUpdate and forces a layout pass first, so an item added this frame
    /// already has its final bounds.
    /// </summary>
    public void scrollToChicklet(GameObject c){
        c.AddComponent<ScrollToChicklet>().setChicklet(c);
    }
    private class ScrollToChicklet:MonoBehaviour{
        private Bounds _bounds;
        private GameObject _chicklet;
        private RectTransform _parent;
        private ScrollRect _scrollRect;
        private Tweener _tween;

        public void setChicklet(GameObject c){
            _chicklet=c;
        }

        private void LateUpdate(){
            // The tween starts once; later frames return early until it completes.
            if(_tween!=null)return;

            _scrollRect=_chicklet.GetComponentInParent<ScrollRect>();
            var wasVertical=_scrollRect.vertical;
            _parent=_scrollRect.content.GetComponent<RectTransform>();


            _scrollRect.SetLayoutVertical();
            _scrollRect.SetLayoutHorizontal();
            _scrollRect.CalculateLayoutInputHorizontal();
            _scrollRect.CalculateLayoutInputVertical();


            _bounds=RectTransformUtility.CalculateRelativeRectTransformBounds(_parent,_chicklet.transform);

            // The content's offsetMax is tweened over one second to the negated edge of the item's
            // bounds in content space, for example an item top at y -400 gives a target of (0,
            // 400).
            if(wasVertical){
                _bounds=RectTransformUtility.CalculateRelativeRectTransformBounds(_parent,_chicklet.transform);
                const float duration=1f;
                _tween=DOTween.To(()=>_parent.offsetMax,(x)=>_parent.offsetMax=x,new Vector2(0,_bounds.max.y*-1),duration).OnComplete(doneTween);
            }else{
                _tween=DOTween.To(()=>_parent.offsetMax,(x)=>_parent.offsetMax=x,new Vector2(_bounds.max.x*-1,0),1f).OnComplete(doneTween);
            }
        }

        private void doneTween(){
            Destroy(this);
        }
    }

    /// <summary>
    /// Built by chaining, as new LazyFiller(tray).clear().usingChicklet(prefab).fillWith(rows)
    /// followed by fill(); items appear in queue order.
    /// </summary>
    public class LazyFiller{
        private MonoTray _tray;
        private GameObject _holder;
        public LazyFiller(MonoTray tray, int blockSize=30){
            _tray=tray;
            _blockSize=blockSize;
        }
        private GameObject _prefab;
        private bool _clear=false;
        public LazyFiller clear(){
            _clear=true;
            return this;
        }
        public LazyFiller usingChicklet(GameObject prefab){
            _prefab=prefab;
            return this;
        }
        private Queue<TieIn.DataSource> _dataSources=new Queue<TieIn.DataSource>();

        public event Action<GameObject> OnChickletRendered;
        private int _blockSize=30;

        public LazyFiller fillWith(IEnumerable<TypeRow> list){
            foreach(TypeRow row in list){
                addDataSource(new TieIn.DataSource(row));
            }
            return this;
        }

        public LazyFiller fillWith(IEnumerable<ParadigmRow> list){
            foreach(ParadigmRow row in list){
                addDataSource(new TieIn.DataSource(row));
            }
            return this;
        }

        public LazyFiller fillWith(List<object> list){
            for(int i=0;i<list.Count;i++){
                addDataSource(new TieIn.DataSource(list[i] as Dictionary<string,object>));
            }
            return this;
        }

        public void addDataSource(TieIn.DataSource dataSource){
            _dataSources.Enqueue(dataSource);
        }

        /// <summary>
        /// The tray shows its loading message until the first block is in, which is added one frame
        /// later.
        /// </summary>
        public void fill(){
            _tray.filling=true;
            if(_clear)_tray.clear();
            Game.Singleton.WaitOneFrame(addFirstBlock);
        }

        private void addFirstBlock(){
            addBlock();
            _tray.filling=false;
        }

        /// <summary>
        /// Adds up to _blockSize items per call; for example 70 sources with a block of 30 go in as
        /// 30, 30 and 10, and the holder is removed after the last.
        /// </summary>
        private void addBlock(){
            for(int i=0;i<_blockSize;i++){
                if(_dataSources.Count==0)break;
                var dataSource=_dataSources.Dequeue();
                GameObject chicklet=null;
                if(_prefab==null){
                    chicklet=_tray.addDefaultChicklet(dataSource);
                }else{
                    // A custom prefab is dispatched before it joins the tray, so OnAdd listeners
                    // see it filled.
                    chicklet=Instantiate(_prefab);
                    chicklet.GetComponent<TieInDispatcher>().dispatch(dataSource);
                    _tray.addChicklet(chicklet);
                }

                if(OnChickletRendered!=null)OnChickletRendered(chicklet);
            }

            if(_dataSources.Count>0){
                addHolder();
            }else{
                removeHolder();
            }

        }

        /// <summary>
        /// The holder is created once and moved to the end after each block so it always trails the
        /// newest items.
        /// </summary>
        private void addHolder(){
            if(_holder==null){
                _holder=new GameObject();
                _holder.AddComponent<HolderUpdate>().callback=addBlock;
                // It is added with events, so OnAdd and OnChange also fire for the holder.
                _tray.addChicklet(_holder);
            }
            _holder.transform.SetAsLastSibling();
        }
        private void removeHolder(){
            if(_holder!=null){
                GameObject.Destroy(_holder);
                _holder=null;
            }
        }
    }

    /// <summary>
    /// Calls back every frame while the holder's position lies inside the UI layer's rectangle,
    /// treating its world position as a screen point.
    /// </summary>
    private class HolderUpdate:MonoBehaviour{
        public Action callback;

        private void Awake(){
            // Gives the holder a RectTransform so the layout group can place it like an item.
            gameObject.AddComponent<RectTransform>();
        }

        private void Update(){
            if(this!=null){
                var canvas=CanvasManager.GetLayer(CanvasManager.Layer.UI).GetComponent<RectTransform>();
                var inside=RectTransformUtility.RectangleContainsScreenPoint(canvas,transform.position);

                if(inside){
                    callback();
                }
            }
        }
    }
}
