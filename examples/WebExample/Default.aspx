<%@ Page Language="C#" %>
<%@ Import Namespace="Ralvenor.EnterpriseLibrary.Web" %>
<%@ Import Namespace="Ralvenor.EnterpriseLibrary.Web.Configuration" %>
<%@ Register Assembly="Ralvenor.EnterpriseLibrary.Web" Namespace="Ralvenor.EnterpriseLibrary.Web.Controls" TagPrefix="rel" %>
<script runat="server">
	// The web settings hook the logging when they are first read.
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!IsPostBack)
			pager.TotalItemCount = 95;
		settings.Text = "replaceTildeFallback: " + LibraryConfiguration.Current.ReplaceTildeFallback;
	}

	protected void Page_PreRender(object sender, EventArgs e)
	{
		var items = new System.Collections.Generic.List<string>();
		for (int i = pager.LowerItemIndex; i <= pager.UpperItemIndex; i++)
			items.Add("Item " + (i + 1));
		itemList.Text = string.Join(", ", items);
		environment.Text = HttpUtility.HtmlEncode(LoggingInformation.WebEnvironment);
		rootConfig.Text = HttpUtility.HtmlEncode(WebConfigHelper.RootWebConfigFilePath);
		loggingConfig.Text = HttpUtility.HtmlEncode(Ralvenor.EnterpriseLibrary.Logging.LogCentral.ConfigurationFilePath);
	}

	protected void Pager_PageChanged(object sender, PostBackGooglePagerPageChangeEventArgs e)
	{
		pageChange.Text = "Moved from page " + (e.OldPageNumber + 1) + " to page " + (e.NewPageNumber + 1);
	}

	protected void Select_Click(object sender, EventArgs e)
	{
		bool found = FormHelper.SelectDropDownListByValue(colors, colorValue.Text, FormHelper.CompareCaseKind.CaseInsensitive);
		selectResult.Text = found ? "Selected " + colors.SelectedItem.Text : "No color has the value " + HttpUtility.HtmlEncode(colorValue.Text);
	}
</script>
<!DOCTYPE html>
<html>
<head><title>Web example</title></head>
<body>
<form id="form" runat="server">
	<h2>Pager</h2>
	<p><asp:Literal ID="itemList" runat="server" /></p>
	<p><rel:PostBackGooglePager ID="pager" runat="server" OnPageChanged="Pager_PageChanged" /></p>
	<p><asp:Literal ID="pageChange" runat="server" /></p>

	<h2>Drop-down list</h2>
	<asp:DropDownList ID="colors" runat="server">
		<asp:ListItem Value="red" Text="Red" />
		<asp:ListItem Value="green" Text="Green" />
		<asp:ListItem Value="blue" Text="Blue" />
	</asp:DropDownList>
	<asp:TextBox ID="colorValue" runat="server" />
	<asp:Button ID="select" runat="server" Text="Select" OnClick="Select_Click" />
	<asp:Literal ID="selectResult" runat="server" />

	<h2>Settings</h2>
	<p><asp:Literal ID="settings" runat="server" /></p>
	<p>Root web.config: <asp:Literal ID="rootConfig" runat="server" /></p>
	<p>Logging configuration file: <asp:Literal ID="loggingConfig" runat="server" /></p>

	<h2>Web environment</h2>
	<pre><asp:Literal ID="environment" runat="server" /></pre>
</form>
</body>
</html>
