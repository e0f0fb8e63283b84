/*
 * Tints this object's MeshRenderer via a MaterialPropertyBlock's _BaseColor, applied on Awake and
 * each SetNewColor call.
 */
using UnityEngine;

public class CustomMaterialBlockColor : MonoBehaviour {
  public Color Color = Color.white;

  private void Awake() {
    SetNewColor(Color);
  }

  public void SetNewColor(Color color) {
    MaterialPropertyBlock mpb = new MaterialPropertyBlock();
    mpb.SetColor("_BaseColor", color);
    GetComponent<MeshRenderer>().SetPropertyBlock(mpb);
  }
}
