using System;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
  /// <summary>
  /// Shows the wait cursor on a control until disposed, then restores the cursor it had.
  /// </summary>
  public sealed class WaitCursor : IDisposable
  {
    private Control _control;
    private Cursor _cursor;

    public WaitCursor(Control control)
    {
      _control = control;
      _cursor = control.Cursor;
      control.Cursor = Cursors.WaitCursor;
    }

    public void Dispose()
    {
      _control.Cursor = _cursor;
    }
  }
}
