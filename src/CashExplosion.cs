/*
 * Throws a burst of small sprite images out of a GameObject, with each image reusing a pooled
 * CashThing. Each CashThing owns one UI image and one paused DOTween sequence: it pops out to a
 * random offset while scaling up, then shrinks to nothing and puts itself back in the static
 * queue. depool hands out a queued instance or builds a new one. On its first call it also
 * subscribes to context changes, which empty the queue.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

class CashExplosion
{
    public CashExplosion(GameObject from, int count = 5, string prefab = "")
    {
        for(int i = 0; i < count; i++)
        {
            // An empty prefab path means the sprite is picked at random from the pooled object's
            // own SpriteList; any other value is loaded as a sprite.
            if(prefab != "")
            {
                depool().playOnCustom(from, prefab);
            }
            else
            {
                depool().playOn(from);
            }
        }
    }
    /// <summary>
    /// Every image in this burst starts from the same world position.
    /// </summary>
    public CashExplosion(GameObject from, Vector3 position, string prefab, int count = 5)
    {
        for(int i = 0; i < count; i++)
        {
            depool().playOnCustom(from, prefab, position);
        }        
    }

    public class CashThing
    {
        private GameObject _g;
        private Sequence _s;
        private Image _image;
        private SpriteList.SpriteProperty[] _sprites;

        public CashThing()
        {
            // The random offset is chosen once, here, so a reused CashThing flies the same way
            // every time it plays. Because Random.Range on ints excludes its maximum, x falls in
            // -50..49 and y in -50..99.
            _g = Helpers.create("etc/cashExplosion");
            _image = _g.GetComponent<Image>();

            _sprites = _g.GetComponent<SpriteList>().sprites;
            _s = DOTween.Sequence();
            _s.Pause();
            _s.Append(_g.transform.DOLocalMove
                (new Vector3(Random.Range(-50, 50), Random.Range(-50, 100)), 0.5f).SetRelative(true).
                    SetEase(Ease.OutCirc));

            _s.Join(_g.transform.DOScale(0.5f, 0.25f).SetEase(Ease.OutElastic));
            // Pooling needs SetAutoKill(false): a killed sequence could not be restarted on the
            // next use.
            _s.SetLoops(0);

            _s.OnComplete(() =>
            {
                _g.transform.localScale = Vector3.zero;
                pool(this);
            });

            _s.SetAutoKill(false); // WORKS!!!
        }

        public void playOnCustom(GameObject container, string prefab, Vector3? cusPosition = null)
        {
            _g.transform.SetParent(container.transform, false);
            _g.transform.localScale = Vector3.zero;

            // A supplied position is a world position, so it ignores the container's local space.
            if(cusPosition != null) 
                _g.transform.position = (Vector3)cusPosition;
            else _g.transform.position = container.transform.position;

            var sprite = Helpers.create<Sprite>(prefab);
            _image.sprite = sprite;

            _image.rectTransform.sizeDelta = sprite.rect.size;
            _s.Restart(true);
            _s.Play();
        }

        public void playOn(GameObject from)
        {
            _g.transform.SetParent(from.transform, false);
            _g.transform.position = from.transform.position;
            _g.transform.localScale = Vector3.zero;

            // The list needs at least one entry. The int overload excludes its maximum, so with 4
            // sprites i is 0 to 3.
            int i = Random.Range(0, _sprites.Length);
            _image.sprite = _sprites[i].sprite;
            _image.rectTransform.sizeDelta = _sprites[i].size;

            _s.Restart(true);
            _s.Play();
        }
    }

    static Queue<CashThing> _pool = new Queue<CashThing>();
    static bool _started = false;
    /// <summary>
    /// Subscribing only once keeps repeated calls from adding a duplicate context-change handler.
    /// </summary>
    public static CashThing depool()
    {
        if(!_started)
        {
            _started = true;
            Game.Singleton.onContextChange += onContextChange;
        }

        if (_pool.Count == 0)
        {
            return new CashThing();
        }
        else return _pool.Dequeue();
    }

    static void onContextChange(GameObject oldContext, GameObject newContext)
    {
        clearPool();
    }

    public static void clearPool()
    {
        _pool.Clear();
    }

    public static void pool(CashThing g)
    {
        _pool.Enqueue(g);
    }
}
