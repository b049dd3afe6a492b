/*
 * Turns grouped bundle XML into a flat list of bundle settings. GetManyByXml reads active,
 * loadingGate and threads once per group node, then passes them to GetByXml for each bundle child.
 * So every bundle inherits its group's values, while name, version, format, variantFlags and size
 * come from the bundle node itself.
 */
using System;
using System.Collections.Generic;

public class BundleConfig
{
    public enum Format
    {
        lanratra,
        unity
    }

    public enum LoadingGate
    {
        install,
        off_rails,
        bronze,
        preload
    }

    public enum Threads
    {
        all,
        single
    }
    public bool active;
    public string name;
    public string version;
    public Format format;
    public int variantFlags;
    public long size;
    public LoadingGate loadingGate;
    public Threads threads;

    public BundleConfig() { }

    public static BundleConfig GetByXml(BXmlNode node, bool groupActive, LoadingGate groupLoadingGate, Threads groupThreads)
    {
        BundleConfig ret = new BundleConfig();
        ret.active = groupActive;
        ret.name = Util.BXmlString(node, "name");
        ret.version = Util.BXmlString(node, "version");
        // Enum.Parse is case-sensitive here, so format must match a member name such as "unity"
        // exactly. Text that is neither a member name nor a number throws and stops the whole
        // list.
        ret.format = (Format)Enum.Parse(typeof(Format), Util.BXmlString(node, "format"));
        ret.variantFlags = Util.BXmlInt(node, "variantFlags", 0);
        ret.size = Util.BXmlLong(node, "size", 0);
        ret.loadingGate = groupLoadingGate;
        ret.threads = groupThreads;


        return ret;
    }

    public static List<BundleConfig> GetManyByXml(BXmlNodeIterator groups)
    {
        List<BundleConfig> ret = new List<BundleConfig>();

        foreach (BXmlNode groupNode in groups)
        {
            bool groupActive = Util.BXmlBool(groupNode, "active", false);
            // Group values are parsed before any bundle child is read, so a bad loadingGate or
            // threads value throws even when the group holds no bundles.
            LoadingGate groupLoadingGate = (LoadingGate)Enum.Parse(typeof(LoadingGate), Util.BXmlString(groupNode, "loadingGate"));
            Threads groupThreads = (Threads)Enum.Parse(typeof(Threads), Util.BXmlString(groupNode, "threads"));
            foreach (BXmlNode node in groupNode.FindChildren("bundle"))
            {
                BundleConfig config = BundleConfig.GetByXml(node, groupActive, groupLoadingGate, groupThreads);
                ret.Add(config);
            }
        }
        return ret;
    }
}
