/// <summary>
/// Groups string constants naming job kinds such as hunting, harvesting, building and talking. The
/// empty constructor holds no state, so callers read the constants directly.
/// </summary>
public class JobTypes
{
    public const string JOB_TYPE_HUNTING		= "HUNTING";
    public const string JOB_TYPE_HARVESTING		= "HARVESTING";
    public const string JOB_TYPE_UPGRADING		= "UPGRADING";
    public const string JOB_TYPE_BUILDING		= "BUILDING";
    public const string JOB_TYPE_CLEARING		= "CLEARING";
    public const string JOB_TYPE_GATHERING		= "GATHERING";
    public const string JOB_TYPE_TALKING		= "TALKING";

    public JobTypes()
	{
	}
}
