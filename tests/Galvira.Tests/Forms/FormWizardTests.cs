using System.Collections.Generic;
using Galvira.Forms;
using Xunit;

namespace Galvira.Tests
{
	public class FormWizardTests
	{
		private sealed class StepPanel : FormPanelImpl
		{
			public readonly int Step;
			public StepPanel(int nStep) { Step = nStep; }
			protected override void OnFormCreate() { }
		}

		/// <summary>Three steps; the second is skipped when the user chose the short way.</summary>
		private sealed class SetupWizard : FormWizard
		{
			public bool ShortWay;
			public readonly List<string> Finished = new List<string>();

			protected override FormPanel OnCreatePanel(int nPanelNumber) { return new StepPanel(nPanelNumber); }
			public override string WizardTitle { get { return "Setup"; } }
			public override void WizardOK() { Finished.Add("OK"); }
			public override void WizardCancel() { Finished.Add("Cancel"); }

			public override int OnWizardNext(int nPanelNumber)
			{
				if (nPanelNumber == 0 && ShortWay) return 2;
				return (nPanelNumber < 2) ? nPanelNumber + 1 : -1;
			}
		}

		[Fact]
		public void WizardStepsForwardAndBack()
		{
			var aHost = new FormTestHost();
			var aWizard = new SetupWizard();

			// first page: titled by the wizard, offers Cancel on the left
			FormPanel aPanel = aWizard.CreatePanel(aWizard.CurrentPanel);
			aHost.ShowForm(aPanel, aWizard, FormMode.WizardPage);
			Assert.Equal(0, ((StepPanel)aPanel).Step);
			Assert.Equal("Setup", aPanel.FormTitle);
			Assert.Equal(FormWizardButton.Cancel, aPanel.FormWizardLeftButton);

			// forward: second page offers Back
			Assert.True(aWizard.WizardNext());
			aPanel = aWizard.CreatePanel(aWizard.CurrentPanel);
			aHost.ShowForm(aPanel, aWizard, FormMode.WizardPage);
			Assert.Equal(1, ((StepPanel)aPanel).Step);
			Assert.Equal(FormWizardButton.Back, aPanel.FormWizardLeftButton);

			// back to the first page, then the short way skips the second page
			Assert.True(aWizard.WizardBack());
			Assert.Equal(0, aWizard.CurrentPanel);
			Assert.False(aWizard.WizardBack());
			aWizard.ShortWay = true;
			Assert.True(aWizard.WizardNext());
			Assert.Equal(2, aWizard.CurrentPanel);

			// back returns to where we came from, not to the skipped page
			Assert.True(aWizard.WizardBack());
			Assert.Equal(0, aWizard.CurrentPanel);

			// the last page ends the wizard
			aWizard.ShortWay = false;
			Assert.True(aWizard.WizardNext());
			Assert.True(aWizard.WizardNext());
			Assert.False(aWizard.WizardNext());
			Assert.Equal(3, aWizard.PanelHistoryCount);
		}

		[Fact]
		public void NextFromTheStartPanelBeforeCurrentPanelIsRead()
		{
			var aWizard = new SetupWizard();
			Assert.True(aWizard.WizardNext());
			Assert.Equal(1, aWizard.CurrentPanel);
		}
	}
}
