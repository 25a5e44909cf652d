/*
 * Lays out and paints a contact preview card in a WinForms client area: a photo on the left, then
 * a column of single-line fields, phone numbers with trailing notes, multi-line addresses, and
 * optionally why the contact was matched. Init stores the contact, fonts and colors and calls
 * Recalc, which computes a rectangle and a truncation flag for each field in unscrolled content
 * coordinates. Draw, GetToolTip, GetVirtualSize and GetVScrollParams all read those cached
 * rectangles, so Init or Recalc must run again when the contact, options or client size change. A
 * caller-supplied vertical view offset shifts text at draw and hit-test time without re-layout.
 * The static helpers size a host window, and CalcPreferredSize does this through a throwaway
 * instance.
 */
#define TRACE

using System;
using System.Windows.Forms;
using System.Drawing;

namespace DuplicateRemover
{
    /// <summary>
    /// Holds per-instance layout state, while the padding, scroll width and photo width are shared
    /// statics computed from the primary screen's DPI scale.
    /// </summary>
    class PreviewContactRender
    {
        const String dbgMODULENAME = "PreviewContactRender";

        #region ContactDataRender Init

        /// <summary>
        /// The contact being shown; when null, Recalc_ stops after storing the client size and Draw
        /// only paints the optional border.
        /// </summary>
        PreviewContact m_c;
        /// <summary>
        /// The bold font is derived from m_fnt and is rebuilt only when a different Font instance
        /// is passed to Init.
        /// </summary>
        Font m_fnt, m_fntBold;
        Color m_clrFore, m_clrForePhoneNote;
        /// <summary>
        /// Area that text may paint into and that tooltips hit-test against; it is empty until
        /// Recalc_ runs with a non-null contact.
        /// </summary>
        Rectangle m_rcTextClip;
        /// <summary>
        /// Lazily loaded fallback image, so Photo is non-null whenever that resource exists.
        /// </summary>
        Bitmap m_bmpDefaultPhoto;

        // CONTENT MARGINS:

        private static Padding? m_padContent_ = null;

        /// <summary>
        /// Content margins, DPI-scaled on first access and cached for the process lifetime; later
        /// DPI changes are not picked up.
        /// </summary>
        private static Padding padContent { get 
        {
            if (m_padContent_==null)
                m_padContent_ = WinApi.Scale(new Padding(8, 8, 4, 1));
            return m_padContent_.Value; 
        } }

        /// <summary>
        /// Gap around the scrollbar band, scaled and cached the same way as padContent.
        /// </summary>
        private static Padding? m_padVScroll_ = null;
        private static Padding padVScroll
        {
            get
            {
                if (m_padVScroll_==null)
                    m_padVScroll_ = WinApi.Scale(new Padding(0,0,4,0));
                return m_padVScroll_.Value;
            }
        }

        // Vertical scrolling
        bool m_bAutoVScroll;
        /// <summary>
        /// Empty when no scrollbar is needed; Draw, GetVirtualSize and GetVScrollParams all use
        /// IsEmpty as the "scrollbar shown" signal.
        /// </summary>
        private Rectangle m_rcVScroll;

        public int TextLineHeight { get { return m_nTextLineHeight;  } }

        // Options:
        bool m_bShowPropNames;
        bool m_bShowSimilarReasonLog;

        /// <summary>
        /// Must be called before Draw or any hit test; it resets the scroll and clip rectangles and
        /// then lays everything out for szClient through Recalc.
        /// </summary>
        public void Init(Graphics g, Size szClient, Font fnt, Color clrFore, Color clrForePhoneNote, PreviewContact c, bool bAutoVScroll, bool bShowPropNames, bool bShowSimilarReasonLog)
        {
            // Reference comparison means a new but identical Font still causes a new bold Font to
            // be created.
            if (m_fnt == null || !Object.ReferenceEquals(m_fnt,fnt))
            {
                m_fnt = fnt;
                m_fntBold = new Font(fnt.FontFamily, fnt.Size, FontStyle.Bold);
            }

            m_c = c;
            m_clrFore = clrFore;
            m_clrForePhoneNote = clrForePhoneNote;

            m_bAutoVScroll = bAutoVScroll;
            m_rcVScroll = new Rectangle();
            m_szClient = szClient;

            m_rcTextClip = new Rectangle();

            m_bShowPropNames = bShowPropNames;
            m_bShowSimilarReasonLog = bShowSimilarReasonLog;

            // Every row is placed on this pitch, so all vertical math below is in whole multiples
            // of the regular font height, even for bold rows.
            m_nTextLineHeight = m_fnt.Height;

            // Runs last, because layout reads the fonts, the contact and the options assigned
            // above.
            Recalc(g, szClient);
        }
        /// <summary>
        /// Width of the scrollbar band, recomputed on each access from the current primary DPI
        /// scale rather than cached.
        /// </summary>
        private static int VScrollWidth { get { return (int)(WinApi.PrimaryDPIScaleFactor.Width * 15); } }

        // PHOTO

        private static int PhotoMaxWidth 
        {
            get
            {
                // Zero is the "not computed yet" sentinel for the cached width.
                if (m_nMaxPhotoWidth_ == 0)
                    m_nMaxPhotoWidth_ = (int)(WinApi.PrimaryDPIScaleFactor.Width * 65);
                return m_nMaxPhotoWidth_;
            }
        }

        /// <summary>
        /// Falls back to the bundled default picture, so a contact without a photo still gets a
        /// photo column in the layout.
        /// </summary>
        Bitmap Photo
        {
            get
            {
                if (m_c.Photo != null)
                    return m_c.Photo;

                if (m_bmpDefaultPhoto == null)
                    m_bmpDefaultPhoto = Properties.Resources.DefaultPhoto64x64;
                return m_bmpDefaultPhoto;
            }
        }
        /// <summary>
        /// Returns the bitmap size scaled for DPI, so on a scaled screen the image is stretched to
        /// match text size before the max-width and height limits are applied.
        /// </summary>
        Size PhotoSize 
        { 
            get 
            {
                Bitmap bmpPhoto = Photo;

                if (bmpPhoto == null)
                    return new Size(0,0);

                Size szPhoto = bmpPhoto.Size;
                // A 64x64 default image at a 1.5 scale factor would come back as about 96x96 here,
                // before any shrinking in Recalc_.
                return WinApi.Scale(szPhoto);
            } 
        }

        #endregion

        #region ContactDataRender Layout

        private static int m_nMaxPhotoWidth_ = 0;

        /// <summary>
        /// Cached from the regular font height in Init; used as the row pitch everywhere, including
        /// the bold rows.
        /// </summary>
        int m_nTextLineHeight;
        Size m_szClient;

        Rectangle rcPhoto;

        /// <summary>
        /// Each rc field is where that value sits in unscrolled content coordinates, and an empty
        /// rectangle means the field is hidden; its paired TT flag is set when the measured text
        /// was shortened, which later enables its tooltip.
        /// </summary>
        Rectangle rcFullName;
        bool bFullNameTT;
        Rectangle rcCompanyName;
        bool bCompanyNameTT;
        Rectangle rcJobTitle;
        bool bJobTitleTT;
        Rectangle rcDepartment;
        bool bDepartmentTT;
        /// <summary>
        /// Phone rows carry a second rectangle for the note placed after the number; the note keeps
        /// an empty rectangle when it does not fit.
        /// </summary>
        Rectangle rcBusinessTelephoneNumber; bool bBusinessTelephoneNumberTT;
        Rectangle rcBusinessTelephoneNumberNote;
        Rectangle rcBusiness2TelephoneNumber; bool bBusiness2TelephoneNumberTT;
        Rectangle rcBusiness2TelephoneNumberNote;
        Rectangle rcPrimaryTelephoneNumber; bool bPrimaryTelephoneNumberTT;
        Rectangle rcPrimaryTelephoneNumberNote;
        Rectangle rcMobileTelephoneNumber; bool bMobileTelephoneNumberTT;
        Rectangle rcMobileTelephoneNumberNote;
        Rectangle rcHomeTelephoneNumber; bool bHomeTelephoneNumberTT;
        Rectangle rcHomeTelephoneNumberNote;
        Rectangle rcEmail1Address; bool bEmail1AddressTT;
        Rectangle rcEmail2Address; bool bEmail2AddressTT;
        Rectangle rcEmail3Address; bool bEmail3AddressTT;
        Rectangle rcHomeAddress; bool bHomeAddressTT;
        Rectangle rcBusinessAddress; bool bBusinessAddressTT;
        Rectangle rcOtherAddress; bool bOtherAddressTT;
        Rectangle rcBusinessHomePage; bool bBusinessHomePageTT;

        Rectangle rcSimilarReasonLog; bool bSimilarReasonLogTT;

        /// <summary>
        /// H is the bold header label and V the value beside it; the separate TT rectangle spans
        /// both so one tooltip covers the whole row.
        /// </summary>
        Rectangle rcSimilarReasonFieldsH, rcSimilarReasonFieldsV; bool bSimilarReasonFieldsTT;
        Rectangle rcSimilarReasonFieldsTT;

        /// <summary>
        /// With auto-scroll on, the first pass assumes no scrollbar, and only if the content is
        /// then taller than the client is the layout redone with a scrollbar, which narrows the
        /// text width and can make addresses wrap onto more lines.
        /// </summary>
        public void Recalc(Graphics g, Size szClient)
        {
            if (!m_bAutoVScroll)
                Recalc_(g, szClient, false);
            else
            {
                Recalc_(g, szClient, false);
                // GetVirtualSize reads the rectangles just produced by the first pass, so this
                // check depends on Recalc_ having run right before it.
                if (GetVirtualSize().Height > szClient.Height)
                    Recalc_(g, szClient, true);
            }
        }
        /// <summary>
        /// Builds the layout top to bottom: photo first, then the text column to its right,
        /// advancing pt.Y by each measured height so empty fields take no space, then the reason
        /// rows, which may drop below the photo and use the full width.
        /// </summary>
        private void Recalc_(Graphics g, Size szClient, bool bVScrollVisible)
        {
            // Tallest allowed photo height: the client height minus top and bottom margins.
            int cyMAX = szClient.Height - padContent.Top - padContent.Bottom;
            int l = padContent.Left, t = padContent.Top;

            m_szClient = szClient;

            // The client size is stored before this early return, so Draw can still paint the
            // border for an empty preview.
            if (m_c == null)
                return;

            #region foto

            if (Photo == null)
            {
                rcPhoto = new Rectangle();
            }
            else
            {
                int x = l;
                int y = t;

                int cx = PhotoSize.Width;
                int cy = PhotoSize.Height;

                // Shrinks an oversized photo while keeping its aspect ratio; a photo within both
                // limits keeps its size and is never enlarged.
                if (cx > PhotoMaxWidth && cy > cyMAX)
                {
                    // When both limits are exceeded, the side that overshoots by the larger ratio
                    // decides: 130x300 with a 65 width limit and a 200 height limit gives ratios
                    // 2.0 and 1.5, so the width wins and the size becomes 65x150.
                    if ((double)cx / (double)PhotoMaxWidth >= (double)cy / (double)cyMAX)
                    {
                        cy = cy * PhotoMaxWidth / cx;
                        cx = PhotoMaxWidth;
                    }
                    else
                    {
                        cx = cx * cyMAX / cy;
                        cy = cyMAX;
                    }
                }
                else if (cx > PhotoMaxWidth)
                {
                    // Width-only case: 130x100 with a 65 limit becomes 65x50 (100*65/130), with
                    // integer division rounding down.
                    cy = cy * PhotoMaxWidth / cx;
                    cx = PhotoMaxWidth;
                }
                else if (cy > cyMAX)
                {
                    // Height-only case: 80x300 with a 200 limit becomes 53x200, since 80*200/300
                    // is 53 after truncation.
                    cx = cx * cyMAX / cy;
                    cy = cyMAX;
                }

                // The text column starts one extra left margin past the photo's width.
                rcPhoto = new Rectangle(x, y, cx, cy);

                l += cx + padContent.Left;
            }

            // The shift leaves room for the 1px frame that Draw paints around the photo, and it
            // runs after l was advanced, so the frame sits inside the gap before the text column.
            if (!rcPhoto.IsEmpty)
                rcPhoto.Offset(2, 2); // frame 1px + 1px space

            #endregion

            #region text data;

            // Find first available line
            int nAllLines = (szClient.Height - padContent.Top - padContent.Bottom) / TextLineHeight;

            // Calc vscroll rect
            if (!bVScrollVisible)
                m_rcVScroll = new Rectangle(); // hide scroller
            else
            {
                // The scrollbar sits against the right edge, inset by padVScroll.Right, and is
                // exactly as tall as the whole lines that fit, matching the text clip height.
                m_rcVScroll = new Rectangle(
                    szClient.Width - (VScrollWidth + padVScroll.Right),
                    padContent.Top,
                    VScrollWidth,
                    nAllLines * TextLineHeight);
            }

            // Text width is what is left between the photo column and the right margin, further
            // reduced by the scrollbar band when it is shown.
            int cxLine = szClient.Width - l - padContent.Right
                - (!bVScrollVisible ? 0 : padVScroll.Left + m_rcVScroll.Width + padVScroll.Right);

            // The text clip below starts at the left margin, not at l, so rows that drop under the
            // photo into the left column stay visible; its height is whole lines only, so a partly
            // fitting last row is clipped.
            Point pt = new Point(l, t);

            // text clipping rect

            m_rcTextClip = new Rectangle(new Point(padContent.Left, t), new Size(l - padContent.Left + cxLine, nAllLines * TextLineHeight));

            // FullName
            rcFullName = MesureSingleLineText(g, m_c.FullName, Globals.Lang["LID_PROPC_FULLNAME"], out bFullNameTT,
                m_fntBold, pt, new Size(cxLine, TextLineHeight));
            // Empty values measure as an empty rectangle of height zero, so the next row moves up
            // into this row's place.
            pt.Y += rcFullName.Height;

            // CompanyName
            Font font = (m_c.FullName.Length > 0) ? m_fnt : m_fntBold;

            // The company name is bold only when the full name is empty, so it acts as the
            // heading; Draw repeats the same test and the two must stay in agreement or a wider
            // bold string would be drawn into a rectangle measured with the regular font.
            rcCompanyName = MesureSingleLineText(g, m_c.CompanyName, Globals.Lang["LID_PROPC_COMPANYNAME"], out bCompanyNameTT,
                font, pt, new Size(cxLine, TextLineHeight));
            pt.Y += rcCompanyName.Height;

            // JobTitle
            rcJobTitle = MesureSingleLineText(g, m_c.JobTitle, Globals.Lang["LID_PROPC_JOBTITLE"], out bJobTitleTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight));
            pt.Y += rcJobTitle.Height;

            // Department
            rcDepartment = MesureSingleLineText(g, m_c.Department, Globals.Lang["LID_PROPC_DEPARTMENT"], out bDepartmentTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight));
            pt.Y += rcDepartment.Height;

            // BusinessTelephoneNumber
            rcBusinessTelephoneNumber = MesureSingleLinePhone(g, m_c.BusinessTelephoneNumber, Globals.Lang["LID_PROPC_BUSINESSTELEPHONENUMBER"], out bBusinessTelephoneNumberTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight),
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_WORK"], ref rcBusinessTelephoneNumberNote);
            pt.Y += rcBusinessTelephoneNumber.Height;

            // Business2TelephoneNumber
            rcBusiness2TelephoneNumber = MesureSingleLinePhone(g, m_c.Business2TelephoneNumber, Globals.Lang["LID_PROPC_BUSINESS2TELEPHONENUMBER"], out bBusiness2TelephoneNumberTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight),
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_WORK"], ref rcBusiness2TelephoneNumberNote);
            pt.Y += rcBusiness2TelephoneNumber.Height;

            // PrimaryTelephoneNumber
            rcPrimaryTelephoneNumber = MesureSingleLinePhone(g, m_c.PrimaryTelephoneNumber, Globals.Lang["LID_PROPC_PRIMARYTELEPHONENUMBER"], out bPrimaryTelephoneNumberTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight),
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_PRIMARY"], ref rcPrimaryTelephoneNumberNote);
            pt.Y += rcPrimaryTelephoneNumber.Height;

            // MobileTelephoneNumber
            rcMobileTelephoneNumber = MesureSingleLinePhone(g, m_c.MobileTelephoneNumber, Globals.Lang["LID_PROPC_MOBILETELEPHONENUMBER"], out bMobileTelephoneNumberTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight),
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_MOBILE"], ref rcMobileTelephoneNumberNote);
            pt.Y += rcMobileTelephoneNumber.Height;

            // HomeTelephoneNumber
            rcHomeTelephoneNumber = MesureSingleLinePhone(g, m_c.HomeTelephoneNumber, Globals.Lang["LID_PROPC_HOMETELEPHONENUMBER"], out bHomeTelephoneNumberTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight),
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_HOME"], ref rcHomeTelephoneNumberNote);
            pt.Y += rcHomeTelephoneNumber.Height;

            // Email1Address
            rcEmail1Address = MesureSingleLineText(g, m_c.Email1Address, Globals.Lang["LID_PROPC_EMAIL1ADDRESS"], out bEmail1AddressTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight));
            pt.Y += rcEmail1Address.Height;

            // Email2Address
            rcEmail2Address = MesureSingleLineText(g, m_c.Email2Address, Globals.Lang["LID_PROPC_EMAIL2ADDRESS"], out bEmail2AddressTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight));
            pt.Y += rcEmail2Address.Height;

            // Email3Address
            rcEmail3Address = MesureSingleLineText(g, m_c.Email3Address, Globals.Lang["LID_PROPC_EMAIL3ADDRESS"], out bEmail3AddressTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight));
            pt.Y += rcEmail3Address.Height;

            // HomeAddress
            rcHomeAddress = MesureMultiLineText(g, m_c.HomeAddress.FullAddress, Globals.Lang["LID_PROPC_HOMEADDRESS"], out bHomeAddressTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight * 10));
            // Addresses may wrap up to ten lines; their height is snapped to whole lines by
            // MesureMultiLineText so later rows stay on the line grid.
            pt.Y += rcHomeAddress.Height;

            // BusinessAddress
            rcBusinessAddress = MesureMultiLineText(g, m_c.BusinessAddress.FullAddress, Globals.Lang["LID_PROPC_BUSINESSADDRESS"], out bBusinessAddressTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight * 10));
            pt.Y += rcBusinessAddress.Height;

            // OtherAddress
            rcOtherAddress = MesureMultiLineText(g, m_c.OtherAddress.FullAddress, Globals.Lang["LID_PROPC_OTHERADDRESS"], out bOtherAddressTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight * 10));
            pt.Y += rcOtherAddress.Height;

            // BusinessHomePage
            rcBusinessHomePage = MesureSingleLineText(g, m_c.BusinessHomePage, Globals.Lang["LID_PROPC_BUSINESSHOMEPAGE"], out bBusinessHomePageTT,
                m_fnt, pt, new Size(cxLine, TextLineHeight));
            pt.Y += rcBusinessHomePage.Height;

            #region Similar reason 

            // Without matched fields, the header, value and tooltip rectangles are all cleared so
            // nothing is drawn or hit-tested for this row.
            if (String.IsNullOrEmpty(m_c.SimilarReasonFields))
            {
                rcSimilarReasonFieldsH = new Rectangle();
                rcSimilarReasonFieldsV = new Rectangle();
                bSimilarReasonFieldsTT = false;

                rcSimilarReasonFieldsTT = new Rectangle();
            }
            else
            {
                Point ptRow;
                Size szRow;
                // With a photo, the row starts at the left margin and is pushed below the photo if
                // the text column has not yet passed it.
                if (rcPhoto.IsEmpty)
                {
                    ptRow = pt;
                    szRow = new Size(cxLine, TextLineHeight);
                }
                else
                {
                    ptRow = new Point(padContent.Left, pt.Y);
                    if (ptRow.Y < rcPhoto.Bottom)
                    {
                        // Ceiling division snaps to the next whole line below the photo: photo
                        // bottom 74, top margin 8 and line height 13 give (74 - 8 + 12) / 13 = 6
                        // lines, so the row starts at 8 + 78 = 86.
                        int nLinesOccupied = (rcPhoto.Bottom - padContent.Top + TextLineHeight - 1) / TextLineHeight;
                        ptRow.Y = padContent.Top + nLinesOccupied * TextLineHeight;
                    }
                    // The row is widened by the photo column it now spans, because it starts at
                    // the left margin instead of at the text column's x.
                    szRow = new Size(cxLine + (pt.X - ptRow.X), TextLineHeight);
                }

                Rectangle rcSimilarReasonFieldsH_
                    = MesureSingleLineText(g, Globals.Lang["LID_PREVIEW_CONTACT_WHY_MERGE"], String.Empty, out bSimilarReasonFieldsTT,
                            m_fntBold, ptRow, szRow);

                Rectangle rcSimilarReasonFieldsV_;
                // If the header itself had to be shortened, no room is left for the value, so the
                // value is hidden and the TT flag stays set from the header measurement.
                if (bSimilarReasonFieldsTT)
                    rcSimilarReasonFieldsV_ = new Rectangle();
                else
                {
                    // The value begins right after the header and gets the remaining width of the
                    // row.
                    Point ptRow2 = new Point(rcSimilarReasonFieldsH_.Right, ptRow.Y);
                    Size szRow2 = new Size(szRow.Width - (ptRow2.X - ptRow.X), szRow.Height);

                    rcSimilarReasonFieldsV_ = MesureSingleLineText(g, m_c.SimilarReasonFields, String.Empty, out bSimilarReasonFieldsTT,
                        m_fnt, ptRow2, szRow2);
                }

                rcSimilarReasonFieldsH = rcSimilarReasonFieldsH_;
                rcSimilarReasonFieldsV = rcSimilarReasonFieldsV_;

                // The tooltip rectangle covers the header alone, or the header through the end of
                // the value when the value is shown.
                rcSimilarReasonFieldsTT = rcSimilarReasonFieldsH;
                if (rcSimilarReasonFieldsV.IsEmpty)
                    rcSimilarReasonFieldsTT = rcSimilarReasonFieldsH_;
                else
                    rcSimilarReasonFieldsTT = new Rectangle(
                        rcSimilarReasonFieldsH_.X,
                        rcSimilarReasonFieldsH_.Y,
                        rcSimilarReasonFieldsV.Right - rcSimilarReasonFieldsH_.Left,
                        rcSimilarReasonFieldsH_.Height);

                // Advances by exactly one line, since this row is always single-line.
                pt.Y = ptRow.Y + TextLineHeight;
            }

            #endregion
            #region Similar reason log

            // The log gets the same below-the-photo placement as the reason row, but may wrap up
            // to 20 lines.
            if (m_bShowSimilarReasonLog)
            {
                Point ptRow;
                Size szRow;
                if (rcPhoto.IsEmpty)
                {
                    ptRow = pt;
                    szRow = new Size(cxLine, TextLineHeight * 20);
                }
                else
                {
                    ptRow = new Point(padContent.Left, pt.Y);
                    if (ptRow.Y < rcPhoto.Bottom)
                    {
                        int nLinesOccupied = (rcPhoto.Bottom - padContent.Top + TextLineHeight - 1) / TextLineHeight;
                        ptRow.Y = padContent.Top + nLinesOccupied * TextLineHeight;
                    }
                    szRow = new Size(cxLine + (pt.X - ptRow.X), TextLineHeight * 20);
                }

                rcSimilarReasonLog = MesureMultiLineText(g, m_c.SimilarReasonLog, String.Empty, out bSimilarReasonLogTT,
                        m_fnt, ptRow, szRow);
            
                // Moves pt.Y past the log; nothing is laid out after it.
                pt.Y = ptRow.Y + rcSimilarReasonLog.Height;
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// Paints using only the rectangles cached by Recalc_; nViewOffsetY is subtracted from each
        /// text rectangle so scrolling moves text without re-layout.
        /// </summary>
        public void Draw(Graphics g, int nViewOffsetY, bool bDrawBorder)
        {
            // The border is drawn before the null-contact check, so an empty preview still shows
            // its frame.
            if (bDrawBorder)
                g.DrawRectangle(Pens.Black, 0, 0, m_szClient.Width - 1, m_szClient.Height - 1);

            if (m_c == null)
                return;

            // Visualize layout

            if (!m_rcVScroll.IsEmpty && Globals.IsDebug)
                g.DrawRectangle(Pens.Black, m_rcVScroll);

            // PHOTO

            if (Photo != null)
            {
                // The photo is drawn at its layout position with no view offset and before the
                // text clip is set, so it stays fixed and unclipped while text scrolls.
                g.DrawImage(Photo, rcPhoto);
                g.DrawRectangle(Pens.Black, new Rectangle(rcPhoto.Left - 1, rcPhoto.Top - 1, rcPhoto.Width + 1, rcPhoto.Height + 1));
            }
            else if (!rcPhoto.IsEmpty)
                g.DrawRectangle(Pens.Black, new Rectangle(rcPhoto.Left - 1, rcPhoto.Top - 1, rcPhoto.Width + 1, rcPhoto.Height + 1));

            // Replaces any existing clip so text cannot spill over the margins or under the
            // scrollbar; a zero-sized clip leaves the current clip unchanged.
            if (m_rcTextClip.Width > 0 && m_rcTextClip.Height > 0)
                g.SetClip(m_rcTextClip, System.Drawing.Drawing2D.CombineMode.Replace);

            // FullName
            DrawSingleLineText(g, m_c.FullName, Globals.Lang["LID_PROPC_FULLNAME"], m_fntBold, rcFullName, nViewOffsetY);

            // CompanyName
            Font font = (m_c.FullName.Length > 0) ? m_fnt : m_fntBold;

            // Repeats the font choice made in Recalc_ for the company name.
            DrawSingleLineText(g, m_c.CompanyName, Globals.Lang["LID_PROPC_COMPANYNAME"], font, rcCompanyName, nViewOffsetY);

            // JobTitle
            DrawSingleLineText(g, m_c.JobTitle, Globals.Lang["LID_PROPC_JOBTITLE"], m_fnt, rcJobTitle, nViewOffsetY);

            // Department
            DrawSingleLineText(g, m_c.Department, Globals.Lang["LID_PROPC_DEPARTMENT"], m_fnt, rcDepartment, nViewOffsetY);

            // BusinessTelephoneNumber
            DrawSingleLinePhone(g, m_c.BusinessTelephoneNumber, 
                Globals.Lang["LID_PROPC_BUSINESSTELEPHONENUMBER"], m_fnt, rcBusinessTelephoneNumber, nViewOffsetY,
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_WORK"], rcBusinessTelephoneNumberNote);

            // Business2TelephoneNumber
            DrawSingleLinePhone(g, m_c.Business2TelephoneNumber, 
                Globals.Lang["LID_PROPC_BUSINESS2TELEPHONENUMBER"], m_fnt, rcBusiness2TelephoneNumber, nViewOffsetY,
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_WORK"], rcBusiness2TelephoneNumberNote);

            // PrimaryTelephoneNumber
            DrawSingleLinePhone(g, m_c.PrimaryTelephoneNumber, 
                Globals.Lang["LID_PROPC_PRIMARYTELEPHONENUMBER"], m_fnt, rcPrimaryTelephoneNumber, nViewOffsetY,
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_PRIMARY"], rcPrimaryTelephoneNumberNote);

            // MobileTelephoneNumber
            DrawSingleLinePhone(g, m_c.MobileTelephoneNumber, 
                Globals.Lang["LID_PROPC_MOBILETELEPHONENUMBER"], m_fnt, rcMobileTelephoneNumber, nViewOffsetY,
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_MOBILE"], rcMobileTelephoneNumberNote);

            // HomeTelephoneNumber
            DrawSingleLinePhone(g, m_c.HomeTelephoneNumber, 
                Globals.Lang["LID_PROPC_HOMETELEPHONENUMBER"], m_fnt, rcHomeTelephoneNumber, nViewOffsetY,
                Globals.Lang["LID_PREVIEW_CONTACT_PHONE_HOME"], rcHomeTelephoneNumberNote);

            // Email1Address
            DrawSingleLineText(g, m_c.Email1Address, Globals.Lang["LID_PROPC_EMAIL1ADDRESS"], m_fnt, rcEmail1Address, nViewOffsetY);

            // Email2Address
            DrawSingleLineText(g, m_c.Email2Address, Globals.Lang["LID_PROPC_EMAIL2ADDRESS"], m_fnt, rcEmail2Address, nViewOffsetY);

            // Email3Address
            DrawSingleLineText(g, m_c.Email3Address, Globals.Lang["LID_PROPC_EMAIL3ADDRESS"], m_fnt, rcEmail3Address, nViewOffsetY);

            // HomeAddress
            DrawMultiLineText(g, m_c.HomeAddress.FullAddress, Globals.Lang["LID_PROPC_HOMEADDRESS"], m_fnt, rcHomeAddress, nViewOffsetY);

            // BusinessAddress
            DrawMultiLineText(g, m_c.BusinessAddress.FullAddress, Globals.Lang["LID_PROPC_BUSINESSADDRESS"], m_fnt, rcBusinessAddress, nViewOffsetY);

            // OtherAddress
            DrawMultiLineText(g, m_c.OtherAddress.FullAddress, Globals.Lang["LID_PROPC_OTHERADDRESS"], m_fnt, rcOtherAddress, nViewOffsetY);

            // BusinessHomePage
            DrawSingleLineText(g, m_c.BusinessHomePage, Globals.Lang["LID_PROPC_BUSINESSHOMEPAGE"], m_fnt, rcBusinessHomePage, nViewOffsetY);

            // SimilarReasonFields
            DrawSingleLineText(g, Globals.Lang["LID_PREVIEW_CONTACT_WHY_MERGE"], String.Empty, m_fntBold, rcSimilarReasonFieldsH, nViewOffsetY);
            // The header and value rectangles are empty when there is no matched-fields text or no
            // room for the value, and DrawText skips empty rectangles, so no flag check is needed
            // here.
            DrawSingleLineText(g, m_c.SimilarReasonFields, String.Empty, m_fnt, rcSimilarReasonFieldsV, nViewOffsetY);

            // SimilarReasonLog
            if (m_bShowSimilarReasonLog)
                DrawMultiLineText(g, m_c.SimilarReasonLog, String.Empty, m_fnt, rcSimilarReasonLog, nViewOffsetY);

        }

        /// <summary>
        /// Static test used to decide whether a preview is worth showing; only a real contact photo
        /// counts here, not the default picture that the layout falls back to.
        /// </summary>
        public static bool HasVisibleData(PreviewContact c, bool bShowSimilarReasonLog)
        {
            // Address objects are dereferenced below, so all three must be non-null, and the log
            // only counts when it would be shown.
            if (c.Photo != null)
                return true;

            // other
            return
           !String.IsNullOrEmpty(c.FullName)
            || !String.IsNullOrEmpty(c.CompanyName)
            || !String.IsNullOrEmpty(c.JobTitle)
            || !String.IsNullOrEmpty(c.Department)
            || !String.IsNullOrEmpty(c.BusinessTelephoneNumber)
            || !String.IsNullOrEmpty(c.Business2TelephoneNumber)
            || !String.IsNullOrEmpty(c.PrimaryTelephoneNumber)
            || !String.IsNullOrEmpty(c.MobileTelephoneNumber)
            || !String.IsNullOrEmpty(c.HomeTelephoneNumber)
            || !String.IsNullOrEmpty(c.Email1Address)
            || !String.IsNullOrEmpty(c.Email2Address)
            || !String.IsNullOrEmpty(c.Email3Address)
            || !String.IsNullOrEmpty(c.HomeAddress.FullAddress)
            || !String.IsNullOrEmpty(c.BusinessAddress.FullAddress)
            || !String.IsNullOrEmpty(c.OtherAddress.FullAddress)
            || !String.IsNullOrEmpty(c.BusinessHomePage)
            || !String.IsNullOrEmpty(c.SimilarReasonFields) || (bShowSimilarReasonLog && !String.IsNullOrEmpty(c.SimilarReasonLog));
        }

        /// <summary>
        /// Returns the extent of all laid-out content as the maximum right-bottom corner of every
        /// rectangle plus margins; empty rectangles map to (0,0) and so never widen the result.
        /// </summary>
        public Size GetVirtualSize()
        {
            Point pt = new Point(0, 0);
            // The photo uses padContent.Left as its right padding because that is the gap placed
            // between the photo and the text; other entries add padContent.Right and
            // padContent.Bottom.
            Point[] pts = new Point[] {
                RightBottom(m_rcVScroll),
                RightBottom(rcPhoto, padContent.Left, padContent.Bottom),
                RightBottom(rcFullName),
                RightBottom(rcCompanyName),
                RightBottom(rcJobTitle),
                RightBottom(rcDepartment),
                RightBottom(rcBusinessTelephoneNumber),
                RightBottom(rcBusinessTelephoneNumberNote),
                RightBottom(rcBusiness2TelephoneNumber),
                RightBottom(rcBusiness2TelephoneNumberNote),
                RightBottom(rcPrimaryTelephoneNumber),
                RightBottom(rcPrimaryTelephoneNumberNote),
                RightBottom(rcMobileTelephoneNumber),
                RightBottom(rcMobileTelephoneNumberNote),
                RightBottom(rcHomeTelephoneNumber),
                RightBottom(rcHomeTelephoneNumberNote),
                RightBottom(rcEmail1Address),
                RightBottom(rcEmail2Address),
                RightBottom(rcEmail3Address),
                RightBottom(rcHomeAddress),
                RightBottom(rcBusinessAddress),
                RightBottom(rcOtherAddress),
                RightBottom(rcBusinessHomePage),
                RightBottom(rcSimilarReasonFieldsH),
                RightBottom(rcSimilarReasonFieldsV),
                RightBottom(rcSimilarReasonLog)
            };
            // Takes X and Y maxima independently, so the result can combine the width of one field
            // with the bottom of another.
            for (int i = 0; i < pts.GetLength(0); i++)
            {
                // X
                if (pt.X < pts[i].X)
                    pt.X = pts[i].X;

                // Y
                if (pt.Y < pts[i].Y)
                    pt.Y = pts[i].Y;
            }

            return new Size(pt.X, pt.Y);
        }

        /// <summary>
        /// Adds the standard right and bottom content margins to a rectangle's far corner.
        /// </summary>
        static Point RightBottom(Rectangle rc)
        {
            return RightBottom(rc, padContent.Right, padContent.Bottom);
        }

        /// <summary>
        /// An empty rectangle returns the origin so it cannot raise the maximum; a 100x13 rectangle
        /// at (8,8) with offsets 4 and 1 gives (112, 22).
        /// </summary>
        static Point RightBottom(Rectangle rc, int OffsetX, int OffsetY)
        {
            if (rc.IsEmpty)
                return new Point();

            return new Point(rc.Right + OffsetX, rc.Bottom + OffsetY);
        }


        /// <summary>
        /// Mesure single line text. If can't fit - will be clipped.
        /// </summary>
        private Rectangle MesureSingleLineText(Graphics g, string sText, string sPropName, out bool bElipsis, Font fnt, Point pt, Size szProposed)
        {
            // The ellipsis flag comes from whether measurement had to shorten the text to fit the
            // proposed single-line width.
            Rectangle rc = _MesureText(g, sText, sPropName, out bElipsis, fnt, pt, szProposed,
                TextFormatFlags.EndEllipsis | TextFormatFlags.ModifyString | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);

            // rule
            if (rc.Height > 0)
                rc.Height = TextLineHeight;

            // Non-empty results always have height TextLineHeight, which keeps rows on a uniform
            // grid even for the bold font.
            return rc;
        }

        /// <summary>
        /// Measures the number, then tries to place the note directly after it; the note rectangle
        /// is set only when the number is complete, space remains on the line, and the note itself
        /// fits without being shortened.
        /// </summary>
        private Rectangle MesureSingleLinePhone(Graphics g, string sPhone, string sPropName, out bool bElipsis, Font fnt, Point pt, Size szProposed,
            string sPhoneNote, ref Rectangle rcPhoneNote)
        {
            Rectangle rcPhone = MesureSingleLineText(g, sPhone, sPropName, out bElipsis, fnt, pt, szProposed);
            bool bNoteFits = false;

            // A truncated number already fills the line, so no note is attempted.
            if (rcPhone.Width > 0 && !bElipsis)
            {
                Point ptNote = new Point(rcPhone.Right, pt.Y);
                if (ptNote.X < pt.X + szProposed.Width)
                {
                    bool _bElipsis;
                    // Passing null as the property name keeps the "name=" prefix off the note even
                    // when property names are shown.
                    rcPhoneNote = MesureSingleLineText(g, sPhoneNote, null, out _bElipsis,
                        fnt, ptNote, new Size(pt.X + szProposed.Width - ptNote.X, szProposed.Height));
                    bNoteFits = !_bElipsis;
                }
            }

            // Resets the caller's note rectangle on every path where the note is not placed, so a
            // note from an earlier layout cannot survive.
            if (bNoteFits == false)
                rcPhoneNote = new Rectangle();

            return rcPhone;
        }

        /// <summary>
        /// Measures wrapped text within szProposed; word ellipsis shortens text that needs more
        /// lines than the proposed height allows and sets the flag.
        /// </summary>
        private Rectangle MesureMultiLineText(Graphics g, string sText, string sPropName, out bool bElipsis, Font fnt, Point pt, Size szProposed)
        {
            Rectangle rc = _MesureText(g, sText, sPropName, out bElipsis, fnt, pt, szProposed,
                TextFormatFlags.ModifyString | TextFormatFlags.NoPrefix | TextFormatFlags.WordEllipsis);

            // round to line
            if (rc.Height > 0)
            {
                // Snaps the measured height to the nearest whole line: 40 pixels at a 13-pixel
                // line is 3.08 lines, which rounds to 3, giving 39.
                float fLines = (float)rc.Height / (float)TextLineHeight;
                int nLinesRounded = (int)Math.Round(fLines);

                rc.Height = nLinesRounded * TextLineHeight;
            }

            // finish
            return rc;
        }

        private Rectangle _MesureText(Graphics g, string sText, string sPropName, out bool bElipsis, Font fnt, Point pt, Size szProposed,
            TextFormatFlags nFlags)
        {
            // Empty text yields an empty rectangle and no ellipsis; sText must be non-null because
            // its Length is read directly.
            if (sText.Length == 0)
            {
                bElipsis = false;
                return new Rectangle();
            }

            // Builds s1 as a separate string instance with the same characters as sText, so that
            // if ModifyString rewrites the measured string in place, sText keeps the original and
            // the comparison below can tell them apart.
            string s1 = "" + sText + " ";
            s1 = s1.Substring(0, sText.Length);

            // With property names on, both strings get the same prefix but are built separately,
            // so they stay distinct instances and the measured width includes the prefix.
            if (m_bShowPropNames && !String.IsNullOrEmpty(sPropName))
            {
                s1 = sPropName + "=" + sText;
                sText = sPropName + "=" + sText;
            }

            // Measures s1 with the caller's flags inside the proposed size; the returned size, not
            // szProposed, becomes the field's rectangle.
            Size sz = TextRenderer.MeasureText(g, s1, fnt, szProposed, nFlags);

            // TEXT FLAGS    <============= HERE IS ELIPSIS

            bElipsis = sText != s1;

            // The rectangle is anchored at the caller's point; callers advance their own y by its
            // height.
            return new Rectangle(pt, sz);
        }

        #endregion

        #region ContactDataRender Draw

        /// <summary>
        /// Shared painter: skips empty rectangles, applies the view offset, adds the property-name
        /// prefix the same way _MesureText did so text matches its measured width, and keeps the
        /// clip set in Draw.
        /// </summary>
        void DrawText(Graphics g, String sText, string sPropName, Font fntText, Rectangle rcText, int nViewOffsetY, Color clrFore, TextFormatFlags nFlags)
        {
            if (rcText.IsEmpty)
                return;

            Rectangle rc = rcText;
            // Layout rectangles are in unscrolled coordinates; subtracting the offset converts
            // them to the visible position.
            rc.Offset(0, -nViewOffsetY);

            if (sText.Length > 0)
            {
                if (m_bShowPropNames && !String.IsNullOrEmpty(sPropName))
                    sText = sPropName + "=" + sText;

                // A transparent background lets text draw over whatever is already painted, and
                // PreserveGraphicsClipping keeps the text inside m_rcTextClip.
                TextRenderer.DrawText(g, sText, fntText, rc, clrFore, Color.Transparent, 
                    nFlags | TextFormatFlags.PreserveGraphicsClipping);
            }
        }

        /// <summary>
        /// Uses the same single-line and end-ellipsis flags as MesureSingleLineText, so drawn text
        /// shortens the same way it was measured.
        /// </summary>
        void DrawSingleLineText(Graphics g, String sText, string sPropName, Font fntText, Rectangle rcText, int nViewOffsetY, Color clrFore)
        {
            DrawText(g, sText, sPropName, fntText, rcText, nViewOffsetY, clrFore,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
        }
        void DrawSingleLineText(Graphics g, String sText, string sPropName, Font fntText, Rectangle rcText, int nViewOffsetY)
        {
            DrawSingleLineText(g, sText, sPropName, fntText, rcText, nViewOffsetY, m_clrFore);
        }

        /// <summary>
        /// The note is drawn in its own color and without a property-name prefix, matching how it
        /// was measured.
        /// </summary>
        void DrawSingleLinePhone(Graphics g, String sPhone, string sPropName, Font fnt, Rectangle rcPhone, int nViewOffsetY,
            String sNote, Rectangle rcNote)
        {
            DrawSingleLineText(g, sPhone, sPropName, fnt, rcPhone, nViewOffsetY);
            // An empty note rectangle means the note did not fit during layout, and DrawText then
            // skips it.
            DrawSingleLineText(g, sNote, null, fnt, rcNote, nViewOffsetY, m_clrForePhoneNote);
        }

        /// <summary>
        /// Word ellipsis matches the measurement flags, so wrapped addresses break on the same
        /// words as during layout.
        /// </summary>
        void DrawMultiLineText(Graphics g, String sText, string sPropName, Font fntText, Rectangle rcText, int nViewOffsetY)
        {
            DrawText(g, sText, sPropName, fntText, rcText, nViewOffsetY,
                m_clrFore, TextFormatFlags.NoPrefix | TextFormatFlags.WordEllipsis);
        }
        #endregion

        #region New code
        // Will calc min size including scrollbars
        public static Size GetMinSize()
        {
            // Always true, so the minimum width always reserves room for the scrollbar band.
            bool bHasScroll = true;

            int xPhotoWithPadding = (PhotoMaxWidth);
            // Width is the left margin, the photo width, another left margin, a second photo
            // width, the right margin and the scrollbar band; height is the top margin, the photo
            // width and the bottom margin.
            return new Size(
                /*padContent.Left*/ padContent.Left + 
                /*PhotoMaxWidth */  PhotoMaxWidth + padContent.Left +
                /*xPhotoWithPadding*/ xPhotoWithPadding +
                padContent.Right +
                (!bHasScroll ? 0 : padVScroll.Left + VScrollWidth + padVScroll.Right), 

                /*padContent.Top*/ padContent.Top + 
                /*PhotoMaxWidth */ PhotoMaxWidth + padContent.Bottom
                );
        }

        /// <summary>
        /// Rounds a height down so the content area holds whole text lines: with margins 8 and 1
        /// and a 13-pixel line, 105 gives 96/13 = 7 lines, so 8 + 91 + 1 = 100.
        /// </summary>
        private int CorrectIntegralHeight(int nIntegralHeight)
        {
            int cyContent = nIntegralHeight - padContent.Top - padContent.Bottom;

            // Integer division drops any partial line.
            int nLines = (cyContent) / TextLineHeight;

            return
                + padContent.Top
                + nLines * TextLineHeight
                + padContent.Bottom;
        }

        /// <summary>
        /// Lays the contact out at the maximum size in a temporary renderer and returns its content
        /// size clamped to the min and max; colors do not affect layout, so black is passed.
        /// </summary>
        public static Size CalcPreferredSize(Graphics g, Size szMin, Size szMax, Font fnt, PreviewContact c,
            bool bVScroll, bool bShowPropNames, bool bShowSimilarReason)
        {
            // The instance exists only for measurement and is not kept.
            PreviewContactRender wndpc = new PreviewContactRender();
            wndpc.Init(g, szMax, fnt, Color.Black, Color.Black, c, 
                bVScroll, bShowPropNames, bShowSimilarReason);

            // Because layout used szMax, auto-scroll adds a scrollbar only if the content is
            // taller than the maximum.
            Size szVirt = wndpc.GetVirtualSize();
 
            // Check proper size
            if (szVirt.Width < szMin.Width)
                szVirt.Width = szMin.Width;

            // Minimum is applied before maximum, so if szMin exceeds szMax the maximum wins.
            if (szVirt.Height < szMin.Height)
                szVirt.Height = szMin.Height;

            // Check max size (if size is less then max)
            if (szVirt.Width > szMax.Width)
                szVirt.Width = szMax.Width;

            if (szVirt.Height > szMax.Height)
                szVirt.Height = szMax.Height;

            // Correct bottom margin.
            // NOTE: When the size is max - then scroll will appear
            // and the bottom must not be corrected
            if (szVirt.Height != (RightBottom(wndpc.rcPhoto, padContent.Left, padContent.Bottom).Y))
            {
                // Heights that do not equal the photo's padded bottom are snapped down to whole
                // lines so no half line shows at the bottom edge.
                szVirt.Height = wndpc.CorrectIntegralHeight(szVirt.Height);
            }

            // Return size
            return szVirt;
        }

        /// <summary>
        /// Returns the scroll geometry through refs and reports whether a scrollbar is shown; line
        /// counts come from the cached layout, so Recalc must have run first.
        /// </summary>
        public bool GetVScrollParams(
            ref Rectangle rcVScroll, ref int nAllLines, ref int nVisibleLines)
        {
            rcVScroll = m_rcVScroll;

            // Total content lines, from the virtual height less the top margin; 300 pixels with an
            // 8-pixel margin and a 13-pixel line gives 22 lines.
            nAllLines = (GetVirtualSize().Height - padContent.Top) / m_nTextLineHeight;
            // Whole lines that fit in the client, computed the same way as the text clip height in
            // Recalc_.
            nVisibleLines = (m_szClient.Height - padContent.Top - padContent.Bottom) / m_nTextLineHeight;

            return !m_rcVScroll.IsEmpty;
        }

        /// <summary>
        /// Finds the first field under the mouse, in the order below, that needs a tooltip, and
        /// returns its full text and layout rectangle; the first match wins, so order matters where
        /// rectangles overlap.
        /// </summary>
        public bool GetToolTip(Point pt, out string sTT, out Rectangle rcTT, int nViewOffsetY)
        {
            sTT = ""; rcTT = new Rectangle();

            if (m_c == null)
                return false;

            // Single-line fields show a tooltip only when they were shortened with an ellipsis
            // during layout.
            if (bFullNameTT && MouseOnText(pt, rcFullName, nViewOffsetY))
            {
                sTT = m_c.FullName; rcTT = rcFullName;
                return true;
            }

            if (bCompanyNameTT && MouseOnText(pt, rcCompanyName, nViewOffsetY))
            {
                sTT = m_c.CompanyName; rcTT = rcCompanyName;
                return true;
            }

            if (bJobTitleTT && MouseOnText(pt, rcJobTitle, nViewOffsetY))
            {
                sTT = m_c.JobTitle; rcTT = rcJobTitle;
                return true; 
            }

            if (bDepartmentTT && MouseOnText(pt, rcDepartment, nViewOffsetY))
            {
                sTT = m_c.Department; rcTT = rcDepartment;
                return true; 
            }

            if (bBusinessTelephoneNumberTT && MouseOnText(pt, rcBusinessTelephoneNumber, nViewOffsetY))
            {
                sTT = m_c.BusinessTelephoneNumber; rcTT = rcBusinessTelephoneNumber;
                return true; 
            }

            if (bBusiness2TelephoneNumberTT && MouseOnText(pt, rcBusiness2TelephoneNumber, nViewOffsetY))
            {
                sTT = m_c.Business2TelephoneNumber; rcTT = rcBusiness2TelephoneNumber;
                return true; 
            }

            if (bPrimaryTelephoneNumberTT && MouseOnText(pt, rcPrimaryTelephoneNumber, nViewOffsetY))
            {
                sTT = m_c.PrimaryTelephoneNumber; rcTT = rcPrimaryTelephoneNumber;
                return true;
            }

            if (bMobileTelephoneNumberTT && MouseOnText(pt, rcMobileTelephoneNumber, nViewOffsetY))
            {
                sTT = m_c.MobileTelephoneNumber; rcTT = rcMobileTelephoneNumber;
                return true; 
            }

            if (bHomeTelephoneNumberTT && MouseOnText(pt, rcHomeTelephoneNumber, nViewOffsetY))
            {
                sTT = m_c.HomeTelephoneNumber; rcTT = rcHomeTelephoneNumber;
                return true; 
            }

            if (bEmail1AddressTT && MouseOnText(pt, rcEmail1Address, nViewOffsetY))
            {
                sTT = m_c.Email1Address; rcTT = rcEmail1Address;
                return true; 
            }

            if (bEmail2AddressTT && MouseOnText(pt, rcEmail2Address, nViewOffsetY))
            {
                sTT = m_c.Email2Address; rcTT = rcEmail2Address;
                return true; 
            }

            if (bEmail3AddressTT && MouseOnText(pt, rcEmail3Address, nViewOffsetY))
            {
                sTT = m_c.Email3Address; rcTT = rcEmail3Address;
                return true; 
            }

            // Multiline text also gets a tooltip when it is only partially visible in the clip area
            if (bHomeAddressTT || IsPartiallyVisible(rcHomeAddress, nViewOffsetY))
            {
                // Addresses also show a tooltip when scrolling leaves them cut by the top or
                // bottom of the clip area, even if they were measured in full.
                if (MouseOnText(pt, rcHomeAddress, nViewOffsetY))
                {
                    sTT = m_c.HomeAddress.FullAddress; rcTT = rcHomeAddress;
                    return true;
                }
            }

            if (bBusinessAddressTT || IsPartiallyVisible(rcBusinessAddress, nViewOffsetY))
            {
                if (MouseOnText(pt, rcBusinessAddress, nViewOffsetY))
                {
                    sTT = m_c.BusinessAddress.FullAddress; rcTT = rcBusinessAddress;
                    return true;
                }
            }

            if ((bOtherAddressTT || IsPartiallyVisible(rcOtherAddress, nViewOffsetY)))
            {
                if (MouseOnText(pt, rcOtherAddress, nViewOffsetY))
                {
                    sTT = m_c.OtherAddress.FullAddress; rcTT = rcOtherAddress;
                    return true;
                }
            }

            if (bBusinessHomePageTT && MouseOnText(pt, rcBusinessHomePage, nViewOffsetY))
            {
                sTT = m_c.BusinessHomePage; rcTT = rcBusinessHomePage;
                return true;
            }

            // The matched-fields tooltip is hit-tested on the combined header-and-value rectangle.
            if (bSimilarReasonFieldsTT && MouseOnText(pt, rcSimilarReasonFieldsTT, nViewOffsetY))
            {
                // The tooltip text joins the header label and the full value with nothing added
                // between them.
                sTT = Globals.Lang["LID_PREVIEW_CONTACT_WHY_MERGE"] + m_c.SimilarReasonFields; rcTT = rcSimilarReasonFieldsTT;
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the rectangle, after the view offset, crosses the top edge or the bottom edge
        /// of the text clip, meaning part of it is hidden.
        /// </summary>
        bool IsPartiallyVisible(Rectangle rcText, int nViewOffsetY)
        {
            return
                rcText.Top - nViewOffsetY < m_rcTextClip.Top &&
                rcText.Bottom - nViewOffsetY > m_rcTextClip.Top
                ||
                rcText.Top - nViewOffsetY < m_rcTextClip.Bottom &&
                rcText.Bottom - nViewOffsetY > m_rcTextClip.Bottom;
        }
        /// <summary>
        /// Hit test in screen space: the rectangle is shifted by the view offset and the point must
        /// also lie within the clip's vertical range, so text scrolled out of view never matches.
        /// </summary>
        bool MouseOnText(Point ptMouse, Rectangle rcText, int nViewOffsetY)
        {
            return
                ptMouse.X >= rcText.Left && ptMouse.X < rcText.Right
                && ptMouse.Y >= rcText.Top - nViewOffsetY && ptMouse.Y < rcText.Bottom - nViewOffsetY
                && ptMouse.Y >= m_rcTextClip.Top && ptMouse.Y < m_rcTextClip.Bottom;
        }

        /// <summary>
        /// Same aspect-keeping shrink as the photo step in Recalc_, but against an arbitrary
        /// maximum; for example 200x100 within 50x50 gives 50x25, and sizes are never enlarged.
        /// </summary>
        public static Size ShrinkPhoto(Size szPhotoMax, Size szPhoto)
        {
            int cx = szPhoto.Width;
            int cy = szPhoto.Height;

            if (cx > szPhotoMax.Width && cy > szPhotoMax.Height)
            {
                // When both sides overshoot, the larger overshoot ratio decides which limit is met
                // exactly.
                if ((double)cx / (double)szPhotoMax.Width >= (double)cy / (double)szPhotoMax.Height)
                {
                    cy = cy * szPhotoMax.Width / cx;
                    cx = szPhotoMax.Width;
                }
                else
                {
                    cx = cx * szPhotoMax.Height / cy;
                    cy = szPhotoMax.Height;
                }

            }
            else if (cx > szPhotoMax.Width)
            {
                cy = cy * szPhotoMax.Width / cx;
                cx = szPhotoMax.Width;
            }
            else if (cy > szPhotoMax.Height)
            {
                cx = cx * szPhotoMax.Height / cy;
                cy = szPhotoMax.Height;
            }

            // Clamping to 1 keeps a very thin image from collapsing to zero width or height after
            // integer division, such as 1000x1 within 50x50 giving 50x1.
            if (cx <= 0) cx = 1;
            if (cy <= 0) cy = 1;

            return new Size(cx, cy);
        }
        #endregion
    }
}
