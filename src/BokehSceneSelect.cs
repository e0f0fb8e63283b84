using UnityEngine;
using UnityEngine.SceneManagement;


public class BokehSceneSelect : MonoBehaviour {
  // Shows how to create a simple scene list.
  // (make sure to add the scene to the "Scenes in Build" of the app!)
  public void LoadBokehDemo01 () {
    // Scene names must match the names in the build list exactly, or LoadScene fails at runtime.
    SceneManager.LoadScene("Bokeh01");
  }

  public void LoadBokehDemo02 () {
    SceneManager.LoadScene("Bokeh02");
  }

  public void LoadBokehDemo03 () {
    SceneManager.LoadScene("Bokeh03");
  }

  public void LoadBokehDemo04 () {
    SceneManager.LoadScene("Bokeh04");
  }

  public void LoadBokehDemo05 () {
    SceneManager.LoadScene("Bokeh05");
  }

  public void LoadBokehDemo06 () {
    SceneManager.LoadScene("Bokeh06");
  }
}
