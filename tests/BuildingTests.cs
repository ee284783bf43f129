using System.Linq;
using Deathrun;
using Deathrun.MapGrid;
using UnityEngine;
using Xunit;
using static Game;
using static Level;

public class BuildingTests
{
    // The build timer shows m:ss and plays its sound at 3 s; the barricade holds the runner
    // until the timer runs out, then the state is Running and the barricade is gone.
    [Fact]
    public void BuildTimerOpensTheCourse()
    {
        Enter(false);
        Assert.True(Printed("[text] TimerText: 0:20"));
        Do("press <Keyboard>/w");
        Until(() => Printed("[text] TimerText: 0:04"));
        Assert.False(Printed("[audio] timer"));
        Assert.InRange(Runner.position.z, 4, 5.5f);
        Until(() => Printed("[audio] timer"));
        Assert.Equal("0:03", Text("TimerText"));
        Assert.Equal(GameState.BuildTime, State);
        Run();
        Assert.Null(Find("StartBarricade"));
        Frames(50);
        Assert.True(Runner.position.z > 7);
    }

    // The palette holds the rolled traps with name, "n/max" and marks (the roll itself:
    // TrapRollKeepsBudgetAndWeights); hover, select, deselect; an item at 0 is disabled until one
    // of its traps is removed.
    [Fact]
    public void PaletteOffersTheRolledTraps()
    {
        Enter(true);
        var list = TrapPrefabs.Collection.trapList;
        var items = Items();
        foreach (var item in items)
        {
            var trap = list.First(t => t.prefab == item.trapPrefab);
            Assert.Equal(trap.name, item.trapName.text);
            Assert.Equal(item.maxValue + "/" + item.maxValue, item.counter.text);
            Assert.Equal(trap.active, item.activeIcon.activeSelf);
            Assert.Equal(trap.linkable, item.linkableIcon.activeSelf);
        }

        var menu = Get<UIBuildingMenu>();
        var grid = Get<TrapGrid>();
        var first = items[0];
        Do("hover TrapButton");
        Frames(15);
        Assert.Same(menu.buttonHover, first.buttonBackground.sprite);
        Assert.Equal(1, first.trapName.alpha, 2);
        Pick(first);
        Assert.Same(first.trapPrefab, grid.selectedTrapPrefab);
        Assert.Same(menu.buttonActive, first.buttonBackground.sprite);
        Pick(first);
        Assert.Null(grid.selectedTrapPrefab);

        Pick(first);
        for (var j = 0; j < first.maxValue; j++)
        {
            Tile(1, j);
            Click();
        }

        Assert.Equal("0/" + first.maxValue, first.counter.text);
        Assert.False(first.button.interactable);
        Assert.Null(grid.selectedTrapPrefab);
        Pick(first);
        Assert.Null(grid.selectedTrapPrefab);
        Tile(1, 0);
        Click();
        Press("<Keyboard>/delete");
        Assert.True(first.button.interactable);
        Pick(first);
        Assert.Same(first.trapPrefab, grid.selectedTrapPrefab);
    }

    // Preview and highlight on the tile under the mouse, the wheel turns it and
    // the click places it turned the same way; select, deselect and delete a placed trap; abort;
    // neighbouring flames link; a trap placed over decoration clears it.
    [Fact]
    public void BuilderPlacesTurnsAndRemovesTraps()
    {
        Builder("Feuerfalle", "Stacheln");
        var flame = Item("Feuerfalle");
        var max = flame.maxValue;
        Pick(Item("Stacheln"));
        Tile(2, 5);
        var preview = Traps(13).Single();
        Assert.Equal(GridTile(2, 5).transform.position, preview.transform.position);
        Assert.Equal(Color.green, preview.outline.GetComponent<LineRenderer>().startColor);
        Assert.Same(GridTile(1, 5).highlightFreeMat, GridTile(1, 5).tileRenderer.sharedMaterial);
        Tile(2, 7);
        Assert.Same(GridTile(1, 5).deselectMat, GridTile(1, 5).tileRenderer.sharedMaterial);

        Pick(flame);
        Frames(2);
        var before = Traps(13).Single().transform.rotation;
        Do("scroll 0 1");
        var turned = Traps(13).Single().transform.rotation;
        Assert.NotEqual(before, turned);
        Click();
        var placed = Traps().Single();
        Assert.Equal(turned, placed.transform.rotation);
        Assert.Equal(GridTile(2, 7).transform.position, placed.transform.position);
        Assert.Equal((max - 1) + "/" + max, flame.counter.text);
        Assert.True(Printed("[audio] placeTrap"));
        Assert.False(GridTile(2, 7).GetComponent<Collider>().enabled);

        var outline = placed.outline.GetComponent<LineRenderer>();
        Click();
        Assert.Equal(Color.cyan, outline.startColor);
        Click();
        Assert.Equal(Color.white, outline.startColor);
        Click();
        Press("<Keyboard>/delete");
        Assert.Empty(Traps());
        Assert.Equal(max + "/" + max, flame.counter.text);
        Assert.True(Printed("[audio] removeTrap"));
        Assert.True(GridTile(2, 7).GetComponent<Collider>().enabled);

        Click();
        Tile(2, 8);
        Click();
        var pair = Traps().Select(t => t.GetComponent<DynamicTrap>()).ToList();
        Assert.Contains(pair[1], pair[0].LinkedTraps);
        Assert.Contains(pair[0], pair[1].LinkedTraps);

        Press("<Mouse>/rightButton");
        Assert.Null(Get<TrapGrid>().selectedTrapPrefab);
        Tile(3, 3);
        Click();
        Assert.Equal(2, Traps().Count);

        Pick(Item("Stacheln"));
        Tile(1, 2);
        Click();
        Frames(2);
        Assert.Equal(56f, Assert.Single(EngineHost.AllObjects(), o => o.name == "Grass").transform.position.z);
    }

    // Blocked places: a two-tile trap is refused where its second tile lies off the grid, on an
    // unbuildable tile or on another trap, and fits after a turn of the wheel; off the grid
    // nothing is placed.
    [Fact]
    public void BlockedTilesAndRotation()
    {
        Builder("Stacheln");
        var spikes = Item("Stacheln");
        var max = spikes.maxValue;
        Pick(spikes);
        Tile(0, 3);
        var outline = Traps(13).Single().outline.GetComponent<LineRenderer>();
        Assert.Equal(Color.red, outline.startColor);
        Click();
        Assert.Empty(Traps());
        Do("scroll 0 1");
        Frames(2);
        Assert.Equal(Color.green, Traps(13).Single().outline.GetComponent<LineRenderer>().startColor);
        Click();
        Assert.Single(Traps());
        Assert.False(GridTile(0, 4).GetComponent<Collider>().enabled);
        Assert.Equal((max - 1) + "/" + max, spikes.counter.text);

        foreach (var (i, j) in new[] { (0, 8), (0, 2), (-1, 5), (4, 0) })
        {
            Tile(i, j);
            Click();
        }

        Assert.Single(Traps());
        Assert.Equal((max - 1) + "/" + max, spikes.counter.text);
        Do("scroll 0 -1");
        Tile(4, 1);
        Click();
        Assert.Equal(2, Traps().Count);
        Assert.False(GridTile(3, 1).GetComponent<Collider>().enabled);
    }

    // The budget roll, 200 times over: only listed traps, worth at most 110 and more than 110 minus
    // the cheapest trap; picks follow the weights 3 (Stacheln), 4 (Feuerfalle) and 2 (Schleuder)
    // rather than an even draw (which gives about 1.25:1 and 1.05:1 below).
    [Fact]
    public void TrapRollKeepsBudgetAndWeights()
    {
        Enter(true);
        var list = TrapPrefabs.Collection.trapList;
        var menu = Get<UIBuildingMenu>().trapMenu.transform;
        var picks = new int[list.Count];
        for (var roll = 0; roll < 200; roll++)
        {
            var start = menu.childCount;
            Get<UIManager>().GenerateRandomTraps();
            var worth = 0;
            for (var c = start; c < menu.childCount; c++)
            {
                var item = menu.GetChild(c).GetComponent<UIBuildingMenuTrapItem>();
                var kind = list.FindIndex(t => t.prefab == item.trapPrefab);
                worth += list[kind].value * item.maxValue;
                picks[kind] += item.maxValue;
            }

            Assert.InRange(worth, 96, 110);
        }

        // Weights 3:4:2 (Stacheln, Feuerfalle, Schleuder), bent a little by the budget.
        Assert.True(picks[1] > picks[0] && picks[0] > picks[2] && picks[0] < 2 * picks[2], string.Join(",", picks));
    }
}
