/*
 * Tracks the Chicklet items in a tray and parents their visuals under the grid-layout child of the
 * tray's visual. A chicklet added here is first taken out of its previous tray's list without
 * being disposed, while removeChicklet and dispose do dispose it; screenToCell maps a point to a
 * cell index in the same grid.
 */
using UnityEngine;
using UnityEngine.UI;


using System.Collections.Generic;

public class Tray {

  GameObject _visual;
  GameObject _grid;
  List<Chicklet> _chicklets = new List<Chicklet>();

  public Tray(GameObject visual) {
    _visual = visual;
    // The first GridLayoutGroup found under the visual is the parent for every chicklet visual;
    // clear and addChicklet both use it.
    _grid = _visual.GetComponentInChildren<GridLayoutGroup>().gameObject;
  }

  /// <summary>
  /// Unity defers Destroy to the end of the frame, so the children still exist until then; the
  /// chicklets themselves are not disposed, only the list is replaced.
  /// </summary>
  public void clear() {
    foreach(Transform child in _grid.transform) {
      GameObject.Destroy(child.gameObject);
    }
    _chicklets = new List<Chicklet>();
  }

  public void addChicklet(Chicklet c, int index = -1) {
    // The chicklet leaves its previous tray's list without disposal, so its visual survives the
    // move into this tray.
    if(c.tray != null) {
      c.tray.removeChicklet(c, false);
    }
    // Passing false keeps the visual's local layout values instead of preserving its world
    // position.
    c.visual.transform.SetParent(_grid.transform, false);
    c.tray = this;
    _chicklets.Add(c);
    // With -1 the visual stays the last sibling; any other value sets its position in the grid
    // order.
    if(index != -1) {
      c.visual.transform.SetSiblingIndex(index);
    }
  }

  /// <summary>
  /// Reparents the object only; it is not added to the tracked list.
  /// </summary>
  public void addChicklet(GameObject c, int index = -1) {
    c.transform.SetParent(_grid.transform, false);
  }


  /// <summary>
  /// addChicklet passes false when it moves a chicklet between trays, so only explicit removals
  /// dispose by default.
  /// </summary>
  public void removeChicklet(Chicklet c, bool dispose = true) {
    _chicklets.Remove(c);
    if(dispose) {
      c.dispose();
    }
  }

  public virtual void dispose() {
    foreach(Chicklet c in _chicklets) {
      c.dispose();
    }
    _chicklets = null;
  }

  public int screenToCell(Vector2 screenPixel) {
    GridLayoutGroup gridLayout = _visual.GetComponentInChildren<GridLayoutGroup>();
    // The grid child is looked up by the path "mask/grid" under the visual.
    Vector2 gridPosition = _visual.transform.Find("mask/grid").InverseTransformPoint(screenPixel);
    Vector2 cell = new Vector2(
      Mathf.Floor(gridPosition.x/(gridLayout.cellSize.x + gridLayout.spacing.x)),
      Mathf.Floor(gridPosition.y/(gridLayout.cellSize.y + gridLayout.spacing.y))
    );

    // For example, with cellSize 100x100, spacing 10x10 and constraintCount 3, a grid-local point
    // (230, 50) floors to cell (2, 0), giving index 2*3+0 = 6.
    int index = Mathf.FloorToInt(cell.x * gridLayout.constraintCount+cell.y);
    return index;
  }

  public Chicklet findByVisual(GameObject visual) {
    foreach(Chicklet c in _chicklets) {
      if(c.visual == visual) {
        return c;
      }
    }
    return null;
  }


  public virtual void fill() {

  }

  public GameObject visual { get { return _visual; } }
  public List<Chicklet> chicklets { get { return _chicklets; } }
}
