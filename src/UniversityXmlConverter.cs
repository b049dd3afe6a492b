/*
 * Merges university skill-tree data from a source element into a destination element. For each
 * source master it appends a master entry with a laid-out skill grid, and adds growth and cost
 * tiers for every skill. Assemble first scans dest for the highest tier id and skill entryId in
 * use, then numbers new items above them. Rows are placed on five columns with spacer cells. A
 * connector cell between rows is chosen from bit-packed prerequisite flags, and the private
 * helpers build nodes in dest's owner document.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

public class UniversityXmlConverter
{
	/// <summary>
	/// Dest must already contain "growths", "costs" and "masters" children, and every attribute
	/// read here must be present on the source nodes.
	/// </summary>
	public static void Assemble(XmlElement dest, XmlElement src)
	{
		int creditTier = 0;
		int entryId = 0;

		foreach (XmlElement tier in dest.SelectNodes("growths/tier"))
		{
			string key = tier.Attributes["id"].Value;
			int entry = int.Parse(key);

			// Ids starting with "999" belong to the duplicate cost tiers added below, so they are
			// left out of the maximum.
			if (!key.StartsWith("999"))
				creditTier = Math.Max(creditTier, entry);
		}
		foreach (XmlElement tier in dest.SelectNodes("costs/tier"))
		{
			string key = tier.Attributes["id"].Value;
			int entry = int.Parse(key);

			if (!key.StartsWith("999"))
				creditTier = Math.Max(creditTier, entry);
		}
		foreach (XmlElement skill in dest.SelectNodes("masters/master/skills/skill"))
		{
			string key = skill.Attributes["entryId"].Value;
			int entry = int.Parse(key);
			entryId = Math.Max(entryId, entry);
		}

		int newCreditTier = creditTier;
		int newEntryId = entryId;
		foreach (XmlElement master in src.SelectNodes("master"))
		{
			// Rounds up to the next multiple of 100, moving forward even when already on one. For
			// example, 205 becomes 300, 300 becomes 400 and 0 becomes 100. Each skill in the
			// master then takes the following consecutive tier ids.
			newCreditTier += 100 - (newCreditTier % 100);
			// Same scheme with blocks of 1000: 1234 becomes 2000.
			newEntryId += 1000 - (newEntryId % 1000);
			
			// Running sum of maxLevel over the master's earlier skills, written as leaderLv on
			// capstone skills.
			int masterRank = 0;
			
			XmlElement destMaster = AddElement(dest.SelectSingleNode("masters"), "master");

			// An unrecognised status leaves an empty attribute value.
			string availableStatus = string.Empty;
			switch (master.Attributes["availableStatus"].Value)
			{
				case "hidden":			availableStatus = "0";	break;
				case "comingSoon":		availableStatus = "1";	break;
				case "available":		availableStatus = "2";	break;
			}
			
			AddAttribute(destMaster, "skillTreeListId",			master.Attributes["ID"].Value);
			AddAttribute(destMaster, "skillTreeRefName",		master.Attributes["refName"].Value);
			AddAttribute(destMaster, "skillTreeListName",		master.Attributes["name"].Value);
			AddAttribute(destMaster, "skillTreeListTitle",		master.Attributes["subtitle"].Value);
			AddAttribute(destMaster, "skillTreeListDescription",master.Attributes["flavorText"].Value);
			AddAttribute(destMaster, "sprite",					master.Attributes["sprite"].Value);
			AddAttribute(destMaster, "shoulderSprite",			master.Attributes["shoulderSprite"].Value);
			AddAttribute(destMaster, "availableStatus",			availableStatus);
			AddAttribute(destMaster, "orderID",					master.Attributes["orderShown"].Value);
			AddAttribute(destMaster, "newStatus",				master.Attributes["newStatus"].Value);
			
			XmlElement destSkills = AddElement(destMaster, "skills");

			List<string> lastSkillIds = new List<string>();

			// Reads rows 0, 1, 2… and stops at the first row number with no skills, so rows after
			// a gap are never read.
			for (int currentRow = 0; true; currentRow++)
			{
				XmlNodeList cells = master.SelectNodes("skill[@row=\"" + currentRow + "\"]");
				
				if (cells.Count == 0)
					break;

				if (cells.Count > 3)
				{
					DBG.Log("Too many skills in university row", DBG.LogSeverity.ERROR);
					// Tiers and elements appended for this master so far stay in dest.
					return;
				}

				// Five grid columns, A to E. Skills and spacers are placed by column so that
				// appending in index order gives left-to-right order.
				XmlElement[] newCells = new XmlElement[5];

				List<string> currentSkillIds = new List<string>();
				
				// Skill rows use even cell numbers; the odd numbers between them hold connectors.
				string xmlCellId = (currentRow * 2).ToString();

				int skillPrereqFlags = 0;
				for (int i = 0; i < cells.Count; i++)
				{
					XmlNode srcSkill = cells[i];
					// The index depends on both the position and the row size. One skill lands in
					// column 2 (C), two in columns 1 and 3, three in columns 0, 2 and 4. The -1
					// entries are never reached for 1 to 3 cells.
					int column = SkillColumns[i * 3 + (cells.Count - 1)];

					string skillId = srcSkill.Attributes["ID"].Value;
					string cellId = Letters[column] + xmlCellId;

					int maxLevel = srcSkill.SelectNodes("config").Count;
					bool isCapstone = (srcSkill.Attributes["capstone"].Value.ToLower() == "true");

					currentSkillIds.Add(skillId);
					
					InsertBuffGrowth(dest, srcSkill, newCreditTier.ToString());
					InsertBuffCost(dest, srcSkill, newCreditTier.ToString());
					// A second copy of the costs under a "999"-prefixed id. Its id is never
					// written on the skill.
					InsertBuffCost(dest, srcSkill, "999" + newCreditTier.ToString());

					// Created detached, so the skill is appended later in column order.
					XmlElement destSkill = CreateElement(destSkills, "skill");
					newCells[column] = destSkill;
	
					AddAttribute(destSkill, "skillId",			skillId);
					AddAttribute(destSkill, "entryId",			newEntryId.ToString());
					AddAttribute(destSkill, "cellId",			cellId);
					AddAttribute(destSkill, "cellType",			"skill_1");
					AddAttribute(destSkill, "buffId",			srcSkill.Attributes["ID"].Value);
					AddAttribute(destSkill, "buffNameA",		srcSkill.Attributes["buffNameA"].Value);
					AddAttribute(destSkill, "buffNameB",		srcSkill.Attributes["buffNameB"].Value);
					AddAttribute(destSkill, "buffGrowth",		newCreditTier.ToString());
					AddAttribute(destSkill, "buffCost",			newCreditTier.ToString());
					AddAttribute(destSkill, "spriteA",			srcSkill.Attributes["spriteA"].Value);
					AddAttribute(destSkill, "spriteB",			srcSkill.Attributes["spriteB"].Value);
					AddAttribute(destSkill, "available",		"1");
					AddAttribute(destSkill, "maxLv",			maxLevel.ToString());
					AddAttribute(destSkill, "univLv",			srcSkill.Attributes["reqUniLevel"].Value);
					AddAttribute(destSkill, "tagEnum",			srcSkill.Attributes["tagEnum"].Value);
					AddAttribute(destSkill, "description",		srcSkill.Attributes["description"].Value);
					AddAttribute(destSkill, "masterId",			master.Attributes["ID"].Value);
					AddAttribute(destSkill, "civilianCost",		srcSkill.Attributes["citizenCost"].Value);
					AddAttribute(destSkill, "leaderLv",			isCapstone ? masterRank.ToString() : "0");
					AddAttribute(destSkill, "affectsResearch",	srcSkill.Attributes["affectsResearch"].Value);
					AddAttribute(destSkill, "isCapstone",		isCapstone ? "1" : "0");
					
					string[] prereqSkillIds = 
					{
						srcSkill.Attributes["reqSkillA_ID"].Value,	srcSkill.Attributes["reqSkillB_ID"].Value,	srcSkill.Attributes["reqSkillC_ID"].Value
					};
					string[] prereqSkillLevels = 
					{
						srcSkill.Attributes["reqSkillA_Lv"].Value,	srcSkill.Attributes["reqSkillB_Lv"].Value,	srcSkill.Attributes["reqSkillC_Lv"].Value
					};

					// Holds 0-based positions of prerequisites within the previous row. A missing
					// id (-1) is cast to uint.MaxValue, so after sorting the found positions come
					// first.
					uint[] prereqIndices = new uint[3]; 
					for (int k = 0; k < 3; k++)
					{
						if (isCapstone)
							prereqIndices[k] = (uint)(k < lastSkillIds.Count ? k : -1);
						else
							prereqIndices[k] = (uint)lastSkillIds.IndexOf(prereqSkillIds[k]);
					}
					Array.Sort(prereqIndices);
					
					for (int k = 0; k < 3; k++)
					{
						// Each skill has three 2-bit fields, holding a position plus one, or 0
						// when absent: uint.MaxValue + 1 wraps to 0. For example, a lone skill
						// needing the previous row's first skill gives flags 1. The largest shift
						// is 16, so everything fits in an int.
						skillPrereqFlags |= (int)(prereqIndices[k] + 1) << ((i * 3 + k) * 2);
					}

					XmlElement destPrereqs = null;
					for (int prereqIndex = 0; prereqIndex < 3; prereqIndex++)
					{
						// Listed prerequisites stop at the first id of "0"; later slots are
						// ignored.
						if (prereqSkillIds[prereqIndex] == "0")
							break;

						if (destPrereqs == null)
							destPrereqs = AddElement(destSkill, "prereqs");

						XmlElement prereq = AddElement(destPrereqs, "skill");

						AddAttribute(prereq, "id",		prereqSkillIds[prereqIndex]);
						AddAttribute(prereq, "level",	prereqSkillLevels[prereqIndex]);
					}

					// The tier and entry counters advance per skill, so they stay unique across
					// rows and masters.
					newCreditTier++;
					newEntryId++;
					masterRank += maxLevel;
				}

				lastSkillIds = currentSkillIds;

				// Spacers fill the unused columns of a row, and each one consumes an entryId after
				// the row's skills.
				if (cells.Count == 1)
				{
					newCells[0]	= CreateSpacer(destSkills, "x_skill",	"A" + xmlCellId, ref newEntryId);
					newCells[1]	= CreateSpacer(destSkills, "x_three",	"B" + xmlCellId, ref newEntryId);
					newCells[3]	= CreateSpacer(destSkills, "x_three",	"D" + xmlCellId, ref newEntryId);
					newCells[4]	= CreateSpacer(destSkills, "x_skill",	"E" + xmlCellId, ref newEntryId);
				}
				else if (cells.Count == 2)
				{
					newCells[0]	= CreateSpacer(destSkills, "x_two",		"A" + xmlCellId, ref newEntryId);
					newCells[2]	= CreateSpacer(destSkills, "x_two",		"C" + xmlCellId, ref newEntryId);
					newCells[4]	= CreateSpacer(destSkills, "x_two",		"E" + xmlCellId, ref newEntryId);
				}
				else if (cells.Count == 3)
				{
					newCells[1]	= CreateSpacer(destSkills, "x_three",	"B" + xmlCellId, ref newEntryId);
					newCells[3]	= CreateSpacer(destSkills, "x_three",	"D" + xmlCellId, ref newEntryId);
				}

				if (currentRow > 0)
				{
					string connectorCellId = (currentRow * 2 - 1).ToString();
					String connectorConfig = GetConnectorConfiguration(skillPrereqFlags);

					if (connectorConfig != null)
					{
						// The connector is appended before this row's cells, so it sits between
						// the previous row and this one.
						XmlElement connector = CreateSpacer(destSkills, connectorConfig, "A" + connectorCellId, ref newEntryId);
						destSkills.AppendChild(connector);
					}
					else if (currentRow > 0)
					{
						StringBuilder formatted = new StringBuilder();
						for (int i = 0; i < 3; i++)
						{
							formatted.Append("(");
							for (int j = 0; j < 3; j++)
							{
								// Decodes the same 2-bit fields for the log. Each group lists the
								// 1-based previous-row positions one skill depends on.
								int skillIndex = (skillPrereqFlags >> (i * 3 + j) * 2) & 3;
								if (skillIndex > 0)
								{
									if (j > 0)
										formatted.Append(", ");
									formatted.Append(skillIndex);
								}
							}
							formatted.Append(") ");
						}
						DBG.Log(string.Format("Cannot find connector sprite for university skill prereq configuration #{0} on row {1} with layout {2}", skillPrereqFlags, currentRow + 1, formatted), DBG.LogSeverity.ERROR);
					}
				}

				for (int j = 0; j < newCells.Length; j++)
				{
					destSkills.AppendChild(newCells[j]);
				}
			}
			// Closes every master's skill list with a "Z0" spacer.
			destSkills.AppendChild(CreateSpacer(destSkills, "spacer", "Z0", ref newEntryId));
		}
	}
	
	/// <summary>
	/// Adds one cost tier under dest's "costs", with one level per source config. Each cost type is
	/// lower-cased and each xpReward fixed at "0".
	/// </summary>
	private static void InsertBuffCost(XmlElement dest, XmlNode srcSkill, string tierId)
	{
		XmlNode costs = dest.SelectSingleNode("costs");
		XmlElement tier = AddElement(costs, "tier");
		
		AddAttribute(tier, "id", tierId.ToString());

		foreach (XmlElement srcConfig in srcSkill.SelectNodes("config"))
		{
			XmlElement level = AddElement(tier, "level");
			
			AddAttribute(level, "level",		srcConfig.Attributes["level"].Value);
			AddAttribute(level, "timeInSecs",	srcConfig.Attributes["researchTime"].Value);
			AddAttribute(level, "costType",		srcConfig.Attributes["costType"].Value.ToLower());
			AddAttribute(level, "costAmount",	srcConfig.Attributes["costAmount"].Value);
			AddAttribute(level, "xpReward",		"0");
		}
	}
	
	/// <summary>
	/// Adds one growth tier under dest's "growths", mapping each config's bonusAmount to bonus.
	/// </summary>
	private static void InsertBuffGrowth(XmlElement dest, XmlNode srcSkill, string tierId)
	{
		XmlNode growths = dest.SelectSingleNode("growths");
		XmlElement tier = AddElement(growths, "tier");
		
		AddAttribute(tier, "id", tierId.ToString());

		foreach (XmlElement srcConfig in srcSkill.SelectNodes("config"))
		{
			XmlElement level = AddElement(tier, "level");
			
			AddAttribute(level, "level",	srcConfig.Attributes["level"].Value);
			AddAttribute(level, "bonus",	srcConfig.Attributes["bonusAmount"].Value);
		}
	}
	
	/// <summary>
	/// Builds a detached placeholder cell with skillId "0". It takes the current entryId and then
	/// increments the caller's counter.
	/// </summary>
	private static XmlElement CreateSpacer(XmlElement parent, string cellType, string cellId, ref int entryId)
	{
		XmlElement skillSpacer = CreateElement(parent, "skill");
		
		AddAttribute(skillSpacer, "skillId",	"0");
		AddAttribute(skillSpacer, "entryId",	entryId++.ToString());
		AddAttribute(skillSpacer, "cellId",		cellId);
		AddAttribute(skillSpacer, "cellType",	cellType);

		return skillSpacer;
	}

	/// <summary>
	/// Maps the packed prerequisite flags to a connector cell type. Null means the layout has no
	/// connector, and the caller logs it.
	/// </summary>
	private static string GetConnectorConfiguration(int code)
	{
		switch (code)
		{
			// Vertical lines
			case 057:		return "A";
			case 4161:		return "Af";

			// Branch and fork
			case 905:		return "B";
			case 8769:		return "C";
			case 12417:		return "D";
	
			// Corners
			case 0x81:		return "E";
			case 0x01:		return "F";
			case 0x02:		return "F";
			case 0x09:		return "G";
			case 0x41:		return "Gf";
			case 0x82:		return "Gf";

			default:		return null;
		}
	}

	private static readonly int[] SkillColumns = { 2, 1, 0, -1, 3, 2, -1, -1, 4 };
	private static readonly string[] Letters = { "A", "B", "C", "D", "E" };

	/// <summary>
	/// Creates the element in the parent's owner document and appends it at once; CreateElement
	/// below leaves it detached.
	/// </summary>
	private static XmlElement AddElement(XmlNode parent, string name)
	{
		XmlElement element = parent.OwnerDocument.CreateElement(name);
		parent.AppendChild(element);
		return element;
	}	

	private static XmlElement CreateElement(XmlNode parent, string name)
	{
		XmlElement element = parent.OwnerDocument.CreateElement(name);
		return element;
	}	
	
	/// <summary>
	/// Appends the attribute before setting its value. An existing attribute with the same name is
	/// replaced by the append.
	/// </summary>
	private static void AddAttribute(XmlNode element, string attribute, string value)
	{
		XmlAttribute attr = element.OwnerDocument.CreateAttribute(attribute);
		element.Attributes.Append(attr);
		attr.Value = value;
	}
}
