/*
 * A TextBox with a watermark and a clear button, both supplied by template parts. Watermark is a
 * dependency property whose changes are copied into the PART_Watermark content. OnApplyTemplate
 * repeats that copy and hooks PART_ClearButton, so either part may be absent from a template.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvira.Windows
{
	public class ShinySearchBox : TextBox
	{
		public static readonly DependencyProperty WatermarkProperty =
			DependencyProperty.Register(
				"Watermark",
				typeof(string),
				typeof(ShinySearchBox),
				new UIPropertyMetadata(string.Empty, _OnWatermarkChanged));

		public string Watermark
		{
			get { return (string)GetValue(WatermarkProperty); }
			set { SetValue(WatermarkProperty, value); }
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_UpdateWatermark();

			Button aClearButton = (Button)Template.FindName("PART_ClearButton", this);
			if (aClearButton != null)
			{
				aClearButton.Click += ClearButton_Click;
			}
		}

		private void ClearButton_Click(object sender, RoutedEventArgs e)
		{
			// The sender is the template's clear button, so its TemplatedParent is this search
			// box.
			TextBox aSearchTextBox = (TextBox)((Button)sender).TemplatedParent;
			// Focus returns to the text box so typing can resume at once.
			aSearchTextBox.Clear();
			aSearchTextBox.Focus();
		}

		private static void _OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ShinySearchBox)d)._UpdateWatermark();
		}

		private void _UpdateWatermark()
		{
			// Before a template is applied there is nothing to update. OnApplyTemplate calls this
			// again later.
			if (Template == null)
			{
				return;
			}
			ContentControl aWatermarkElement = (ContentControl)Template.FindName("PART_Watermark", this);
			if (aWatermarkElement != null)
			{
				if (String.IsNullOrEmpty(Watermark))
				{
					aWatermarkElement.Content = null;
				}
				else
				{
					aWatermarkElement.Content = Watermark;
				}
			}
		}
	}
}
