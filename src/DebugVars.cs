/*
 * Holds a single public constant string, UIERROR_WINTITLE, and no other members.
 */
using System.Collections;
using Hashtable = System.Collections.Hashtable;

public class DebugVars
{
    public const string UIERROR_WINTITLE = "UI Error";
}
