/*
 * Loads semicolon-separated text files into a table of double columns, shows it in a grid through
 * a view sorted and filtered by the two text boxes, and writes derived rows on save. Selecting
 * files rebuilds the table and then runs the sort handler, which binds the view that Save later
 * reads and re-sorts. Save scans runs of three consecutive rows. For each matching run it measures
 * points from a second view against the segment between the first two rows' coordinates.
 * BelongArea decides whether a point lies near that segment, GetDistances measures it, and
 * CombineDist joins the two.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;


namespace HotPrser
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private ArrayList Files1=new ArrayList();
		private ArrayList Files2=new ArrayList();
		private System.Windows.Forms.Button mBTN_SelectFiles1;
		private System.Windows.Forms.Button mBTN_Sort;
		private System.Windows.Forms.OpenFileDialog mOFD_SelectFiles1;
		private System.Windows.Forms.TextBox mTXB_Sort;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.Button mBTN_Save;
		private System.Windows.Forms.TextBox mTXB_Filter;
		private System.Windows.Forms.ProgressBar progressBar1;
		/// <summary>
		/// Holds columns col0..colN, all double; replaced on each file selection once a line is
		/// read.
		/// </summary>
		DataTable dataTable=new DataTable();
		/// <summary>
		/// The view last bound to the grid by the sort handler; Save reads it.
		/// </summary>
		DataView dataView=new DataView();
		string dirPath="";
		string saveFileName="";
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mBTN_SelectFiles1 = new System.Windows.Forms.Button();
			this.mBTN_Sort = new System.Windows.Forms.Button();
			this.mOFD_SelectFiles1 = new System.Windows.Forms.OpenFileDialog();
			this.mTXB_Sort = new System.Windows.Forms.TextBox();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.mBTN_Save = new System.Windows.Forms.Button();
			this.mTXB_Filter = new System.Windows.Forms.TextBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// mBTN_SelectFiles1
			// 
			this.mBTN_SelectFiles1.Location = new System.Drawing.Point(240, 48);
			this.mBTN_SelectFiles1.Name = "mBTN_SelectFiles1";
			this.mBTN_SelectFiles1.TabIndex = 0;
			this.mBTN_SelectFiles1.Text = "Select Files";
			this.mBTN_SelectFiles1.Click += new System.EventHandler(this.mBTN_SelectFiles1_Click);
			// 
			// mBTN_Sort
			// 
			this.mBTN_Sort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.mBTN_Sort.Location = new System.Drawing.Point(320, 0);
			this.mBTN_Sort.Name = "mBTN_Sort";
			this.mBTN_Sort.Size = new System.Drawing.Size(75, 48);
			this.mBTN_Sort.TabIndex = 1;
			this.mBTN_Sort.Text = "Sort";
			this.mBTN_Sort.Click += new System.EventHandler(this.mBTN_Sort_Click);
			// 
			// mOFD_SelectFiles1
			// 
			this.mOFD_SelectFiles1.Multiselect = true;
			this.mOFD_SelectFiles1.Title = "Select Files";
			// 
			// mTXB_Sort
			// 
			this.mTXB_Sort.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mTXB_Sort.Location = new System.Drawing.Point(0, 24);
			this.mTXB_Sort.Name = "mTXB_Sort";
			this.mTXB_Sort.Size = new System.Drawing.Size(312, 20);
			this.mTXB_Sort.TabIndex = 3;
			this.mTXB_Sort.Text = "col1 asc, col5 desc";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.Title = "Save As";
			// 
			// dataGrid1
			// 
			this.dataGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.dataGrid1.DataMember = "";
			this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid1.Location = new System.Drawing.Point(0, 72);
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.Size = new System.Drawing.Size(400, 472);
			this.dataGrid1.TabIndex = 5;
			// 
			// mBTN_Save
			// 
			this.mBTN_Save.Location = new System.Drawing.Point(320, 48);
			this.mBTN_Save.Name = "mBTN_Save";
			this.mBTN_Save.TabIndex = 6;
			this.mBTN_Save.Text = "Save";
			this.mBTN_Save.Click += new System.EventHandler(this.mBTN_Save_Click);
			// 
			// mTXB_Filter
			// 
			this.mTXB_Filter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.mTXB_Filter.Location = new System.Drawing.Point(0, 0);
			this.mTXB_Filter.Name = "mTXB_Filter";
			this.mTXB_Filter.Size = new System.Drawing.Size(312, 20);
			this.mTXB_Filter.TabIndex = 7;
			this.mTXB_Filter.Text = "";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(0, 48);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(232, 21);
			this.progressBar1.Step = 1;
			this.progressBar1.TabIndex = 8;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(400, 549);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.mTXB_Filter);
			this.Controls.Add(this.mBTN_Save);
			this.Controls.Add(this.dataGrid1);
			this.Controls.Add(this.mTXB_Sort);
			this.Controls.Add(this.mBTN_Sort);
			this.Controls.Add(this.mBTN_SelectFiles1);
			this.Name = "Form1";
			this.Text = "Form1";
			((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void mBTN_SelectFiles1_Click(object sender, System.EventArgs e)
		{
			if (mOFD_SelectFiles1.ShowDialog()==DialogResult.Cancel)
				return;
			// Set by the first line read across all selected files, so the column count comes from
			// that line alone; later lines fill at most that many columns.
			bool first=false;
			foreach (string file in mOFD_SelectFiles1.FileNames)
			{
				StreamReader sr;
				FileStream fs;
				try
				{
					 fs= File.OpenRead(file);
					 sr=new StreamReader(fs);

				}
				catch 
				{
					MessageBox.Show("Error opening file "+file);
					return;
				}
					
				string line;
				while((line=sr.ReadLine())!=null)
				{
					string[] Values =line.Split(';');
					if (!first) //create the columns of the dataTable
					{
						first=true;
						// A new table discards earlier data, but only once a line is read; if
						// every selected file is empty the old table stays.
						dataTable= new DataTable();
						dataTable.Columns.Add("col0",typeof(double));  //for a,b,c file it's a,b or c
						// A line with N fields gives col1..colN plus col0, e.g. "1;2;3" gives
						// col0..col3.
						for(int i=1;i<=Values.Length;i++)
							dataTable.Columns.Add("col"+i.ToString(),typeof(double)); //for other columns
					}
				
					DataRow dataRow=dataTable.NewRow();
					// Takes the path from three characters before ".txt", drops every 'c', and
					// keeps the first character, e.g. "x_c12.txt" gives "c12.txt", then "12.txt",
					// then '1' for col0.
					string tmp=file.Remove(0,file.IndexOf(".txt")-3).Replace("c","")[0].ToString();
					dataRow[0]=System.Convert.ToDouble(tmp);
					for(int i=1;i<=Values.Length && i<dataTable.Columns.Count;i++)
						dataRow[i]=System.Convert.ToDouble(
							Values[i-1].Replace("Cas:","").Replace("Som:","").Replace(".",","));
					// A 1 in the last column is stored as -1; Save's run test looks for that -1.
					if (dataRow[dataRow.ItemArray.Length-1].ToString()=="1") //if it is the target value, change it to -1
						dataRow[dataRow.ItemArray.Length-1]="-1";
					dataTable.Rows.Add(dataRow);
				}
				sr.Close();
				fs.Close();
			}
			mBTN_Sort_Click(null,null);
		}

		private void mBTN_Sort_Click(object sender, System.EventArgs e)
		{
			// DefaultView is one view per table, so each call replaces the previous sort and
			// filter.
			DataView dv=dataTable.DefaultView;
			try
			{
				dv.Sort= mTXB_Sort.Text;
				dv.RowFilter= mTXB_Filter.Text;
			}
			catch
			{
				// If Sort succeeded but RowFilter failed, the sort stays and the view is still
				// bound below.
				MessageBox.Show("Invalid sort or filter expression. Data not sorted");
			}
			dataView=dv;
			dataGrid1.DataSource=dv;
			dataGrid1.Show();
		}

		private void mBTN_Save_Click(object sender, System.EventArgs e)
		{
			if (saveFileDialog1.ShowDialog()==DialogResult.Cancel)
				return;
			//Create the output file
			StreamWriter sw;
			FileStream fs;
			try 
			{
				fs= File.Open(saveFileDialog1.FileName, FileMode.Create, FileAccess.ReadWrite);
				sw=new StreamWriter(fs);
			}
			catch
			{
				MessageBox.Show("Error creating output file "+saveFileDialog1.FileName);
				return;
			}
			// Overrides the sort box so runs are always ordered by col1 then col5 descending; the
			// grid shows this order too.
			dataView.Sort= "col1 asc, col5 desc";
			progressBar1.Maximum=dataView.Count-1;
			// Each i starts a run of rows i, i+1, i+2; fewer than three rows leaves the output
			// file empty.
			for(int i=0;i<dataView.Count-2;i++)
			{
				string a1=dataView[i][0].ToString();
				string a2=dataView[i+1][0].ToString();
				string a3=dataView[i+2][0].ToString();
				string c1=dataView[i][1].ToString();
				string c2=dataView[i+1][1].ToString();
				string c3=dataView[i+2][1].ToString();
				
				string n1=dataView[i][2].ToString();
				string n2=dataView[i+1][2].ToString();
				string n3=dataView[i+2][2].ToString();


				// Columns 3 and 4 are taken as x and y coordinates.
				double[] A=new double[]{Convert.ToDouble(dataView[i][3].ToString().Replace(".",",")), //convert to double
					Convert.ToDouble(dataView[i][4].ToString().Replace(".",","))};
				double[] B=new double[]{Convert.ToDouble(dataView[i+1][3].ToString().Replace(".",",")), //convert to double
					Convert.ToDouble(dataView[i+1][4].ToString().Replace(".",","))};
                double[] C = new double[] { Convert.ToDouble(dataView[i + 2][3].ToString().Replace(".", ",")), //convert to double
					Convert.ToDouble(dataView[i+2][4].ToString().Replace(".",","))};
			
				string visited_A=dataView[i][5].ToString();
				string visited_B=dataView[i+1][5].ToString();
				string visited_C=dataView[i+2][5].ToString();

				progressBar1.Value=i;
				progressBar1.Update();
                // Only runs whose col5 reads 0, -1, 3 in order and whose second and third col1
                // differ go on.
                if (!(visited_A == "0" && visited_B == "-1" && visited_C == "3"&&c2!=c3))
					continue;
				// A fresh view on the whole table, so the filter box does not apply here.
				DataView originalData=new DataView(dataTable);

				originalData.Sort=dataView.Sort;
				// Keeps rows in the first row's col1 group plus rows in the third row's col1 group
				// with col5 equal to 3.
				originalData.RowFilter=String.Format("col1={0} or (col1={1} and col5=3)", c1, c3);
				for(int j=0;j<originalData.Count-3;j++)
				{
					double[] E=new double[]{Convert.ToDouble(originalData[j][3].ToString().Replace(".",",")), //convert to double
											   Convert.ToDouble(originalData[j][4].ToString().Replace(".",","))};
					double[] newRow=CombineDist(A,B,E);
					if (newRow!=null)
					{
						string rowString="";

						foreach(double value in newRow)
							rowString+=value.ToString()+" ";

						// Each output line is segment length, projection, perpendicular distance,
						// then 1 if the second and third rows share col0 and col2, else 0.
						rowString+=(a2==a3 && n2==n3)?"1":"0";
						sw.WriteLine(rowString);
					}

				}

			}
			sw.Close();
			fs.Close();
			progressBar1.Value=progressBar1.Minimum;
			progressBar1.Update();
		}//of save

        private bool BelongArea(double[] A, double[] B, double[] E)
		{
			double delta=5; //step of transaction between two points
			double dAB=Math.Sqrt(Math.Pow(A[0]-B[0],2)+Math.Pow(A[1]-B[1],2)); //distance between A,B
			double dAE=Math.Sqrt(Math.Pow(A[0]-E[0],2)+Math.Pow(A[1]-E[1],2)); //distance between A,E
			double dBE=Math.Sqrt(Math.Pow(B[0]-E[0],2)+Math.Pow(B[1]-E[1],2)); //distance between B,E
			double dmAB=Math.Sqrt(Math.Pow((A[0]+B[0])/2,2)+Math.Pow((A[1]+B[1])/2,2)); //distance between the middle of AB to 0,0
			double dmABE=Math.Sqrt(Math.Pow((A[0]+B[0])/2-E[0],2)+Math.Pow((A[1]+B[1])/2-E[1],2)); //distance between E to the middle of A,B
			// The dot product over |AB| gives the signed length of AE's projection on AB. For
			// A=(0,0), B=(10,0), E=(3,4): dAB=10, cos=3, dC=4, dmAB=5, dmABE≈4.47, so E belongs.
			double cos=((E[0]-A[0])*(B[0]-A[0])+(E[1]-A[1])*(B[1]-A[1]))/dAB; //the projection of vector ae on ab
			// If rounding makes the square root's argument negative, dC is NaN and the segment
			// test below is false.
			double dC=Math.Sqrt(dAE*dAE-cos*cos); //distance between E and the line AB
			if ( (dmABE<=dmAB && dC<delta) ||   dAE<delta || dBE<delta ) //belong -> the points is in the AB rectangle area  or next to A/B
				return true;
			return false;
		}

		private double[] GetDistances(double[] A, double[] B, double[] E)
		{
			double dAB=Math.Sqrt(Math.Pow(A[0]-B[0],2)+Math.Pow(A[1]-B[1],2)); //distance between A,B
			double dAE=Math.Sqrt(Math.Pow(A[0]-E[0],2)+Math.Pow(A[1]-E[1],2)); //distance between A,E
			
			double cos=((E[0]-A[0])*(B[0]-A[0])+(E[1]-A[1])*(B[1]-A[1]))/dAB; //the projection of vector ae on ab
			// Same values as in BelongArea; the example there returns {10, 3, 4}.
			double z=Math.Sqrt(dAE*dAE-cos*cos); //the distance between the point E and the vector AB - will be z value in the new matrix
			return new double[]{dAB, cos, z};
		}

		/// <summary>
		/// Returns null when E is outside the area; Save writes nothing for such points.
		/// </summary>
		private double[] CombineDist(double[] A, double[] B, double[] E)
		{
			if (BelongArea(A,B,E))
				return GetDistances(A,B,E);
			return null;
		}
	}
}
