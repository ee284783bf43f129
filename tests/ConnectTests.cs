using Xunit;
using static Game;

public class ConnectTests
{
    // The menu connects and fades in; without a server the retry button shows, and a retry
    // after the server is up connects.
    [Fact]
    public void ConnectsOrOffersRetry()
    {
        Start();
        Assert.True(Printed("[text] ConnectionText: Verbindet mit Servern..."));
        Until(() => !Find("Connection"));
        Assert.Equal(1f, Find("Menu").GetComponent<UnityEngine.CanvasGroup>().alpha);

        Start(server: false);
        Until(() => Printed("[text] ConnectionText: Server nicht erreichbar"));
        Assert.NotNull(Find("Retry"));
        System.Environment.SetEnvironmentVariable("PHOTON_PORT", Port.ToString());
        Do("click Retry");
        Until(() => Printed("[text] ConnectionText: VERBUNDEN"));
    }
}
