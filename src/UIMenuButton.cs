/*
 * A menu button that shows its Selected or Unselected image according to IsSelected. Each frame it
 * eases both images' width toward SelectedFullSize or UnSelectedFullSize.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMenuButton : MonoBehaviour
{
    public GameObject Root;
    public Image Unselected;
    public Image Selected;
    public TextMeshProUGUI TextRef;    
    public bool IsSelected { get; set; }

    public float SelectedFullSize = 2148;
    public float UnSelectedFullSize = 2048;
    // Start is called before the first frame update
    void Start()
    {        
    }

    // Update is called once per frame
    void Update()
    {
        if (IsSelected)
        {
            Unselected.gameObject.SetActive(false);
            Selected.gameObject.SetActive(true);

            // Width is read from the Unselected image and written to both images, keeping them the
            // same size so the swap does not pop. At rate 10 the width closes about 17% of the gap
            // per frame at 60 fps.
            Vector2 size = Unselected.GetComponent<RectTransform>().sizeDelta;
            size.x = Mathf.Lerp(size.x, SelectedFullSize, Time.deltaTime * 10.0f);

            Unselected.GetComponent<RectTransform>().sizeDelta = size;
            Selected.GetComponent<RectTransform>().sizeDelta = size;
        }
        else
        {
            Unselected.gameObject.SetActive(true);
            Selected.gameObject.SetActive(false);

            Vector2 size = Unselected.GetComponent<RectTransform>().sizeDelta;
            size.x = Mathf.Lerp(size.x, UnSelectedFullSize, Time.deltaTime * 10.0f);

            Unselected.GetComponent<RectTransform>().sizeDelta = size;
            Selected.GetComponent<RectTransform>().sizeDelta = size;
        }
    }
}
