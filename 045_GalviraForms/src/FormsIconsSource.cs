/*
 * Looks up form icons by name across an ordered set of icon sources. FormIconsSourceCollection
 * keeps its sources keyed by name in the order they were added and starts with a FormImages.bin
 * source. Name-only lookups search the sources first to last, while lookups that give a source
 * name ask only that source. Some overloads also tint the result or shrink it to 18 points.
 * FormsIconsSourceLocal looks for images among the main bundle's image resources.
 */
using System;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Foundation;
using CoreGraphics;
using AppKit;

using Galvira.Mac;

namespace Galvira.Forms
{
	public class FormIconsSourceCollection : IFormIconsSource
	{
		/// <summary>
		/// Maps each source name to its IFormIconsSource in insertion order, so sources added
		/// earlier win in the first-to-last searches.
		/// </summary>
		private OrderedDictionary m_vList;
		public bool IsMonoChromeLib { get { return false; } }
		public static FormIconsSourceCollection Singleton = new FormIconsSourceCollection();

		public FormIconsSourceCollection()
		{
			m_vList = new OrderedDictionary();
			this.AddSource("FormImages.bin", true);
		}
		
		/// <summary>
		/// A name that is already present is ignored, so the first source registered under that
		/// name stays.
		/// </summary>
		public void AddSource(string sName, IFormIconsSource aSource)
		{
			if (m_vList.Contains(sName))
				return;

			m_vList.Add(sName, aSource);
		}
		public void AddSource(string sName, bool fMonoChrome)
		{
			if (m_vList.Contains(sName))
				return;

			IFormIconsSource aSource = new FormIconsSource(sName, fMonoChrome);
			m_vList.Add(sName, aSource);
		}
		public NSImage GetImage(string sIcon)
		{
			foreach (IFormIconsSource aSource in m_vList.Values)
			{
				NSImage aImage = aSource.GetImage(sIcon);
				if (aImage != null)
					return aImage;

			}
			return null;
		}
		/// <summary>
		/// Takes the first source that has the icon. An image wider than 18 points is resized to 18
		/// by 18, whatever its height.
		/// </summary>
		public NSImage GetImage18px(string sIcon)
		{
			NSImage aImage = null;
			foreach (IFormIconsSource aSource in m_vList.Values)
			{
				aImage = aSource.GetImage(sIcon);
				if (aImage != null)
					break;
			}
			if (aImage != null)
            {
				if (aImage.Size.Width > 18)
					aImage = Image.Resize(aImage, new CGSize(18f, 18f));
			}
			return aImage;
		}
		/// <summary>
		/// Accessory icons come only from the FormImages.bin source, never from other registered
		/// sources.
		/// </summary>
		public NSImage GetImage(FormAccessory nAccessory)
        {
			string sIcon = FormIconNames.GetIconName(nAccessory);
			return this.GetImage("FormImages.bin", sIcon);
		}
		public NSImage GetImage(FormAccessory nAccessory, NSColor aColor)
		{
			string sIcon = FormIconNames.GetIconName(nAccessory);
			return this.GetImage("FormImages.bin", sIcon, aColor);
		}
		/// <summary>
		/// Tints only when the search ended on a source whose IsMonoChromeLib is true; an image
		/// from a full-colour source is returned untinted.
		/// </summary>
		public NSImage GetImage(string sIcon, NSColor aTintColor)
		{
			NSImage aImage = null;
			bool fMonoChrome = false;

			foreach (IFormIconsSource aSource in m_vList.Values)
			{
				fMonoChrome = aSource.IsMonoChromeLib;
				aImage = aSource.GetImage(sIcon);
				if (aImage != null)
					break;
			}

			if (fMonoChrome == true)
				aImage = Image.TintImage(aImage, aTintColor);

			return aImage;
		}
		public NSImage GetImage(string sName, string sIcon)
		{
			IFormIconsSource aSource = this._GetSource(sName);
			if (aSource != null)
				return aSource.GetImage(sIcon);

			return null;
		}
		/// <summary>
		/// Unlike the name-only tint overload, this one applies the tint regardless of the source's
		/// IsMonoChromeLib.
		/// </summary>
		public NSImage GetImage(string sName, string sIcon, NSColor aTintColor)
		{
			NSImage aImage = null;
			IFormIconsSource aSource = this._GetSource(sName);
			if (aSource != null)
				aImage = aSource.GetImage(sIcon);

			// Tint?
			aImage = Image.TintImage(aImage, aTintColor);

			return aImage;
		}
		public NSImage GetTemplate(string sIcon)
		{
			foreach (IFormIconsSource aSource in m_vList.Values)
			{
				NSImage aImage = aSource.GetTemplate(sIcon);
				if (aImage != null)
					return aImage;

			}
			return null;
		}
		public NSImage GetTemplate(string sName, string sIcon)
		{
			IFormIconsSource aSource = this._GetSource(sName);
			if (aSource != null)
				return aSource.GetTemplate(sIcon);

			return null;
		}
		public NSImage GetTemplate18px(string sIcon)
		{
			NSImage aImage = this.GetTemplate(sIcon);
			if (aImage != null)
            {
				if (aImage.Size.Width > 18)
				{
					NSImage aNewImage = Image.Resize(aImage, new CGSize(18f, 18f));
					// The resized copy keeps the original's Template flag, so it still renders as
					// a template image.
					aNewImage.Template = aImage.Template;
					aImage = aNewImage;
				}
            }
			return aImage;
		}

		private IFormIconsSource _GetSource(string sName)
		{
			if (m_vList.Contains(sName) == false)
				return null;

			return (IFormIconsSource)m_vList[sName];
		}
	}

	public class FormsIconsSourceLocal : IFormIconsSource
    {
		public FormsIconsSourceLocal()
        {

        }
		public bool IsMonoChromeLib { get { return false; } }

		public NSImage GetImage(string sIcon)
		{
			string sPath = NSBundle.MainBundle.PathForImageResource(sIcon);
			if (String.IsNullOrEmpty(sPath))
				return null;

			return new NSImage(sPath);
		}
		public NSImage GetTemplate(string sIcon)
		{
			return this.GetImage(sIcon);
		}

		public static string ID = "FormsIconsSourceLocal";
	}
}
