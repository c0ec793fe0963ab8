using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Globalization;
using ATPlus = BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// Define several utility methods for ECGrids to reference.
	/// </summary>
	public sealed class GridSupport
	{
		/// <summary>
		/// Private constructor; every member is static, so no instance is ever made.
		/// </summary>
		private GridSupport ()
		{
		}

		/// <summary>
		/// Copy or paste
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="e">
		/// Only handles Ctrl+C and Ctrl+V events. All other event args are ignored.
		/// </param>
		/// <returns>True if handled, false if not handled</returns>
		public static bool GridKeyDown ( DataGridView grid, KeyEventArgs e )
		{
			if ( grid == null ) return false;
			if ( e == null ) return false;

			// Any key other than C or V, or C/V without Ctrl, falls through and returns false so
			// the grid can handle it.
			switch ( e.KeyCode )
			{
				case Keys.C :
					if ( e.Control )
					{
						CopyCells ( grid );
						return true;
					}
					break;
				case Keys.V :
					if ( e.Control )
					{
						PasteCells ( grid );
						return true;
					}
					break;
			}

			return false;
		}




		/// <summary>
		/// Copy the selected cells of the given grid to the clipboard
		/// </summary>
		/// <param name="grid">Target grid</param>
		public static void CopyCells ( DataGridView grid )
		{
			if ( grid == null ) return;

			// GetClipboardContent builds the formats from the selected cells; the grid's own copy
			// settings decide what is included. With copying disabled, or nothing selected, the
			// clipboard is left as it is.
			if ( grid.ClipboardCopyMode == DataGridViewClipboardCopyMode.Disable ) return;
			DataObject content = grid.GetClipboardContent ();
			if ( content != null ) Clipboard.SetDataObject ( content );
		}

		/// <summary>
		/// Paste clipboard data into the target grid starting at the current cell.
		/// Clipboard data is expected to be comma-separate values.
		/// Grid's data types determine how the clipboard text is parsed.
		/// </summary>
		/// <param name="grid">Target grid</param>
		/// <seealso cref="PasteCells(DataGridView,bool)"/>
		public static void PasteCells ( DataGridView grid )
		{
			PasteCells ( grid, false );
		}



		/// <summary>
		/// Paste clipboard data into the target grid starting at the current cell.
		/// Clipboard data is expected to be comma-separate values.
		/// Grid's data types determine how the clipboard text is parsed.
		/// </summary>
		/// <param name="grid">Target grid</param>
		/// <param name="includeHiddenRowsColumns">Whether or not to include hidden rows/columns in the paste operation</param>
		/// <seealso cref="PasteCells(DataGridView)"/>
		public static void PasteCells ( DataGridView grid, bool includeHiddenRowsColumns )
		{
			if ( grid == null ) return;


			MemoryStream clipStream;
			// CSV is preferred over plain text; either way the data ends up as a stream read line
			// by line.
			if ( Clipboard.ContainsData ( DataFormats.CommaSeparatedValue ) )
			{
				object clip = Clipboard.GetData ( DataFormats.CommaSeparatedValue );
				// The CSV format may arrive as a stream or as a string, depending on the source
				// application; any other type aborts the paste.
				if ( clip is MemoryStream )
					clipStream = (MemoryStream)clip;
				else if ( clip is string )
				{
					string clipString = (string)clip;
					clipStream = new MemoryStream ( Encoding.UTF8.GetBytes ( clipString ) );
				}
				else
					return;
			}
			else if ( Clipboard.ContainsData ( DataFormats.Text ) )
			{
				string clipString = (string)Clipboard.GetData ( DataFormats.Text );
				clipStream = new MemoryStream ( Encoding.UTF8.GetBytes ( clipString ) );
			}
			else
				return;


			DataGridViewCell curCell = grid.CurrentCell;
			if ( curCell == null ) return;		// Nowhere to paste to


			DataGridViewCell pasteCell = curCell;
			StreamReader clipReader = new StreamReader ( clipStream );
			try
			{
				string line;
				while ( ( line = clipReader.ReadLine () ) != null )
				{
					DataGridViewRow curRow = grid.Rows[pasteCell.RowIndex];

					if ( curRow.Visible || includeHiddenRowsColumns )
					{
						// Some sources end the CSV data with a NUL character, which is treated as
						// an empty line.
						while ( line.Length > 0 && line != "\0" )
						{
							// Comma takes the next value off the front of line, so the inner loop
							// ends when line is used up.
							string lineVal = ATPlus.StringFunctions.Comma ( ref line );
							if ( !pasteCell.ReadOnly )
							{
								// The cell's current value type drives the conversion; an empty cell
								// takes its own value type, or the text when it has none. Text that
								// does not parse in the current culture throws FormatException.
								pasteCell.Value = Convert.ChangeType ( lineVal, pasteCell.Value != null ? pasteCell.Value.GetType () : ( pasteCell.ValueType ?? typeof ( string ) ), CultureInfo.CurrentCulture );
							}

							// Once the last column is written any values left on the line are
							// dropped rather than wrapped to the next row.
							if ( pasteCell.ColumnIndex == ( curRow.Cells.Count - 1 ) ) break;
							// Steps right, skipping hidden columns unless they are included, and
							// never past the last cell of the row.
							do
							{
								if ( pasteCell.ColumnIndex >= ( curRow.Cells.Count - 1 ) ) break;
								pasteCell = grid[pasteCell.ColumnIndex + 1, pasteCell.RowIndex];
							}
							while ( !grid.Columns[pasteCell.ColumnIndex].Visible && !includeHiddenRowsColumns );
						}
					}

					// Pasting stops at the grid's last row; extra clipboard lines are ignored.
					if ( pasteCell.RowIndex >= ( grid.Rows.Count - 1 ) ) break;
					// Each new line starts again in the column of the original current cell.
					pasteCell = grid[curCell.ColumnIndex, pasteCell.RowIndex + 1];
				}
			}
			finally
			{
				clipReader.Close ();
			}
		}
	}
}
