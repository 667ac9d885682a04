/*
 * Shows one check box that controls whether the chosen accounts take part in sending and receiving
 * file acknowledgements. The setting is stored inversely as the ExcludeFileAck account flag.
 * OnFormCreate builds the check box, OnFormFillIn folds the flag of every chosen account into its
 * state, and OnFormReadOut writes that state back to each account. The form object must be an
 * AcctChoice in both directions.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
    public sealed class AcctSettingsFilesPanel : BankingPanelImpl
    { 
        private FormCheckBoxComponent  m_aSendRecvFilesAckCheckBox;

        public AcctSettingsFilesPanel(Model aModel)
         : base(aModel)
        {
            FormIconName = "ViewFiles";
            FormTitle = ViewName.GetViewDisplayName(ViewID.FilesView);
        }

        protected override void OnFormCreate()
        {
            AddSmallText(Txt.Get("AcctSettingsFilesPanel_SendRecvAckFilesInfo"));
            m_aSendRecvFilesAckCheckBox = AddCheckBoxComponent(string.Empty, Txt.Get("AcctSettingsFilesPanel_SendRecvAckFiles"));
        }

        protected override void OnFormFillIn(object aObject)
        {
            var aObjects = (AcctChoice)aObject;
            Acct[] aAccts = aObjects.GetAccts();

            // Each account adds the inverse of its ExcludeFileAck flag, and the combined Value
            // goes straight into CheckedState.
            UtilValue<bool> aSendRecvFilesAckValue = new UtilValue<bool>();
            foreach(Acct aAcct in aAccts)
            {
                aSendRecvFilesAckValue.Add(!aAcct.Flags.HasFlag(AcctFlags.ExcludeFileAck));
            }

            // The third, undecided state is offered only when several accounts are edited at once;
            // with one account the box is plainly on or off.
            m_aSendRecvFilesAckCheckBox.ThreeState = aAccts.Length > 1;
            m_aSendRecvFilesAckCheckBox.CheckedState = aSendRecvFilesAckValue.Value;
        }

        protected override void OnFormReadOut(object aObject)
        {
            var aObjects = (AcctChoice)aObject;
            Acct[] aAccts = aObjects.GetAccts();

            // Write values to accts.
            Model.Accts.BeginUpdate();

            foreach(Acct aAcct in aAccts)
            {
                AcctFlags nFlags = aAcct.Flags;

                if(m_aSendRecvFilesAckCheckBox != null)
                {
                    // A null CheckedState leaves the flag untouched, so in a mixed selection each
                    // account keeps its own setting unless the user picks a definite state.
                    if(m_aSendRecvFilesAckCheckBox.CheckedState != null)
                    {
                        // Checked clears ExcludeFileAck and unchecked sets it; all other flag bits
                        // are kept through the copy in nFlags.
                        if(m_aSendRecvFilesAckCheckBox.Checked)
                        {
                            nFlags &= ~AcctFlags.ExcludeFileAck;
                        }
                        else
                        {
                            nFlags |= AcctFlags.ExcludeFileAck;
                        }
                    }
                }

                aAcct.Flags = nFlags;
            }

            Model.Accts.EndUpdate();
        }
    } 
} 
