/*
 * A UI entity whose visual is built from a named prefab under the scene's Canvas object; close
 * raises onClose before disposing.
 */
using UnityEngine;

public class Modal : UIEntity
{
    public delegate void OnCloseHandler();
    public event OnCloseHandler onClose;

    public void createVisual(string prefabName)
    {
        _visual = Helpers.create(prefabName);
        _visual.transform.SetParent(GameObject.Find("Canvas").transform, false);
    }

    public virtual void close()
    {
        if (onClose != null) { onClose(); }
        dispose();
    }
}
