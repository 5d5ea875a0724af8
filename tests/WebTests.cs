/*
 * Tests a drop-down selection helper, a post-back pager, web-environment logging text,
 * configuration defaults and log-write integration, with xUnit. Tests that need a request install
 * a hand-built HttpContext as HttpContext.Current and clear it in finally blocks so later tests
 * start without one. The logging tests also add a trace listener and call Initialize on the shared
 * settings before writing entries.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Ralvenor.EnterpriseLibrary.Logging;
using Ralvenor.EnterpriseLibrary.Web;
using Ralvenor.EnterpriseLibrary.Web.Configuration;
using Ralvenor.EnterpriseLibrary.Web.Controls;
using Xunit;

namespace Ralvenor.EnterpriseLibrary.Tests
{
	public class WebTests
	{
		// Read before any test starts HttpRuntime (see WebTestsLast).
		private static readonly LibraryConfiguration settings = LibraryConfiguration.Current;

		/// <summary>
		/// Values differ only by case ("Two" and "two"), so exact and case-insensitive matching
		/// pick different items.
		/// </summary>
		private static DropDownList CreateList()
		{
			DropDownList list = new DropDownList();
			list.Items.Add(new ListItem("One", "one"));
			list.Items.Add(new ListItem("Two", "Two"));
			list.Items.Add(new ListItem("Two again", "two"));
			return list;
		}

		[Fact]
		public void SelectDropDownListByValueSelectsTheFirstMatch()
		{
			DropDownList list = CreateList();

			// An exact "two" only matches the third item.
			Assert.True(FormHelper.SelectDropDownListByValue(list, "two"));
			Assert.Equal(new[] { false, false, true }, list.Items.Cast<ListItem>().Select(i => i.Selected));

			// Case-insensitive "TWO" first meets "Two" at index 1; the earlier selection on index
			// 2 is cleared.
			Assert.True(FormHelper.SelectDropDownListByValue(list, "TWO", FormHelper.CompareCaseKind.CaseInsensitive));
			Assert.Equal(new[] { false, true, false }, list.Items.Cast<ListItem>().Select(i => i.Selected));

			Assert.False(FormHelper.SelectDropDownListByValue(list, "three"));
			Assert.False(FormHelper.SelectDropDownListByValue(list, null));
			Assert.False(FormHelper.SelectDropDownListByValue(null, "one"));
		}

		private static List<LinkButton> Links(PostBackGooglePager pager)
		{
			// Control.FindControl builds child controls before searching, so looking up a missing
			// id makes the pager create its links.
			pager.FindControl("none");
			return pager.Controls.OfType<LinkButton>().ToList();
		}

		[Fact]
		public void PagerBuildsLinksAndMovesTheOffsetOnClick()
		{
			PostBackGooglePager pager = new PostBackGooglePager();
			// The results below imply 20 items per page: 95 items give five pages, indexes 0 to 4,
			// shown as "1" to "5". The current page gets no link.
			pager.TotalItemCount = 95;

			List<LinkButton> links = Links(pager);
			// On page 0 there are no back links, and "1" is not a link.
			Assert.Equal(new[] { "2", "3", "4", "5", ">", ">>" }, links.Select(l => l.Text));
			Assert.Equal("Show page 3", links[1].ToolTip);
			Assert.Equal("Show the last page", links[5].ToolTip);

			List<string> events = new List<string>();
			// Each handler records the offset it sees: PageChanging runs before the offset moves
			// and PageChanged runs after it.
			pager.PageChanging += (s, e) => events.Add("changing " + e.OldPageNumber + "->" + e.NewPageNumber + " at " + pager.ItemOffset);
			pager.PageChanged += (s, e) => events.Add("changed " + e.OldPageNumber + "->" + e.NewPageNumber + " at " + pager.ItemOffset);
			// The button has no Page, so validation is turned off before the click is raised.
			links[1].CausesValidation = false;
			((IPostBackEventHandler)links[1]).RaisePostBackEvent(null);

			// Link "3" is page index 2, so the offset becomes 2 × 20 = 40.
			Assert.Equal(new[] { "changing 0->2 at 0", "changed 0->2 at 40" }, events);
			Assert.Equal(2, pager.CurrentPageNumber);
			Assert.Equal(new[] { "<<", "<", "1", "2", "4", "5", ">", ">>" }, Links(pager).Select(l => l.Text));

			LinkButton last = Links(pager).Last();
			last.CausesValidation = false;
			((IPostBackEventHandler)last).RaisePostBackEvent(null);
			// ">>" moves to the last page, index 4, so the offset is 4 × 20 = 80.
			Assert.Equal(80, pager.ItemOffset);
			// On the last page the forward links disappear.
			Assert.Equal(new[] { "<<", "<", "1", "2", "3", "4" }, Links(pager).Select(l => l.Text));
		}

		[Fact]
		public void PagerRendersNoLinksWhenEverythingFitsOnOnePage()
		{
			PostBackGooglePager pager = new PostBackGooglePager();
			// 20 items fit on one 20-item page.
			pager.TotalItemCount = 20;

			Assert.Empty(Links(pager));
		}

		private static HttpContext CreateContext()
		{
			HttpContext context = new HttpContext(new HttpRequest("default.aspx", "http://localhost/app/default.aspx", "a=1"), new HttpResponse(new StringWriter()));
			SessionStateItemCollection items = new SessionStateItemCollection();
			items["user"] = "alice";
			// The session has id "session-1" and holds one item, so the dump below lists exactly
			// one entry.
			HttpSessionStateContainer session = new HttpSessionStateContainer("session-1", items, new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
			SessionStateUtility.AddHttpSessionStateToContext(context, session);
			return context;
		}

		[Fact]
		public void WebEnvironmentDescribesRequestAndSession()
		{
			HttpContext.Current = null;
			// With no current context the environment text is empty.
			Assert.Equal(string.Empty, LoggingInformation.WebEnvironment);

			HttpContext.Current = CreateContext();
			try
			{
				string text = LoggingInformation.WebEnvironment;

				Assert.Contains("Absolute URI: http://localhost/app/default.aspx", text);
				Assert.Contains("Session ID: session-1", text);
				// Each session item is printed with its one-based index, key, type name and value.
				Assert.Contains("[1./'user' ('System.String')]: 'alice'", text);
			}
			finally
			{
				HttpContext.Current = null;
			}
		}

		[Fact]
		public void RootWebConfigFilePathIsEmptyOutsideAHostedApplication()
		{
			Assert.Equal(string.Empty, WebConfigHelper.RootWebConfigFilePath);
		}

		[Fact]
		public void WebSettingsAreReadWithTheirDefaults()
		{
			LibraryConfiguration configuration = settings;

			Assert.Equal("http://localhost/", configuration.ReplaceTildeFallback);
			Assert.Equal(string.Empty, configuration.ReplaceTildeCompleteFallback);
			Assert.True(configuration.UseCustomErrors);
			Assert.False(configuration.UseServerSideViewState);
		}

		/// <summary>
		/// Keeps only the messages passed to WriteLine; Write calls are dropped.
		/// </summary>
		private class CaptureListener : TraceListener
		{
			public readonly List<string> Lines = new List<string>();
			public override void Write(string message) { }
			public override void WriteLine(string message) { Lines.Add(message); }
		}

		[Fact]
		public void InitializeAddsTheWebEnvironmentToSeriousEntries()
		{
			// Initialize hooks the web environment into entries, but only the error entry below
			// should carry it.
			settings.Initialize();
			CaptureListener listener = new CaptureListener();
			Trace.Listeners.Add(listener);
			HttpContext.Current = CreateContext();
			try
			{
				LogCentral.Current.Write(LogType.Error, "disk full");
				LogCentral.Current.Write(LogType.Info, "started");

				Assert.Contains("Absolute URI: http://localhost/app/default.aspx", listener.Lines.Single(l => l.Contains("disk full")));
				Assert.DoesNotContain("Absolute URI", listener.Lines.Single(l => l.Contains("started")));
			}
			finally
			{
				HttpContext.Current = null;
				Trace.Listeners.Remove(listener);
			}

			// The logging configuration path is the application domain's own configuration file.
			Assert.Equal(System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, LogCentral.ConfigurationFilePath);
		}

		/// <summary>
		/// Counts ToString calls, which shows how many times the session was printed.
		/// </summary>
		private class CountingValue
		{
			public int Count;
			public override string ToString() { Count++; return "counted"; }
		}

		[Fact]
		public void SettingsBuiltAgainAddTheWebEnvironmentOnce()
		{
			// Initialize runs on both the current settings and the static ones before the write.
			LibraryConfiguration.Current.Initialize();
			settings.Initialize();
			CountingValue value = new CountingValue();
			HttpContext.Current = CreateContext();
			HttpContext.Current.Session["counter"] = value;
			try
			{
				LogCentral.Current.Write(LogType.Fatal, "out of memory");
			}
			finally
			{
				HttpContext.Current = null;
			}

			// One count means the session was printed once, even after both Initialize calls.
			Assert.Equal(1, value.Count);
		}
	}
}
