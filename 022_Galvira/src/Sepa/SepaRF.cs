/*
 * Checks and holds a payment reference string as a small immutable value. Static helpers take the
 * alphanumeric part of paper input, check its length and content, and format it in groups of four.
 * The struct wraps one checked string, and a null field (NullRF, IsNull) stands for no reference.
 */
using System;

namespace Galvira.Sepa
{
	public struct SepaRF
	{
		public const int MINLENGTH = 5;
		public const int MAXLENGTH = 25;
		public const string RF     = "RF";

		public static readonly SepaRF NullRF;



		// STATIC METHODS

		public static string Capture(string sPaperReference)
		{
			return SepaUtil.CaptureAlphaNum(sPaperReference);
		}

		public static string Format(string sReference)
		{
			sReference = Capture(sReference);
			if (sReference == null)
				return string.Empty;

			return SepaUtil.FormatInGroupsOfFour(sReference);
		}

		/// <summary>
		/// Null fails at once; otherwise the length must be 5 to 25 characters inclusive before the
		/// SepaUtil.IsValidID check runs.
		/// </summary>
		public static bool IsValid(string sReference)
		{
			if (sReference == null)
				return false;

			int n = sReference.Length;
			if (n < MINLENGTH || n > MAXLENGTH)
				return false;

			if (!SepaUtil.IsValidID(sReference))
				return false;

			return true;
		}

		/// <summary>
		/// Unlike the constructor, this returns NullRF rather than throwing when the captured text
		/// fails IsValid.
		/// </summary>
		public static SepaRF TryCapture(string sPaperReference)
		{
			string s = Capture(sPaperReference);

			if (!IsValid(s))
				return NullRF;

			return new SepaRF(s);
		}


		// INSTANCE

		private string f_sSepaRF;

		/// <summary>
		/// Null or empty input builds the null state; any other string must pass IsValid or an
		/// ArgumentException is thrown, so this constructor only ever stores a checked reference.
		/// </summary>
		public SepaRF(string sReference)
		{
			if (string.IsNullOrEmpty(sReference))
			{
				f_sSepaRF = null;
				return;
			}

			if (!IsValid(sReference))
				throw new ArgumentException();

			f_sSepaRF = sReference;
		}

		public string Reference
		{
			get { return f_sSepaRF; }
		}

		/// <summary>
		/// Drops the first four characters, e.g. "RF18ABC" gives "ABC"; the null state gives null.
		/// </summary>
		public string ReferenceValue
		{
			get
			{
				string sRefValue = null;

				if (f_sSepaRF != null && f_sSepaRF.Length > 4)
					sRefValue = f_sSepaRF.Substring(4);

				return sRefValue;
			}
		}

		public bool IsNull
		{
			get { return (f_sSepaRF == null); }
		}

		public string Format()
		{
			return Format(f_sSepaRF);
		}

		public override bool Equals(object obj)
		{
			return ((obj != null) && (f_sSepaRF == ((SepaRF) obj).f_sSepaRF));
		}

		public override int GetHashCode()
		{
			if (f_sSepaRF != null)
				return f_sSepaRF.GetHashCode();
			else
				return 0;
		}

		public override string ToString()
		{
			if (f_sSepaRF == null)
				return string.Empty;

			return f_sSepaRF;
		}


		public static bool operator==(SepaRF lhs, SepaRF rhs)
		{
			if ((object) lhs == null)
				return ((object) rhs == null);
			else
				return (lhs.Equals(rhs));
		}

		public static bool operator!=(SepaRF lhs, SepaRF rhs)
		{
			if ((object) lhs == null)
				return ((object) rhs != null);
			else
				return !(lhs.Equals(rhs));
		}
	}

}
