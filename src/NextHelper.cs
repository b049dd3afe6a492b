/*
 * Adds a "next" action icon that cycles selection through the entities sharing this entity's tag,
 * or the configured override tag, skipping any below their own minimum level. The action unselects
 * the current entity, selects the next and centres the camera on it.
 */
using System.Collections.Generic;
using System;

public class NextHelper
{
	private EntityController ec;

	public NextHelper(EntityController ec)
	{
		this.ec = ec;
	}

	public NextHelperConfig Config()
	{
		return ec.c.nextHelperConfig;
	}

	public void FillActionIconDataList(List<ActionIconData> actionIconDataList)
	{
		if (ec.GetLevel() < Config().minLevel)
		{
			return;
		}
		
		TagEnum nextTag = (Config().tagOverride == TagEnum.None) ? ec.entityId : Config().tagOverride;
		List<EntityController> entityList = new List<EntityController>(Main.GetInstance().tagQuery.Get(nextTag));
		// Remove entities that are not unlocked
		entityList.RemoveAll(e => e.GetLevel() < e.c.nextHelperConfig.minLevel);
		
		if (entityList.Count > 1)
		{
			int currentIndex = entityList.IndexOf(ec);
			// Wraps to the first entity after the last, e.g. with three entities index 2 goes to
			// 0; if this entity is not in the list, IndexOf gives -1 and the first entry is
			// chosen.
			int nextIndex = currentIndex < entityList.Count - 1 ? currentIndex + 1 : 0;
			EntityController nextEntity = entityList[nextIndex];
			
			ActionIconData actionIconData = new ActionIconData();
			
			actionIconData.id = "action_next";
			actionIconData.title = Main.GetInstance().miscMessagesMgr.GetWithLoc("action_next");
			actionIconData.icon = Tag.GetStringFromTag(nextEntity.entityId);
			actionIconData.action = () => 
				{
					Main.GetInstance().inputHandler.DoUnselect();
					Main.GetInstance().inputHandler.DoSelect(nextEntity);
					Util.CenterCameraOnIsoPosition(nextEntity.isobody.position, () => {} );
				};

			actionIconDataList.Add(actionIconData);
		}
	}
}
