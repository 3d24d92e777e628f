using System.Windows.Forms;
using HotPrser;
using Xunit;

namespace HotPrser.Tests
{
	public class Form1Tests
	{
		[Fact]
		public void StartShowsTheFormWithItsControls()
		{
			using (Form1 form = new Form1())
			{
				form.Show();
				Application.DoEvents();
				Assert.True(form.Visible);
				Assert.Equal("", form.Controls["mTXB_Filter"].Text);
				Assert.Equal("col1 asc, col5 desc", form.Controls["mTXB_Sort"].Text);
				Assert.Equal("Select Files", form.Controls["mBTN_SelectFiles1"].Text);
				Assert.Equal("Sort", form.Controls["mBTN_Sort"].Text);
				Assert.Equal("Save", form.Controls["mBTN_Save"].Text);
				Assert.IsType<DataGrid>(form.Controls["dataGrid1"]);
			}
		}
	}
}
