/*
 * Shows and manages an access token for a wallet file and builds an example command line for
 * running the application unattended with that wallet. ManageModelToken is the entry point: it
 * wraps the model's wallet file in a ModelToken and opens the panel in review mode with that
 * object. Fill-in loads any stored token, the generate and delete buttons change it through the
 * same ModelToken, and _RefreshButtons keeps just one of them enabled. Changes to the token text
 * rebuild the command line.
 */
using System;
using System.Text;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	using Txt = StringResources.Galvira_BankingForms_AllStrings;

    /// <summary>
    /// Panel for managing the access token of a wallet.
    /// </summary>
	public class ModelTokenPanel : BankingPanelImpl
	{
		/// <summary>
		/// Disabled, so the token text is set only by code: fill-in, generate and delete.
		/// </summary>
		private FormTextComponent m_aTokenTextComp;
		private FormButtonComponent m_aGenerateTokenButton;
		private FormButtonComponent m_aDeleteTokenButton;
		private FormTextComponent m_aCommandLineTextComp;


        public static string Caption
        {
            get { return Txt.Get("ModelTokenPanel_Caption"); }
        }

        /// <summary>
        /// The private constructor makes this the only way to open the panel.
        /// </summary>
        public static void ManageModelToken(IFormHost aFormHost, Model aModel)
        {
            ModelToken aToken = new ModelToken(aModel.WalletFile);
            ModelTokenPanel aTokenPanel = new ModelTokenPanel(aModel);
            aFormHost.ShowForm(aTokenPanel, aToken, FormMode.Review);
        }

        private ModelTokenPanel(Model aModel) : 
            base(aModel)
        {
        }

        protected override void OnFormCreate()
        {
            FormTitle = Caption;

            AddHeader(Txt.Get("ModelTokenPanel_Heading"));
            AddSmallText(Txt.Get("ModelTokenPanel_Info"));

            m_aTokenTextComp = AddTextComponent(Txt.Get("ModelTokenPanel_TokenLabel"));
            m_aTokenTextComp.Enabled = false;
            m_aTokenTextComp.TextChanged += TokenTextComp_TextChanged;

            BeginGrid(2);

            m_aGenerateTokenButton = AddButtonComponent(string.Empty, Txt.Get("ModelTokenPanel_GenerateTokenButton"));
            // Both buttons start disabled until _RefreshButtons runs during fill-in.
            m_aGenerateTokenButton.Enabled = false;
            m_aGenerateTokenButton.Click += GenerateTokenButton_Click;

            m_aDeleteTokenButton = AddButtonComponent(string.Empty, Txt.Get("ModelTokenPanel_DeleteTokenButton"));
            m_aDeleteTokenButton.Enabled = false;
            m_aDeleteTokenButton.Click += DeleteTokenButton_Click;

            EndGrid();

            AddHeader(Txt.Get("ModelTokenPanel_CommandLineHeading"));
            AddSmallText(Txt.Get("ModelTokenPanel_CommandLineInfo"));

            m_aCommandLineTextComp = AddTeletypeTextComponent();
            m_aCommandLineTextComp.MinMultipleLines = 6;
            m_aCommandLineTextComp.Enabled = false;
        }

        protected override void OnFormFillIn(
            object  aObject)
        {
            ModelToken aToken = (ModelToken)aObject;

            // Loads any stored token, then sets the buttons and command line to match.
            m_aTokenTextComp.Text = aToken.RetrieveToken();
            _RefreshButtons();
            _RefreshCommandLine();
        }

        private void TokenTextComp_TextChanged(object sender, EventArgs e)
        {
            _RefreshCommandLine();
        }

        private void GenerateTokenButton_Click(
            object  aSender,
            EventArgs e)
        {
            ModelToken aToken = (ModelToken)FormObject;
            m_aTokenTextComp.Text = aToken.IssueToken();
            _RefreshButtons();
        }

        private void DeleteTokenButton_Click(
            object  aSender,
            EventArgs e)
        {
            // The token is deleted, and the text and buttons are cleared, only when the user
            // confirms.
            ShowConfirm(FormTitle, Txt.Get("ModelTokenPanel_ConfirmDelete"), delegate
            {
                ModelToken aToken = (ModelToken)FormObject;
                aToken.DeleteToken();
                m_aTokenTextComp.Text = null;
                _RefreshButtons();
            });
        }

        private void _RefreshButtons()
        {
            // With a token only delete is enabled; without one only generate is.
            if (((ModelToken)FormObject).HaveToken)
            {
                m_aGenerateTokenButton.Enabled = false;
                m_aDeleteTokenButton.Enabled = true;
            }
            else
            {
                m_aGenerateTokenButton.Enabled = true;
                m_aDeleteTokenButton.Enabled = false;
            }
        }

        private void _RefreshCommandLine()
        {
            StringBuilder aBuilder = new StringBuilder();

            string sToken = m_aTokenTextComp.Text;

            // Builds a line such as "path" -Cmd -Unattended -Wallet "file" -Token value. The app
            // path and wallet file name are quoted.
            aBuilder.Append("\"");
            aBuilder.Append(App.Singleton.AppCommandPath);
            aBuilder.Append("\" ");

            aBuilder.Append("-Cmd");
            aBuilder.Append(" ");
            aBuilder.Append("-Unattended");
            aBuilder.Append(" ");

            aBuilder.Append("-Wallet");
            aBuilder.Append(" \"");
            aBuilder.Append(Model.WalletFile.Filename);
            aBuilder.Append("\" ");

            // Without a token, a -Password placeholder is shown instead.
            if (!string.IsNullOrEmpty(sToken))
            {
                aBuilder.Append("-Token");
                aBuilder.Append(" ");
                aBuilder.Append(sToken);
            }
            else
            {
                aBuilder.Append("-Password");
                aBuilder.Append(" [...]");
            }

            // Accounts selected in the session are appended as their SWIFT account strings after
            // -Accts; no -Accts appears when none are selected.
            Acct[] aAccts = ModelSession.Singleton.SelectedAccts;
            if (aAccts != null && aAccts.Length > 0)
            {
                aBuilder.Append(" ");
                aBuilder.Append("-Accts");
                aBuilder.Append(" ");
                for (int i = 0; i < aAccts.Length; i++)
                {
                    Acct aAcct = aAccts[i];
                    // A comma goes before each entry that is not the same object as the first one.
                    if (aAcct != aAccts[0])
                    {
                        aBuilder.Append(",");
                    }
                    var aSwiftAcct = aAcct.ToSwiftAcct();
                    aBuilder.Append(aSwiftAcct.ToString());
                }
            }

            // A trailing placeholder always ends the line.
            aBuilder.Append(" [...]");

            m_aCommandLineTextComp.Text = aBuilder.ToString();
        }


	}
}
