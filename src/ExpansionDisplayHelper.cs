using UnityEngine;

/// <summary>
/// The display of an expansion plot. The plot is drawn in four quadrants; ExpansionDisplayQuadrant
/// holds the size of the whole display, which a quadrant's corner position is measured by, and the
/// helper sets it from the plot's footprint.
/// </summary>
public class ExpansionDisplayHelper
{
	public static class ExpansionDisplayLayer
	{
		public static class ExpansionDisplayQuadrant
		{
			public static Vector3 Dimensions;
		}
	}

	private EntityController ec;

	public ExpansionDisplayHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public void OnAddedToSimulation()
	{
		ExpansionDisplayLayer.ExpansionDisplayQuadrant.Dimensions = new Vector3(ec.isobody.box.x, ec.isobody.box.y, 0f);
	}
}
