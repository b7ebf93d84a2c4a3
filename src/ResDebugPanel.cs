using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Evmeria.Tordelin;
using Evmeria.Tordelin.Models;
using UnityEngine;
#if UNITY_5_3_OR_NEWER
using UnityEngine.UI;
#endif
public class ResDebugPanel : ListPanel
{
    public PhotoShpereBase PhotoSphere;
    [Header("Cubemap Cells")]
    public DiscCell CubemapCell;
    public List<DiscCell> CubemapResCells;
    [Header("Sphere Cells")]
    public DiscCell SphereCell;
    public List<DiscCell> SphereResCells;

	MediaDataEntry Media;

    MediaResourceSubType[] resArray = { MediaResourceSubType.w_8192, MediaResourceSubType.w_6144, MediaResourceSubType.w_4096 };

    void Start ()
    {
        Media = PhotoSphere.Explorer.CurrentItem() as MediaDataEntry;
        PhotoSphere.OnMediaChanged += PhotoSphere_OnMediaChanged;
        PhotoSphere.OnMediaDisplayed += PhotoSphere_OnMediaDisplayed;

        UpdateWithMedia();
        UpdateShowHideCells();
    }

    void OnDestroy ()
    {
        PhotoSphere.OnMediaChanged -= PhotoSphere_OnMediaChanged;
        PhotoSphere.OnMediaDisplayed -= PhotoSphere_OnMediaDisplayed;
    }

    void PhotoSphere_OnMediaChanged(MediaDataEntry media)
    {
        Media = media;

        UpdateWithMedia();
        UpdateShowHideCells();
    }

    void PhotoSphere_OnMediaDisplayed(MediaDataEntry obj)
    {
        UpdateShowHideCells();
    }

    void UpdateWithMedia()
    {
        if (Media != null) {
            CubemapResCells[0].gameObject.SetActive(Media.HasResolution(MediaResourceSubType.w_8192, true));
            CubemapResCells[1].gameObject.SetActive(Media.HasResolution(MediaResourceSubType.w_6144, true));
            CubemapResCells[2].gameObject.SetActive(Media.HasResolution(MediaResourceSubType.w_4096, true));

            SphereResCells[0].gameObject.SetActive(Media.HasResolution(MediaResourceSubType.w_8192, false));
            SphereResCells[1].gameObject.SetActive(Media.HasResolution(MediaResourceSubType.w_6144, false));
            SphereResCells[2].gameObject.SetActive(Media.HasResolution(MediaResourceSubType.w_4096, false));
        }

        if (Media == null) {
            Cells = new List<DiscCell>() {
                CubemapCell,
                SphereCell,
            };
        } else {
            Cells = new List<DiscCell>() { CubemapCell };
            foreach (var c in CubemapResCells) {
                if (c.gameObject.activeSelf) {
                    Cells.Add(c);
                }
            }
            Cells.Add(SphereCell);
            foreach (var c in SphereResCells) {
                if (c.gameObject.activeSelf) {
                    Cells.Add(c);
                }
            }
        }

        SelectIndex(0);
    }

    public override void OnSelectCell()
    {
        base.OnSelectCell();
        var cell = Cells[SelectedIndex];
        if (cell == CubemapCell) {
            ShowHideCubemap();
        } else if (cell == SphereCell) {
            ShowHideSphere();
        } else if (CubemapResCells.Contains(cell)) {
            int index = CubemapResCells.IndexOf(cell);
            ChangeToPhotoResolution(resArray[index], true);
        } else if (SphereResCells.Contains(cell)) {
            int index = SphereResCells.IndexOf(cell);
            ChangeToPhotoResolution(resArray[index], false);
        }
    }

    void ChangeToPhotoResolution(MediaResourceSubType type, bool cubemap)
    {
        PhotoSphere.ChangeToPhotoResolution(type, cubemap);
    }

    void ShowHideCubemap()
    {
        if (PhotoSphere.cubemapController.Visible) {
            PhotoSphere.cubemapController.Hide();
        } else {
            PhotoSphere.cubemapController.Show();
        }
        UpdateShowHideCells();
    }

    void ShowHideSphere()
    {
        if (PhotoSphere.sphere.Visible) {
            PhotoSphere.sphere.Hide();
        } else {
            PhotoSphere.sphere.Show();
        }

        UpdateShowHideCells();
    }

    void UpdateShowHideCells()
    {
        CubemapCell.MainText.text = (PhotoSphere.cubemapController.Visible) ? "Hide Cubemap" : "Show Cubemap";
        SphereCell.MainText.text = (PhotoSphere.sphere.Visible) ? "Hide Sphere" : "Show Sphere";
    }
}
