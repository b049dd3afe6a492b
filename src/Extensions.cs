/*
 * General-purpose extension methods used across the game: dictionary and list helpers, enumerable
 * formatting and summing, string and array utilities, NGUI sprite and texture setters that look up
 * image configs and register asset references, geometry helpers and Roman numeral formatting. The
 * methods are independent of one another, with two exceptions: every Sum overload runs through the
 * ForEach extension, and SetUISpriteNameUsingXmlId wraps a private worker so that its exceptions
 * become a false result. The closing region supplies _foreach overloads that return struct
 * wrappers whose GetEnumerator returns the wrapper itself, so foreach can loop over the standard
 * collections through value types.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

public static class Extensions
{
	/// <summary>
	/// Returns default(V) both for a null dictionary and for a missing key, because TryGetValue
	/// sets the out value to default when the lookup fails. Callers therefore cannot tell a missing
	/// key from a stored default such as 0 or null.
	/// </summary>
	public static V GetValue<K, V>(this Dictionary<K, V> dictionary, K key)
	{
		if(dictionary == null)
		{
			return default(V);
		}
		V value;
		dictionary.TryGetValue(key, out value);
		return value;
	}

    /// <summary>
    /// Pops from the end, so no elements shift. A null or empty list yields default(T), which
    /// cannot be told apart from a stored default value.
    /// </summary>
    public static T RemoveLast<T>(this List<T> lhs)
    {
        if (lhs == null || lhs.Count == 0)
        {
            return default(T);
        }
        int index = lhs.Count - 1;
        T item = lhs[index];
        lhs.RemoveAt(index);
        return item;
    }

    /// <summary>
    /// Removes in constant time by copying the last element into the slot at index and then
    /// dropping the last slot, so element order is not kept. Example: [a, b, c, d] with index 1
    /// becomes [a, d, c]. When index is the last position, the element is copied onto itself and
    /// then removed.
    /// </summary>
    public static void RemoveAndReplaceWithLast<T>(this List<T> list, int index)
    {
        if (list.Count > 0)
        {
            list[index] = list[list.Count - 1];
        }
        list.RemoveAt(list.Count - 1);
    }

    /// <summary>
    /// Formats the elements inside braces with comma-space separators, e.g. {1, 2, 3}. An empty
    /// sequence gives {}, and a null sequence gives the text null rather than throwing.
    /// </summary>
    public static string ToStringEnumerable<T>(this IEnumerable<T> lhs)
    {
        if (lhs == null)
        {
            return "null";
        }
        StringBuilder sb = new StringBuilder();
        sb.Append("{");
        // isFirst suppresses the separator before the first element only.
        bool isFirst = true;
        foreach (var v in lhs)
        {
            if (isFirst)
            {
                isFirst = false;
            }
            else
            {
                sb.Append(", ");
            }
            sb.Append(v);
        }
        sb.Append("}");
        return sb.ToString();
    }

    /// <summary>
    /// Runs the action over every element in enumeration order. The Sum overloads below rely on it
    /// by capturing a running total in the lambda.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> lhs, Action<T> action)
    {
        foreach (var x in lhs)
        {
            action(x);
        }
    }

    public static int Sum(this IEnumerable<int> lhs)
    {
        int total = 0;
        lhs.ForEach(x => total += x);
        return total;
    }

    public static float Sum(this IEnumerable<float> lhs)
    {
        float total = 0.0f;
        lhs.ForEach(x => total += x);
        return total;
    }

    /// <summary>
    /// The selector overloads project each element before adding it. An empty sequence returns 0.
    /// </summary>
    public static int Sum<T>(this IEnumerable<T> lhs, Func<T, int> selector)
    {
        int total = 0;
        lhs.ForEach(x => total += selector(x));
        return total;
    }

    public static float Sum<T>(this IEnumerable<T> lhs, Func<T, float> selector)
    {
        float total = 0;
        lhs.ForEach(x => total += selector(x));
        return total;
    }

    /// <summary>
    /// Empties the builder by setting Length to 0 and returns the same instance so calls can be
    /// chained.
    /// </summary>
    public static StringBuilder Clear(this StringBuilder lhs)
    {
        lhs.Length = 0;
        return lhs;
    }

    /// <summary>
    /// Compares only red, green and blue, using exact float equality. Alpha is ignored, so two
    /// colors that differ only in transparency count as equal.
    /// </summary>
    public static bool IsColorEqual(this Color color, Color color2)
    {
        return color.r == color2.r && color.g == color2.g && color.b == color2.b;
    }

    /// <summary>
    /// Collects the grid's direct children in sibling order. An inactive child is skipped only when
    /// the grid's hideInactive flag is set; otherwise it is included.
    /// </summary>
    public static List<Transform> GetItems(this UIGrid grid)
    {
        List<Transform> children = new List<Transform>();
        Transform t = grid.transform;
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform child = t.GetChild(i);
            if (!NGUITools.GetActive(child.gameObject) && grid.hideInactive) continue;
            children.Add(child);
        }
        return children;
    }

    /// <summary>
    /// Looks up the image config by id, sets the sprite name, then makes sure the sprite uses the
    /// config's atlas, falling back to HUD_Atlas_HD when the config names none. The dictionary
    /// indexer throws for an unknown id, and the public wrapper catches that. Every path that
    /// completes returns true; failure only shows up as an exception.
    /// </summary>
    private static bool _SetUISpriteNameUsingXmlId(this UISprite sprite, string id, bool squelch = false)
    {
        UIImageConfig config = Main.gameConfig.uiImages[id];

        string collection = string.Empty;
        sprite.spriteName = config.spriteName;
        if (string.IsNullOrEmpty(config.collection))
        {
            collection = "HUD_Atlas_HD";
        }
        else
        {
            collection = config.collection;
        }
        // The atlas is swapped only when its name differs from the wanted collection, so applying
        // the same id again does not reload the atlas or add references.
        if (sprite.atlas != null)
        {
            if (sprite.atlas.name != collection)
            {
                // For memory-managed atlases, the old atlas's refCount is decremented before the
                // swap and the new one's is incremented after it, keeping the counts balanced per
                // sprite.
                if (sprite.usesMemoryManagedAtlas)
                {
                    sprite.atlas.refCount--;
                }
                sprite.atlas = UIAssetMgr.LoadAtlas(collection);
                // AddRef records the loaded collection against this sprite's GameObject with the
                // asset manager.
                UIAssetMgr.AddRef(collection, UIAssetConfig.AssetType.atlas, sprite.gameObject);
                
                if (sprite.usesMemoryManagedAtlas)
                {
                    sprite.atlas.refCount++;
                }
            }
        }
        else
        {
            // A sprite with no atlas yet always loads and registers the collection, and counts it
            // if it is memory-managed.
            sprite.atlas = UIAssetMgr.LoadAtlas(collection);
            UIAssetMgr.AddRef(collection, UIAssetConfig.AssetType.atlas, sprite.gameObject);
            if (sprite.usesMemoryManagedAtlas)
            {
                sprite.atlas.refCount ++;
            }
        }
        return true;
    }

    /// <summary>
    /// Catches any exception from the worker, including an unknown id, and reports it as false.
    /// squelch only suppresses the error log, not the false result.
    /// </summary>
    public static bool SetUISpriteNameUsingXmlId(this UISprite sprite, string id, bool squelch = false)
    {
        try
        {
            return _SetUISpriteNameUsingXmlId(sprite, id, squelch);
        }
        catch (Exception)
        {
            if (!squelch)
            {
                DBG.Log("unhandled_exception\" SetUISpriteNameUsingXmlId_error=" + id, DBG.LogSeverity.ERROR);
            }
            return false;
        }
    }

    /// <summary>
    /// Loads the portrait texture from the unit_portraits resource path named by the config's
    /// sprite name, registers the same path with BundleMgr against the portrait's GameObject, then
    /// assigns the texture. Unlike the sprite setter, this method has no exception handling, so an
    /// unknown id throws.
    /// </summary>
    public static void SetUnitPortrait(this UITexture portrait, string id)
    {
        UIImageConfig config = Main.gameConfig.uiImages[id];
        string name = String.Format("Images/ui/unit_portraits/{0}", config.spriteName);
        Texture texture = Util.LoadResourceAndCacheBundle<Texture>(name, ".png");
        string id2 = "Images/ui/unit_portraits/" + config.spriteName;
        BundleMgr.AddRef(id2, portrait.gameObject);
        portrait.mainTexture = texture;
    }

    /// <summary>
    /// Changes only the sprite name. The sprite keeps whatever atlas it already has, so the name
    /// must exist in that atlas.
    /// </summary>
    public static void SetUnitSpritePortrait(this UISprite portrait, string id)
    {
        UIImageConfig config = Main.gameConfig.uiImages[id];
        portrait.spriteName = String.Format(config.spriteName);
    }

    /// <summary>
    /// The string argument is used as an image key for UIAssetMgr. The image is loaded and
    /// reference-counted against the texture's GameObject before it is assigned.
    /// </summary>
    public static void SetArtifactTexture(this UITexture texture, string atlas)
    {
        Texture value = UIAssetMgr.LoadImage(atlas);
        UIAssetMgr.AddRef(atlas, UIAssetConfig.AssetType.image, texture.gameObject);
        texture.mainTexture = value;
    }

    /// <summary>
    /// Maps a quadrant to a corner offset from the center of the quadrant display area: a sign pair
    /// is picked per quadrant and scaled by half the dimensions. Example: dimensions (100, 60) give
    /// extents (50, 30), so Quadrant.One yields (50, -30) and Quadrant.Three yields (-50, 30). Any
    /// other value throws ArgumentOutOfRangeException.
    /// </summary>
    public static Vector2 GetPosition(this Quadrant quadrant)
    {
        Vector3 extents = ExpansionDisplayHelper.ExpansionDisplayLayer.ExpansionDisplayQuadrant.Dimensions / 2.0f;

        Vector2 normalized = Vector3.zero;

        switch (quadrant)
        {
            case Quadrant.One:
                normalized = new Vector2(1, -1);
                break;

            case Quadrant.Two:
                normalized = new Vector2(1, 1);
                break;

            case Quadrant.Three:
                normalized = new Vector2(-1, 1);
                break;

            case Quadrant.Four:
                normalized = new Vector2(-1, -1);
                break;

            default:
                throw new ArgumentOutOfRangeException("quadrant");
        }
        // Assigning the Vector3 back to a Vector2 drops z through Unity's implicit conversion.
        normalized = new Vector3(normalized.x * extents.x, normalized.y * extents.y);
        return normalized;
    }

    /// <summary>
    /// Gets bounds corners in the order TL, BL, BR, TR
    /// </summary>
    public static Vector3[] ToCorners(this Bounds bounds)
    {
        // TL and BR carry the bounds' own z values, while BL and TR are built from x and y only,
        // so their z is 0.
        Vector3 cornerTL = bounds.min;
        Vector3 cornerBL = new Vector3(bounds.min.x, bounds.max.y);
        Vector3 cornerBR = bounds.max;
        Vector3 cornerTR = new Vector3(bounds.max.x, bounds.min.y);
        return new[] { cornerTL, cornerBL, cornerBR, cornerTR };
    }

    /// <summary>
    /// Replaces only the first match and returns the original string when there is none. An empty
    /// search string matches at position 0, so replace is prepended.
    /// </summary>
    public static string ReplaceFirst(this string text, string search, string replace)
    {
        int pos = text.IndexOf(search);
        if (pos < 0)
        {
            return text;
        }
        return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
    }

    /// <summary>
    /// Every platform other than Android and iPhone, desktop players included, maps to Editor.
    /// </summary>
    public static string ToBuildTargetString(this RuntimePlatform platform)
    {
        switch (platform)
        {
            case RuntimePlatform.Android:
                return "Android";
            case RuntimePlatform.IPhonePlayer:
                return "iPhone";
            default:
                return "Editor";
        }
    }

    /// <summary>
    /// Builds a new array one element shorter, copying the slice before index and the slice after
    /// it. Example: with length 5 and index 2, elements 0-1 go to 0-1 and elements 3-4 go to 2-3.
    /// The guards skip empty copies when index is the first or last position, and the source array
    /// is left unchanged.
    /// </summary>
    public static T[] CopyAndRemoveAt<T>(this T[] source, int index)
    {
        T[] dest = new T[source.Length - 1];
        if (index > 0)
            Array.Copy(source, 0, dest, 0, index);

        if (index < source.Length - 1)
            Array.Copy(source, index + 1, dest, index, source.Length - index - 1);

        return dest;
    }

    /// <summary>
    /// Serializes the document through an XmlTextWriter with indented formatting into an in-memory
    /// StringWriter, and returns the resulting text.
    /// </summary>
    public static string ToIndentedString(this XmlDocument doc)
    {
        StringWriter sw = new StringWriter(new StringBuilder());
        XmlTextWriter xtw = new XmlTextWriter(sw) { Formatting = Formatting.Indented };
        doc.Save(xtw);
        return sw.ToString();
    }

    /// <summary>
    /// Prefixes the text with the given color markup and appends UIMarkup.endMarkup. The color is
    /// inserted verbatim, so it must already be the full opening markup.
    /// </summary>
    public static string Colorized(this string text, string color)
    {
        return String.Format("{0}{1}{2}", color, text, UIMarkup.endMarkup);
    }

    /// <summary>
    /// Returns the index of the n-th occurrence of t, counting from 1, or -1 when there are fewer
    /// than n occurrences. Example: s = "a,b,c", t = ',' and n = 2 returns 3. Because count reaches
    /// 1 before the first comparison, an n of 0 or less always returns -1.
    /// </summary>
    public static int NthIndexOf(this string s, char t, int n)
    {
        int count = 0;
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == t)
            {
                count++;
                if (count == n)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Copies the raw UTF-16 code units of the string into a byte array, two bytes per char, in the
    /// machine's in-memory byte order, with no encoding header or terminator.
    /// </summary>
    public static byte[] ToBytes(this string str)
    {
        byte[] bytes = new byte[str.Length * 2];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    /// <summary>
    /// Converts each element with ToString, keeping its position.
    /// </summary>
    public static string[] ToStringArray<T>(this T[] array)
    {
        string[] sArray = new string[array.Length];
        for (int i = 0; i < sArray.Length; i++)
        {
            sArray[i] = array[i].ToString();
        }
        return sArray;
    }

    /// <summary>
    /// Each Vector3 is converted to a Vector2 by Unity's implicit conversion, which drops z. The
    /// result is a new list.
    /// </summary>
    public static IList<Vector2> ToVector2(this IList<Vector3> vec3List)
    {
        List<Vector2> vec2List = new List<Vector2>();
        for (int i = 0; i < vec3List.Count; i++)
        {
            vec2List.Add(vec3List[i]);
        }
        return vec2List;
    }

    /// <summary>
    /// Uses greedy conversion: each pass scans the table from the largest value down, appends the
    /// numeral for the first value not above number, and subtracts that value. Example: 14 takes 10
    /// (X), leaving 4, then takes 4 (IV), giving XIV. Subtractive pairs such as 4 and 900 sit in
    /// the table so they are chosen before their parts. Values below 1 throw.
    /// </summary>
    public static string ToRoman(this int number)
    {
        if (number < 1)
        {
            throw new ArgumentOutOfRangeException("number", string.Format("Cannot covert the value {0} to a roman numeral.", number));
        }
        StringBuilder sb = new StringBuilder();
        //Numeral and respect number map
        int[] numbers = { 1, 4, 5, 9, 10, 40, 50, 90, 100, 400, 500, 900, 1000 };
        string[] numerals = { "I", "IV", "V", "IX", "X", "XL", "L", "XC", "C", "CD", "D", "CM", "M" };
        //Traverse the number map from the end
        while (number > 0)
        {
            for (int i = numbers.Length - 1; i >= 0; i--)
            {
                // For positive values this integer division is at least 1 exactly when numbers[i]
                // <= number. The break makes the next while pass rescan from the largest entry.
                if (number / numbers[i] >= 1)
                {
                    number -= numbers[i];
                    sb.Append(numerals[i]);
                    break;
                }
            }
        }
        return sb.ToString();
    }

    #region _foreach enumerator wrappers

    //Wrap the Enumerators in types with initializers which do not allocate.
    //The Enumerator struct itself is difficult to allocate because they're generally used as local variables in the methods that use them.
    //This means that optimizations that apply to the Enumerator struct have the potential to reach into the methods that use them,
    //so your milage may vary with regards to performance. After all, unless you're doing GC profiling, this may not be the optimization you need.


    public static ForeachListEnumerator<T> _foreach<T>(this List<T> list)
    {
        // The list's own struct enumerator is wrapped, so the loop keeps List's usual behavior of
        // throwing if the list is modified during iteration.
        return new ForeachListEnumerator<T>(list.GetEnumerator());
    }

    public static ForeachReadOnlyCollectionEnumerator<T> _foreach<T>(this System.Collections.ObjectModel.ReadOnlyCollection<T> list)
    {
        // Unlike the other overloads, this one walks the collection by index instead of wrapping a
        // framework enumerator.
        return new ForeachReadOnlyCollectionEnumerator<T>(list);
    }

    public static ForeachHashSetEnumerator<T> _foreach<T>(this HashSet<T> hset)
    {
        return new ForeachHashSetEnumerator<T>(hset.GetEnumerator());
    }

    public static ForeachQueueEnumerator<T> _foreach<T>(this Queue<T> queue)
    {
        return new ForeachQueueEnumerator<T>(queue.GetEnumerator());
    }

    public static ForeachDictionaryEnumerator<K, V> _foreach<K, V>(this Dictionary<K, V> dict)
    {
        return new ForeachDictionaryEnumerator<K, V>(dict.GetEnumerator());
    }

    public static ForeachDictionaryKeysEnumerator<K, V> _foreach<K, V>(this Dictionary<K, V>.KeyCollection keys)
    {
        return new ForeachDictionaryKeysEnumerator<K, V>(keys.GetEnumerator());
    }

    public static ForeachDictionaryValuesEnumerator<K, V> _foreach<K, V>(this Dictionary<K, V>.ValueCollection keys)
    {
        return new ForeachDictionaryValuesEnumerator<K, V>(keys.GetEnumerator());
    }


    /// <summary>
    /// GetEnumerator returns a copy of the struct, which foreach then advances. Because the wrapper
    /// is a value type, foreach binds to these members by pattern without boxing.
    /// </summary>
    public struct ForeachListEnumerator<T>
    {
        private List<T>.Enumerator mEnumerator;

        public ForeachListEnumerator(List<T>.Enumerator enumer)
        {
            mEnumerator = enumer;
        }

        public ForeachListEnumerator<T> GetEnumerator()
        {
            return this;
        }

        public T Current { get { return mEnumerator.Current; } }

        public bool MoveNext()
        {
            return mEnumerator.MoveNext();
        }
    }

    /// <summary>
    /// Iterates a ReadOnlyCollection by index and stores the element it last returned. Count is
    /// rechecked on every MoveNext, so the loop reads the live collection as it stands at each
    /// step.
    /// </summary>
    public struct ForeachReadOnlyCollectionEnumerator<T> : IEnumerator<T>
    {
        private System.Collections.ObjectModel.ReadOnlyCollection<T> mCollection;
        private int index;
        private T currentValue;

        public ForeachReadOnlyCollectionEnumerator(System.Collections.ObjectModel.ReadOnlyCollection<T> collection)
        {
            mCollection = collection;
            index = 0;
            currentValue = default(T);
        }

        public ForeachReadOnlyCollectionEnumerator<T> GetEnumerator()
        {
            return this;
        }

        /// <summary>
        /// Current is default(T) before the first MoveNext and after MoveNext has returned false.
        /// </summary>
        public T Current { get { return currentValue; } }

        object System.Collections.IEnumerator.Current { get { return currentValue; } }

        /// <summary>
        /// Reset rewinds to the first element; Dispose has nothing to release.
        /// </summary>
        public void Reset()
        {
            index = 0;
            currentValue = default(T);
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            if (index < mCollection.Count)
            {
                // index++ hands out the element at the current index and advances the cursor for
                // the next call.
                currentValue = mCollection[index++];
                return true;
            }
            else
            {
                currentValue = default(T);
                return false;
            }
        }
    }

    public struct ForeachHashSetEnumerator<T>
    {
        private HashSet<T>.Enumerator mEnumerator;

        public ForeachHashSetEnumerator(HashSet<T>.Enumerator enumerator)
        {
            mEnumerator = enumerator;
        }

        public ForeachHashSetEnumerator<T> GetEnumerator()
        {
            return this;
        }

        public T Current { get { return mEnumerator.Current; } }

        public bool MoveNext()
        {
            return mEnumerator.MoveNext();
        }
    }

    public struct ForeachQueueEnumerator<T>
    {
        private Queue<T>.Enumerator mEnumerator;

        public ForeachQueueEnumerator(Queue<T>.Enumerator enumerator)
        {
            mEnumerator = enumerator;
        }

        public ForeachQueueEnumerator<T> GetEnumerator()
        {
            return this;
        }

        public T Current { get { return mEnumerator.Current; } }

        public bool MoveNext()
        {
            return mEnumerator.MoveNext();
        }
    }

    /// <summary>
    /// Yields KeyValuePair entries, so loops read Key and Value from each one.
    /// </summary>
    public struct ForeachDictionaryEnumerator<K, V>
    {
        private Dictionary<K, V>.Enumerator mEnumerator;

        public ForeachDictionaryEnumerator(Dictionary<K, V>.Enumerator enumerator)
        {
            mEnumerator = enumerator;
        }

        public ForeachDictionaryEnumerator<K, V> GetEnumerator()
        {
            return this;
        }

        public KeyValuePair<K, V> Current { get { return mEnumerator.Current; } }

        public bool MoveNext()
        {
            return mEnumerator.MoveNext();
        }
    }

    /// <summary>
    /// Takes both type parameters because the nested key enumerator type belongs to
    /// Dictionary&lt;K, V&gt;; the values wrapper below does the same.
    /// </summary>
    public struct ForeachDictionaryKeysEnumerator<K, V>
    {
        private Dictionary<K, V>.KeyCollection.Enumerator mEnumerator;

        public ForeachDictionaryKeysEnumerator(Dictionary<K, V>.KeyCollection.Enumerator enumerator)
        {
            mEnumerator = enumerator;
        }

        public ForeachDictionaryKeysEnumerator<K, V> GetEnumerator()
        {
            return this;
        }

        public K Current { get { return mEnumerator.Current; } }

        public bool MoveNext()
        {
            return mEnumerator.MoveNext();
        }
    }

    public struct ForeachDictionaryValuesEnumerator<K, V>
    {
        private Dictionary<K, V>.ValueCollection.Enumerator mEnumerator;

        public ForeachDictionaryValuesEnumerator(Dictionary<K, V>.ValueCollection.Enumerator enumerator)
        {
            mEnumerator = enumerator;
        }

        public ForeachDictionaryValuesEnumerator<K, V> GetEnumerator()
        {
            return this;
        }

        public V Current { get { return mEnumerator.Current; } }

        public bool MoveNext()
        {
            return mEnumerator.MoveNext();
        }
    }

    #endregion
}
