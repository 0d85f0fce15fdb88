/*
 * Opens the connection-error modal prefab on the modal canvas layer and dispatches its empty data
 * dictionary to the view.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModalConnectionError : MonoModal {

    private TieIn.DataSource _dataSource;
    private Dictionary<string, object> _d = new Dictionary<string, object>();

    public static ModalConnectionError Make(System.Action retry) {
        // make places the new modal and dispatches before Make returns it.
        return Helpers.create("modal/modalConnectionError").GetComponent<ModalConnectionError>().make();
    }

    public ModalConnectionError make() {
        transform.SetCanvasLayer(CanvasManager.Layer.Modal);
        _dataSource = new TieIn.DataSource(_d);
        GetComponent<TieInDispatcher>().dispatch(_dataSource);
        
        return this;
    }
}
