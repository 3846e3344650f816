/*
 * Web part that shows participant status rows in a read-only grid. During initialisation it adds a
 * stylesheet link and the grid, with four bound columns, to its controls, and registers a Load
 * handler. On load, it binds the grid only on pages whose URL ends with default.aspx, taking its
 * data from ParticipantsStatusHelper.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using obvoTix.School.Exam.Shared;

namespace obvoTix.School.Exam.LogDefinition.UIParts.ParticipantsStatusWebPart
{
	[ToolboxItemAttribute(false)]
	public class ParticipantsStatusWebPart : WebPart
	{
		private const string HeaderCssClass = "obvoTix-webpart-table-header";
		private const string RowCssClass = "obvoTix-webpart-table-row";

		protected DataGrid dgParticipants;

		/// <summary>
		/// Building the controls here creates dgParticipants and hooks Page_Load before the Load
		/// event, which binds the grid.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			InitializeControl();
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			var url = Page.Request.Url.ToString();
			// The check is case-insensitive but uses the full URL, so ".../Default.aspx" binds
			// while ".../default.aspx?x=1" returns with an unbound grid.
			if (string.IsNullOrEmpty(url) || !url.ToLowerInvariant().EndsWith("default.aspx")) return;
			var spn = ParticipantsStatusHelper.GetLatestGroupParticipantsStatus(url);

			dgParticipants.DataSource = spn;

			dgParticipants.DataBind();
		}

		private void InitializeControl()
		{
			// The relative path resolves against the page URL.
			Controls.Add(new LiteralControl("\r\n<link href=\"../../_layouts/15/obvoTix.School.Exam/Design/examwebpart.css\" rel=\"stylesheet\" />\r\n\r\n"));
			Controls.Add(BuildParticipantsGrid());
			Controls.Add(new LiteralControl("\r\n"));
			Load += Page_Load;
		}

		private DataGrid BuildParticipantsGrid()
		{
			dgParticipants = new DataGrid();
			dgParticipants.ApplyStyleSheetSkin(Page);
			dgParticipants.ID = "dgParticipants";
			dgParticipants.AutoGenerateColumns = false;
			// DataGrid has no empty-text property, so this text only goes out as an HTML
			// attribute.
			dgParticipants.Attributes["emptydatatext"] = "--- keine Daten vorhanden ---.";
			dgParticipants.GridLines = GridLines.None;
			dgParticipants.CssClass = "obvoTix-webpart-table";

			dgParticipants.EditItemStyle.BackColor = Color.FromArgb(153, 153, 153);

			dgParticipants.FooterStyle.BackColor = Color.FromArgb(93, 123, 157);
			dgParticipants.FooterStyle.Font.Bold = true;
			dgParticipants.FooterStyle.ForeColor = Color.White;

			dgParticipants.HeaderStyle.CssClass = HeaderCssClass;

			// Each DataField must match a property name on the items returned by the helper, or
			// binding fails.
			dgParticipants.Columns.Add(CreateColumn("UserDisplayName", "Teilnehmer"));
			dgParticipants.Columns.Add(CreateColumn("ComputerNetworkName", "Computer"));
			dgParticipants.Columns.Add(CreateColumn("EnteringDateTime", "Anmeldezeit"));
			dgParticipants.Columns.Add(CreateColumn("ExitDateTime", "Abmeldezeit"));

			dgParticipants.ItemStyle.CssClass = RowCssClass;

			dgParticipants.PagerStyle.BackColor = Color.FromArgb(40, 71, 117);
			dgParticipants.PagerStyle.ForeColor = Color.White;
			dgParticipants.PagerStyle.HorizontalAlign = HorizontalAlign.Center;

			dgParticipants.SelectedItemStyle.BackColor = Color.FromArgb(226, 222, 214);
			dgParticipants.SelectedItemStyle.Font.Bold = true;
			dgParticipants.SelectedItemStyle.ForeColor = Color.FromArgb(51, 51, 51);

			return dgParticipants;
		}

		/// <summary>
		/// Columns are read-only and carry the same header and row CSS classes as the grid.
		/// </summary>
		private static BoundColumn CreateColumn(string dataField, string headerText)
		{
			var column = new BoundColumn
			{
				DataField = dataField,
				HeaderText = headerText,
				ReadOnly = true
			};
			column.HeaderStyle.CssClass = HeaderCssClass;
			column.ItemStyle.CssClass = RowCssClass;
			return column;
		}
	}
}
