/*
 * Hands out the first inactive copy in its list and makes another only when every copy is active;
 * deactivating a copy returns it. Init must run first, because Make copies the prefab under the
 * parent that Init stores.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>A pool of copies of a prefab; an inactive copy is free.</summary>
public class GOStack<T> where T : Component {
  private List<T> _items = new List<T>();
  private GameObject _prefab;
  private Transform _parent;

  public void Init(GameObject prefab, Transform parent, int count) {
    _prefab = prefab;
    _parent = parent;
    for (var i = 0; i < count; i++) Make();
  }

  public T Get() {
    var item = _items.Find(i => !i.gameObject.activeSelf) ?? Make();
    item.gameObject.SetActive(true);
    return item;
  }

  public void Reset() {
    foreach (var item in _items) item.gameObject.SetActive(false);
  }

  private T Make() {
    var copy = Object.Instantiate(_prefab, _parent);
    copy.SetActive(false);
    var item = copy.GetComponent<T>();
    _items.Add(item);
    return item;
  }
}
