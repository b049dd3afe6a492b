/*
 * Empty class with no fields or methods; it holds no data.
 */
using UnityEngine;

public class CampaignPermutationData {
}
