/*
 * Keeps one FloodNode for every world cell in an array indexed [x, y] and sized WorldWidth by
 * WorldHeight. GetOne allocates and fills it, and Clear resets every node in place so a searcher
 * can reuse the same graph between searches instead of reallocating it.
 */
using UnityEngine;

/// <summary>
/// Flood Graph Structure - Used for path finding
/// </summary>
public class FloodGraph
{
    public FloodNode[,] nodes;

    public FloodGraph()
    {
    }

    public void Init()
    {
        nodes = new FloodNode[GlobalVars.WorldWidth,GlobalVars.WorldHeight];

        for ( int x = 0; x < GlobalVars.WorldWidth; x++ )
        {
            for ( int y = 0; y < GlobalVars.WorldHeight; y++ )
            {
                nodes[x,y] = FloodNode.GetOne( x, y );
            }
        }
    }

    public void Clear()
    {
        //Clear graph
        for ( int x = 0; x < GlobalVars.WorldWidth; x++ )
        {
            for ( int y = 0; y < GlobalVars.WorldHeight; y++ )
            {
                // Reset puts costFromStart back to int.MaxValue, which the searcher relies on to
                // accept the first path that reaches a node.
                nodes[x,y].Reset();
            }
        }
    }

    public FloodNode GetNode( int worldX, int worldY )
    {
        // Coordinates outside the world size throw IndexOutOfRangeException.
        return nodes[worldX, worldY];
    }

    public static FloodGraph GetOne()
    {
        FloodGraph graph = new FloodGraph();
        graph.Init();
        return graph;
    }
}
