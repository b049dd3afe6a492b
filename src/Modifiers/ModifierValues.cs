/*
 * Small holder types for modifier evaluation: two plain pairs of values, and the PEMDAS helper.
 * The helper's result accumulates across all nodes of one list, while its other fields are
 * per-node scratch reset for each node.
 */
namespace Modifiers {
	//---------------------------------------------------------------------------
	//---------------------------------------------------------------------------
	public class TupleTagenumInt {
		public TagEnum mTagenum;
		public int	mInt;

		public TupleTagenumInt(TagEnum tag, int intValue) {
			mTagenum = tag;
			mInt = intValue;
		}
	}

	//---------------------------------------------------------------------------
	//---------------------------------------------------------------------------
	public class TupleIntBool {
		public int mInt;
		public bool mBool;

		public TupleIntBool(int intValue, bool boolValue) {
			mInt = intValue;
			mBool = boolValue;
		}
	}

	//---------------------------------------------------------------------------
	//---------------------------------------------------------------------------
	public class ModifierPEMDASHelper {
		/// <summary>
		/// Running sum across nodes; GetPEMDASResult returns it as the list's total, so it must be
		/// zero before folding begins.
		/// </summary>
		public float	result;

		//---------------------------------------------------------------------------------
		// Per node
		//---------------------------------------------------------------------------------
		public float	baseAmount;
		public float	metaAmountFlat;
		public float	metaAmountPercentAdd;
		public float 	metaAmountPercentMultiply;
		public float	metaAmountPercent;

		//---------------------------------------------------------------------------------
		//---------------------------------------------------------------------------------
		public ModifierPEMDASHelper() {
		}

		//---------------------------------------------------------------------------------
		//---------------------------------------------------------------------------------
		public void Clear() {
			// Clear zeroes the running result as well as the per-node fields; the evaluator calls
			// it once per list, not per node.
			result = 0.0f;
			baseAmount = 0.0f;
			metaAmountFlat = 0.0f;
			metaAmountPercentAdd = 0.0f;
			metaAmountPercentMultiply = 0.0f;
			metaAmountPercent = 0.0f;
		}
	}
}
