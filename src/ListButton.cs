/*
 * A list entry in a side menu. While hovered, its right edge slides out toward OnSelectedRight,
 * and its background fades between NormalColor and SelectedColor according to selected. A tap
 * first clears the selected flag of every ListButton under list. An Action entry is then handed to
 * that list's FeedList. Any other entry marks itself selected and is reported to the shared
 * SceneCanvas. Assigning feedData copies the entry's text, source type, remote id and owner flag
 * onto the button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Evmeria.Tordelin.Models;

public class ListButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ITouchpadTapHandler, IPointerClickHandler, IPointerDownHandler
{
    public FeedData.eSourceType SourceType;
    public string remoteId;
    public bool albumOwnerApi;
    public FeedData feedData
    {
        // Assigning null stores null but leaves the previous label and copied fields in place.
        set {
            _feedData = value;
            if (_feedData != null)
            {
                text.text = _feedData.Text;
                SourceType = _feedData.SourceType;
                remoteId = _feedData.RemoteId;
                albumOwnerApi = _feedData.albumOwnerApi;
            }
        }
        get { return _feedData; }
    }
    private FeedData _feedData;

    public float OnHoverRight = 40;
    public float OnSelectedRight = 80;
    private bool hover;
    public bool selected;
    public float resetRight;
    public GameObject list;

    private SceneCanvas Canvas;
    /// <summary>
    /// Shared by all buttons; the first Awake looks it up in the scene, and later buttons reuse it.
    /// </summary>
    private static SceneCanvas _canvas;

    public Text text;
    private Image background;
    public Color SelectedColor;
    /// <summary>
    /// This initial value is overwritten in Awake.
    /// </summary>
    public Color NormalColor = AppColor.NormalColor;
    private float colorChange;

    private void Awake()
    {
        SelectedColor = AppColor.MainColor;
        NormalColor = AppColor.NormalColor;
        if (_canvas == null)_canvas = FindObjectOfType<SceneCanvas>();
        background = GetComponent<Image>();
    }

    void Update () {
        float y = (transform as RectTransform).offsetMax.y;
        float sr = OnSelectedRight;
        // The edge moves at 6 × (OnSelectedRight − resetRight) per second, so a full slide takes
        // about 1/6 s. With resetRight 0, OnSelectedRight 80 and deltaTime 0.016, each frame moves
        // it 7.68, clamped to the range 0–80.
        float x = hover ? (transform as RectTransform).offsetMax.x + Time.deltaTime * (sr - resetRight) * 6 : (transform as RectTransform).offsetMax.x - (Time.deltaTime * (sr - resetRight) * 6f);
        (transform as RectTransform).offsetMax = new Vector2(Mathf.Clamp(x, resetRight, sr), y);
        // colorChange ramps between 0 and 1 over about 1/6 s; it is the blend weight for the
        // background colour.
        if (selected) colorChange += Time.deltaTime * 6f;
        else colorChange -= Time.deltaTime * 6f;

        colorChange = Mathf.Clamp01(colorChange);
        background.color = Color.Lerp(NormalColor, SelectedColor, colorChange);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hover = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hover = false;
    }

    public void OnTap()
    {
        // Taps are ignored while the scene canvas is hidden.
        if (!_canvas.IsVisible()) return;

        // The loop also clears this button, so an Action entry leaves no button selected.
        ListButton[] listButtons = list.GetComponentsInChildren<ListButton>();
        foreach (var lb in listButtons)
        {
            lb.selected = false;
        }

        // feedData must have been assigned before a tap reaches this line.
        if (feedData.SourceType == FeedData.eSourceType.Action)
        {
            list.GetComponent<FeedList>().OnActionButton(this);
            return;
        }
        selected = true;
        _canvas.TapOnListButton(this);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnTap();
    }

    public string Title()
    {
        return text.text;
    }
}
