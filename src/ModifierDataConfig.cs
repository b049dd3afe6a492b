/*
 * Turns modifier XML into a ModifierManager. The public GetByXml builds one ModifierDataItem per
 * modifier child through the private overload, then hands the list to Initialize. Each item
 * combines a category, a source, conditions made of tags and logic, and meta targets. The
 * string-to-enum helpers convert attribute text and, when parsing fails, log the error and fall
 * back to a default. One condition list is shared by every modifier read in a single call and is
 * passed to ModifierCondition.Factory.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Modifiers;

public class ModifierDataConfig
{
	// Convert category, operator, source type from string to Enum

	public static EModCategory StringToModCategory(string str)
	{
		// The string is lowercased before an exact, case-sensitive Enum.Parse, so "Building"
		// becomes "building" and matches only a member spelled that way. A null string, an empty
		// string or an unknown name lands in the catch, is logged as an error, and none is
		// returned.
		EModCategory category = EModCategory.none;   // default
		
		try
		{
			str = str.ToLower();
			category = (EModCategory)Enum.Parse(typeof(EModCategory), str);
		}
		catch (Exception e)
		{
			DBG.Log(e.Message, DBG.LogSeverity.ERROR);
		}
		
		return category;
	}

	public static EModMathType StringToModMathType(string str)
	{
		// Uses the same lowercase-then-parse pattern and returns none on failure.
		EModMathType modType = EModMathType.none;   // default
		
		try
		{
			str = str.ToLower();
			modType = (EModMathType)Enum.Parse(typeof(EModMathType), str);
		}
		catch (Exception e)
		{
			DBG.Log(e.Message, DBG.LogSeverity.ERROR);
		}
		
		return modType;
	}

	public static EModifierSystem StringToModSourceType(string str)
	{
		EModifierSystem ret = EModifierSystem.none;  // default
		
		try
		{
			str = str.ToLower();
			ret = (EModifierSystem)Enum.Parse(typeof(EModifierSystem), str);
		}
		catch (Exception e)
		{
			DBG.Log(e.Message, DBG.LogSeverity.ERROR);
		}
		
		return ret;
	}
	
	public static EModConditionalType StringToModConditionalType(string str)
	{
		EModConditionalType condType = EModConditionalType.none;

		try
		{
			str = str.ToLower();
			condType = (EModConditionalType)Enum.Parse(typeof(EModConditionalType), str);
		}
		catch (Exception e)
		{
			DBG.Log(e.Message, DBG.LogSeverity.ERROR);
		}

		return condType;
	}

	public static EConditionalLogicType StringToModConditionalLogicType(string str)
	{
		// Unlike the other converters, this one falls back to and rather than none on failure, the
		// same default used when a condition has no logic attribute.
		EConditionalLogicType lType = EConditionalLogicType.and;

		try
		{
			str = str.ToLower();
			lType = (EConditionalLogicType)Enum.Parse(typeof(EConditionalLogicType), str);
		}
		catch (Exception e)
		{
			DBG.Log(e.Message, DBG.LogSeverity.ERROR);
		}

		return lType;
	}
	
	////////////////////////////////////////////////////////////////////////////////////////////////

	private static ModifierDataItem GetByXml(BXmlNode node, List<ModifierCondition> uniqueConditions)
	{
		List<ModifierCondition> conditionSet = new List<ModifierCondition>();

		// category
		string categoryStr = Util.BXmlString(node, "category", "none");
		EModCategory category = StringToModCategory(categoryStr);

		// source
		BXmlNode source = node.FindChild("source");
		string sourceStr = Util.BXmlString(source, "system", "none");
		EModifierSystem sourceType = StringToModSourceType(sourceStr);
		int ageLevel = Util.BXmlInt(source, "ageLevel", 0);
		string sourceName = Util.BXmlString(source, "name", "none");
		TagEnum buffTag = Util.BXmlTagEnum(source, "buffTag", TagEnum.NULL);
		// The skill id read from the source is also given to every meta target built below.
		int skillID = Util.BXmlInt(source, "skillID", ModifierDefaults.DEFAULT_SKILLID);

		// conditional sets
		BXmlNode conditionSets = node.FindChild("conditions");
		foreach (BXmlNode conditionalSet in conditionSets.FindChildren("condition"))
		{
			string conditionalTypeStr = Util.BXmlString(conditionalSet, "type", "none");
			EModConditionalType conditionalType = StringToModConditionalType(conditionalTypeStr);

			string conditionalLogicStr = Util.BXmlString(conditionalSet, "logic", "and");
			EConditionalLogicType conditionalLogic = StringToModConditionalLogicType(conditionalLogicStr);
			
			bool goal = Util.BXmlBool(conditionalSet, "goal", true);

			// tags for this conditional set
			BXmlNode tags = conditionalSet.FindChild("tags");
			List<TagEnum> tagSets = new List<TagEnum>();
			// A tag child without a value attribute adds TagEnum.NULL to the set.
			foreach (BXmlNode tag in tags.FindChildren("tag"))
			{
				TagEnum val = Util.BXmlTagEnum(tag, "value", TagEnum.NULL);
				tagSets.Add(val);
			}

			// finalize new Condition
			ModifierCondition newCondition = ModifierCondition.Factory(uniqueConditions, conditionalType, conditionalLogic, tagSets, goal);
			conditionSet.Add(newCondition);
		}

		// meta modifier targets
		List<ModifierSource> metaModTargets = new List<ModifierSource>();
		BXmlNode metaTargets = node.FindChild("metaTargets");
		string metaTargetSourceStr = Util.BXmlString(metaTargets, "system", "none");
		// The metaTargets node's own system attribute is passed to the factory separately from the
		// system read on each metaTarget child.
		EModifierSystem metaTargetSourceType = StringToModSourceType(metaTargetSourceStr);
		foreach (BXmlNode metaTarget in metaTargets.FindChildren("metaTarget"))
		{
			string metaModSourceTypeStr = Util.BXmlString(metaTarget, "system", "none");
			EModifierSystem metaModSourceType = StringToModSourceType(metaModSourceTypeStr);
			string metaModSourceName = Util.BXmlString(metaTarget, "name", "none");
			TagEnum metaModBuffTag = Util.BXmlTagEnum(metaTarget, "buffTag", TagEnum.NULL);

			// Meta targets use the default age level instead of the source's ageLevel.
			ModifierSource metaModTarget = new ModifierSource(metaModSourceType, metaModSourceName, metaModBuffTag, ModifierDefaults.DEFAULT_AGELEVEL, skillID);
			metaModTargets.Add(metaModTarget);
		}

		ModifierSource newSource = new ModifierSource(sourceType, sourceName, buffTag, ageLevel, skillID);
		ModifierDataItem dataItem = ModifierDataItem.Factory(category, TagEnum.none, newSource, metaTargetSourceType, conditionSet, metaModTargets);
		return dataItem;
	}

	public static ModifierManager GetByXml(BXmlNode xmlNode)
	{
		List<ModifierDataItem> dataItemList = new List<ModifierDataItem>();
		List<ModifierCondition> uniqueConditions = new List<ModifierCondition>();

		foreach (BXmlNode node in xmlNode.FindChildren("modifier"))
		{
			ModifierDataItem newDataItem = GetByXml(node, uniqueConditions);
			// Null results from the factory are skipped rather than added.
			if (newDataItem != null) dataItemList.Add(newDataItem);
		}

	    ModifierManager modifierConfig = new ModifierManager();
		// Initialize receives the list only after every modifier has been parsed.
		modifierConfig.Initialize(dataItemList);
		return modifierConfig;
	}
}
