/*
 * Tests Form1, the form that reads the two small data files written here, fills a table and grid
 * from them, filters and sorts that grid and saves computed distances. Each test gets a fresh
 * instance, so a fresh shown form and temporary folder, and Dispose removes both. The form's click
 * handlers and private members are reached by reflection. Handlers that open modal dialogs go
 * through Click, whose timer answers those dialogs so the test can go on.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using HotPrser;
using Xunit;

namespace HotPrser.Tests
{
	public class Form1Tests : IDisposable
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		Form1 form = new Form1();
		/// <summary>
		/// A random name under the temp path, so each test's files and saved output stay in their
		/// own folder.
		/// </summary>
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// Set only by Click's timer when a message box appears; it stays null if no message box
		/// was shown.
		/// </summary>
		string message = null;

		public Form1Tests()
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "c10.txt"),
				"Cas:1;5;1.5;2;Som:3\nCas:1;5;15.5;0;Som:3\nCas:1;5;0;0;Som:0\nCas:1;5;3;4;Som:1\nCas:2;5;3;4;Som:3\n");
			File.WriteAllText(Path.Combine(folder, "c20.txt"),
				"Cas:2;7;0;0;Som:0\nCas:2;7;6;8;Som:1\nCas:3;9;0;0;Som:3\n");
			form.Show();
		}

		public void Dispose()
		{
			form.Dispose();
			Directory.Delete(folder, true);
		}

		// Calls one of the form's handlers, answering each dialog it opens: a message box is read and
		// closed, a file dialog gets the answer typed into its file name box; both by their accept button.
		void Click(string handler, string answer)
		{
			// This Windows Forms timer ticks on the UI thread, so it runs inside the modal
			// dialog's message loop while Invoke below is still blocked.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// The newest open form is taken as the dialog. Until one opens, that is the main
				// form and the tick does nothing.
				Form dialog = Application.OpenForms[Application.OpenForms.Count - 1];
				if (dialog == form)
					return;
				// A dialog type with a private msgbox_text field is treated as a message box; any
				// other dialog is answered by typing into its active control.
				FieldInfo text = dialog.GetType().GetField("msgbox_text", Private);
				if (text != null)
					message = (string)text.GetValue(dialog);
				else
					dialog.ActiveControl.Text = answer;
				dialog.AcceptButton.PerformClick();
			};
			timer.Start();
			try
			{
				typeof(Form1).GetMethod(handler, Private).Invoke(form, new object[] { null, EventArgs.Empty });
			}
			finally
			{
				// Disposed even when the handler throws, so it cannot answer dialogs opened later
				// by another call.
				timer.Dispose();
			}
		}

		void SelectFiles()
		{
			((FileDialog)typeof(Form1).GetField("mOFD_SelectFiles1", Private).GetValue(form)).InitialDirectory = folder;
			// Two quoted names answer the multi-select dialog; the initial directory set above
			// makes them resolve inside the temp folder.
			Click("mBTN_SelectFiles1_Click", "\"c10.txt\" \"c20.txt\"");
		}

		DataView Grid()
		{
			return (DataView)((DataGrid)form.Controls["dataGrid1"]).DataSource;
		}

		static string Column(DataView view, string column)
		{
			string values = "";
			foreach (DataRowView row in view)
				values += row[column] + " ";
			return values.Trim();
		}

		[Fact]
		public void StartShowsTheFormWithItsControls()
		{
			Assert.True(form.Visible);
			Assert.Equal("", form.Controls["mTXB_Filter"].Text);
			Assert.Equal("col1 asc, col5 desc", form.Controls["mTXB_Sort"].Text);
			Assert.Equal("Select Files", form.Controls["mBTN_SelectFiles1"].Text);
			Assert.Equal("Sort", form.Controls["mBTN_Sort"].Text);
			Assert.Equal("Save", form.Controls["mBTN_Save"].Text);
			Assert.IsType<DataGrid>(form.Controls["dataGrid1"]);
		}

		[Fact]
		public void SelectFilesLoadsBothFilesAndShowsThemSorted()
		{
			SelectFiles();
			DataTable table = (DataTable)typeof(Form1).GetField("dataTable", Private).GetValue(form);
			Assert.Equal(8, table.Rows.Count);
			Assert.Equal(6, table.Columns.Count);
			Assert.Equal(new object[] { 1.0, 1.0, 5.0, 1.5, 2.0, 3.0 }, table.Rows[0].ItemArray);
			Assert.Equal(new object[] { 1.0, 1.0, 5.0, 3.0, 4.0, -1.0 }, table.Rows[3].ItemArray);
			Assert.Equal(new object[] { 2.0, 3.0, 9.0, 0.0, 0.0, 3.0 }, table.Rows[7].ItemArray);
			Assert.Same(table, Grid().Table);
			Assert.Equal("1 1 1 1 2 2 2 3", Column(Grid(), "col1"));
			// Order follows the default sort "col1 asc, col5 desc". The four col1=1 rows hold 3 3
			// 0 -1, so Som:1 is expected to become -1.
			Assert.Equal("3 3 0 -1 3 0 -1 3", Column(Grid(), "col5"));
		}

		[Fact]
		public void SortFiltersAndSortsTheGridAndRejectsABadExpression()
		{
			SelectFiles();
			form.Controls["mTXB_Filter"].Text = "col0=2";
			form.Controls["mTXB_Sort"].Text = "col5 asc";
			Click("mBTN_Sort_Click", null);
			Assert.Null(message);
			// The filter col0=2 keeps the three rows from c20.txt, and their col5 values 0 -1 3
			// are sorted to -1 0 3.
			Assert.Equal("2 2 2", Column(Grid(), "col0"));
			Assert.Equal("-1 0 3", Column(Grid(), "col5"));

			// col9 is not a table column, so the handler must report the bad expression in a
			// message box.
			form.Controls["mTXB_Sort"].Text = "col9 asc";
			Click("mBTN_Sort_Click", null);
			Assert.Equal("Invalid sort or filter expression. Data not sorted", message);
		}

		[Fact]
		public void SaveWritesTheDistancesOfThePointsNearEachSegment()
		{
			SelectFiles();
			string output = Path.Combine(folder, "out.txt");
			Click("mBTN_Save_Click", output);
			// A=(0,0) B=(3,4), C shares col0 and col2 with B: E=(1.5,2) is on AB, E=(15.5,0) is far off.
			// A=(0,0) B=(6,8), C differs from B in col2: E=(3,4) is on AB.
			Assert.Equal(new string[] { "5 2,5 0 1", "10 5 0 0" }, File.ReadAllLines(output));
		}

		[Fact]
		public void BelongAreaAndGetDistances()
		{
			MethodInfo belongArea = typeof(Form1).GetMethod("BelongArea", Private);
			double[] A = { 0, 0 }, B = { 30, 0 };
			// The five cases bound the accepted area. A point 4 from the segment or about 4.2 from
			// an end counts; one 6 from the middle or 10 past B does not.
			Assert.True((bool)belongArea.Invoke(form, new object[] { A, B, new double[] { 15, 4 } }));
			Assert.True((bool)belongArea.Invoke(form, new object[] { A, B, new double[] { -3, -3 } }));
			Assert.True((bool)belongArea.Invoke(form, new object[] { A, B, new double[] { 33, 3 } }));
			Assert.False((bool)belongArea.Invoke(form, new object[] { A, B, new double[] { 15, 6 } }));
			Assert.False((bool)belongArea.Invoke(form, new object[] { A, B, new double[] { 40, 0 } }));

			double[] distances = (double[])typeof(Form1).GetMethod("GetDistances", Private)
				.Invoke(form, new object[] { new double[] { 1, 1 }, new double[] { 4, 5 }, new double[] { 1, 6 } });
			// AB=(3,4), so |AB|=5. AC=(0,5) projects 20/5=4 along AB, and the cross product
			// 3*5-4*0=15 gives a distance of 15/5=3 from the line.
			Assert.Equal(new double[] { 5, 4, 3 }, distances);
		}
	}
}
