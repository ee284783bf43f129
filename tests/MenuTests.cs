using System.Linq;
using Deathrun;
using Deathrun.Network;
using Deathrun.UI;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game;

public class MenuTests
{
    private static NetworkManager Net => GameManager.Instance.NetworkManager;

    private static bool Interactable(string name) => Find(name).GetComponent<Button>().interactable;

    // A room of a second player, hidden or visible, with its lobby as the room's scene.
    private static RawClient Host(bool visible, out string code)
    {
        var raw = new RawClient();
        code = NetworkManager.RandomString(5);
        raw.Create(code, visible);
        return raw;
    }

    // Quick play joins a free visible room and follows its creator into the lobby.
    [Fact]
    public void QuickPlayJoinsAFreeRoom()
    {
        using var raw = Host(true, out var code);
        Start();
        Do("click QuickPlay");
        Until(() => Scene == "LobbyShip" && GameManager.Instance.activePlayer);
        Assert.True(Printed("Spiel gefunden. Trete bei..."));
        Assert.Equal(code, PhotonNetwork.CurrentRoom.Name);
        Assert.False(PhotonNetwork.IsMasterClient);
        Assert.False(PrintedStart("[error]"));
    }

    // Quick play creates a visible room of its own only when none is free: a hidden room is not
    // found by a random join.
    [Fact]
    public void QuickPlayCreatesAVisibleRoomWhenNoneIsFree()
    {
        using var hidden = Host(false, out var code);
        Start();
        Do("click QuickPlay");
        Until(() => Scene == "LobbyShip" && GameManager.Instance.activePlayer);
        Assert.NotEqual(code, PhotonNetwork.CurrentRoom.Name);
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.True(PhotonNetwork.CurrentRoom.IsVisible);
    }

    // The switch shows one panel or the other; a private room is hidden and named by a code
    // that the lobby shows and copies ("Kopiert", back to "Kopieren" after 1 s).
    [Fact]
    public void PrivateRoomShowsAndCopiesItsCode()
    {
        Start();
        Assert.True(Find("PublicPanel") && !Find("PrivatePanel"));
        Do("click Private");
        Assert.True(Find("PrivatePanel") && !Find("PublicPanel"));
        Do("click Public");
        Assert.True(Find("PublicPanel") && !Find("PrivatePanel"));
        Do("click Private");
        Do("click Create");
        Until(() => Scene == "LobbyShip" && Find("Copy"));
        Frames(2);
        var code = PhotonNetwork.CurrentRoom.Name;
        Assert.Matches("^[A-Z0-9]{5}$", code);
        Assert.False(PhotonNetwork.CurrentRoom.IsVisible);
        Assert.Equal(code, Text("RoomCode"));
        Do("click Copy");
        Assert.Equal(code, GUIUtility.systemCopyBuffer);
        Assert.Equal("Kopiert", Text("CopyText"));
        Frames(45);
        Assert.Equal("Kopiert", Text("CopyText"));
        Frames(10);
        Assert.Equal("Kopieren", Text("CopyText"));
    }

    // The room code: 5 characters of A-Z and 0-9, all of them in use.
    [Fact]
    public void RoomCodesUseLettersAndDigits()
    {
        var codes = Enumerable.Range(0, 300).Select(_ => NetworkManager.RandomString(5)).ToList();
        Assert.All(codes, c => Assert.Matches("^[A-Z0-9]{5}$", c));
        Assert.Equal(36, codes.SelectMany(c => c).Distinct().Count());
        Assert.True(codes.Distinct().Count() > 290);
    }

    // The join button is interactable only at exactly 5 characters; an unknown code is
    // refused; Enter joins only from the focused field, with the code upper-cased.
    [Fact]
    public void JoinByCode()
    {
        using var raw = Host(false, out var code);
        Start();
        Do("click Private");
        Frames(1);
        Do("type Code ab1");
        Assert.False(Interactable("Join"));
        Do("type Code " + code.ToLower() + "X");
        Assert.Equal(code.ToLower(), Find("Code").GetComponent<TMP_InputField>().text);
        Assert.True(Interactable("Join"));
        Do("type Code ab12");
        Assert.False(Interactable("Join"));
        Do("type Code " + NetworkManager.RandomString(5));
        Do("click Join");
        Until(() => Printed("Dieses Spiel existiert nicht!"));
        Do("press <Keyboard>/enter");
        Do("release <Keyboard>/enter");

        Do("type Code " + code.ToLower());
        Do("press <Keyboard>/enter");
        Do("release <Keyboard>/enter");
        Until(() => Scene == "LobbyShip" && GameManager.Instance.activePlayer);
        Assert.Equal(code, PhotonNetwork.CurrentRoom.Name);
    }

    // Each message of the network manager becomes a popup (one line up to 35 characters,
    // two beyond) with the time, gone on its close button or after 5 s, and a line on top of the
    // chat log.
    [Fact]
    public void MessagesPopUpAndGoToTheChat()
    {
        Lobby();
        using var raw = new RawClient();
        Assert.True(raw.Join(PhotonNetwork.CurrentRoom.Name));
        Until(() => Find("PopupTwoLine(Clone)"));
        var popup = Find("PopupTwoLine(Clone)").GetComponent<UIPopup>();
        Assert.Equal("Ein Spieler ist dem Spiel beigetreten!", popup.message.text);
        Assert.Matches("^\\d\\d:\\d\\d:\\d\\d$", popup.time.text);
        Frames(100);
        Net.OnButtonJoinRandom();
        var oneLine = EngineHost.AllObjects().Single(o => o.name == "PopupOneLine(Clone)");
        Assert.Equal("Du bist bereits in einem Spiel!", oneLine.GetComponent<UIPopup>().message.text);
        Assert.Matches("^\\d\\d:\\d\\d:\\d\\d: Du bist bereits in einem Spiel!\n\\d\\d:\\d\\d:\\d\\d: Ein Spieler", Text("ChatText"));

        PointerHost.Click(oneLine.GetComponentInChildren<Button>().gameObject);
        Frames(10);
        Assert.False(oneLine);
        Frames(130);
        Assert.True(popup);
        Until(() => !popup, 30);
    }

    // Not connected: "Keine Verbindung!"; already in a room: "Du bist bereits in einem Spiel!",
    // and the room is kept.
    [Fact]
    public void RoomButtonsNeedAConnectionAndNoRoom()
    {
        Start(server: false);
        Frames(2);
        Net.OnButtonJoinRandom();
        Net.OnButtonCreateRoom();
        Net.OnButtonJoinRoom(null);
        Net.OnButtonLeaveRoom();
        Assert.Equal(4, Count("Keine Verbindung!"));

        Lobby();
        var room = PhotonNetwork.CurrentRoom.Name;
        Net.OnButtonJoinRandom();
        Net.OnButtonCreateRoom();
        Net.OnButtonJoinRoom(null);
        Frames(10);
        Assert.Equal(3, Count("Du bist bereits in einem Spiel!"));
        Assert.Equal(room, PhotonNetwork.CurrentRoom.Name);
    }
}
