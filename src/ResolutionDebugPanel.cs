using System.Collections.Concurrent;
using Evmeria.Tordelin;
using Evmeria.Tordelin.Models;
using UnityEngine;
#if UNITY_5_3_OR_NEWER
using UnityEngine.UI;
#endif
public class ResolutionDebugPanel : MonoBehaviour
{
    public PhotoShpereBase sphere;

    public GameObject Cubemap8KButton;
    public GameObject Cubemap6KButton;
    public GameObject Cubemap4KButton;

    public GameObject Sphere8KButton;
    public GameObject Sphere6KButton;
    public GameObject Sphere4KButton;

    public Text cubemapShowHideText;
    public Text sphereShowHideText;

    public void UpdateButtonsForMedia(MediaDataEntry media)
    {
        Cubemap8KButton.SetActive(media.HasResolution(MediaResourceSubType.w_8192, true));
        Cubemap6KButton.SetActive(media.HasResolution(MediaResourceSubType.w_6144, true));
        Cubemap4KButton.SetActive(media.HasResolution(MediaResourceSubType.w_4096, true));

        Sphere8KButton.SetActive(media.HasResolution(MediaResourceSubType.w_8192, false));
        Sphere6KButton.SetActive(media.HasResolution(MediaResourceSubType.w_6144, false));
        Sphere4KButton.SetActive(media.HasResolution(MediaResourceSubType.w_4096, false));

        UpdateShowHideButtons();
    }

    public void UpdateShowHideButtons()
    {
        cubemapShowHideText.text = (sphere.cubemapController.Visible) ?  "Hide" : "Show";
        sphereShowHideText.text = (sphere.sphere.Visible) ? "Hide" : "Show";
    }

    public void showHideCubemap()
    {
        if (sphere.cubemapController.Visible) {
            sphere.cubemapController.Hide();
        } else {
            sphere.cubemapController.Show();
        }
        UpdateShowHideButtons();
        sphere.InfoCanvasRef.DelayHidden();
    }

    public void Load8kCubemap()
    {
        ChangeToPhotoResolution(MediaResourceSubType.w_8192, true);
    }

    public void Load6kCubemap()
    {
        ChangeToPhotoResolution(MediaResourceSubType.w_6144, true);
    }

    public void Load4kCubemap()
    {
        ChangeToPhotoResolution(MediaResourceSubType.w_4096, true);
    }

    public void showHideSphere()
    {
        if (sphere.sphere.Visible) {
            sphere.sphere.Hide();
        } else {
            sphere.sphere.Show();
        }

        UpdateShowHideButtons();
        sphere.InfoCanvasRef.DelayHidden();
    }

    public void Load8kSphere()
    {
        ChangeToPhotoResolution(MediaResourceSubType.w_8192, false);
    }

    public void Load6kSphere()
    {
        ChangeToPhotoResolution(MediaResourceSubType.w_6144, false);
    }

    public void Load4kSphere()
    {
        ChangeToPhotoResolution(MediaResourceSubType.w_4096, false);
    }

    public void ChangeToPhotoResolution(MediaResourceSubType type, bool cubemap)
    {
       sphere.ChangeToPhotoResolution(type, cubemap);
       sphere.InfoCanvasRef.DelayHidden();
    }
}
