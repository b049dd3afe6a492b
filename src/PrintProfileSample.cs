/*
 * Records one named timing sample with a sequential ID, a start time and an end time, and converts
 * it to and from a fixed-width "[PROFILE:sample]" log line. A sample counts as finished only once
 * Finish sets an end time above zero; until then its Duration reads as zero.
 */
using System;
using UnityEngine;

public class PrintProfileSample
{
	/// <summary>
	/// Shared ID counter; each public construction takes the current value and then increments it,
	/// so IDs run 1, 2, 3 across all samples.
	/// </summary>
	private static int sNextId = 1;

	private string name;

	private int id;

	private double startTime;

	private double endTime;

	public PrintProfileSample(string name, double startTime)
	{
		this.name = name;
		this.id = PrintProfileSample.sNextId++;
		this.startTime = startTime;
	}

	/// <summary>
	/// Called only by ParseLogOutput, to rebuild a sample with its logged ID without advancing
	/// sNextId.
	/// </summary>
	private PrintProfileSample(string name, int id, double startTime, double endTime)
	{
		this.name = name;
		this.id = id;
		this.startTime = startTime;
		this.endTime = endTime;
	}

	public string Name
	{
		get
		{
			return this.name;
		}
	}

	public int ID
	{
		get
		{
			return this.id;
		}
	}

	public double StartTime
	{
		get
		{
			return this.startTime;
		}
	}

	public double EndTime
	{
		get
		{
			return this.endTime;
		}
	}

	public double Duration
	{
		get
		{
			// Zero until finished; for example, start 2.5 and end 4.0 give 1.5.
			return (!this.IsFinished) ? 0.0 : (this.endTime - this.startTime);
		}
	}

	public bool IsFinished
	{
		get
		{
			return this.endTime > 0.0;
		}
	}

	public void Finish(double endTime)
	{
		this.endTime = endTime;
	}

	public static string GetLogHeader()
	{
		return string.Format("[PROFILE:header] {0,-30}| {1,8} | {2,5} | {3,5} | {4,3}", new object[]
		{
			"Name",
			"Duration",
			"Start",
			"End",
			"ID"
		});
	}

	public string GetLogOutput()
	{
		return string.Format("[PROFILE:sample] {0,-30}|  {1,6:N3}  |{2,6:N3} |{3,6:N3} |{4,4}", new object[]
		{
			this.Name,
			this.Duration,
			this.StartTime,
			this.EndTime,
			this.ID
		});
	}

	/// <summary>
	/// Returns null for lines without the tag, for lines with other than five '|' fields (so a name
	/// containing '|' fails), or for unparsable numbers. The logged Duration column is ignored and
	/// later recomputed as end minus start.
	/// </summary>
	public static PrintProfileSample ParseLogOutput(string line)
	{
		try
		{
			int num = line.IndexOf("[PROFILE:sample]");
			if (num < 0)
			{
				return null;
			}
			num = line.IndexOf(']', num);
			line = line.Substring(num + 1);
			string[] array = line.Split(new char[]
			{
				'|'
			});
			if (array.Length != 5)
			{
				return null;
			}
			string text = array[0].Trim();
			double startTime;
			double endTime;
			int id;
			if (!double.TryParse(array[2].Trim(), out startTime))
			{
				return null;
			}
			if (!double.TryParse(array[3].Trim(), out endTime))
			{
				return null;
			}
			if (!int.TryParse(array[4].Trim(), out id))
			{
				return null;
			}
			return new PrintProfileSample(text, id, startTime, endTime);
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
			return null;
		}
	}

	public override string ToString()
	{
		return string.Format("({0}, {1}, {2})", this.name, this.startTime, this.endTime);
	}
}
