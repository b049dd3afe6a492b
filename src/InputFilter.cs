using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Couldn't come up with a better name that wasn't as dumb as 'RayCastHitProcessor'.
/// </summary>
public static class InputFilter
{
    /// <summary>
    /// Init must run before any other member. Until then this is null and every member throws.
    /// </summary>
    static List<Collider> s_whiteList;

    public static bool Enabled
    {
        get
        {
            // Filtering by list applies only while the list is non-empty.
            return s_whiteList.Count > 0;
        }
    }

    public static void Init()
    {
        s_whiteList = new List<Collider>();
    }

    /// <summary>
    /// Duplicates are kept and Blacklist removes one occurrence, so a collider added twice needs
    /// two removals.
    /// </summary>
    public static void Whitelist(Collider collider)
    {
        if (collider == null)
        {
            return;
        }

        s_whiteList.Add(collider);
    }

    public static void Blacklist(Collider collider)
    {
        if (collider == null)
        {
            return;
        }

        s_whiteList.Remove(collider);
    }

    public static void Clear()
    {
        if (s_whiteList.Count == 0)
        {
            return;
        }

        s_whiteList.Clear();
    }

    public static bool IsWhiteListed(RaycastHit hit)
    {
        if (!Enabled)
        {
            // White list is disabled. Everyone's in!
            return true;
        }

        foreach (var whitelistedCollider in s_whiteList)
        {
            if (whitelistedCollider == hit.collider)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// This is where the magic happens.
    /// RailsMgr redirection has priority over the white list for most steps.
    /// There are certain steps that we don't want to redirect. These steps can use white lists.
    /// </summary>
    public static RaycastHit[] ProcessRaycastHits(RaycastHit[] hits)
    {
        // Null in gives null out.
        if(hits == null)
        {
            return null;
        }

        var railsMgr = RailsMgr.Instance;

        List<RaycastHit> whiteListedHits = null;


        bool filtered = false;
        // Filtering needs enabled rails, no persistence error and no popup up. The current step
        // must lack allow_freedom and carry click or filter_raycasts. Otherwise hits pass through
        // unchanged.
        if (railsMgr != null && railsMgr.IsEnabled() && !GlobalVars.inPersistenceError)
        {
            if(WinMgr.GetInstance() == null || !WinMgr.GetInstance().IsPopupUp())
            {
                var currentRailStep = railsMgr.CurrentStep();
                if (currentRailStep != null && !currentRailStep.HasTags(TagEnum.allow_freedom))
                {
                    // We're on a filtering step.
                    if (currentRailStep.HasTags(TagEnum.click) || currentRailStep.HasTags(TagEnum.filter_raycasts))
                    {
                        filtered = true;

                        // A whitelisted collider never goes through the name test. A hit named
                        // like the step object (case-insensitive) returns at once and drops any
                        // whitelisted hits already collected.
                        foreach (var hit in hits)
                        {
                            if (Enabled && IsWhiteListed(hit))
                            {
                                // Allow otherwise filtered hits if the rail step object has a white list.
                                if (whiteListedHits == null)
                                {
                                    whiteListedHits = new List<RaycastHit>(1);
                                }

                                whiteListedHits.Add(hit);
                            }
                            else if (string.Equals(hit.collider.name, currentRailStep.GetGameObjectName(),
                               StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Return early if we find the step object without the white list.
                                return new[] { hit };
                            }

                        }
                    }
                }
            }
        }

        if (filtered)
        {
            // There is no step object in the list of hits or no white list. Return no hits.
            if (whiteListedHits != null)
            {
                // Tracks the deepest of the other visible hits. Starting at int.MinValue lets any
                // whitelisted hit win when there are none.
                var nonNguiDepth = int.MinValue;

                foreach (var hit in hits)
                {
                    var hitBelongsToWhitelist = false;

                    foreach (var whiteListHit in whiteListedHits)
                    {
                        if (hit.Equals(whiteListHit))
                        {
                            hitBelongsToWhitelist = true;
                            break;
                        }
                    }

                    if (hitBelongsToWhitelist)
                    {
                        // We only want to find the depth that isn't on the White list.
                        continue;
                    }

                    // Hidden widgets, widgets whose hitCheck rejects the point, and objects under
                    // a near-transparent UIRect do not block.
                    var hitObject = hit.collider.gameObject;

                    var widget = hitObject.GetComponent<UIWidget>();
                    if (widget != null)
                    {
                        if (!widget.isVisible)
                        {
                            continue;
                        }

                        if (widget.hitCheck != null && !widget.hitCheck(hit.point))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        var rect = hitObject.FindInParents<UIRect>();
                        if (rect != null && rect.finalAlpha < 0.001f)
                        {
                            continue;
                        }
                    }

                    var depth = hitObject.CalculateRaycastDepth();
                    if (depth > nonNguiDepth)
                    {
                        nonNguiDepth = depth;
                    }
                }

                // The first whitelisted hit, in hit order, above everything else wins. Otherwise a
                // filtering step returns an empty array, not null.
                foreach (var whitelistedHit in whiteListedHits)
                {
                    if (whitelistedHit.collider.gameObject.CalculateRaycastDepth() > nonNguiDepth)
                    {
                        return new[] { whitelistedHit };
                    }
                }
            }

            return new RaycastHit[0];
        }

        return hits;
    }
}
