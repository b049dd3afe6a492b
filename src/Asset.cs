/*
 * Hides the renderer while any Hide call is still unmatched by a Show. Example: after two Hides
 * and one Show it stays hidden, and extra Shows cannot push the count below zero.
 */
using UnityEngine;

public class Asset : MonoBehaviour
{
	private int m_hideCounter;

	private void Awake()
	{
		this.m_hideCounter = 0;
	}

	public void Hide()
	{
		m_hideCounter++;
		UpdateMe();
	}

	public void Show()
	{
		m_hideCounter--;
		if ( m_hideCounter < 0 )
		{
			m_hideCounter = 0;
		}

		UpdateMe();
	}

	public void UpdateMe()
	{
		if ( m_hideCounter > 0 )
		{
			GetComponent<Renderer>().enabled = false;
		}
		else
		{
			GetComponent<Renderer>().enabled = true;
		}
	}
}
