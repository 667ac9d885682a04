/*
 * Enumerates the steps of a wizard, from choosing a security medium through bank code, user and
 * key initialisation to Finish; Null marks no step.
 */
using System.Windows.Forms;

using Galvira.FinTS;
using Galvira.FinTS.Banking;
using Galvira.FinTS.Forms;

namespace Galvira.FinTS.Admin {
enum FinWizardState {
	Null,
	SelectSecurityMedia,
	SelectSmartCard,
	VerifySmartCard,
	SelectKeyFile,
	Passphrase,
    SelectContactIndex,
    SelectBankCode,
	SelectUser,
    SelectCommAddress,
    SelectVersion,
	InitBankKeys,
	InitUserKeys,
	Finish
}

}
