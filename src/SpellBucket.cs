/*
 * Keeps a count for each spell tag, and converts lists of these buckets to a save form and back.
 * GetSaveObject writes each bucket as a string-to-string dictionary holding the tag's name and the
 * count in decimal. LoadObject appends to the list it is given instead of replacing the list's
 * contents. isProcessing is neither saved nor loaded, so loaded buckets start with it false.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class SpellBucket
{
    public TagEnum spellType;
    public int count;
    public bool isProcessing;

    public SpellBucket(TagEnum spellType, int count)
    {
        this.spellType = spellType;
        this.count = count;
    }


    public static object GetSaveObject(List<SpellBucket> spellBuckets)
    {
        Dictionary<string, string>[] bucketArray = new Dictionary<string, string>[spellBuckets.Count];
        int i = 0;
        foreach (SpellBucket spellBucket in spellBuckets)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["spellType"] = Tag.GetStringFromTag(spellBucket.spellType);
            data["count"] = spellBucket.count.ToString();
            bucketArray[i++] = data;
        }

        return bucketArray;
    }

    public static void LoadObject(List<SpellBucket> spellBuckets, object array)
    {
        // Input that is not an array of Dictionary<string, object> returns here and leaves the
        // list unchanged.
        var bucketArray = array as Dictionary<string, object>[];
        if (bucketArray == null)
            return;
        foreach (Dictionary<string, object> data in bucketArray)
        {
            TagEnum spellType = Tag.GetTagFromString(data["spellType"] as string);
            // Names that Tag cannot resolve come back as NONE, so those entries are logged and
            // skipped instead of added.
            if (spellType != TagEnum.NONE)
            {
                SpellBucket spellBucket = new SpellBucket(spellType, int.Parse(data["count"] as string));
                spellBuckets.Add(spellBucket);
            }
            else
            {
                DBG.Log("Tried to add spell with missing TagEnum: " + (data["spellType"] as string), DBG.LogSeverity.ERROR);
            }
        }
    }
}
