using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
	// The grid's directions (moves, pushes of Blast, facing of players and vortexes rest on them).
	public class GridRulesTests : RulesFixture
	{
		[Fact]
		public void EightDirectionsRunClockwiseFlipBetweenNeighboursAndMatchRotations()
		{
			Application.LoadLevel(GameResources.GetLevel(211).SceneName);
			var grid = NavGrid.Instance;
			var center = grid.GetNode(5, 5);
			var direction = NavLocalDirection.ZPluss;
			var clockwise = new[] { (0, 1), (1, 1), (1, 0), (1, -1), (0, -1), (-1, -1), (-1, 0), (-1, 1) };
			foreach (var (dx, dy) in clockwise)
			{
				var neighbour = grid.GetNode(5 + dx, 5 + dy);
				Assert.Same(neighbour, center.GetNeighbourInDirection(direction));
				Assert.Equal(direction, center.GetDirectionTo(neighbour));
				Assert.Equal(direction.Flip(), neighbour.GetDirectionTo(center));
				// Blast pushes along the direction its rotation away from the caster gives, then along the grid line.
				var away = (neighbour.transform.position - center.transform.position).XZ();
				Assert.Equal(direction, Quaternion.LookRotation(away).ToDirection(22.55f));
				Assert.True(Vector3.Angle(away, direction.ToRotation() * Vector3.forward) < 0.1f);
				Assert.Equal(new[] { neighbour, grid.GetNode(5 + 2 * dx, 5 + 2 * dy) }, center.GetNeighboursInDirection(direction, 2, NavLinkFlag.Walkable));
				direction = direction.NextClockwise();
			}
			Assert.Equal(NavLocalDirection.ZPluss, direction);
			Assert.Equal(NavLocalDirection.None, center.GetDirectionTo(grid.GetNode(6, 7)));
			Assert.Empty(grid.GetNode(0, 0).GetNeighboursInDirection(NavLocalDirection.XMinus, 3, NavLinkFlag.Walkable));
		}
	}
}
