/*
 * Unity component that holds references for an artifact window. The window has two experience
 * progress bars, experience and fragment labels, level-up and cancel buttons, and a scrolling
 * artifact grid. It also has a fragments subwindow with arrays of add and subtract buttons and
 * labels. The code only declares state: the current artifact, artifact lists and integer counters,
 * which all start at zero or null.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class ArtifactLevelUpAddXPWinController : MonoBehaviour
{
	public UILabel xpLabel;
	public UIProgressBar currentExpProgressBar;
	public UIProgressBar nextExpProgressBar;
	public UILabel xpHeader;
	public UILabel currentFragments;
	public UILabel addedFragments;
	
	public GameObject addFragmentsButton;
	public GameObject hideFragmentsButton;
	
	public GameObject cancelButton;
	public UILabel cancelLabel;
	
	public GameObject levelUpButton;
	private UIButton levelUpButtonUI;
	public UILabel levelUpLabel;
	
	public GameObject artifactGrid;
	public GameObject artifactSlot;
	
	public InfiniteHorizontalScrollingGridHelper infScroller = new InfiniteHorizontalScrollingGridHelper();
	/// <summary>
	/// These are private and have no SerializeField attribute, so Unity does not serialize them and
	/// the starting values 9 and 400.0 are always used.
	/// </summary>
	private int bufferSize = 9;
	private double cellWidth = 400.0;
	
	public GameObject addFragmentsWin;
	
	public UILabel addFragTotalLabel;
	
	public GameObject[] subtractButtons;
	private UIButton[] subtractButtonUIs;
	public UILabel[] subtractLabels;
	
	public GameObject[] addButtons;
	private UIButton[] addButtonUIs;
	public UILabel[] addLabels;
	
	private Artifact m_artifact = null;
	private List<Artifact> m_artifacts;
	private List<Artifact> m_artifactsToBreak;
	
	private int m_xpNeeded = 0;
	private int m_totalXPNeeded = 0;
	private int m_levelIncrease = 0;
	
	private int m_fragmentsCurrency = 0;
	
	private int m_fragmentsArtifacts = 0;
	
	private bool m_requestInFlight = false;
}
