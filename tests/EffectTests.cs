// The debris effect and the background grids' pulses and links, in the booted player: each object is made as a scene
// makes it (a GameObject with the component and its serialized fields), then frames run and the points are read.
using StandIn;
using UnityEngine;
using Xunit;

[Collection(nameof(InProcess))]
public class EffectTests
{
    /// <summary>A ship of the grid scenes: a body at `position`, moved by the grid's own keys.</summary>
    static GameObject Ship(Vector3 position)
    {
        var ship = new GameObject("GridShip");
        ship.transform.position = position;
        ship.AddComponent<Rigidbody>();
        return ship;
    }

    // ------------------------------------------------------------------ debris

    [Fact]
    public void APlayedDebrisEffectStaysUntilItsTimedDestroy()
    {
        using var game = new InProcess();
        game.Send("wait 5");
        var prefab = StandIn.Assets.Prefab("Fragments");
        prefab.AddComponent<FragmentDebrisEffect>();
        var piece = new GameObject("Piece");
        piece.transform.SetParent(prefab.transform);
        piece.AddComponent<Rigidbody>();
        piece.AddComponent<MeshRenderer>();
        var fx = Object.Instantiate(prefab).GetComponent<FragmentDebrisEffect>();

        fx.Play(Color.red, Color.red);
        game.Wait(1f);
        Assert.True(fx.gameObject.activeSelf);        // not freed to the pool, which would hide it
        game.Wait(4.5f);
        Assert.True(fx == null);                      // destroyed 5 s after Play
        Assert.Equal(0, Engine.ExceptionCount);
    }

    // ------------------------------------------------------------------ grids

    [Fact]
    public void Grid4LinksOfTheLastColumnAndRowFollowTheirPoints()
    {
        using var game = new InProcess();
        game.Send("wait 5");
        var grid = new GameObject("Grid4").AddComponent<GridSurvivors_BackgroundGrid4>();
        grid.Width = grid.Height = 3;
        grid.GridPointPrefab = StandIn.Assets.Prefab("GridPoint");
        grid.VerticalRatioCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        grid.CameraRef = new GameObject("GridCamera");
        grid.PlayerShip = Ship(new Vector3(20f, 0f, 20f));
        game.Wait(0.1f);

        // Children per point (x, y): the point, its link to (x, y + 1), its link to (x + 1, y).
        Transform Link(int x, int y, int toward) => grid.transform.GetChild(3 * (x * 3 + y) + toward);
        var up = Link(2, 0, 1);                       // last column, toward (2, 1)
        Assert.Equal(1f, up.localScale.z, 3);         // stretched over the 1 unit between the points
        var right = Link(0, 2, 2);                    // last row, toward (1, 2)
        Assert.Equal(1f, right.localScale.z, 3);
        Assert.True(Vector3.Distance(right.forward, Vector3.right) < 0.01f);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void Grid3ANewPulseTakesAPointThatIsEasingBack()
    {
        using var game = new InProcess();
        game.Send(PlayerSession.StartRun);
        var grid = new GameObject("Grid3").AddComponent<GridSurvivors_BackgroundGrid3>();
        grid.Width = grid.Height = 1;                 // one point, at the grid's origin
        grid.DistanceBetweenGridPoints = Vector2.one;
        grid.EffectRadiusDistance = 10f;
        grid.CurveTest = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        grid.GridPointPrefab = StandIn.Assets.Prefab("GridPoint");
        grid.CameraRef = new GameObject("GridCamera");
        grid.PlayerShip = Ship(new Vector3(4f, 0f, 0f)); // 4 of 10 away: the pulse pulls the point to x = 2.4
        game.Wait(0.1f);
        var point = grid.transform.GetChild(0);

        game.Send("press space", "wait 0.5");         // pulled out in 0.4 s, then 0.1 s of the 0.4 s return
        Assert.InRange(point.localPosition.x, 1.5f, 2.2f);
        game.Send("press space", "wait 0.2");         // a new pulse halfway back out to 2.4
        Assert.InRange(point.localPosition.x, 1.8f, 2.4f);
        Assert.Equal(0, Engine.ExceptionCount);
    }

    [Fact]
    public void GridLinePulsePushesAPointAwayFromTheShipInWorldSpace()
    {
        using var game = new InProcess();
        game.Send(PlayerSession.StartRun);
        var lines = new GameObject("GridLines").AddComponent<GridLineManager>();
        lines.GridLinePrefab = StandIn.Assets.Prefab("GridLine");
        var prefab = lines.GridLinePrefab.AddComponent<GridSurvivors_BackgroundGrid2>();
        prefab.MeshFilterRef = lines.GridLinePrefab.AddComponent<MeshFilter>();
        prefab.MeshRendererRef = lines.GridLinePrefab.AddComponent<MeshRenderer>();
        lines.WorldSize = new Vector2(10f, 10f);      // lines 5 apart from (-5, -5): "Vertical 1" runs up x = 0 from z = -5
        lines.GridLinesDistance = 5f;
        lines.DistanceBetweenVertices = 1f;
        lines.ForceStrength = 600f;                   // Frequence 0: no spring, the push stays
        lines.ForceRadius = 2f;
        lines.CameraRef = new GameObject("GridCamera").AddComponent<Camera>();
        lines.PlayerShip = Ship(new Vector3(1f, 0f, 0f));
        game.Wait(0.1f);

        game.Send("press space", "wait 0.5");
        var line = lines.transform.GetChild(1).GetComponent<GridSurvivors_BackgroundGrid2>(); // "Vertical 1"
        var point = line.GridPoints[5];               // at world (0, 0, 0), 1 unit left of the ship: half the radius
        // 600 * 0.5 / 60^2 per frame for the pulse's 0.1 s, straight left.
        Assert.InRange(point.ModifiedPosition.x, -0.7f, -0.4f);
        Assert.Equal(5f, point.ModifiedPosition.z, 2);
        Assert.Equal(0, Engine.ExceptionCount);
    }
}
