using System;

/// <summary>
/// Profile logging flags.
/// </summary>
[Flags]
public enum ProfileLoggingFlags
{
	None = 0,
	Dbat = 1,
	Unity = 2,
	Hud  = 4
};

/// <summary>
/// Quadrant.
/// </summary>
public enum Quadrant
{
	One = 0,
	Two,
	Three,
	Four,
}
