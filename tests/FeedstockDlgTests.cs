/*
 * Drives the feedstock edit dialog as a user would and checks what reaches the SRFeedstock. Edit
 * runs EditFeedstock on its own STA thread. A Windows Forms timer on that thread waits for the
 * dialog to appear and then calls the test's drive delegate once. Drive edits text boxes and grid
 * cells through Find and Enter and must end with OK or Cancel, which lets EditFeedstock return.
 * Failures inside drive are caught on that thread and rethrown on the test thread after Join. The
 * tests cover committed and cancelled edits, the mark on a taken name, unsortable grids, and
 * GridSupport's paste and copy keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using BelneLia.Ethylene.Furnace;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  /// <summary>
  /// The feedstock dialog opened through SRFeedstock.EditFeedstock and driven from a timer on its
  /// own thread, as a user would: typed cells, then OK or Cancel; and the paste its grid uses.
  /// </summary>
  [Collection("Library")]
  public class FeedstockDlgTests
  {
    /// <summary>
    /// Discards every message, for calls that need a sink but whose messages no test reads.
    /// </summary>
    private class NoLog : IMessage
    {
      public void Log(MessageType messageType, string message) { }
    }

    /// <summary>
    /// Fills both analyses so that Cancel can be checked against each. The PINA curve has only
    /// initial, 50 % and final points; the rest are 0.
    /// </summary>
    private static SRFeedstock Naphtha(FeedstockType type)
    {
      SRFeedstock feedstock = new SRFeedstock();
      feedstock.Name = "Dialog naphtha";
      feedstock.Description = "Light straight-run";
      feedstock.Type = type;
      feedstock.CharacterisationType = CharacterisationType.Pina;
      feedstock.PinaAnalysis.SetBoilingPoints(308.15, 0, 0, 363.15, 0, 0, 0, 443.15);
      feedstock.PinaAnalysis.SetComposition(30, 35, 25, 10);
      feedstock.PinaAnalysis.Density = 700;
      feedstock.FullAnalysis.ReadFromXml(XmlReader.Create(new StringReader("<fullAnalysis NC5H12=\"40\" IC5H12=\"30\" CP=\"28\" MESH=\"2\" />")));
      return feedstock;
    }

    private static T Find<T>(Form dialog, string name) where T : Control
    {
      // Searches the whole control tree. Single throws unless exactly one control carries the
      // name, so a renamed control fails loudly.
      return (T)dialog.Controls.Find(name, true).Single();
    }

    /// <summary>
    /// Types text into a cell and ends the edit as leaving the cell would.
    /// </summary>
    private static void Enter(Form dialog, string grid, int column, int row, string text)
    {
      DataGridView view = Find<DataGridView>(dialog, grid);
      // Making the cell current first makes BeginEdit open that cell's editor.
      view.CurrentCell = view[column, row];
      view.BeginEdit(true);
      view.EditingControl.Text = text;
      // EndEdit commits the text to the cell and returns false if validation refuses it, so a
      // refused entry fails the test here.
      Assert.True(view.EndEdit());
    }

    /// <summary>
    /// Runs EditFeedstock on an STA thread; once the dialog is open, drive runs on it and must
    /// close it. A dialog still open after 30 s is closed and the test fails.
    /// </summary>
    private static bool Edit(SRFeedstock feedstock, Action<Form> drive)
    {
      // The test thread and the dialog thread share these three locals. The test thread reads them
      // only after Join has returned.
      bool result = false;
      bool driven = false;
      Exception failure = null;
      Thread thread = new Thread(delegate()
      {
        Stopwatch clock = Stopwatch.StartNew();
        // A Windows Forms timer raises Tick on the thread that created it, from that thread's
        // message loop, so drive runs on the dialog's own thread.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += delegate
        {
          // Polls every 200 ms for an open FeedstockDlg.
          Form dialog = Application.OpenForms.OfType<FeedstockDlg>().FirstOrDefault();
          // After 30 s the timer stops and records a timeout unless an earlier failure is already
          // stored. It closes any open dialog so that EditFeedstock can return.
          if (clock.Elapsed.TotalSeconds > 30)
          {
            timer.Stop();
            failure = failure ?? new TimeoutException("The dialog did not open or was not closed.");
            if (dialog != null)
              dialog.Close();
          }
          else if (dialog != null && !driven)
          {
            // Set before drive runs, so a tick raised while drive is still working, or after it
            // has closed the dialog, never starts it again.
            driven = true;
            try
            {
              drive(dialog);
            }
            catch (Exception ex)
            {
              failure = ex;
              // Drive threw before reaching OK or Cancel, so the dialog is closed here; otherwise
              // EditFeedstock would not return.
              dialog.Close();
            }
          }
        };
        timer.Start();
        try
        {
          // Returns only when the dialog has closed; its result becomes Edit's return value.
          result = feedstock.EditFeedstock(null, new NoLog());
        }
        catch (Exception ex)
        {
          failure = ex;
        }
        timer.Dispose();
      });
      // A background thread cannot keep the test process alive if it hangs.
      thread.IsBackground = true;
      // Windows Forms and the clipboard need a single-threaded apartment.
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      // The 60 s join leaves room beyond the 30 s timeout for the dialog to close and
      // EditFeedstock to return.
      Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "EditFeedstock did not return.");
      if (failure != null)
        throw new Exception("Driving the dialog failed.", failure);
      return result;
    }

    [Fact]
    public void OkStoresTheNameAndTheEditedPinaValues()
    {
      FeedstockType type = new FeedstockType("FeedstockDlgTests naphthas");
      // The feedstock's type is registered for the dialog's use and removed in finally.
      ECSupport.FeedstockTypeList.Add(type);
      try
      {
        SRFeedstock feedstock = Naphtha(type);
        bool okEnabled = false;
        bool accepted = Edit(feedstock, delegate(Form dialog)
        {
          Find<TextBox>(dialog, "tbFeedstockName").Text = "Dialog heavy naphtha";
          // Naphthenics 20: the next row, aromatics, takes the remainder 15.
          Enter(dialog, "dgvPinaAnalysis", 1, 2, "20");
          // Read before the click, because OK closes the dialog.
          okEnabled = Find<Button>(dialog, "bOK").Enabled;
          Find<Button>(dialog, "bOK").PerformClick();
        });

        Assert.True(okEnabled);
        Assert.True(accepted);
        Assert.Equal("Dialog heavy naphtha", feedstock.Name);
        Assert.Equal("Light straight-run", feedstock.Description);
        Assert.Same(type, feedstock.Type);
        Assert.Equal(CharacterisationType.Pina, feedstock.CharacterisationType);
        Assert.Equal(20.0, feedstock.PinaAnalysis.PinaNaphthenics, 9);
        // 15 = 100 − 30 − 35 − 20: aromatics take what the other three leave.
        Assert.Equal(15.0, feedstock.PinaAnalysis.PinaAromatics, 9);
        Assert.Equal(30.0, feedstock.PinaAnalysis.PinaNormalParaffins, 9);
        // Values not touched in the dialog, such as the description, the type and the final point,
        // come through OK unchanged.
        Assert.Equal(443.15, feedstock.PinaAnalysis.AstmFinalBP, 9);
      }
      finally
      {
        ECSupport.FeedstockTypeList.Remove(type);
      }
    }

    [Fact]
    public void LeavingTheNameBoxKeepsTheMarkOnATakenName()
    {
      FeedstockType type = new FeedstockType("FeedstockDlgTests taken");
      ECSupport.FeedstockTypeList.Add(type);
      try
      {
        // Another feedstock of the same type already holds the name typed below.
        type.AddFeedstock(new SRFeedstock { Name = "Dialog taken" });
        string mark = null;
        Edit(Naphtha(type), delegate(Form dialog)
        {
          TextBox name = Find<TextBox>(dialog, "tbFeedstockName");
          name.Focus();
          name.Text = "Dialog taken";
          // Moving focus to the description box makes the name box lose focus, and the name is
          // checked then.
          Find<TextBox>(dialog, "tbDescription").Focus();
          // The dialog's error provider is private, so reflection reads it. GetError gives an
          // empty string when there is no mark, hence NotEmpty.
          mark = ((ErrorProvider)typeof(FeedstockDlg).GetField("errorProvider1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).GetError(name);
          Find<Button>(dialog, "bCancel").PerformClick();
        });
        Assert.NotEmpty(mark);
      }
      finally
      {
        ECSupport.FeedstockTypeList.Remove(type);
      }
    }

    [Fact]
    public void GridsReadByRowDoNotSort()
    {
      SRFeedstock feedstock = new SRFeedstock();
      feedstock.Name = "Dialog gas";
      // A full-analysis feed of 60 + 30 + 10 = 100, with C2H6 first so that sorting would reorder
      // the rows.
      feedstock.FullAnalysis.ReadFromXml(XmlReader.Create(new StringReader("<fullAnalysis C2H6=\"60\" C3H8=\"30\" CH4=\"10\" />")));
      double[] edited = null;
      string[] sortable = null;
      Edit(feedstock, delegate(Form dialog)
      {
        // Names every column in the three grids whose SortMode allows sorting; the test expects
        // none.
        sortable = new[] { "dgvBPCurve", "dgvPinaAnalysis", "dgvFullCharacterisation" }.SelectMany(g => Find<DataGridView>(dialog, g).Columns.Cast<DataGridViewColumn>())
          .Where(c => c.SortMode != DataGridViewColumnSortMode.NotSortable).Select(c => c.Name).ToArray();
        // A click on the "Fraction, %" header, then 25 typed on the C3H8 row.
        DataGridView grid = Find<DataGridView>(dialog, "dgvFullCharacterisation");
        // Calls the protected handler by reflection: column 0, row −1 is the header row, as a left
        // click would send.
        typeof(DataGridView).GetMethod("OnColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
          .Invoke(grid, new object[] { new DataGridViewCellMouseEventArgs(0, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)) });
        // Finds the row by its header text, so the check holds whatever order the grid shows after
        // the click.
        int row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.HeaderCell.Value == "C3H8").Index;
        Enter(dialog, "dgvFullCharacterisation", 0, row, "25");
        // Read while the dialog is open. C3H8 is 25 and the total 60 + 25 + 10 = 95, so the edit
        // went to the right component and the other fractions were not rescaled.
        edited = new[] { feedstock.FullAnalysis.GetComponentByName("C3H8").ComponentFraction, feedstock.FullAnalysis.Composition.Sum(c => c.ComponentFraction) };
        Find<Button>(dialog, "bCancel").PerformClick();
      });
      Assert.Empty(sortable);
      Assert.Equal(new double[] { 25, 95 }, edited);
    }

    [Fact]
    public void PastedRowsFillEveryCellAndCopyingNothingKeepsTheClipboard()
    {
      // Without the add row, the grid has exactly the two rows added below.
      using (DataGridView grid = new DataGridView { ColumnCount = 3, AllowUserToAddRows = false })
      {
        grid.Rows.Add(0, 0, 0);
        // An empty cell takes the text.
        grid.Rows.Add(0, null, 0);
        grid.CurrentCell = grid[0, 0];
        // Two lines of three and four fields. Pasted from cell (0, 0), they fill the 3 × 2 cells,
        // and the fourth field, 7, has no column.
        Clipboard.SetText("1,2,3\r\n4,5,6,7");
        // GridKeyDown reports the paste key as handled.
        Assert.True(GridSupport.GridKeyDown(grid, new KeyEventArgs(Keys.Control | Keys.V)));
        Assert.Equal("1 2 3 4 5 6", string.Join(" ", grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => c.Value)));

        // With no cell selected, or copying disabled, Ctrl+C leaves the clipboard as it is.
        grid.ClearSelection();
        // Both copies are reported as handled, yet neither changes the clipboard.
        Assert.True(GridSupport.GridKeyDown(grid, new KeyEventArgs(Keys.Control | Keys.C)));
        grid.ClipboardCopyMode = DataGridViewClipboardCopyMode.Disable;
        Assert.True(GridSupport.GridKeyDown(grid, new KeyEventArgs(Keys.Control | Keys.C)));
        Assert.Equal("1,2,3\r\n4,5,6,7", Clipboard.GetText());
      }
    }

    [Fact]
    public void CancelRestoresBothAnalysesAndTheCharacterisation()
    {
      FeedstockType type = new FeedstockType("FeedstockDlgTests cancelled");
      ECSupport.FeedstockTypeList.Add(type);
      try
      {
        // Every part of the feedstock is edited: name, a boiling point, a PINA value, the
        // characterisation type and a full component.
        SRFeedstock feedstock = Naphtha(type);
        double[] edited = null;
        bool accepted = Edit(feedstock, delegate(Form dialog)
        {
          Find<TextBox>(dialog, "tbFeedstockName").Text = "Renamed";
          // 180 typed on the final-point row becomes 453.15 K, so the grid shows °C.
          Enter(dialog, "dgvBPCurve", 1, 7, "180");
          Enter(dialog, "dgvPinaAnalysis", 1, 0, "50");
          Find<RadioButton>(dialog, "rbFull").Checked = true;
          Enter(dialog, "dgvFullCharacterisation", 0, 1, "7");
          // The edits reach the feedstock while the dialog is open.
          edited = new double[] { Math.Round(feedstock.PinaAnalysis.AstmFinalBP, 9), feedstock.PinaAnalysis.PinaNormalParaffins,
            feedstock.FullAnalysis.GetComponentByName("CO").ComponentFraction, (double)feedstock.CharacterisationType };
          Find<Button>(dialog, "bCancel").PerformClick();
        });

        Assert.Equal(new double[] { 453.15, 50, 7, (double)CharacterisationType.Full }, edited);
        Assert.False(accepted);
        Assert.Equal("Dialog naphtha", feedstock.Name);
        Assert.Equal(CharacterisationType.Pina, feedstock.CharacterisationType);
        PinaCharacterisation pina = feedstock.PinaAnalysis;
        // The points Naphtha set to 0 read 273.15 after Cancel, which is what 0 becomes under the
        // grid's +273.15 offset.
        Assert.Equal(new double[] { 308.15, 273.15, 273.15, 363.15, 273.15, 273.15, 273.15, 443.15 },
          new double[] { pina.AstmInitBP, pina.Astm10BP, pina.Astm30BP, pina.Astm50BP, pina.Astm70BP, pina.Astm90BP, pina.Astm95BP, pina.AstmFinalBP }.Select(t => Math.Round(t, 9)));
        Assert.Equal(new double[] { 30, 35, 25, 10, 700 },
          new double[] { pina.PinaNormalParaffins, pina.PinaIsoParaffins, pina.PinaNaphthenics, pina.PinaAromatics, pina.Density });
        // Only the four components Naphtha set are non-zero, so the 7 typed on the CO row was
        // undone.
        Assert.Equal("CP=28 IC5H12=30 MESH=2 NC5H12=40", string.Join(" ", feedstock.FullAnalysis.Composition
          .Where(c => c.ComponentFraction != 0).Select(c => c.Component + "=" + Math.Round(c.ComponentFraction, 9)).OrderBy(s => s)));
      }
      finally
      {
        ECSupport.FeedstockTypeList.Remove(type);
      }
    }
  }
}
