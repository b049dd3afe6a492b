/*
 * Unity component that holds a grid, a slot object, a category and a list of exhibit slot
 * controllers.
 */
using UnityEngine;
using System.Collections.Generic;

public class MuseumExhibitCategoryController : MonoBehaviour
{
	public UIGrid artifactGrid;
	public GameObject artifactSlot;

	private ArtifactCategory m_category;
	
	List<MuseumExhibitSlotController> m_slotControllers;
}
