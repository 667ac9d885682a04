/*
 * Builds the Android views behind each kind of form component and attaches them to a form panel.
 * Each public Add method casts the panel to FormPanelImpl. Most of them then get a label from the
 * panel, build and style the field with the protected Create and Set helpers, and add the field to
 * the panel. They then wrap it in the matching component object, give that object its label and
 * outer view, and register it with AddComponent. Compound rows come from CreateCompound, which
 * puts its container into the panel straight away and then takes child views in order. The helpers
 * are virtual, so a subclass can restyle one piece without repeating the layout steps.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Widget;
using AndroidX.Core.View;
using AndroidX.AppCompat.Widget;
using Google.Android.Material.Button;

namespace Galvira.Forms
{
	/// <summary>
	/// Default implementation of form component factory for Android.
	/// </summary>
	public class FormComponentFactoryImpl : IFormComponentFactory
	{
		/// <summary>
		/// Adds a bold, all-caps heading through the Heading text appearance. The same TextView
		/// serves as both label and component view of a label component. It is never passed to
		/// AddComponent; only the view itself goes into the panel.
		/// </summary>
		public virtual FormComponent AddHeader(FormPanel aPanel, string sHeading)
		{
			// The cast throws InvalidCastException for any other FormPanel implementation, and
			// every Add method relies on the same cast.
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvHeading = CreateTextView(aPanelImpl, FormTextSize.Heading);
			tvHeading.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			tvHeading.Text = sHeading;
			aPanelImpl.FormAddView(tvHeading);
			FormComponent aComponent = new FormLabelComponentImpl(aPanelImpl);
			((FormComponentImpl)aComponent).SetLabelTextView(tvHeading, sHeading);
			((FormComponentImpl)aComponent).SetComponentView(tvHeading);
			return aComponent;
		}

		/// <summary>
		/// Adds a secondary-colored paragraph of small text. Like the heading, it is wrapped in a
		/// label component but not registered with AddComponent.
		/// </summary>
		public virtual FormComponent AddSmallText(FormPanel aPanel, string sText, FormTextAlignment nAlignment)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvText = CreateTextView(aPanelImpl, FormTextSize.Small);
			// Uses the layout-params overload that takes the panel's VPadding, where the heading
			// uses the plain overload.
			tvText.LayoutParameters = aPanelImpl.FormCreateLayoutParams(aPanelImpl.VPadding);
			tvText.Gravity = FormPanelImpl.ConvertTextAlignment(nAlignment);
			tvText.Text = sText;
			aPanelImpl.FormAddView(tvText);
			FormComponent aComponent = new FormLabelComponentImpl(aPanelImpl);
			((FormComponentImpl)aComponent).SetLabelTextView(tvText, sText);
			((FormComponentImpl)aComponent).SetComponentView(tvText);
			return aComponent;
		}

		/// <summary>
		/// Builds a read-only row: a label from the panel, then a horizontal row holding an icon
		/// slot and a text view. The component object receives both child views so it can change
		/// them later, and the row becomes its component view.
		/// </summary>
		public virtual FormStaticComponent AddStaticComponent(
			FormPanel aPanel,
			string sLabel,
			string sText)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			//
			// We want to add the icon view, if any
			//
			LinearLayout llFieldAndIcon = new LinearLayout(aPanelImpl.Activity);
			llFieldAndIcon.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			llFieldAndIcon.Orientation = Orientation.Horizontal;
			// Turning off baseline alignment lets the gravity settings below place the icon and
			// the text, instead of lining them up on text baselines.
			llFieldAndIcon.BaselineAligned = false;
			llFieldAndIcon.SetVerticalGravity(GravityFlags.CenterVertical);
			// A minimum of one row height keeps the row as tall as other single-line fields even
			// when the text is short.
			llFieldAndIcon.SetMinimumHeight(aPanelImpl.RowHeight);
			aPanelImpl.FormAddView(llFieldAndIcon);
			LinearLayout.LayoutParams llps;
			//
			// The icon view
			//
			llps = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, aPanelImpl.RowHeight);
			// The icon is one row high and pinned to the top, so if the text wraps and the row
			// grows, the icon stays beside the first line.
			llps.Gravity = GravityFlags.Top;
			llps.RightMargin = aPanelImpl.HPadding;
			ImageView ivIcon = new ImageView(aPanelImpl.Activity);
			ivIcon.LayoutParameters = llps;
			ivIcon.SetScaleType(ImageView.ScaleType.Center);
			// Gone takes no space, so the text fills the whole row until the icon's visibility is
			// changed.
			ivIcon.Visibility = ViewStates.Gone;
			aPanelImpl.SetChildId(ivIcon);
			llFieldAndIcon.AddView(ivIcon);
			//
			// The text view itself
			//
			llps = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
			// A width of 0 with weight 1 makes the text take all the width left after the icon and
			// its HPadding right margin.
			llps.Weight = 1;
			llps.Gravity = GravityFlags.CenterVertical;
			TextView tvText = CreateTextView(aPanelImpl, FormTextSize.Normal);
			tvText.LayoutParameters = llps;
			tvText.Text = sText;
			aPanelImpl.SetChildId(tvText);
			llFieldAndIcon.AddView(tvText);
			//
			// Now that both views have been created we can create the component
			//
			FormStaticComponent aComponent = new FormStaticComponentImpl(aPanelImpl, ivIcon, tvText);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(llFieldAndIcon);
			aPanelImpl.AddComponent(aComponent);

			return aComponent;
		}

		/// <summary>
		/// Adds a full-width line one density-scaled pixel high, with a top margin of VMargin,
		/// colored from the theme's divider attribute. It has no label and is not registered with
		/// AddComponent.
		/// </summary>
		public virtual FormComponent AddDivider(FormPanel aPanel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			LinearLayout.LayoutParams llps = new LinearLayout.LayoutParams(
				LinearLayout.LayoutParams.MatchParent,
				Bot.ScaleDP(aPanelImpl.Activity, 1));
			llps.TopMargin = aPanelImpl.VMargin;
			View vwDivider = new View(aPanelImpl.Activity);
			vwDivider.LayoutParameters = llps;
			vwDivider.SetBackgroundColor(BotTheme.GetColor(aPanelImpl.Activity, Resource.Attribute.shinyColorDivider, false));
			aPanelImpl.FormAddView(vwDivider);
			FormComponent aComponent = new FormLabelComponentImpl(aPanelImpl);
			((FormComponentImpl)aComponent).SetComponentView(vwDivider);
			return aComponent;
		}

		public virtual FormTextComponent AddTextComponent(
			FormPanel aPanel,
			string sLabel,
			FormTextInputMode nInputMode = FormTextInputMode.Text,
			FormAccessory nAccessory = FormAccessory.None)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			EditText etField;
			ImageButton ibAccessory = null;
			View vwCompoundView;
			FormTextComponent aComponent;

			// With no accessory, the edit text goes straight into the panel and is itself the
			// component view. Otherwise it lives inside a compound row with an accessory button
			// added after it, and the whole row becomes the component view.
			if (nAccessory == FormAccessory.None)
			{
				etField = CreateEditText(aPanelImpl, null);
				etField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
				aPanelImpl.FormAddView(etField);
				vwCompoundView = etField;
			}
			else
			{
				int nImageRes;

				// Chooses the accessory drawable. For example, FormAccessory.Copy gives
				// form_accessory_copy, and the button shows that image.
				switch(nAccessory)
				{
					case FormAccessory.Action:
						nImageRes = Resource.Drawable.form_accessory_action;
						break;
					case FormAccessory.DropDown:
						nImageRes = Resource.Drawable.form_accessory_dropdown;
						break;
					case FormAccessory.Info:
						nImageRes = Resource.Drawable.form_accessory_info;
						break;
					case FormAccessory.Copy:
						nImageRes = Resource.Drawable.form_accessory_copy;
						break;
					// Any accessory value not listed above, other than None, falls back to the
					// dropdown image.
					default:
						nImageRes = Resource.Drawable.form_accessory_dropdown;
						break;
				}

				// CreateCompound has already put the row into the panel, so this branch never
				// calls FormAddView itself.
				FormCompound aCompound = CreateCompound(aPanelImpl);
				etField = aCompound.AddEditText();
				ibAccessory = aCompound.AddAccessoryButton(nImageRes);
				vwCompoundView = aCompound.CompoundView;
			}
			// The false argument sets up the single-line text path; AddMultilineTextComponent
			// passes true here. ibAccessory stays null when no accessory was asked for.
			aComponent = new FormTextComponentImpl(aPanelImpl, etField, false, ibAccessory);
			((FormComponentImpl)aComponent).InputMode = nInputMode;
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(vwCompoundView);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// Same steps as the plain text path without an accessory. The only difference is the true
		/// third constructor argument, which the multiline component receives.
		/// </summary>
		public virtual FormTextComponent AddMultilineTextComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			EditText etField = CreateEditText(aPanelImpl, null);
			etField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			aPanelImpl.FormAddView(etField);
			FormTextComponent aComponent = new FormTextComponentImpl(aPanelImpl, etField, true, null);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(etField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// Adds an edit text with no label, in a monospace font at 12 sp, built with the same true
		/// flag as the multiline component.
		/// </summary>
		public virtual FormTextComponent AddTeletypeTextComponent(FormPanel aPanel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			EditText etField = CreateEditText(aPanelImpl, null);
			etField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			etField.SetTypeface(Typeface.Monospace, TypefaceStyle.Normal);
			etField.SetTextSize(ComplexUnitType.Sp, 12);
			aPanelImpl.FormAddView(etField);
			FormTextComponent aComponent = new FormTextComponentImpl(aPanelImpl, etField, true, null);
			((FormComponentImpl)aComponent).SetComponentView(etField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// Builds a plain edit text. Anything password-specific is left to
		/// FormPasswordComponentImpl, since nothing here changes the field's input type.
		/// </summary>
		public virtual FormPasswordComponent AddPasswordComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			EditText etField = CreateEditText(aPanelImpl, null);
			etField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			aPanelImpl.FormAddView(etField);
			FormPasswordComponent aComponent = new FormPasswordComponentImpl(aPanelImpl, etField);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(etField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// The field is an ordinary edit text; decimal handling belongs to
		/// FormDecimalComponentImpl.
		/// </summary>
		public virtual FormDecimalComponent AddDecimalComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			EditText etField = CreateEditText(aPanelImpl, null);
			etField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			aPanelImpl.FormAddView(etField);
			FormDecimalComponent aComponent = new FormDecimalComponentImpl(aPanelImpl, etField);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(etField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		public virtual FormCheckBoxComponent AddCheckBoxComponent(FormPanel aPanel, string sLabel, string sCheckBoxText)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			CompoundButton cbField;
			FormCheckBoxComponent aComponent;

			// Inside a check-box group, a plain CheckBox is used with margins of three times
			// HMargin on each side; for example, an HMargin of 8 gives 24 on both sides. Outside a
			// group, CreateCheckBox builds a Switch with the default layout params.
			if (aPanelImpl.InCheckBoxGroup)
			{
				cbField = CreateCheckBox(aPanelImpl, null, false);
				var mlps = aPanelImpl.FormCreateLayoutParams(0);
				mlps.LeftMargin = 3 * aPanelImpl.HMargin;
				mlps.RightMargin = 3 * aPanelImpl.HMargin;
				cbField.LayoutParameters = mlps;
			}
			else
			{
				cbField = CreateCheckBox(aPanelImpl, null, true);
				cbField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			}
			cbField.Text = sCheckBoxText;
			// With FreezesText, Android saves the text in the view's instance state, so it
			// survives the activity being recreated.
			cbField.FreezesText = true;
			aPanelImpl.FormAddView(cbField);
			aComponent = new FormCheckBoxComponentImpl(aPanelImpl, cbField);
			// The component's Name comes from the check box text, not from the label.
			aComponent.Name = sCheckBoxText;
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(cbField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// Builds a compound row: an enable check box on the left and a spinner-styled date button
		/// after it. Both go to the date component.
		/// </summary>
		public virtual FormDateComponent AddDatePickerComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			FormCompound aCompound = CreateCompound(aPanelImpl);
			// Built directly rather than through CreateCheckBox, so it is always a plain CheckBox
			// with no text. Its width wraps the box, and HPadding separates it from the button.
			CheckBox chkField = new CheckBox(aPanelImpl.Activity);
			var llp = aCompound.CreateElementLayoutParams(LinearLayout.LayoutParams.WrapContent);
			llp.RightMargin = aPanelImpl.HPadding;
			chkField.LayoutParameters = llp;
			chkField.SetMinimumHeight(aPanelImpl.RowHeight);
			aCompound.AddElement(chkField);
			Button btField = CreateDateButton(aPanelImpl, aCompound);
			// The button gets element params with width 0, while the check box wraps its content.
			btField.LayoutParameters = aCompound.CreateElementLayoutParams(0);
			aCompound.AddElement(btField);
			FormDateComponent aComponent = new FormDateComponentImpl(aPanelImpl, btField, chkField);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(aCompound.CompoundView);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// A single spinner field; CreateSpinner sets its height, dropdown width and disabled tint.
		/// </summary>
		public virtual FormSelectorComponent AddSelectorComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			Spinner spField = CreateSpinner(aPanelImpl, null);
			spField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			aPanelImpl.FormAddView(spField);
			FormSelectorComponent aComponent = new FormSelectorComponentImpl(aPanelImpl, spField);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(spField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		public virtual FormListBoxComponent AddListBoxComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			RecyclerView lbField = new RecyclerView(aPanelImpl.Activity);
			var mlps = aPanelImpl.FormCreateLayoutParams();
			// The horizontal margins are set to zero, so the list uses the panel's full width.
			mlps.LeftMargin = 0;
			mlps.RightMargin = 0;
			lbField.LayoutParameters = mlps;
			aPanelImpl.FormAddView(lbField);
			FormListBoxComponent aComponent = new FormListBoxComponentImpl(aPanelImpl, lbField);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(lbField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// A MaterialButton whose text is the given button text, with a separate label above it.
		/// </summary>
		public virtual FormButtonComponent AddButtonComponent(FormPanel aPanel, string sLabel, string sButtonText)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			MaterialButton buButton = CreateButton(aPanelImpl, null);
			buButton.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			buButton.Text = sButtonText;
			aPanelImpl.FormAddView(buButton);
			FormButtonComponent aComponent = new FormButtonComponentImpl(aPanelImpl, buButton);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(buButton);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// Inflates the formactionbutton layout as a single view with no label. The component
		/// object receives the inflated view to find its buttons.
		/// </summary>
		public virtual FormActionButtonComponent AddActionButtonComponent(FormPanel aPanel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			View vwButtons = aPanelImpl.FormInflateLayout(Resource.Layout.formactionbutton);
			vwButtons.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			vwButtons.SetMinimumHeight(aPanelImpl.RowHeight);
			aPanelImpl.FormAddView(vwButtons);
			FormActionButtonComponent aComponent = new FormActionButtonComponentImpl(aPanelImpl, vwButtons);
			((FormComponentImpl)aComponent).SetComponentView(vwButtons);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		public virtual FormSeekBarComponent AddSeekBarComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			SeekBar skbField = new SeekBar(aPanelImpl.Activity);
			skbField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			skbField.SetMinimumHeight(aPanelImpl.RowHeight);
			aPanelImpl.FormAddView(skbField);
			FormSeekBarComponent aComponent = new FormSeekBarComponentImpl(aPanelImpl, skbField);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(skbField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// Uses the same button as AddButtonComponent but sets no text here; the button's content
		/// is left to the file picker component.
		/// </summary>
		public virtual FormFilePickerComponent AddFilePickerComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			MaterialButton buButton = CreateButton(aPanelImpl, null);
			buButton.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			aPanelImpl.FormAddView(buButton);
			FormFilePickerComponent aComponent = new FormFilePickerComponentImpl(aPanelImpl, buButton);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(buButton);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// A plain edit text field, handed to the file-save component.
		/// </summary>
		public virtual FormFileSaveComponent AddFileSaveComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			EditText etField = CreateEditText(aPanelImpl, null);
			etField.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			aPanelImpl.FormAddView(etField);
			FormFileSaveComponent aComponent = new FormFileSaveComponentImpl(aPanelImpl, etField);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(etField);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// Builds a compound row with a wrap-width spinner picker, then a right-aligned amount
		/// button. The calc pad component receives both views.
		/// </summary>
		public virtual FormCalcPadComponent AddCalcPadComponent(FormPanel aPanel, string sLabel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			TextView tvLabel = aPanelImpl.FormAddLabel(sLabel);
			FormCompound aCompound = CreateCompound(aPanelImpl);
			Spinner spPicker = CreateSpinner(aPanelImpl, aCompound);
			var llp = aCompound.CreateElementLayoutParams(LinearLayout.LayoutParams.WrapContent);
			llp.RightMargin = aPanelImpl.HPadding;
			spPicker.LayoutParameters = llp;
			aCompound.AddElement(spPicker);
			Button buAmount = CreateAmountButton(aPanelImpl, aCompound);
			buAmount.LayoutParameters = aCompound.CreateElementLayoutParams(0);
			aCompound.AddElement(buAmount);
			FormCalcPadComponentImpl aComponent = new FormCalcPadComponentImpl(aPanelImpl, spPicker, buAmount);
			((FormComponentImpl)aComponent).SetLabelTextView(tvLabel, sLabel);
			((FormComponentImpl)aComponent).SetComponentView(aCompound.CompoundView);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		public virtual FormAvatarComponent AddAvatarComponent(FormPanel aPanel)
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			FrameLayout frLayout = new FrameLayout(aPanelImpl.Activity);
			// The holder is MatchParent wide and 160 dp tall, with the theme's panel background
			// behind the avatar.
			frLayout.LayoutParameters = new ViewGroup.LayoutParams(
				ViewGroup.LayoutParams.MatchParent,
				Bot.ScaleDP(aPanelImpl.Activity, 160));
			frLayout.SetBackgroundColor(
				BotTheme.GetColor(aPanelImpl.Activity, Resource.Attribute.shinyColorBackgroundPanel, false));
			//
			// Create the avatar image view inside the holder
			//
			BotAvatarView bavAvatar = new BotAvatarView(aPanelImpl.Activity);
			// The avatar is a square inset by VMargin on each side of the holder's height. For
			// example, if ScaleDP gives 320 for 160 dp and VMargin is 16, the avatar is 288 by
			// 288.
			int nWidth = Bot.ScaleDP(aPanelImpl.Activity, 160) - 2 * aPanelImpl.VMargin;
			var fllps = new FrameLayout.LayoutParams(nWidth, nWidth);
			fllps.Gravity = GravityFlags.Center;
			bavAvatar.LayoutParameters = fllps;

			bavAvatar.AvatarColor = BotTheme.GetColor(aPanelImpl.Activity, Resource.Attribute.shinyColorBranding, false);
			bavAvatar.AvatarPlaceholderColor = BotTheme.GetColor(aPanelImpl.Activity, Resource.Attribute.shinyColorBrandingText, false);

			aPanelImpl.SetChildId(bavAvatar);
			frLayout.AddView(bavAvatar);
			//
			// Create the camera button
			//
			AppCompatImageButton ibaButton = new AppCompatImageButton(
				aPanelImpl.Activity,
				null,
				Resource.Attribute.borderlessButtonStyle);
			// The camera button is half the avatar's size, 144 by 144 in the example above, and
			// centered on top of it because it is added to the FrameLayout after the avatar.
			fllps = new FrameLayout.LayoutParams(nWidth/2, nWidth/2);
			fllps.Gravity = GravityFlags.Center;
			ibaButton.LayoutParameters = fllps;
			ibaButton.SetImageResource(Resource.Drawable.form_camera);
			// The tint makes the camera icon white whatever the theme colors are.
			ImageViewCompat.SetImageTintList(ibaButton, ColorStateList.ValueOf(Android.Graphics.Color.White));

			aPanelImpl.SetChildId(ibaButton);
			frLayout.AddView(ibaButton);

			// No label or component view is set on this component. The frame goes into the panel
			// only after both children are inside it.
			FormAvatarComponentImpl aComponent = new FormAvatarComponentImpl(aPanelImpl, bavAvatar, ibaButton);
			aPanelImpl.FormAddView(frLayout);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// Adds an image view that shows its image at natural size, centered, with no label.
		/// </summary>
		public virtual FormQRImageComponent AddQRImageComponent(FormPanel aPanel, FormAccessory nAccessory) 
		{
			FormPanelImpl aPanelImpl = (FormPanelImpl)aPanel;
			AppCompatImageView aImageView = new AppCompatImageView(aPanelImpl.Activity);
			aImageView.LayoutParameters = aPanelImpl.FormCreateLayoutParams();
			aImageView.SetScaleType(ImageView.ScaleType.Center);
			aPanelImpl.FormAddView(aImageView);
			FormQRImageComponent aComponent = new FormQRImageComponentImpl(aPanelImpl, aImageView);
			((FormComponentImpl)aComponent).SetComponentView(aImageView);
			aPanelImpl.AddComponent(aComponent);
			return aComponent;
		}

		#region Internal methods

		/// <summary>
		/// The shared way to build plain text: it applies the color and size for the given text
		/// size and keeps the text across state restore.
		/// </summary>
		protected internal virtual TextView CreateTextView(FormPanelImpl aPanelImpl, FormTextSize nTextSize)
		{
			TextView tvText = new TextView(aPanelImpl.Activity);
			SetTextAppearance(tvText, nTextSize);
			tvText.FreezesText = true;

			return tvText;
		}

		/// <summary>
		/// Returns sizes in sp, since TextView.TextSize is read as sp. For example, Small gives 14
		/// and Normal gives 16.
		/// </summary>
		protected internal virtual float ConvertTextSize(FormTextSize nTextSize)
		{
			float fTextSize;

			switch(nTextSize)
			{
				case FormTextSize.Normal:
				// Any value not listed falls back to the Normal size.
				default:
					fTextSize = 16;
					break;
				case FormTextSize.Small:
					fTextSize = 14;
					break;
				case FormTextSize.Large:
					fTextSize = 20;
					break;
				case FormTextSize.Label:
					fTextSize = 12;
					break;
				case FormTextSize.Heading:
					fTextSize = 12;
					break;
			}
			return fTextSize;
		}

		/// <summary>
		/// Picks the color attribute by text size: Small and Label use secondary text color, and
		/// the rest use primary. Heading also turns on bold and all caps.
		/// </summary>
		protected internal virtual void SetTextAppearance(TextView aTextView, FormTextSize nTextSize)
		{
			var fTextSize = ConvertTextSize(nTextSize);
			int nTextColorAttr;

			switch (nTextSize)
			{
				case FormTextSize.Normal:
				default:
					nTextColorAttr = Resource.Attribute.shinyColorTextPrimary;
					break;
				case FormTextSize.Small:
					nTextColorAttr = Resource.Attribute.shinyColorTextSecondary;
					break;
				case FormTextSize.Large:
					nTextColorAttr = Resource.Attribute.shinyColorTextPrimary;
					break;
				case FormTextSize.Label:
					nTextColorAttr = Resource.Attribute.shinyColorTextSecondary;
					break;
				case FormTextSize.Heading:
					aTextView.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
					aTextView.SetAllCaps(true);
					nTextColorAttr = Resource.Attribute.shinyColorTextPrimary;
					break;
			}

			// The color comes from the TextView's own context, so it follows the theme of the
			// activity that created it.
			aTextView.SetTextColor(BotTheme.GetColor(aTextView.Context, nTextColorAttr, false));
			aTextView.TextSize = fTextSize;
		}

		protected internal virtual void SetButtonAppearance(MaterialButton aButton, FormButtonKind nButtonKind)
		{
			// The padding is saved before the style changes and put back afterwards, so a kind
			// switch leaves the button's padding as it was.
			int nLeftPadding = aButton.PaddingLeft;
			int nTopPadding = aButton.PaddingTop;
			int nRightPadding = aButton.PaddingRight;
			int nBottomPadding = aButton.PaddingBottom;

			switch (nButtonKind)
			{
				case FormButtonKind.TextButton:
					// An outlined look: a tint from the theme's empty background, primary text,
					// and a one-dp tertiary stroke.
					ViewCompat.SetBackgroundTintList(aButton, BotTheme.CreateColorStateList(aButton.Context, Resource.Attribute.shinyColorBackgroundEmpty));
					aButton.SetTextColor(BotTheme.CreateColorStateList(aButton.Context, Resource.Attribute.shinyColorTextPrimary));
					aButton.StrokeColor = BotTheme.CreateColorStateList(aButton.Context, Resource.Attribute.shinyColorTextTertiary);
					aButton.StrokeWidth = Bot.ScaleDP(aButton.Context, 1);
					break;
				case FormButtonKind.AccentedTextButton:
					ViewCompat.SetBackgroundTintList(aButton, BotTheme.CreateColorStateList(aButton.Context, Resource.Attribute.shinyColorBranding));
					aButton.SetTextColor(BotTheme.CreateColorStateList(aButton.Context, Resource.Attribute.shinyColorBrandingText));
					// The filled, branded kind removes the stroke entirely. Any other kind changes
					// nothing but the padding.
					aButton.StrokeColor = null;
					aButton.StrokeWidth = 0;
					break;
			}
			aButton.SetPadding(nLeftPadding, nTopPadding, nRightPadding, nBottomPadding);
		}

		/// <summary>
		/// Only sets a minimum height of one row and the primary text color. The compound argument
		/// is not read here.
		/// </summary>
		protected internal virtual EditText CreateEditText(FormPanelImpl aPanelImpl, FormCompound aCompound)
		{
			EditText etEditText = new EditText(aPanelImpl.Activity);
			etEditText.SetMinimumHeight(aPanelImpl.RowHeight);
			etEditText.SetTextColor(BotTheme.GetColor(aPanelImpl.Activity, Resource.Attribute.shinyColorTextPrimary, false));

			return etEditText;
		}

		/// <summary>
		/// Same setup as CreateEditText, for a text view with auto-completion.
		/// </summary>
		protected internal virtual AutoCompleteTextView CreateAutoCompleteTextView(FormPanelImpl aPanelImpl, FormCompound aCompound)
		{
			AutoCompleteTextView aeEditText = new AutoCompleteTextView(aPanelImpl.Activity);
			aeEditText.SetMinimumHeight(aPanelImpl.RowHeight);
			aeEditText.SetTextColor(BotTheme.GetColor(aPanelImpl.Activity, Resource.Attribute.shinyColorTextPrimary, false));

			return aeEditText;
		}

		/// <summary>
		/// The dropdown sizes to its widest item. The background tint vanishes when the spinner is
		/// disabled, so its arrow underline is hidden then.
		/// </summary>
		protected internal virtual Spinner CreateSpinner(FormPanelImpl aPanelImpl, FormCompound aCompound)
		{
			AppCompatSpinner spSpinner = new AppCompatSpinner(aPanelImpl.Activity);
			spSpinner.SetMinimumHeight(aPanelImpl.RowHeight);
			spSpinner.DropDownWidth = ViewGroup.LayoutParams.WrapContent;
			spSpinner.BackgroundTintList = _CreateInvisibleWhenDisabledColorStateList(aPanelImpl.Activity, Resource.Attribute.shinyColorTextSecondary);

			return spSpinner;
		}

		/// <summary>
		/// A button with the platform spinner style, so it looks like the other picker fields. It
		/// holds a right-aligned amount that stays across restore, and its tint vanishes when
		/// disabled.
		/// </summary>
		protected internal virtual Button CreateAmountButton(FormPanelImpl aPanelImpl, FormCompound aCompound)
		{
			Button biDateValue = new Button(aPanelImpl.Activity, null, Android.Resource.Attribute.SpinnerStyle);
			biDateValue.SetMinimumHeight(aPanelImpl.RowHeight);
			biDateValue.FreezesText = true;
			biDateValue.SetTextColor(BotTheme.GetColor(aPanelImpl.Activity, Resource.Attribute.shinyColorTextPrimary, false));
			biDateValue.BackgroundTintList = _CreateInvisibleWhenDisabledColorStateList(aPanelImpl.Activity, Resource.Attribute.shinyColorTextSecondary);
			biDateValue.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;
			// Extra right padding since the number is right aligned
			biDateValue.SetPadding(
				biDateValue.PaddingLeft,
				biDateValue.PaddingTop,
				biDateValue.PaddingRight + Bot.ScaleDP(aPanelImpl.Activity, 16),
				biDateValue.PaddingBottom);

			return biDateValue;
		}

		/// <summary>
		/// Same spinner-styled button as CreateAmountButton, but with default text alignment and no
		/// extra padding.
		/// </summary>
		protected internal virtual Button CreateDateButton(FormPanelImpl aPanelImpl, FormCompound aCompound)
		{
			Button biDateValue = new Button(aPanelImpl.Activity, null, Android.Resource.Attribute.SpinnerStyle);
			biDateValue.SetMinimumHeight(aPanelImpl.RowHeight);
			biDateValue.FreezesText = true;
			biDateValue.SetTextColor(BotTheme.GetColor(aPanelImpl.Activity, Resource.Attribute.shinyColorTextPrimary, false));
			biDateValue.BackgroundTintList = _CreateInvisibleWhenDisabledColorStateList(aPanelImpl.Activity, Resource.Attribute.shinyColorTextSecondary);

			return biDateValue;
		}

		protected internal virtual CompoundButton CreateCheckBox(FormPanelImpl aPanelImpl, FormCompound aCompound, bool fSwitch)
		{
			CompoundButton biCheckBox;

			// The flag picks the widget: false gives a CheckBox, true a Switch. Both get the same
			// minimum height and text color.
			if (!fSwitch)
				biCheckBox = new CheckBox(aPanelImpl.Activity);
			else
				biCheckBox = new Switch(aPanelImpl.Activity);

			biCheckBox.SetMinimumHeight(aPanelImpl.RowHeight);
			biCheckBox.SetTextColor(BotTheme.CreateColorStateList(aPanelImpl.Activity, Resource.Attribute.shinyColorTextPrimary));

			return biCheckBox;
		}

		/// <summary>
		/// A MaterialButton with a row-height minimum and text that survives restore. Its colors
		/// are left to the theme unless SetButtonAppearance is called.
		/// </summary>
		protected internal virtual MaterialButton CreateButton(FormPanelImpl aPanelImpl, FormCompound aCompound)
		{
			MaterialButton bButton = new MaterialButton(aPanelImpl.Activity);
			bButton.SetMinimumHeight(aPanelImpl.RowHeight);
			bButton.FreezesText = true;

			return bButton;
		}

		/// <summary>
		/// The compound is added to the panel before any elements exist. Callers must fill it
		/// afterwards and must not add CompoundView to the panel again.
		/// </summary>
		protected internal virtual FormCompound CreateCompound(FormPanelImpl aPanelImpl)
		{
			FormCompound aCompound = new FormCompound(aPanelImpl, this);

			aPanelImpl.FormAddView(aCompound.CompoundView);

			return aCompound;
		}

		private ColorStateList _CreateInvisibleWhenDisabledColorStateList(Context aContext, int nAttr)
		{
			var cPrimary = BotTheme.GetColor(aContext, nAttr, false);
			var cTransparent = Android.Graphics.Color.Transparent;
			// ColorStateList uses the first state set that matches. The negated StateEnabled entry
			// matches disabled views and gives transparent; the empty set matches everything else
			// and gives the theme color. Reversing the two entries would make the color show in
			// every state.
			ColorStateList aColorStateList = new ColorStateList(
				new[] 
				{ 
					new int[] { -Android.Resource.Attribute.StateEnabled },
					new int[] { }
				},
				new int[] 
				{
					cTransparent,
					cPrimary
				});

			return aColorStateList;
		}

		#endregion
	}
}
