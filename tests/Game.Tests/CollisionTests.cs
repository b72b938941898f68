/*
 * Tests of the level's collision queries on the level the fixture loads. They cover ray casts onto
 * the floor and onto wall 2, pushing a sphere out of that wall, and routing around a wall on the
 * navigation mesh with a budget of one route.
 */
using Microsoft.Xna.Framework;
using IxdaTra;
using DataContent;
using Xunit;

[Collection("Game")]
public sealed class CollisionTests
{
    private readonly GameFixture fixture;

    public CollisionTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// The end is derived as start plus the normalized direction times length, and
    /// PreComputeParameters is called last, once the other fields are set.
    /// </summary>
    private static IntersectSegmentParams Segment(Vector3 start, Vector3 direction, float length)
    {
        IntersectSegmentParams segment = new IntersectSegmentParams();
        segment.OnlyWalkable = true;
        segment.SegmentStart = start;
        segment.SegmentDirection = Vector3.Normalize(direction);
        segment.SegmentLength = length;
        segment.SegmentEnd = start + segment.SegmentDirection * length;
        segment.PreComputeParameters();
        return segment;
    }

    [Fact]
    public void RaysHitTheNearestSurfaceOfTheLevelOrNothing()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            // Straight down from 80 units up, so the floor at y 0 is hit 80 units along the
            // 500-unit segment.
            IntersectSegmentParams down = Segment(new Vector3(300, 80, 300), -Vector3.UnitY, 500);
            Assert.Equal(MaterialType.Concrete, LevelOutside.RayCast(0, ref down));
            Assert.Equal(0, down.hitPosition.Y, 2);
            Assert.Equal(80, down.hitDistance, 2);

            // Wall 2 stands at (1500, 100, -1500), 100 deep: its near face is at z = -1550.
            IntersectSegmentParams across = Segment(new Vector3(1500, 80, -2000), Vector3.UnitZ, 1000);
            int marks = Stickers.Marks.Count;
            // The extra true argument leaves one sticker mark at the hit; LevelOutside.Reset and
            // then Stickers.Update empty the marks again.
            Assert.Equal(MaterialType.Concrete, LevelOutside.RayCast(0, ref across, true));
            // From z -2000 to the near face at -1550 is 450 units.
            Assert.Equal(450, across.hitDistance, 2);
            Assert.Equal(-1550, across.hitPosition.Z, 2);
            Assert.Equal(marks + 1, Stickers.Marks.Count);
            LevelOutside.Reset();
            Stickers.Update(Vector3.Zero, 30, 0);
            Assert.Empty(Stickers.Marks);

            // At 300 units up the ray passes over the wall; a miss gives MaterialType.None, the
            // full 1000 as distance and the segment end as hit position.
            IntersectSegmentParams over = Segment(new Vector3(1500, 300, -2000), Vector3.UnitZ, 1000);
            Assert.Equal(MaterialType.None, LevelOutside.RayCast(0, ref over));
            Assert.Equal(1000, over.hitDistance, 2);
            Assert.Equal(over.SegmentEnd, over.hitPosition);
        });
    }

    [Fact]
    public void SphereIsPushedOutOfTheWallItOverlaps()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            // The centre is 20 units in front of the face at z -1550, so a radius of 36 reaches
            // -1534, 16 units into the wall; the sphere is moved to -1550 - 36 = -1586, a push of
            // -16 on Z.
            BoundingSphere sphere = new BoundingSphere(new Vector3(1500, 128, -1570), 36);
            Vector3 push = Vector3.Zero;
            Assert.True(LevelOutside.SphereIntersect(ref sphere, ref push));
            Assert.Equal(-1586, sphere.Center.Z, 2);
            Assert.Equal(-16, push.Z, 2);

            BoundingSphere clear = new BoundingSphere(new Vector3(0, 128, 0), 36);
            Assert.False(LevelOutside.SphereIntersect(ref clear, ref push));
        });
    }

    [Fact]
    public void RouteGoesRoundTheWallsToTheGoal()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            Vector3 start = new Vector3(-1500, 0, -2500);
            Vector3 end = new Vector3(-1500, 0, -500);
            Vector3[] route = new Vector3[64];
            // Only one route may be planned, so this first GetPath succeeds and the identical call
            // below, with the budget spent, returns 0 points.
            dtStatNavMesh.MaxRoutesThisUpdate = 1;
            int count = LevelBaseMenu.NavigationMesh.GetPath(ref start, ref end, BaseData.routePolys, route, true);
            // The last point is the goal itself, and the whole route has 2 to 4 points.
            Assert.Equal(end, route[count - 1]);
            Assert.InRange(count, 2, 4);
            // The straight line crosses the wall's cell, so the route turns at one of its corners.
            Assert.True(route[0].X == -2000 || route[0].X == -1000);

            Assert.Equal(0, LevelBaseMenu.NavigationMesh.GetPath(ref start, ref end, BaseData.routePolys, route, true));
        });
    }
}
