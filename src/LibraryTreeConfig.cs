/*
 * Reads library branches from XML, each with an id, a level and a list of tech id strings, and
 * finds a branch by id with a linear scan.
 */
using System.Collections.Generic;
using UnityEngine;

public class LibraryTreeConfig
{
	public List<LibraryBranchConfig> branches;
	
	public LibraryTreeConfig()
	{

	}
	
	public static LibraryTreeConfig GetByXml(BXmlNode node) 
	{
		LibraryTreeConfig result = new LibraryTreeConfig();
		result.branches = new List<LibraryBranchConfig>();
		foreach (BXmlNode child in node.FindChildren("branch")) 
		{
			// Branches keep XML order, so for duplicate ids GetById returns the first.
			result.branches.Add(LibraryBranchConfig.GetByXml(child));
		}
		
		return result;
	}

	public LibraryBranchConfig GetById(int id)
	{
		for (int i = 0; i < branches.Count; ++i)
		{
			LibraryBranchConfig branch = branches[i];
			if (branch.id == id)
			{
				return branch;
			}
		}
		// An unknown id yields a new branch with id 0, level 0 and a null techs list, never null
		// itself.
		return new LibraryBranchConfig();
	}
}


public class LibraryBranchConfig
{
	public int id;
	public int level;
	public List<string> techs;
	
	public LibraryBranchConfig()
	{

	}
	
	public static LibraryBranchConfig GetByXml(BXmlNode node)
	{
		LibraryBranchConfig result = new LibraryBranchConfig();
		result.id = Util.BXmlInt(node, "id", 0);
		result.level = Util.BXmlInt(node, "level", 0);
		result.techs = new List<string>();
		
		foreach (BXmlNode child in node.FindChildren("tech"))
		{
			result.techs.Add(Util.BXmlString(child, "id", string.Empty));
		}
		
		return result;
	}
}
