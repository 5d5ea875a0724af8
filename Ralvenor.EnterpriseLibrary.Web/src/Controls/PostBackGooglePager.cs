/*
 * Renders a numbered pager as a row of postback links and turns link clicks into a new item
 * offset. Every value lives in ViewState. ItemOffset and TotalItemCount are the inputs, and each
 * set of either reruns CalcValues, which derives PagesCount, RealPagesCount and CurrentPageNumber
 * from them and ItemsPerPage. CreateChildControls builds the links from those derived values. Each
 * click handler raises PageChanging, moves ItemOffset, rebuilds the links and then raises
 * PageChanged.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Diagnostics;

using Ralvenor.EnterpriseLibrary.Common;

namespace Ralvenor.EnterpriseLibrary.Web.Controls
{
	/// <summary>
	/// Carries the zero-based page numbers before and after a move; each click handler passes one
	/// instance to both PageChanging and PageChanged.
	/// </summary>
	public class PostBackGooglePagerPageChangeEventArgs: EventArgs
	{
		private readonly int oldPageNumber;
		private readonly int newPageNumber;


		public PostBackGooglePagerPageChangeEventArgs(int oldPageNumber, int newPageNumber)
		{
			this.oldPageNumber = oldPageNumber;
			this.newPageNumber = newPageNumber;
		}

		public int OldPageNumber
		{
			get { return this.oldPageNumber; }
		}

		public int NewPageNumber
		{
			get { return this.newPageNumber; }
		}
	}

	public delegate void PostBackGooglePagerPageChangeEventHandler(object sender, PostBackGooglePagerPageChangeEventArgs e);

	/// <summary>
	/// Puslapiavimo valdiklis
	/// </summary>
	public class PostBackGooglePager: Control, INamingContainer
	{
		public event PostBackGooglePagerPageChangeEventHandler PageChanging;
		public event PostBackGooglePagerPageChangeEventHandler PageChanged;

		/// <summary>
		/// Fallback values passed to ConvertHelper by the PagerCorona, ItemsPerPage and
		/// MaxPagesCount getters.
		/// </summary>
		public readonly static int DefaultPagerCorona = 8;
		public readonly static int DefaultItemsPerPage = 20;
		public readonly static int DefaultMaxPagesCount = 20;

		/// <summary>
		/// Both constructors store Prefix first and then reset state through InitIt.
		/// </summary>
		public PostBackGooglePager()
		{
			this.Prefix = string.Empty;
			InitIt();
		}

		public PostBackGooglePager(string prefix)
		{
			this.Prefix = prefix;
			InitIt();
		}

		/// <summary>
		/// Pradines puslapiavimo rodikliu reiksmes
		/// </summary>
		public void InitIt()
		{
			// Counter and Anchor go back to zero and empty, and the recalculation keeps the
			// derived page values matching the offset and total that ViewState holds.
			this.Counter = 0;
			this.Anchor = string.Empty;

			CalcValues(); // Nepamirštam kad dabar gali būti apskaičiuoti puslapių skaičiai
		}

		#region Puslapiavimo kontrolės būsenos parinktys

		#region Kontrolės būsenon įtraukiami kintamieji

		public int LowerItemIndex
		{
			get { return this.ItemOffset; }
		}

		/// <summary>
		/// Zero-based index of the last item on the current page, clipped to the last item overall:
		/// offset 80, 20 per page and 95 items give min(99, 94) = 94. With no items it is -1.
		/// </summary>
		public int UpperItemIndex
		{
			get { return Math.Min(this.ItemOffset + this.ItemsPerPage - 1, this.TotalItemCount - 1); }
		}

		/// <summary>
		/// Zero-based index of the first item on the current page, and 0 until set. The setter
		/// reruns CalcValues so CurrentPageNumber follows it.
		/// </summary>
		public int ItemOffset
		{
			get { return (ViewState["Offset"] == null ? 0 : (int)ViewState["Offset"]); }
			set 
			{
				ViewState["Offset"] = value;
				CalcValues();
			}
		}

		/// <summary>
		/// Number of items the pager spans; setting it recalculates the page count.
		/// </summary>
		public int TotalItemCount
		{
			get { return (ViewState["Size"] == null? 0: (int)ViewState["Size"]); }
			set 
			{
				ViewState["Size"] = value;
				CalcValues();
			}
		}

		#endregion

		#region Informaciniai parametrai

		public string Prefix
		{
			get
			{
				return ConvertHelper.ToString(ViewState["Prefix"]);
			}
			set
			{
				ViewState["Prefix"] = value;
			}
		}

		public int Counter
		{
			get
			{
				return ConvertHelper.ToInt32(ViewState["Counter"]);
			}
			set
			{
				ViewState["Counter"] = value;
			}
		}

		public string Anchor
		{
			get
			{
				return ConvertHelper.ToString(ViewState["Anchor"]);
			}
			set
			{
				ViewState["Anchor"] = value;
			}
		}

		#endregion

		#region Apskaičiuojami kintamieji

		public int PagesCount
		{
			get { return ConvertHelper.ToInt32(ViewState["PagesCount"]); }
			set { ViewState["PagesCount"] = value; }
		}

		public int RealPagesCount
		{
			get { return ConvertHelper.ToInt32(ViewState["RealPagesCount"]); }
			set { ViewState["RealPagesCount"] = value; }
		}

		public int CurrentPageNumber
		{
			get { return ConvertHelper.ToInt32(ViewState["CurrentPageNumber"]); }
			set { ViewState["CurrentPageNumber"] = value; }
		}

		public bool MorePagesAvailable
		{
			get { return ConvertHelper.ToBoolean(ViewState["MorePagesAvailable"]); }
			set { ViewState["MorePagesAvailable"] = value; }
		}

		public int PagerCorona
		{
			get { return ConvertHelper.ToInt32(ViewState["PagerCorona"], DefaultPagerCorona); }
			set { ViewState["PagerCorona"] = value; }
		}

		public int ItemsPerPage
		{
			get { return ConvertHelper.ToInt32(ViewState["ItemsPerPage"], DefaultItemsPerPage); }
			set { ViewState["ItemsPerPage"] = value; }
		}

		public int MaxPagesCount
		{
			get { return ConvertHelper.ToInt32(ViewState["MaxPagesCount"], DefaultMaxPagesCount); }
			set { ViewState["MaxPagesCount"] = value; }
		}

		#endregion

		#endregion

		#region Puslapiavimo kontrolės internals

		/// <summary>
		/// Rounds the page count up: 95 items at 20 per page give 95 / 20 = 4 with remainder 15, so
		/// 5 pages. The current page is the offset divided down, so offset 40 gives page 2, shown
		/// as 3. ItemsPerPage is the divisor, so it must be non-zero.
		/// </summary>
		protected void CalcValues()
		{
			PagesCount = TotalItemCount / ItemsPerPage;
			if (TotalItemCount % ItemsPerPage > 0)
				PagesCount++;

			RealPagesCount = PagesCount;
			CurrentPageNumber = ItemOffset / ItemsPerPage;
		}

// *************************************

		protected void OnPageChanging(PostBackGooglePagerPageChangeEventArgs e)
		{
			// A null event means no subscribers, so nothing is raised.
			if (this.PageChanging != null)
				this.PageChanging(this, e);
		}

		protected void OnPageChanged(PostBackGooglePagerPageChangeEventArgs e)
		{
			if (this.PageChanged != null)
				this.PageChanged(this, e);
		}

// *************************************

		protected override void CreateChildControls()
		{
			// Clearing first lets this run again after a click without leaving the previous links
			// in place.
			this.Controls.Clear();
			CalcValues();

			Trace.WriteLine(String.Format("Pager size: {0}.", TotalItemCount));

			// With a total of ItemsPerPage items or fewer there is only one page, so no links are
			// rendered at all.
			if (TotalItemCount > ItemsPerPage)
			{
				// Create leftmost links
				if (ItemOffset > 0)
				{
					// First and previous links appear only when the offset is past the start.
					CreateHtmlLeftmostPage();
					CreateHtmlOneLeftPage();
					CreateHtmlSeparator();
				}

				// Create pager
				int leftLimit = Math.Max(0, CurrentPageNumber - PagerCorona);
				// The window is asymmetric: up to PagerCorona pages before the current one but
				// PagerCorona - 1 after it. With 5 pages, current page 2 and corona 8, leftLimit =
				// max(0, -6) = 0 and rightLimit = min(4, 9) = 4, so all five pages are listed.
				int rightLimit = Math.Min(RealPagesCount - 1, CurrentPageNumber + PagerCorona - 1);

				for (int pageNumber = leftLimit; pageNumber <= rightLimit; pageNumber++)
				{
					// Separators go between page entries, not before the first one.
					if (pageNumber > leftLimit)
						CreateHtmlSeparator();

					// The current page is written as bold text rather than as a link, so it cannot
					// be clicked.
					if (pageNumber == CurrentPageNumber)
						CreateHtmlActivePage(pageNumber);
					else
						CreateHtmlInactivePage(pageNumber);
				}

				// Create rightmost links
				if (CurrentPageNumber < RealPagesCount - 1)
				{
					// Next and last links appear only when the current page is not the final one.
					CreateHtmlSeparator();
					CreateHtmlOneRightPage();
					CreateHtmlRightmostPage();
				}
			}
		}

		#region Html valdymo elementų generavimo funkcijos

		// *************************************

		protected void CreateHtmlInactivePage(int pageNumber)
		{
			LinkButton pageLink = new LinkButton();
			pageLink.Click += new EventHandler(GotoDiscretePage_Click);
			pageLink.Text = (pageNumber + 1).ToString();
			// Keeps the zero-based page on the link so that GotoDiscretePage_Click can read back
			// where to go.
			pageLink.Attributes["PageNo"] = pageNumber.ToString();
			// The resource text's "PageNumber" token is replaced with the one-based number shown
			// on the link.
			pageLink.ToolTip = Properties.Resources.Str_Controls_GooglePager_ShowPageNumber.Replace("PageNumber", (pageNumber + 1).ToString());
			this.Controls.Add(pageLink);
		}

		// *************************************

		protected void CreateHtmlActivePage(int pageNumber)
		{
			this.Controls.Add(new LiteralControl(string.Format(" <b>{0}</b> ", pageNumber + 1)));
		}

		// *************************************

		protected void CreateHtmlSeparator()
		{
			this.Controls.Add(new LiteralControl(" <span style='color: silver'>|</span> "));
		}

		// *************************************

		protected void CreateHtmlLeftmostPage()
		{
			LinkButton pageLink = new LinkButton();
			pageLink.Click += new EventHandler(GotoLeftmost_Click);
			pageLink.Text = "<<";
			pageLink.ToolTip = Properties.Resources.Str_Controls_GooglePager_ShowFirstPage;
			// Spaces on both sides keep the arrow link apart from its neighbours.
			this.Controls.Add(new LiteralControl(" "));
			this.Controls.Add(pageLink);
			this.Controls.Add(new LiteralControl(" "));
		}

		// *************************************

		protected void CreateHtmlOneLeftPage()
		{
			LinkButton pageLink = new LinkButton();
			pageLink.Click += new EventHandler(GotoOneLeft_Click);
			pageLink.Text = "<";
			pageLink.ToolTip = Properties.Resources.Str_Controls_GooglePager_GoOnePageLeft;
			this.Controls.Add(new LiteralControl(" "));
			this.Controls.Add(pageLink);
			this.Controls.Add(new LiteralControl(" "));
		}

		// *************************************

		protected void CreateHtmlRightmostPage()
		{
			LinkButton pageLink = new LinkButton();
			pageLink.Click += new EventHandler(GotoRightmost_Click);
			pageLink.Text = ">>";
			pageLink.ToolTip = Properties.Resources.Str_Controls_GooglePager_ShowLastPage;
			this.Controls.Add(new LiteralControl(" "));
			this.Controls.Add(pageLink);
			this.Controls.Add(new LiteralControl(" "));
		}

		// *************************************

		protected void CreateHtmlOneRightPage()
		{
			LinkButton pageLink = new LinkButton();
			pageLink.Click += new EventHandler(GotoOneRight_Click);
			pageLink.Text = ">";
			pageLink.ToolTip = Properties.Resources.Str_Controls_GooglePager_GoOnePageRight;
			this.Controls.Add(new LiteralControl(" "));
			this.Controls.Add(pageLink);
			this.Controls.Add(new LiteralControl(" "));
		}

		// *************************************

		#endregion Html valdymo elementų generavimo funkcijos

		protected void RecreateChildControls()
		{
			// Resets the flag and rebuilds at once, so the links drawn for this request show the
			// offset that was just changed.
			ChildControlsCreated = false;
			CreateChildControls();
		}

		protected void GotoDiscretePage_Click(object sender, EventArgs e)
		{
			// Reads back the page stored by CreateHtmlInactivePage. The offset becomes page times
			// page size, so page 3 at 20 per page gives offset 60.
			int pageNumber = Convert.ToInt32(((LinkButton)sender).Attributes["PageNo"]);
			PostBackGooglePagerPageChangeEventArgs eOld = new PostBackGooglePagerPageChangeEventArgs(this.CurrentPageNumber, pageNumber);

			// PageChanging is raised while ItemOffset and CurrentPageNumber still hold the old
			// page.
			this.OnPageChanging(eOld);
			this.ItemOffset = pageNumber * this.ItemsPerPage;
			RecreateChildControls();
			this.OnPageChanged(eOld);
		}

		protected void GotoLeftmost_Click(object sender, EventArgs e)
		{
			PostBackGooglePagerPageChangeEventArgs eOld = new PostBackGooglePagerPageChangeEventArgs(this.CurrentPageNumber, 0);

			this.OnPageChanging(eOld);
			this.ItemOffset = 0;
			RecreateChildControls();
			this.OnPageChanged(eOld);
		}

		protected void GotoOneLeft_Click(object sender, EventArgs e)
		{
			PostBackGooglePagerPageChangeEventArgs eOld = new PostBackGooglePagerPageChangeEventArgs(this.CurrentPageNumber, this.CurrentPageNumber - 1);

			this.OnPageChanging(eOld);
			// This link exists only when ItemOffset is positive. The step goes back one page size,
			// so 40 becomes 20, which is page 1.
			this.ItemOffset = this.ItemOffset - this.ItemsPerPage;
			RecreateChildControls();
			this.OnPageChanged(eOld);
		}

		protected void GotoRightmost_Click(object sender, EventArgs e)
		{
			PostBackGooglePagerPageChangeEventArgs eOld = new PostBackGooglePagerPageChangeEventArgs(this.CurrentPageNumber, this.PagesCount - 1);

			this.OnPageChanging(eOld);
			// Jumps to the start of the final page: 5 pages at 20 per page give offset 80.
			this.ItemOffset = (this.PagesCount - 1) * this.ItemsPerPage;
			RecreateChildControls();
			this.OnPageChanged(eOld);
		}

		protected void GotoOneRight_Click(object sender, EventArgs e)
		{
			PostBackGooglePagerPageChangeEventArgs eOld = new PostBackGooglePagerPageChangeEventArgs(this.CurrentPageNumber, this.CurrentPageNumber + 1);

			this.OnPageChanging(eOld);
			// This link exists only when the current page is not the final one, so the step lands
			// on the start of the next page.
			this.ItemOffset = this.ItemOffset + this.ItemsPerPage;
			RecreateChildControls();
			this.OnPageChanged(eOld);
		}

		#endregion
	}
}
