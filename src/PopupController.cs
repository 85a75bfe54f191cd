using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A message popup: Ok() runs what the caller asked for, Close() only hides it.</summary>
public class PopupController : MonoBehaviour {
  public Text Text;
  private Action _onOk;

  public void Show(string text, Action onOk = null) {
    Text.text = text;
    _onOk = onOk;
    gameObject.SetActive(true);
  }

  public void Ok() {
    var onOk = _onOk;
    Close();
    if (onOk != null) onOk();
  }

  public void Close() {
    _onOk = null;
    gameObject.SetActive(false);
  }
}
