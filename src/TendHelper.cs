/*
 * Tracks tending state for one entity: a tend count, plus the time and message id of its pending
 * speed-up request. State lives in a nested Data object that GetSaveObject writes out as strings
 * and LoadObject rebuilds. CancelCurrentSpeedUpRequest asks the server to delete the pending
 * request message using the stored id, time and the owner's clan room.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Variables = System.Collections.Generic.Dictionary<string, object>;

public class TendHelper
{
	private EntityController ec;

	#region Save Data

	public class Data
	{
		public int m_numTends;
		public double m_lastSpeedUpRequestTime;
		public string m_currentmessageId;
	}
	private Data m_data;

	#endregion Save Data

	public TendHelper(EntityController ec)
	{
		this.ec = ec;
		m_data = new Data();
	}

	public void ResetTends()
	{
		m_data.m_numTends = 0;
		m_data.m_lastSpeedUpRequestTime = 0;
		m_data.m_currentmessageId = null;
	}

	public int GetNumTends()
	{
		return m_data.m_numTends;
	}

	public void AddTend()
	{
		m_data.m_numTends++;
	}

	public string GetCurrentSpeedUpRequest()
	{
		return m_data.m_currentmessageId;
	}

	public void CancelCurrentSpeedUpRequest()
	{
		// Nothing is sent when no request id is stored; the stored id is left in place after the
		// delete is sent.
		if (m_data.m_currentmessageId != null)
		{
			SpeedUpRequestMessage speedReqMessage = new SpeedUpRequestMessage();
			speedReqMessage.message = new CoreMessage();
			speedReqMessage.message.id = m_data.m_currentmessageId;
			speedReqMessage.message.time = m_data.m_lastSpeedUpRequestTime;
			speedReqMessage.message.type = CoreMessage.Type.SPEED_UP_REQUEST;
			// The room is the owning player's clan id, taken from the entity's player model.
			speedReqMessage.message.roomId = ec.pm.GetClanId2();

			Main.GetInstance().GetServer().DeleteMessage(speedReqMessage,
				delegate()
				{
					return;
				}
			);
		}
	}

	public void SetCurrentSpeedUpRequest(string messageId)
	{
		m_data.m_currentmessageId = messageId;
	}

	public void SetLastSpeedupRequestTime(double time)
	{
		m_data.m_lastSpeedUpRequestTime = time;
	}

	public double GetLastSpeedupRequestTime()
	{
		return m_data.m_lastSpeedUpRequestTime;
	}


	public object GetSaveObject()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		// Numbers are stored as strings written with the current culture, which is why LoadObject
		// accepts a comma decimal separator.
		data["m_numTends"] = m_data.m_numTends.ToString();
		data["m_lastSpeedUpRequestTime"] = m_data.m_lastSpeedUpRequestTime.ToString();
		// The id key is left out when there is no pending request.
		if (m_data.m_currentmessageId != null)
		{
			data ["m_currentmessageId"] = m_data.m_currentmessageId.ToString();
		}
		return data;
	}

	public void LoadObject(object obj)
	{
		var data = obj as Dictionary<string, object>;
		// State is replaced even when the count is not a string, leaving all fields at their
		// defaults.
		m_data = new Data();

		if (data["m_numTends"] is string)
		{
			m_data.m_numTends = Int32.Parse((string)data["m_numTends"]);
			// Commas become dots before invariant parsing, e.g. "12,5" loads as 12.5.
			m_data.m_lastSpeedUpRequestTime = Double.Parse(((string)data["m_lastSpeedUpRequestTime"]).Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
			object currMessageId;
			if (data.TryGetValue("m_currentmessageId", out currMessageId)) {
				string messageIdString = (string)currMessageId;
				// A stored "0" counts as no pending request, leaving the id null.
				if (messageIdString != "0") {
					m_data.m_currentmessageId = messageIdString;
				}
			}
		}
	}
}
