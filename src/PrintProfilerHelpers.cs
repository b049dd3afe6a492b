/*
 * Formats a list of profile samples as a table, longest duration first, and writes it to the Unity
 * log, splitting the text into chunks on Android.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class PrintProfilerHelpers
{
	public static void PrintProfileLog(List<PrintProfileSample> samples)
	{
		try
		{
			// Sorting a copy leaves the order of the caller's list unchanged.
			samples = new List<PrintProfileSample>(samples);
			samples.Sort(delegate(PrintProfileSample x, PrintProfileSample y)
			{
				// Sorts by Duration in descending order; unfinished samples report 0, so they fall
				// toward the end.
				return y.Duration.CompareTo(x.Duration);
			});
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("[PROFILE] Profile Log");
			stringBuilder.AppendLine("[PROFILE] ---------------------------------------------------------------------");
			stringBuilder.AppendLine(PrintProfileSample.GetLogHeader());
			stringBuilder.AppendLine("[PROFILE] ---------------------------------------------------------------------");
			foreach (PrintProfileSample printProfileSample in samples)
			{
				stringBuilder.AppendLine(printProfileSample.GetLogOutput());
			}
			stringBuilder.AppendLine("[PROFILE] ---------------------------------------------------------------------");
			if (Application.platform != RuntimePlatform.Android)
			{
				Debug.Log(stringBuilder);
			}
			else
			{
				string text = stringBuilder.ToString();
				// Logs pieces of at most 999 characters, each cut at the last newline at or before
				// index 999; for example, 2500 characters are logged piece by piece until under
				// 1000 remain.
				while (text.Length > 1000)
				{
					int num = text.LastIndexOf('\n', 999);
					Debug.Log(text.Substring(0, num));
					text = text.Substring(num + 1);
				}
				Debug.Log(text);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}
}
