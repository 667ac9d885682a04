/*
 * Draws one row of a payee or payer list: a main title above a secondary line, with an optional
 * round avatar or card image to the left. The constructor fixes the layout from the given width,
 * the system version and whether avatars are enabled. SetPayee and SetPayer then only fill in the
 * content and choose which image view is visible. The Avatar properties pass straight through to
 * the avatar view.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using Galvira.Forms;
using Galvira.FinModel;
using ObjCRuntime;
using System.Drawing;
using Galvira.Mac;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
    public sealed class PartyComponentView : View
    {
        private static float HEIGHT    =  48f;
        private const  int HMARGIN     =  12;
        private const int VPADDING     =   8;  // vertical padding between labels in the (single) cell
        private const int HPADDING     =   8;
        private const int ICONSIZE     =  48;  // size of initials avatar
        private const int MAINITEMHEIGHT = 18; // height of the main item - name, company, etc. 
        private const int SUBITEMHEIGHT = 14; // height of the sub-item - Initials, IBAN, etc. 
        private const int BALANCEWIDTH = 180;
        private const int AVATARHEIGHT = 36;
        /// <summary>
        /// Width reserved for the image column: 36 + 12 + 8 = 56 points.
        /// </summary>
        private const int IMAGECONTAINERWIDTH = AVATARHEIGHT + HMARGIN + VPADDING;

        private const int CARDHEIGHT = 30;
        private const int CARDWIDTH  = 44;
        private readonly NSTextField m_aSubTitle;
        private readonly NSTextField m_aMainTitle;

        private AvatarView           m_aAvatarView;
        private NSImageView          m_aCardView;

        public PartyComponentView(nfloat fWidth) : base(new CGRect(0, 0, fWidth, HEIGHT))
        {
            // Text is HMARGIN narrower than the row. Before Big Sur everything also moves a
            // further HMARGIN right, and the text loses that much width too.
            nfloat fTextWidth = fWidth - HMARGIN;
            nfloat fIconOffset = 0;
            if (!Mac.MacVersion.IsBigSurOrHigher()) {
                fIconOffset = HMARGIN;
                fTextWidth -= HMARGIN; 
            }

            // create the image view
            if (!ModelOEM.NoAvatar) 
            {
                fTextWidth -= AVATARHEIGHT;

                 m_aCardView = new NSImageView();
                // Card and avatar are centred in the 56-point image column and on Height, with
                // integer division halving each constant. The card lands at x offset+6 (28-22), y
                // 11 (26-15), and the avatar at x offset+10 (28-18), y 8 (26-18).
                m_aCardView.Frame = new CGRect(fIconOffset + IMAGECONTAINERWIDTH / 2 - CARDWIDTH / 2, Height / 2 - (CARDHEIGHT / 2), CARDWIDTH, CARDHEIGHT);
                m_aCardView.Hidden = true;
                AddSubview(m_aCardView);
                m_aAvatarView = new AvatarView();
                m_aAvatarView.Frame = new CGRect(fIconOffset + IMAGECONTAINERWIDTH / 2 - AVATARHEIGHT / 2, Height / 2 - (AVATARHEIGHT / 2), AVATARHEIGHT, AVATARHEIGHT); 
                m_aAvatarView.Hidden = true;
                AddSubview(m_aAvatarView);

                // Text begins after the image column, e.g. at x 56 on Big Sur or 68 before it.
                fIconOffset += IMAGECONTAINERWIDTH;
            }

            // With Height 52 this is 26-14 = 12, so the secondary line spans y 12 to 26 and the
            // main title sits above it from y 26 to 44.
            nfloat fY = Height / 2 - SUBITEMHEIGHT;

            // add the main item
            m_aMainTitle = new NSTextField(new CGRect(fIconOffset, fY + SUBITEMHEIGHT, fTextWidth, MAINITEMHEIGHT));
            m_aMainTitle.Selectable = false;
            m_aMainTitle.Editable = false;
            m_aMainTitle.BackgroundColor = NSColor.Clear;
            m_aMainTitle.Bordered = false;
            m_aMainTitle.Font = m_aBrush.GetFont(AppThemeFonts.TableCellTitle);
            m_aMainTitle.TextColor = m_aBrush.ShinyColorTextPrimary;
            AddSubview(m_aMainTitle);

            // add the sub item
            m_aSubTitle = new NSTextField(new CGRect(fIconOffset, fY, fTextWidth, SUBITEMHEIGHT));
            m_aSubTitle.Selectable = false;
            m_aSubTitle.Editable = false;
            m_aSubTitle.BackgroundColor = NSColor.Clear;
            m_aSubTitle.Bordered = false;
            // Keeps the secondary text on one line within its 14-point height.
            m_aSubTitle.Cell.UsesSingleLineMode = true;
            m_aSubTitle.Font = m_aBrush.GetFont(AppThemeFonts.BigList);
            m_aSubTitle.TextColor = m_aBrush.ShinyColorTextSecondary;
            AddSubview(m_aSubTitle);

            AutoresizingMask = NSViewResizingMask.WidthSizable;
            AutoresizesSubviews = true;

            DrawBorders = BorderSides.None;
            BorderColor = m_aBrush.ShinyColorDivider;
            Border = true;
        }

        public static float Height
        {
            get { return 52f;  }
        }

        /// <summary>
        /// Tool rows (create or paste) show their OverrideImage in a rounded avatar on the branding
        /// colour and stop there. Persons, clubs and companies get the loaded avatar image and
        /// initials, and cards show their image in the card view. Other types show no image. With
        /// avatars switched off, only the two titles change.
        /// </summary>
        public void SetPayee(PayeeWrapper aPayeeWrapper)
        {
            m_aMainTitle.StringValue = aPayeeWrapper.ListPrimaryText ?? String.Empty;
            m_aSubTitle.StringValue = aPayeeWrapper.ListSecondaryText ?? String.Empty;

            if (aPayeeWrapper.PayeeTool != PayeeTool.None)
            {
                if (!ModelOEM.NoAvatar)
                {
                    m_aAvatarView.Hidden = false;
                    m_aCardView.Hidden = true;

                    AvatarImage = aPayeeWrapper.OverrideImage;
                    AvatarDrawBackgroundUnconditionally = true;
                    AvatarRounded = true;
                    AvatarUIViewContentMode = NSImageScale.Proportionally;
                    AvatarBackground = m_aBrush.ShinyColorBranding;
                }

                return;
            }

            if (!ModelOEM.NoAvatar)
            {
                var aType = aPayeeWrapper.PayeeType;

                if (aType == PayeeTypes.Person || aType == PayeeTypes.Club || aType == PayeeTypes.Company)
                {
                    if (aPayeeWrapper.Payee != null)
                    {
                        AvatarImage = aPayeeWrapper.LoadAvatarImage();
                        AvatarIntials = aPayeeWrapper.Payee.Initials;
                        AvatarRounded = aPayeeWrapper.Payee.PayeeType == PayeeTypes.Card ? false : true;
                        
                    }
                    m_aAvatarView.Hidden = false;
                    m_aCardView.Hidden = true;
                } else if (aType == PayeeTypes.Card)
                {
                    m_aCardView.Image = aPayeeWrapper.LoadAvatarImage();
                    m_aAvatarView.Hidden = true;
                    m_aCardView.Hidden = false;
                } else
                {
                    m_aCardView.Hidden = true;
                    m_aAvatarView.Hidden = true;
                }
            }
        }

        /// <summary>
        /// Sets only the titles; the image views keep whatever state they had.
        /// </summary>
        public void SetPayer(PayerWrapper aPayeeWrapper)
        {
            m_aMainTitle.StringValue = aPayeeWrapper.ListPrimaryText ?? String.Empty;
            m_aSubTitle.StringValue = aPayeeWrapper.ListSecondaryText ?? String.Empty;
        }

        /// <summary>
        /// AvatarIntials and AvatarImage read null and ignore writes when no avatar view exists.
        /// The other Avatar properties assume the view exists, and SetPayee uses them only when
        /// avatars are enabled.
        /// </summary>
        public string AvatarIntials
        {
            get
            {
                return m_aAvatarView == null ? null : m_aAvatarView.PlaceHolder;
            }
            set
            {
                if (m_aAvatarView == null) { return; }
                m_aAvatarView.PlaceHolder = value;
            }
        }

        public NSImage AvatarImage
        {
            get
            {
                return m_aAvatarView == null ? null : m_aAvatarView.Image;
            }
            set
            {
                if (m_aAvatarView == null) { return; }
                m_aAvatarView.Image = value;
            }
        }

        public bool AvatarRounded
        {
            get
            {
                return m_aAvatarView.AvatarRounded;
            }
            set
            {
                m_aAvatarView.AvatarRounded = value;
            }
        }

        public bool AvatarDrawBackgroundUnconditionally
        {
            get
            {
                return m_aAvatarView.DrawBackgroundUnconditionally;
            }
            set
            {
                m_aAvatarView.DrawBackgroundUnconditionally = value;
            }
        }


        public NSImageScale AvatarUIViewContentMode
        {
            get
            {
                return m_aAvatarView.AvatarUIViewContentMode;
            }
            set
            {
                m_aAvatarView.AvatarUIViewContentMode = value;
            }
        }


        public NSColor AvatarBackground
        {
            get
            {
                return m_aAvatarView.AvatarBackgroundColor;
            }
            set
            {
                m_aAvatarView.AvatarBackgroundColor = value;
            }
        }

        /// <summary>
        /// Restores the theme's primary and secondary text colours on both titles.
        /// </summary>
        public void SetSelected(bool fSelected)
        {
            m_aMainTitle.TextColor = m_aBrush.ShinyColorTextPrimary;
            m_aSubTitle.TextColor = m_aBrush.ShinyColorTextSecondary;
        }
    }
}
