/*
 * Fades a cell's background image between the normal and selected colors as IsSelected changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiscCell : MonoBehaviour
{
    public bool IsSelected { get; set; }

    private Image background;
    public Text MainText;

    public Color NormalColor = AppColor.NormalColor;
    public Color SelectedColor = AppColor.MainColor;
    private float colorChange = 0f;

    void Start()
    {
        background = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (IsSelected)
        {
            // At a rate of 6 per second the fade takes about 1/6 s, and Clamp01 keeps the blend
            // factor within 0..1.
            colorChange += Time.deltaTime * 6;
        }
        else
        {
            colorChange -= Time.deltaTime * 6;
        }

        colorChange = Mathf.Clamp01(colorChange);
        background.color = Color.Lerp(NormalColor, SelectedColor, colorChange);
    }
}
