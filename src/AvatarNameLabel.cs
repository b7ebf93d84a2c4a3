/*
 * Shows a name above an avatar: either set text or the Oculus user name, looked up asynchronously.
 */
using UnityEngine;
using Oculus.Platform;

public class AvatarNameLabel : MonoBehaviour
{
    [SerializeField]
    TextMesh Label;

    string text;

    ulong OculusId;

    // Use this for initialization
    void Start ()
    {
        Label.text = text;
    }

    public void SetOculusId(ulong oid)
    {
        OculusId = oid;
        var req = Users.Get(oid);
        req.OnComplete(delegate (Oculus.Platform.Message<Oculus.Platform.Models.User> u)
        {
            // Failed lookups and replies for an id replaced by a later call are ignored.
            if (u.IsError || OculusId != u.Data.ID) return;
            Label.text = u.Data.OculusID;
        });
    }

    public void SetText(string t)
    {
        text = t;
        Label.text = t;
    }
}
