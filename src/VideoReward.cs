/*
 * Value type pairing a reward tag string with an integer amount.
 */
using UnityEngine;
using Prime31;

public struct VideoReward
{
	public string tag;
	public int amount;

	public VideoReward(string tag, int amount)
	{
		this.tag = tag;
		this.amount = amount;
	}
}
