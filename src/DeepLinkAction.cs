/*
 * Base for an action parsed from a deep link, holding its path and query parameters for subclasses
 * to look up by key.
 */
using System.Collections.Generic;

public abstract class DeepLinkAction
{
    protected string path;
    protected Dictionary<string, string> parameters;

    public string GetParameterByKey(string key)
    {
        string parameter;
        // A missing key yields null instead of throwing.
        parameters.TryGetValue(key, out parameter);
        return parameter;
    }

    public abstract void DoAction();

    protected DeepLinkAction(string path, Dictionary<string, string> parameters)
    {
        this.path = path;
        this.parameters = parameters;
    }
}
