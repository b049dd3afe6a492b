/*
 * Reads notification categories from XML, each holding its id and the ids of its notifications,
 * and finds a category by id.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationConfig
{
	public List<NotificationCategoryConfig> categories;
	
	public NotificationConfig()
	{

	}
	
	public static NotificationConfig GetByXml(BXmlNode node) 
	{
		NotificationConfig result = new NotificationConfig();
		result.categories = new List<NotificationCategoryConfig>();
		foreach (BXmlNode child in node.FindChildren("category")) 
		{
			result.categories.Add(NotificationCategoryConfig.GetByXml(child));
		}
		
		return result;
	}

	public NotificationCategoryConfig GetById(TagEnum id)
	{
		// Categories keep XML order, so for a duplicated id the first one is returned.
		for (int i = 0; i < categories.Count; ++i)
		{
			NotificationCategoryConfig notificationCat = categories[i];
			if (notificationCat.id == id)
			{
				return notificationCat;
			}
		}
		// An unknown id yields a new category with a default id and a null notifications list,
		// never null.
		return new NotificationCategoryConfig();
	}
}


public class NotificationCategoryConfig
{
	public TagEnum id;
	public List<TagEnum> notifications;
	
	public NotificationCategoryConfig()
	{

	}
	
	public static NotificationCategoryConfig GetByXml(BXmlNode node)
	{
		NotificationCategoryConfig result = new NotificationCategoryConfig();
		result.id = Util.BXmlTagEnumNoEdit(node, "id");
		result.notifications = new List<TagEnum>();
		
		foreach (BXmlNode child in node.FindChildren("notification"))
		{
			// Notification ids keep XML order, and duplicates are kept.
			result.notifications.Add(Util.BXmlTagEnumNoEdit(child, "id"));
		}
		
		return result;
	}
}
