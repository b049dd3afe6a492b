// Stand-in for the engine's UnityEngine.Assertions: a failed assertion throws AssertionException.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}

	public static class Assert
	{
		public static bool raiseExceptions = true;

		/// <summary>
		/// This throws whatever raiseExceptions holds, and the Assert calls always run. In Unity a
		/// false raiseExceptions logs the failure instead, and Assert calls compile only with
		/// UNITY_ASSERTIONS defined.
		/// </summary>
		static void Fail(string message, string userMessage)
		{
			throw new AssertionException(message, userMessage);
		}

		public static void IsTrue(bool condition) { IsTrue(condition, null); }
		public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
		public static void IsFalse(bool condition) { IsFalse(condition, null); }
		public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }

		public static void IsNull(object value) { IsNull(value, null); }

		public static void IsNull(object value, string message)
		{
			Object o = value as Object;
			bool isNull = o != null ? o == null : value == null;
			if (!(value == null || isNull)) Fail("Value was not Null", message);
		}

		public static void IsNotNull(object value) { IsNotNull(value, null); }

		public static void IsNotNull(object value, string message)
		{
			Object o = value as Object;
			if (value == null || (value is Object && o == null)) Fail("Value was Null", message);
		}

		public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }

		public static void AreEqual<T>(T expected, T actual, string message)
		{
			if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
		}

		public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }

		public static void AreNotEqual<T>(T expected, T actual, string message)
		{
			if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
		}

		public static void AreApproximatelyEqual(float expected, float actual) { AreApproximatelyEqual(expected, actual, 1E-05f, null); }
		public static void AreApproximatelyEqual(float expected, float actual, string message) { AreApproximatelyEqual(expected, actual, 1E-05f, message); }
		public static void AreApproximatelyEqual(float expected, float actual, float tolerance) { AreApproximatelyEqual(expected, actual, tolerance, null); }

		public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
		{
			if (Math.Abs(expected - actual) > tolerance) Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message);
		}
	}
}

namespace UnityEngine.Profiling
{
	public sealed class Profiler
	{
		public static bool enabled { get; set; }
		public static void BeginSample(string name) { }
		public static void BeginSample(string name, Object targetObject) { }
		public static void EndSample() { }
		public static long GetTotalAllocatedMemoryLong() { return GC.GetTotalMemory(false); }
		/// <summary>
		/// Both read managed heap size here, unlike Unity, where GetTotalAllocatedMemoryLong counts
		/// native memory.
		/// </summary>
		public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
	}
}
