/*
 * Holds one grid cell's search state: byte coordinates, eight boolean properties packed into a
 * single flags byte, a parent link stored as coordinates, and the g and h costs. ParentX set to
 * 255 means there is no parent, so GetParent returns null and HasParent is false. The priority
 * queue ranks nodes through GetWeight and SetWeight, which read and write costToEnd.
 */
using UnityEngine;

/// <summary>
/// Flood Graph Structure - Used for path finding
/// </summary>
public class FloodNode : IWeightedObject
{
    /// <summary>
    /// Each mask is one bit and matches the bit layout listed for flags below.
    /// </summary>
    const byte BLOCKED_BITMASK = 1;
    const byte BUILDING_BITMASK = 2;
    const byte GATE_BITMASK = 4;
    const byte ROAD_BITMASK = 8;
    const byte EXPANSION_BITMASK = 16;
    const byte WALL_BITMASK = 32;
    const byte PARTIAL_BITMASK = 64;
    const byte VISITED_BITMASK = 128;
    /// <summary>
    /// A clear uses 255 minus the mask as the complement; for the gate bit, 255 - 4 = 251
    /// (11111011), so the AND clears bit 2 and keeps every other flag.
    /// </summary>
    const byte INVERT_BITS_MASK = 255;
    /// <summary>
    /// A node at x = 255 could not be told apart from "no parent", so parent links only work for x
    /// below 255.
    /// </summary>
    const byte PARENTX_NULL_VALUE = 255;

    public byte worldX;                 //Grid Position
    public byte worldY;

    // bit flags used for all the bool members
    //  0              = not blocked or blocked for particular unit (collision)
    //  1              = building
    //  2              = gate
    //  3              = road
    //  4              = expansion
    //  5              = wall
    //  6              = partial
    //  7              = visited
    private byte flags;

    public byte ParentX = PARENTX_NULL_VALUE;                  //Parent Position - parent is the previous node in the path we're building
    /// <summary>
    /// Read only while ParentX is not the sentinel.
    /// </summary>
    public byte ParentY = 0;
    /// <summary>
    /// FloodSearcher accepts a new path only when its g is lower than this value.
    /// </summary>
    public int costFromStart = 0;      //Cost from start - this is 'g'
    /// <summary>
    /// FloodSearcher stores the full estimate g + h here, and that is the value the queue orders
    /// by.
    /// </summary>
    public int costToEnd = 0;          //Cost to end - this is 'h'

    /// <summary>
    /// Create a Node with worldX and worldY set to x and y
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    public FloodNode(byte x, byte y)
    {
        worldX = x;
        worldY = y;
    }

    public bool blocked
    {
        get { return ( ( flags & BLOCKED_BITMASK ) != 0 ); }
        set {
            if ( value )
                flags |= BLOCKED_BITMASK;
            else
                flags &= (byte)( INVERT_BITS_MASK - BLOCKED_BITMASK );
        }
    }

    public bool building
    {
        get { return ( ( flags & BUILDING_BITMASK ) != 0 ); }
        set {
            if ( value )
                flags |= BUILDING_BITMASK;
            else
                flags &= (byte)( INVERT_BITS_MASK - BUILDING_BITMASK );
        }
    }

    public bool gate
    {
        get { return ( ( flags & GATE_BITMASK ) != 0 ); }
        set {
            if ( value )
                flags |= GATE_BITMASK;
            else
                flags &= (byte)( INVERT_BITS_MASK - GATE_BITMASK );
        }
    }

    public bool road
    {
        get { return ( ( flags & ROAD_BITMASK ) != 0 ); }
        set {
            if ( value )
                flags |= ROAD_BITMASK;
            else
                flags &= (byte)( INVERT_BITS_MASK - ROAD_BITMASK );
        }
    }

    public bool expansion
    {
        get { return ( ( flags & EXPANSION_BITMASK ) != 0 ); }
        set {
            if ( value )
                flags |= EXPANSION_BITMASK;
            else
                flags &= (byte)( INVERT_BITS_MASK - EXPANSION_BITMASK );
        }
    }

    public bool wall
    {
        get { return ( ( flags & WALL_BITMASK ) != 0 ); }
        set {
            if ( value )
                flags |= WALL_BITMASK;
            else
                flags &= (byte)( INVERT_BITS_MASK - WALL_BITMASK );
        }
    }

    public bool @partial
    {
        get { return ( ( flags & PARTIAL_BITMASK ) != 0 ); }
        set {
            if ( value )
                flags |= PARTIAL_BITMASK;
            else
                flags &= (byte)( INVERT_BITS_MASK - PARTIAL_BITMASK );
        }
    }

    public bool visited
    {
        get { return ( ( flags & VISITED_BITMASK ) != 0 ); }
        set {
            if ( value )
                flags |= VISITED_BITMASK;
            else
                flags &= (byte)( INVERT_BITS_MASK - VISITED_BITMASK );
        }
    }

    public bool HasParent
    {
        get { return ( ParentX != PARENTX_NULL_VALUE ); }
    }

    public void Reset()
    {
        // Clearing flags also clears visited, which FloodSearcher uses to skip nodes that are
        // already settled.
        flags = 0;

        ParentX = PARENTX_NULL_VALUE;
        // int.MaxValue makes any real path cost compare lower, so the first route that reaches the
        // node always gets recorded.
        costFromStart = int.MaxValue;
        costToEnd = 0;
    }

    public override void SetWeight( int newWeight )
    {
        costToEnd = newWeight;
    }

    public override int GetWeight()
    {
        return costToEnd;
    }

    public static FloodNode GetOne( int worldX, int worldY )
    {
        // The byte casts keep only the low 8 bits, so coordinates above 255 wrap.
        FloodNode node = new FloodNode( (byte)worldX, (byte)worldY );
        // Reset is needed because the field initialisers leave costFromStart at 0, which would
        // stop any path from being recorded.
        node.Reset();
        return node;
    }

    public void SetParent( FloodNode parent )
    {
        if ( parent != null )
        {
            ParentX = parent.worldX;
            ParentY = parent.worldY;
        }
        else
        {
            // ParentY keeps its old value; it is ignored while ParentX is the sentinel.
            ParentX = PARENTX_NULL_VALUE;
        }
    }

    public FloodNode GetParent( FloodGraph graph )
    {
        if ( ParentX != PARENTX_NULL_VALUE )
        {
            // Parent coordinates are resolved in the graph passed in, which is expected to be the
            // graph this node belongs to.
            return graph.GetNode( ParentX, ParentY );
        }
        else
        {
            return null;
        }
    }

    public FloodNode GetParent( FloodSearcher searcher )
    {
        return GetParent( searcher.FloodGraph );
    }
}
