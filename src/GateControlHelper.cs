/*
 * Opens gates for a moving entity. SetGatesForPath queues the gates on its path, and FixedUpdate
 * opens the front gate when the squared distance drops below 2 and closes it once it exceeds 2. At
 * most one gate is held open at a time.
 */
using System.Collections.Generic;
using UnityEngine;

public class GateControlHelper {
	public EntityController ec;
	private List<EntityController> m_gates;
	private EntityController m_openedGate;
	
	public GateControlHelper(EntityController ec) {
		this.ec = ec;
		m_gates = new List<EntityController>();
	}
	
	public void Reset() {
		m_gates.Clear();
		if(m_openedGate != null) {
			m_openedGate.OpenGate(false);
		}
		m_openedGate = null;
	}
	
	public void SetGatesForPath(IList<EntityController> gates) {
		m_gates.Clear();
		m_gates.AddRange(gates);
		// If the new path starts with the gate already open, that gate is closed and forgotten so
		// the next tick can reopen it and take it off the queue.
		if(m_openedGate != null && m_gates.Count > 0 && m_openedGate == m_gates[0]) {
			m_openedGate.OpenGate(false);
			m_openedGate = null;
		}
	}
	
	public void OnDeath() {
		Reset();
	}
	
	public void FixedUpdate() {
		if(m_openedGate != null) {
			float dist = Vector3.SqrMagnitude(ec.isobody.position - m_openedGate.isobody.position);
			if(dist > 2) {
				m_openedGate.OpenGate(false);
				m_openedGate = null;
			}
		}
		
		if(m_openedGate == null && m_gates.Count > 0) {
			EntityController gate = m_gates[0];
			float dist = Vector3.SqrMagnitude(ec.isobody.position - gate.isobody.position);
			if(dist < 2) {
				m_openedGate = gate;
				m_openedGate.OpenGate(true);
				m_gates.RemoveAt(0);
			}
		}
	}
}
