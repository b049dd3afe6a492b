/*
 * Draws the line between two campaign dots: UpdateUI colours it blue when both dots are reachable
 * and grey otherwise, and needs Init first for the manager. OnDrawGizmos lays the line out for
 * editing: rotated toward b, stretched to the a–b distance, placed at a; outside play mode it also
 * labels and renames the edge.
 */
using UnityEngine;

public class CampaignEdgeController : MonoBehaviour
{
	public CampaignDotController a;
	public CampaignDotController b;
	public UISprite line;
	public UILabel label;
	private CampaignMgr m_campaignMgr;
	
	public void Init(CampaignMgr campaignMgr) {
		this.m_campaignMgr = campaignMgr;
	}
	
	private void OnEnable() {
		if(Application.isPlaying) {
			this.label.gameObject.SetActive(false);
		}
	}
	
	public void UpdateUI() {
		if(this.m_campaignMgr.CanBeReached(this.a.GetDot()) && this.m_campaignMgr.CanBeReached(this.b.GetDot())) {
			line.color = new Color(0.0f, 0.6f, 1.0f);
		}
		else {
			line.color = new Color(0.66f, 0.66f, 0.66f);
		}
	}
	
	private void OnDrawGizmos() {
		Vector3 aPos = this.a.transform.localPosition;
		Vector3 bPos = this.b.transform.localPosition;
		Vector3 direction = bPos - aPos;
		Vector2 motion = new Vector2(direction.x, direction.y);
		float angle = Vector2.Angle(Vector2.right, direction);
		// Vector2.Angle only gives 0 to 180 degrees; the cross product's z equals motion.y here,
		// so b below a flips it, e.g. a at (0,0) and b at (0,-10) turn 90 into 270.
		if(Vector3.Cross(Vector2.right, motion).z < 0) {
			angle = 360 - angle;
		}
		Vector3 eulerAngles = new Vector3(0, 0, angle);
		this.line.transform.localEulerAngles = eulerAngles;
		this.label.transform.localEulerAngles = eulerAngles;
		
		Vector3 scale = this.line.transform.localScale;
		scale.x = direction.magnitude;
		this.line.transform.localScale = scale;
		
		aPos.z = -1.0f;
		this.line.transform.localPosition = aPos;
		
		if(Application.isPlaying) {
			this.label.gameObject.SetActive(false);
		}
		else {
			this.label.text = this.a.name + " - " + this.b.name;
			this.label.transform.localPosition = (aPos + bPos) / 2.0f;
			string edgeName = "Edge" + this.a.name + "-" + this.b.name;
			if(this.name != edgeName) {
				this.name = edgeName;
			}
		}
	}
}
