/*
 * Picks entities under a screen point by converting it to iso space and testing each candidate's
 * body as a padded square with rounded corners. DoesIntersect does the shape test and reports
 * penetration, motion and size; GetBestHit ranks intersecting entities by those values and the
 * current selection, GetCitizens gathers every intersecting citizen, and pickObject wraps
 * GetBestHit and lifts group children to their parent.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class InputHandlerHelper
{
    	private Vector3 GetIsoPos( Vector2 screenPos )
    	{
        		Vector3 isoPos = IsoTransform.screen2Iso( Camera.main.ScreenToWorldPoint( screenPos ) );
        		return isoPos;
    	}

    	/// <summary>
    	/// Reports whether queryPos lies inside the body's padded rounded square; penetrationDist
    	/// grows as the point moves inward, and is float.MinValue when the cheap bounding test
    	/// fails.
    	/// </summary>
    	private bool DoesIntersect(Vector2 queryPos, EntityController ec,
	        float pad, float cornerRadius, Vector2 baseScreenUpOffset, out bool isMoving, out bool isTiny, out float penetrationDist )
    	{
        		// Shortcuts
        		IsoBody body = ec.isobody;

        		// The centre is shifted along the screen-up direction by the body's touchUpOffset.
        		Vector2 c = body.position;
        		c += baseScreenUpOffset * body.touchUpOffset;

        		float halfX = body.box.x * 0.5f;

        		// Clamped so the padded half-size halfX + pad never drops below 0.15: with box.x 2
        		// and pad -2, pad becomes -0.85 and diag 0.15.
        		pad = Mathf.Max( -halfX + 0.15f, pad + body.touchExtraPadding );

        		float diag = halfX + pad;

        		if (queryPos.x < c.x - diag ||
            			queryPos.x > c.x + diag ||
            			queryPos.y < c.y - diag ||
            			queryPos.y > c.y + diag )
        		{
            			isTiny = false;
            			penetrationDist = float.MinValue;
            			isMoving = false;

            			return false;
        		}


        		// At this point intersects is true.

        		DBG.Assert( body.box.x == body.box.y, "body.box.x != body.box.y (" + body.box.x + " !=" + body.box.y + ")" );
        		isTiny = body.box.x <= 1.5f;

        		isMoving = body.speed > 0;



        		// Switch on which points are fucked.  x, y, or both.
        		cornerRadius = Mathf.Min( pad + halfX, Mathf.Max( 0f, cornerRadius + body.touchExtraCornerRadius ));
        		// bigger is the half-size of the inner square whose corners get rounded off;
        		// correctedPos is how far the point lies beyond it on each axis.
        		float bigger = halfX + pad - cornerRadius;

        		Vector2 correctedPos = new Vector2( ( Mathf.Abs( queryPos.x - c.x ) - bigger ), Mathf.Abs( queryPos.y - c.y ) - bigger );


        		bool intersects;
        		// Example: halfX 1, pad 0.5, cornerRadius 0.5 give bigger 1. An offset of (1.3,
        		// 1.3) gives corrected (0.3, 0.3), length about 0.42, so penetration about 0.08
        		// and a hit; (1.45, 1.45) passes the bounding test but its length of about 0.64
        		// misses.
        		if (correctedPos.x > 0 && correctedPos.y > 0)
        		{
            			// Corner issue.
            			penetrationDist = cornerRadius - correctedPos.magnitude;

            			// Rounded rect version
            			intersects = penetrationDist >= 0;
        		}
        		else
        		{
            			// Single edge issue
            			penetrationDist = cornerRadius - Mathf.Max( correctedPos.x, correctedPos.y );
            			// Cannot be negative here, because the bounding test already kept each
            			// axis offset within bigger + cornerRadius.
            			DBG.Assert( penetrationDist >= 0, "penetrationDist = " + penetrationDist + " < 0f" );

            			intersects = true;
        		}


        		return intersects;
    	}

    	// Get best hit according to the heuristics
    	public EntityController GetBestHit( Vector2 screenPos, EntityController currentSelection)
    	{
            using (var scope = new ScopeProfiler("InputHandlerHelper.GetBestHit", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {

        		if( Main.GetInstance().tagQuery == null )
        		{
            			return null;
        		}

        		ReadOnlyCollection<EntityController> list;

        		// In god mode every simulated object is a candidate; otherwise selectable ones,
        		// with troops added outside ship builds when not at a peaceful home.
        		if( Main.godMode )
        		{
            			list = Main.GetInstance().GetObjectsInSimulation().AsReadOnly();
        		}
        		else
        		{
            			list = Main.GetInstance().tagQuery.Get( TagEnum.selectable );

            			if( !Util.IsShipBuild() && !Main.GetInstance().IsAtPeacefulHome() )
            			{
                				var lst = new List<EntityController>( list );
                				lst.AddRange( Main.GetInstance().tagQuery.Get( TagEnum.troop ) );
                				list = lst.AsReadOnly();
            			}
        		}

        		Vector3 isoPos = GetIsoPos( screenPos );

        		float pad = GlobalVars.TouchPadding;
        		float cornerRadius = Mathf.Max( 0f, GlobalVars.TouchCornerRadius );

        		// Unit iso direction of one pixel up the screen, used to shift body centres by
        		// their touchUpOffset.
        		Vector2 baseOffset = ( GetIsoPos( screenPos + new Vector2( 0, 1.0f ) ) - isoPos ).normalized;

        		bool isMoving;
        		bool isTiny;
        		// hitPrior holds the moving flag of the kept entity, isMovingPrior its tiny flag
        		// and hitPriorDistance its penetration.
        		bool hitPrior = false;
        		bool isMovingPrior = false;
        		float hitPriorDistance = float.MinValue;
        		float penetrationDist;

        		EntityController ret = null;


        		foreach( EntityController i in list )
        		{
            			if( i.display.IsHidden() || !i.CanBeSelected() )
            			{
                				continue;
            			}

            			// Shortcuts
            			if( !DoesIntersect( isoPos, i, pad, cornerRadius, baseOffset, out isMoving, out isTiny, out penetrationDist ) )
            			{
                				continue;
            			}

            			// At this point intersects is true.
            			bool isCurrent = currentSelection != null && i == currentSelection;

            			bool isPreviousCurrent = currentSelection != null && ret == currentSelection;

            			// The first hit is taken; the current selection is also given up to any
            			// later non-current hit, so it stays the result only when nothing else
            			// intersects.
            			if( ret == null || (!isCurrent && isPreviousCurrent) )
            			{
                				ret = i;
                				hitPrior = isMoving;
                				isMovingPrior = isTiny;
                				hitPriorDistance = penetrationDist;
            			}
            			else if( !isCurrent )
            			{
                				// Otherwise a moving entity beats a still one, a trap beats a
                				// road, then with equal motion a tiny one beats a large one, and
                				// with both equal the deeper penetration wins; a still entity
                				// never replaces a moving one.
                				if( isMoving && !hitPrior || ( ret.HasTag( TagEnum.road ) && i.HasTag( TagEnum.trap ) ))
                				{
                    					ret = i;
                    					hitPrior = isMoving;
                    					isMovingPrior = isTiny;
                    					hitPriorDistance = penetrationDist;
                				}
                				else if( isMoving == hitPrior )
                				{
                    					// If not a tiny prior but mine is tiny.  Tiny wins.
                    					if( isTiny && !isMovingPrior )
                    					{
                        						ret = i;
                        						isMovingPrior = isTiny;
                        						hitPriorDistance = penetrationDist;
                    					}
                    					else if( isTiny == isMovingPrior )
                    					{
                        						if( penetrationDist > hitPriorDistance )
                        						{
                            							ret = i;
                            							hitPriorDistance = penetrationDist;
                        						}
                    					}
                				}
            			}
        		}

        		return ret;
    	   }
    	}

    	public List<EntityController> GetCitizens( Vector2 screenPos )
    	{
        		if( Main.GetInstance().tagQuery == null )
        		{
            			return null;
        		}

        		List<EntityController> retSet = new List<EntityController>();

        		Vector3 isoPos = GetIsoPos( screenPos );

        		float pad = GlobalVars.TouchPadding;
        		float cornerRadius = Mathf.Max( 0f, GlobalVars.TouchCornerRadius );

        		Vector2 baseOffset = ( GetIsoPos( screenPos + new Vector2( 0, 1.0f ) ) - isoPos ).normalized;

        		bool isMoving;
        		bool isTiny;
        		float penetrationDist;

        		// Unlike GetBestHit there is no CanBeSelected check and no ranking: every visible
        		// citizen whose shape contains the point is added, in query order.
        		foreach( EntityController ec in Main.GetInstance().tagQuery.Get( TagEnum.citizen ) )
        		{
            			if( ec.display.IsHidden() )
                				continue;

            			if( DoesIntersect( isoPos, ec, pad, cornerRadius, baseOffset, out isMoving, out isTiny, out penetrationDist ) )
                				retSet.Add( ec );
        		}

        		return retSet;
    	}

    	public EntityController pickObject( IInput finger, EntityController currentSelection = null )
    	{
        		// The input's Vector2 position is widened to Vector3 for the overload, which hands
        		// it to GetBestHit as a Vector2 again.
        		return pickObject( finger.Position, currentSelection);
    	}

    	public EntityController pickObject( Vector3 screenPos, EntityController currentSelection )
    	{
            using (var scope = new ScopeProfiler("InputHandlerHelper.pickObject", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
            {

        		EntityController closestHit = GetBestHit( screenPos, currentSelection);

        		if( closestHit == null )
        		{
            			return null;
        		}

        		if( closestHit.GetComponent<InputHandler>() )
        		{
            			// We have hit the hud, return early
            			return null;
        		}
        		else
        		{
            			// Group children resolve to their parent, so callers get the parent rather
            			// than the child.
            			GroupChild child = closestHit.GetGroupChild();

            			if( child.isChild )
                				closestHit = child.parent;
        		}

        		return closestHit;
        	}
    	}
}
