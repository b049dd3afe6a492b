/*
 * Turns a held button into repeated clicks that come faster the longer it is held. OnPress resets
 * the timers on both press and release; while pressed, Update grows an accumulator each frame and
 * raises the ready flag once it reaches the click interval. The flag stays set until RegisterClick
 * clears it, restarts the accumulator, plays the click sound and pulses the button's scale.
 */
using UnityEngine;

public class ButtonRepeater : MonoBehaviour
{
	private bool m_pressed;
	private double m_lastClickTime = 0;
	private double m_totalTimeActive = 0;
	private bool m_isActive;
	private float m_repeatHoldTime;
	private float m_repeatHoldTimeLeft;
	private bool m_clickReady;
	
	private double m_clickEverySec = 0.5;
	private double m_acceleration = 20.0;
	
	public void Reset() {
		m_repeatHoldTimeLeft = 0.0f;
		m_pressed = false;
		m_lastClickTime = 0;
		m_totalTimeActive = 0;
		m_clickReady = false;
	}
	
	public void SetRate(double rate) {
		m_clickEverySec = rate;
	}
	
	public void SetAcceleration(double accel) {
		m_acceleration = accel;
	}
	
	public bool IsPressed() { return m_pressed; }
	public double GetLastClickTime() { return m_lastClickTime; }
	public bool IsActive() { return m_isActive; }
	
	public void OnPress(bool state) {
		m_repeatHoldTimeLeft = m_repeatHoldTime;
		
		m_pressed = state;
		m_lastClickTime = 0;
		m_totalTimeActive = 0;
		m_clickReady = false;
	}
	
	public bool IsClickReady() {
		return m_clickReady;
	}
	
	public void RegisterClick() {
		m_isActive = true;
		
		m_clickReady = false;
		m_lastClickTime = 0;
		
		AudioMgr.Play(TagEnum.ui_click);
		
		TweenScale.Begin(this.gameObject, 0.1f, new Vector3(1.1f, 1.1f, 1.0f)).onFinished.Add(
			new EventDelegate(() => {
				TweenScale.Begin(this.gameObject, 0.1f, Vector3.one);
			}));
	}
	
	public void Update() {
		if(m_pressed) {
			float dt = Time.deltaTime;
			m_repeatHoldTimeLeft -= dt;
			m_totalTimeActive += dt;
			if(m_repeatHoldTimeLeft <= 0.0f) {
				// The extra term grows with the square of hold time: with acceleration 20, after 2
				// s each frame adds 4 / 20 = 0.2 on top of dt, so a 0.5 s interval is reached
				// within about three frames.
				m_lastClickTime += dt + (m_totalTimeActive*m_totalTimeActive/m_acceleration);
				if(m_lastClickTime >= m_clickEverySec) {
					m_clickReady = true;
				}
			}
		}
		else {
			m_isActive = false;
		}
	}
}
