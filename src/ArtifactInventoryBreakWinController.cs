/*
 * Unity component that holds references to the widgets of a window with a horizontally scrolling
 * artifact grid and accept and cancel buttons. It declares fields only and has no behavior of its
 * own.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class ArtifactInventoryBreakWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel subHeaderLabel;
	public UILabel resultLabel;
	
	public GameObject acceptButton;
	public UILabel acceptLabel;
	
	public GameObject cancelButton;
	public UILabel cancelLabel;
	
	public GameObject artifactGrid;
	public GameObject artifactSlot;
	
	public InfiniteHorizontalScrollingGridHelper infScroller = new InfiniteHorizontalScrollingGridHelper();
	/// <summary>
	/// These are public, so values saved in the Unity inspector replace the starting values 9 and
	/// 340.0.
	/// </summary>
	public int bufferSize = 9;
	public double cellWidth = 340.0;
	
	private List<Artifact> m_artifacts = null;
	
	private bool m_requestInFlight = false;
}
