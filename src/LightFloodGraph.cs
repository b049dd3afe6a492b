public class LightFloodNode : IWeightedObject
{
	public int					cost;
	public readonly byte		worldX;
	public readonly byte		worldY;

	public LightFloodNode(byte x, byte y)
	{
		worldX = x;
		worldY = y;
	}

	/// <summary>
	/// Resets the weight to infinity
	/// </summary>
	public void Reset()
	{
		// Any node whose cost is int.MaxValue has not been reached by the flood.
		cost		= int.MaxValue;
	}

	/********************
	 * IWeightedObject
	 *******************/
	public override void SetWeight(int newWeight)
	{
		cost		= newWeight;
	}
	public override int GetWeight()
	{
		return cost;
	}

	public static LightFloodNode GetOne(int worldX, int worldY)
	{
		// Coordinates are stored as bytes, so values above 255 wrap around.
		LightFloodNode node		= new LightFloodNode((byte)worldX, (byte)worldY);
		node.Reset();
		
		return node;
	}
}

/// <summary>
/// Cuts overhead of a normal FloodNode down 
/// </summary>
public class LightFloodGraph
{
	public LightFloodNode[,] nodes;

	public LightFloodGraph()
	{
	}

	/// <summary>
	/// Sets up the graph to look like the world
	/// </summary>
	public void Init()
	{
		nodes		= new LightFloodNode[GlobalVars.WorldWidth, GlobalVars.WorldHeight];
		
		for (int x = 0; x < GlobalVars.WorldWidth; ++x)
		{
			for (int y = 0; y < GlobalVars.WorldHeight; ++y)
			{
				nodes[x, y]		= LightFloodNode.GetOne(x, y);
			}
		}
	}

	/// <summary>
	/// Wipes the graph nodes clean of weights
	/// </summary>
	public void Clear()
	{
		for (int x = 0; x < GlobalVars.WorldWidth; ++x)
		{
			for (int y = 0; y < GlobalVars.WorldHeight; ++y)
			{
				nodes[x, y].Reset();
			}
		}
	}

	/// <summary>
	/// Get the node at specified world position
	/// </summary>
	/// <returns>The node.</returns>
	/// <param name="worldX">World pos X.</param>
	/// <param name="worldY">World pos Y.</param>
	public LightFloodNode GetNode(int worldX, int worldY)
	{
		return nodes[worldX, worldY];
	}

	public static LightFloodGraph GetOne()
	{
		LightFloodGraph graph		= new LightFloodGraph();
		graph.Init();
		
		return graph;
	}
}

public class Landmark
{
	private LightFloodGraph				mFloodGraph;
	private int							m_X;
	private int							m_Y;
	
	/// <summary>
	/// One queue is shared by all landmarks, so UpdateCosts must not run on two landmarks at the
	/// same time.
	/// </summary>
	private static APriorityQueue		mSharedPriQueue		= BinaryTreePriorityQueue.GetOne();
	
	public Landmark(int worldX, int worldY)
	{
		m_X						= worldX;
		m_Y						= worldY;
		
		// GetOne already calls Init, so calling Init again here builds a second set of nodes.
		mFloodGraph				= LightFloodGraph.GetOne();
		mFloodGraph.Init();
	}

	//	mFloodGraph gets initialized with the pathCost from m_X, m_Y to every cell on the map.
	public int GetCost(int worldX, int worldY)
	{
		return mFloodGraph.GetNode(worldX, worldY).GetWeight();
	}

	/// <summary>
	/// This is a Dijkstra flood from the landmark cell that fills every node with its lowest path
	/// cost.
	/// </summary>
	public void UpdateCosts(World world, UnitNodeCostData.CostFunction costFunction)
	{
		mSharedPriQueue.Clear();
		mFloodGraph.Clear();
		
		LightFloodNode startNode	= mFloodGraph.GetNode(m_X, m_Y);
		startNode.cost				= 0;
		
		mSharedPriQueue.Add(startNode);

		FloodNode tempFloodNode = new FloodNode(0, 0);

		while (mSharedPriQueue.Count() > 0)
		{
			LightFloodNode neighborMe			= (LightFloodNode)mSharedPriQueue.PopBest();

			for (int hori = -1; hori < 2; hori++)
			{
				int newHoriCoord				= neighborMe.worldX + hori;
				// The bounds are fixed at 60 rather than the world size. A world smaller than 60
				// would index outside the node array.
				if (newHoriCoord < 0 || 60 <= newHoriCoord)
					continue;

				for (int vert = -1; vert < 2; vert++)
				{
					int newVertCoord			= neighborMe.worldY + vert;
					if (newVertCoord < 0 || 60 <= newVertCoord ||
						(hori == 0 && vert == 0))		//skip center
						continue;

					LightFloodNode neighbor		= mFloodGraph.GetNode(newHoriCoord, newVertCoord);
					
					bool diagonal = hori != 0 && vert != 0;

					tempFloodNode.worldX = neighbor.worldX;
					tempFloodNode.worldY = neighbor.worldY;
					GridCostParameters gcp = new GridCostParameters(tempFloodNode, diagonal, true);

					int newCost = costFunction(gcp);
					// The cost is charged for entering the neighbour, and diagonal moves are
					// flagged for the cost function.
					newCost += neighborMe.cost;

					int oldCost							= neighbor.cost;
					if (newCost < oldCost) //only add to the queue if our new cost is less than what we had.
					{
						neighbor.cost					= newCost;
						// A node still at infinity has never been queued, so it is added.
						// Otherwise its priority is updated.
						if (oldCost == int.MaxValue)
						{
							mSharedPriQueue.Add(neighbor);
						}
						else
						{
							mSharedPriQueue.UpdateOrAdd(neighbor, newCost);
						}
					}
				}
			}
		}
	}
}

public class LandmarkSet
{
	private Landmark[]		mLandmarkArray;
	public int				mNumValidLandmarks;

	public LandmarkSet()
	{
		// There is room for four landmarks, and indices of 4 or more throw.
		mLandmarkArray		= new Landmark[4];
	}

	public Landmark GetLandmark(int index)
	{
		if (index < mNumValidLandmarks)
			return mLandmarkArray[index];
		return null;
	}

	public void InitLandmark(int worldX, int worldY, int landmarkIndex)
	{
		mLandmarkArray[landmarkIndex]		= new Landmark(worldX, worldY);
	}

	//costFunction is passed to each Landmarks UpdateCosts()
	public void UpdateLandmark(int landmarkIndex, World world, UnitNodeCostData.CostFunction costFunction)
	{
		mLandmarkArray[landmarkIndex].UpdateCosts(world, costFunction);
		// Only landmarks below mNumValidLandmarks are returned, so landmarks are expected to be
		// updated in index order.
		if (landmarkIndex >= mNumValidLandmarks)
			mNumValidLandmarks = landmarkIndex + 1;
	}
	
	/// <summary>
	/// Marks every landmark invalid without clearing the stored costs.
	/// </summary>
	public void MarkDirty()
	{
		mNumValidLandmarks		= 0;
	}
}
