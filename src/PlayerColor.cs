using System;
using ExitGames.Client.Photon;
using Photon.Pun;

/// <summary>
/// The runner's colour. The owning client claims the first free "COL_&lt;colour&gt;" room slot by
/// writing its UserId into it; every copy reads its colour from the slot that holds its owner's
/// UserId.
/// </summary>
public class PlayerColor : MonoBehaviourPunCallbacks
{
    public enum ColorType
    {
        Blue,
        Cyan,
        Green,
        Purple,
        Red,
        Yellow
    }

    public ColorType ActiveColor { get; private set; }

    private PhotonView _photonView;

    private void Awake()
    {
        _photonView = GetComponentInParent<PhotonView>();
    }

    private void Start()
    {
        ReadColor();
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        ReadColor();
    }

    private void ReadColor()
    {
        var owner = _photonView.Owner;
        var properties = PhotonNetwork.CurrentRoom.CustomProperties;
        foreach (ColorType color in Enum.GetValues(typeof(ColorType)))
        {
            if (Equals(properties["COL_" + color], owner.UserId))
            {
                ActiveColor = color;
                return;
            }
        }

        if (_photonView.IsMine)
        {
            Claim(properties);
        }
    }

    /// <summary>
    /// The write expects the slot to be still free, so two players cannot take one colour; a
    /// refused claim is tried again on the next property change.
    /// </summary>
    private void Claim(Hashtable properties)
    {
        foreach (ColorType color in Enum.GetValues(typeof(ColorType)))
        {
            var key = "COL_" + color;
            if (Equals(properties[key], "free"))
            {
                PhotonNetwork.CurrentRoom.SetCustomProperties(
                    new Hashtable { { key, PhotonNetwork.LocalPlayer.UserId } },
                    new Hashtable { { key, "free" } });
                return;
            }
        }
    }
}
