/*
 * Reuses instances of one prefab: unpool hands back the oldest parked object or a fresh instance,
 * and pool parks one.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonoPooler:MonoBehaviour
{
    [SerializeField]
    private GameObject _prefab;
    private GameObject _pool;
    private Queue<GameObject> _poolQueue=new Queue<GameObject>();

    public GameObject unpool(){
        if(_poolQueue.Count==0){
            return Instantiate(_prefab);
        }else{
            return _poolQueue.Dequeue();
        }
    }

    public void pool(GameObject g){
        if(_pool==null){
            _pool=new GameObject();
            _pool.name=_prefab.name+"Pool";
            // Parked objects sit under this inactive holder, so they stay hidden until a caller
            // reparents what unpool returns.
            _pool.SetActive(false);
        }
        g.transform.SetParent(_pool.transform,false);
        _poolQueue.Enqueue(g);
    }
}
