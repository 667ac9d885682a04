namespace Galvira.FinTS {
	public enum FinTanProcessStep {
		/// <summary>
		/// TAN-Prozess (1=Anforderung TAN, 2=Einreichung TAN, 3=Einreichung TAN komplett, S=Status-Abfrage
		/// </summary>
		Undefined,
		/// <summary>
		/// Challenge asked (First step). Language note: "Auftrag muss angefordert werden" (TAN-Prozess: 1 = "Auftragsdaten und Kundennachricht anzeigen")
		/// </summary>
		Step1,
		/// <summary>
		/// TAN submitted (Second step). Language note: "TAN entgegennehmen" (TAN-Prozess: 2)
		/// </summary>
		Step2,
		/// <summary>
		/// Hold signature until all orders of the order message are signed. Language note: "letzten von mehreren TAN-Aufträgen entgegennehmen" (TAN-Prozess: 3)
		/// </summary>
		Step3,
		/// <summary>
		/// TAN-Prozess: 4
		/// </summary>
		Step4,
		/// <summary>
		/// Status only - refresh (S)
		/// </summary>
		Status
	}

	public static class FinTanProcessStepExtensions {
		/// <summary>
		/// Empty and null both give Undefined; any other unknown code throws ArgumentException.
		/// </summary>
		public static FinTanProcessStep FromDE(string sDE) {
			switch (sDE) {
				case "1": return FinTanProcessStep.Step1;
				case "2": return FinTanProcessStep.Step2;
				case "3": return FinTanProcessStep.Step3;
				case "4": return FinTanProcessStep.Step4;
				case "S": return FinTanProcessStep.Status;
				case "":
				case null:
					return FinTanProcessStep.Undefined;
				default: throw new System.ArgumentException();
			}
		}

		public static string ToDE(this FinTanProcessStep nStep) {
			switch (nStep) {
				case FinTanProcessStep.Step1: return "1";
				case FinTanProcessStep.Step2: return "2";
				case FinTanProcessStep.Step3: return "3";
				case FinTanProcessStep.Step4: return "4";
				case FinTanProcessStep.Status: return "S";
				// Undefined maps back to null, so FromDE(ToDE(x)) round-trips for every value.
				case FinTanProcessStep.Undefined: return null;
				default: throw new System.ArgumentException();
			}
		}

		public static FinTanProcessStep GetTanProcessStep(this FinSegment aSegment, int nDEG, int nGD) {
			return FromDE(aSegment.GetStringElement(nDEG, nGD));
		}

		/// <summary>
		/// An Undefined step writes nothing, leaving the element unchanged rather than empty.
		/// </summary>
		public static void SetTanProcessStep(this FinSegment aSegment, int nDEG, int nGD, FinTanProcessStep nStep) {
			string sValue = ToDE(nStep);
			if (!string.IsNullOrEmpty(sValue))
				aSegment.SetStringElement(nDEG, nGD, sValue);
		}

		/// <summary>
		/// Only Undefined, or a cast value outside the enum, is invalid.
		/// </summary>
		public static bool IsValid(this FinTanProcessStep nStep) {
			switch (nStep) {
				case FinTanProcessStep.Step1:
				case FinTanProcessStep.Step2:
				case FinTanProcessStep.Step3:
				case FinTanProcessStep.Step4:
				case FinTanProcessStep.Status:
					return true;
			}
			return false;
		}
	}
}
