/*
 * Shows the analog output channels from the transmitter map file in a grid, one row per board,
 * channel, transmitter number and voltage. The constructor builds the table schema, fills it once
 * from the map and then binds it to the grid. After that, only UpdateAOChannelValue changes the
 * table, rewriting the Voltage cell of the row that matches a given board and channel.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Velbero.FT.Analog.Output;
using Velbero.FT.StackDaq;
using Velbero.FT.StackDaq.DataModules;

namespace Velbero.FT.Analog.Forms
{
	/// <summary>
	/// Summary description for frmAnalogChannels.
	/// </summary>
	public class frmAnalogChannels : System.Windows.Forms.Form
	{
		private System.Windows.Forms.DataGrid AOChannels;

		private System.Data.DataTable tbChannels;


		public frmAnalogChannels()
		{
			InitializeComponent();
			// The schema must exist before rows are added, and binding comes last so the grid gets
			// the filled table.
			InitializeDataTable();
			PopulateDataTable();
			AOChannels.ColumnHeadersVisible = true;
			AOChannels.DataSource = tbChannels;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmAnalogChannels));
			this.AOChannels = new System.Windows.Forms.DataGrid();
			this.AOChannels.Location = new System.Drawing.Point(8, 8);
			this.AOChannels.Size = new System.Drawing.Size(226, 176);
			this.AOChannels.Text = "dataGrid1";
			this.ClientSize = new System.Drawing.Size(242, 192);
			this.Controls.Add(this.AOChannels);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "Analog Output Channels";
		}

		private void InitializeDataTable()
		{
			tbChannels = new DataTable("AO Channels");
			DataColumn dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Board";
			dc.ReadOnly = true;
			dc.Unique = false;
			dc.MaxLength = 125;
			tbChannels.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.Int16");
			dc.ColumnName = "Channel";
			dc.ReadOnly = true;
			dc.Unique = false;
			tbChannels.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.Int32");
			dc.ColumnName = "MT No.";
			dc.ReadOnly = true;
			dc.Unique = true;
			tbChannels.Columns.Add(dc);

			dc = new DataColumn();
			dc.DataType = System.Type.GetType("System.String");
			dc.ColumnName = "Voltage";
			dc.ReadOnly = false;
			dc.Unique = false;
			tbChannels.Columns.Add(dc);
			
			// Board and Channel together form the key, so two map entries for the same output on
			// one board cannot both be added.
			DataColumn[] PrimaryKeyColumns = new DataColumn[2];
			PrimaryKeyColumns[0] = tbChannels.Columns["Board"];
			PrimaryKeyColumns[1] = tbChannels.Columns["Channel"];
			tbChannels.PrimaryKey = PrimaryKeyColumns;
		}

		private void PopulateDataTable()
		{
			// Any exception, such as a duplicate key or transmitter number, ends filling at that
			// entry, and the rows already added stay.
			try
			{
				TransmitterAnalogOutputMap map = new TransmitterAnalogOutputMap("\\Storage Card\\Velbero\\IO\\AO\\TransmitterAO.map");
				
				for(int i = 0; i < map.Transmitters.Count; i++)
				{
					TransmitterAnalogOutputMapItem item = (TransmitterAnalogOutputMapItem)map.Transmitters[i];
					
					// Only entries whose board is an analog output module get a row, matching the
					// channels the controller builds.
					if(StackDaqBoardList.IsStackDaqDataModuleOfType(item.BoardAddress, StackDaqModuleType.AnalogOutput))
					{
						DataRow nr = tbChannels.NewRow();
					
						nr["Board"] = item.BoardAddress;
						nr["Channel"] = item.AOChannel;
						nr["MT No."] = item.TransmitterAddress;
						nr["Voltage"] = "0";
						tbChannels.Rows.Add(nr);
					}
				}
			}
			catch
			{

			}

		}

		public void UpdateAOChannelValue(string board, short channel, int address, float volts)
		{
			foreach (DataRow foundrow in tbChannels.Rows) 
			{
				if(((string)foundrow["Board"]==board)&&((short)foundrow["Channel"]==channel))
				{
					// The value is rounded to two places before display, so 3.14159 volts shows as
					// "3.14"; if no row matches, nothing changes.
					foundrow["Voltage"] = System.Math.Round(volts,2).ToString();
					break;
				}
				
			}
		}
	}
}
