/// <summary>
/// Six quality grades from TATTERED to PRISTINE, with ALL after them.
/// </summary>
public enum ArtifactQuality
{
	TATTERED,
	STANDARD,
	REMARKABLE,
	EXCEPTIONAL,
	IMMACULATE,
	PRISTINE,
	ALL
}
