/*
 * Sprays short text messages out of a button on the top-most canvas layer. It reuses pooled
 * CodeThing objects, each a Text with its own paused sequence. The message list is read once from
 * the "version_up_messages" rows into a static list. A parent overlay object is also created once
 * for each source GameObject, then moved to that source's position on each burst. Every piece
 * flies to a random offset, turns and shrinks to zero. It then deactivates itself and returns to
 * the queue, and depool turns it back on.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;
using UnityEngine.UI;

class CodeExplosion
{
    public CodeExplosion(GameObject from, int count = 4, string[] extraStrings = null)
    {
        ensureList();
        updateOverlayObject(from);

        // The pieces go under the overlay rather than under the button, so they draw on the
        // top-most layer.
        var parent = _buttonOverlayObjects[from];

        for (int i = 0; i < count; i++)
        {
            var c = depool();
            c.gameObject.transform.SetParent(parent.transform, false);
            // Random messages play unhighlighted. Any extraStrings are added after them with the
            // highlight, and each piece is drawn from the pool.
            c.playOn(randomString(), false);
        }

        if (extraStrings != null)
        {
            foreach (string s in extraStrings)
            {
                var p = depool();
                p.gameObject.transform.SetParent(parent.transform, false);
                p.playOn(s, true);
            }
        }
    }

    public class CodeThing
    {
        GameObject _g;
        Sequence _s;
        Text _text;
        List<Tweener> tweeners = new List<Tweener>();

        public CodeThing()
        {
            _g = Helpers.create("etc/codeExplosion");
            _text = _g.GetComponent<Text>();
            _s = DOTween.Sequence();
            _s.Pause();

            float baseTime = 0.75f;
            // The random offset and rotation are set once at construction and repeat on every
            // reuse. The offset runs -300..299 on each axis and the rotation 0..29 degrees.
            _s.Append(_g.transform.DOLocalMove
                (new Vector3(UnityEngine.Random.Range(-300, 300), UnityEngine.Random.Range(-300, 300)), baseTime).SetRelative(true).
                    SetEase(Ease.OutCubic));

            // The scale tween starts from the Vector3.one that playOn sets just before each
            // restart.
            _s.Join(_g.transform.DOScale(0, baseTime).SetEase(Ease.InCubic));
            _s.Join(_g.transform.DOLocalRotate(new Vector3(0, 0, UnityEngine.Random.Range(0, 30)), baseTime).SetEase(Ease.OutCubic));

            _s.OnComplete(() =>
            {
                _g.transform.localScale = Vector3.zero;
                pool(this);
                _g.SetActive(false);
            });

            _s.SetAutoKill(false); // WORKS!!!
        }

        public GameObject gameObject
        {
            get
            {
                return _g;
            }
        }

        public void setActive(bool active)
        {
            _g.SetActive(active);
        }

        public void playOn(string s, bool highlight = false)
        {
            _text.text = s;

            // A highlighted piece starts green. The added handler turns its text yellow once the
            // sequence completes.
            if(highlight)
            {
                _text.color = Color.green;

                _s.onComplete += () =>
                {
                    _text.color = Color.yellow;
                };
            }

            _g.transform.localScale = Vector3.one;
            _s.Restart(true);
            _s.Play();
        }
    }

    static List<string> _strings;
    /// <summary>
    /// Loads the list only once, so later bursts draw from the same static messages. randomString
    /// needs at least one row.
    /// </summary>
    void ensureList()
    {
        if(_strings == null)
        {
            _strings = new List<string>();
            var messages = Ralnorex.Paradigm.TypeSelect.Select("version_up_messages");
            foreach(var row in messages)
            {
                _strings.Add(row.getString("message"));
            }
        }
    }

    void updateOverlayObject(GameObject from)
    {
        if (!_buttonOverlayObjects.ContainsKey(from))
        {
            var o = new GameObject();
            o.transform.SetParent(CanvasManager.GetLayer(CanvasManager.Layer.TopMost), false);
            _buttonOverlayObjects.Add(from, o);
        }

        // The overlay is moved on every burst, so it follows a button that has moved since the
        // last one.
        _buttonOverlayObjects[from].transform.position = from.transform.position;
    }

    string randomString()
    {
        return _strings[UnityEngine.Random.Range(0, _strings.Count)];
    }

    static Queue<CodeThing> _pool = new Queue<CodeThing>();
    static Dictionary<GameObject, GameObject> _buttonOverlayObjects = new Dictionary<GameObject, GameObject>();
    public static CodeThing depool()
    {

        CodeThing c;

        if (_pool.Count == 0)
        {
            c = new CodeThing();
        }
        else
        {
            c = _pool.Dequeue();
            // Pooled pieces are inactive, so they must be switched on before they can play.
            c.setActive(true);
        }

        return c;
    }

    public static void pool(CodeThing g)
    {
        g.setActive(false);
        _pool.Enqueue(g);
    }


}
