/*
 * Edits one feedstock in a modal dialog, either as a PINA analysis (boiling curve plus group
 * percentages and properties) or as a component-by-component full composition. ShowFeedstockDlg
 * snapshots the feedstock's analyses, passes the feedstock to the Feedstock setter, which fills
 * the grids, and then shows the form. While the form is open, grid handlers write edits straight
 * into the feedstock's PinaAnalysis and into _fullCharacterisation, and UpdateButtons recomputes
 * validity and the OK button after each change. On OK the name, description and type are copied
 * back; on Cancel the snapshots restore the analyses. Rows are addressed by fixed index
 * throughout, so neither the row order built in the constructor nor the order of the full
 * composition may change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;
using System.IO;
using System.Linq;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
    public partial class FeedstockDlg : Form
    {
        /// <summary>
        /// Builds the fixed rows that every other method addresses by index. Boiling-curve rows
        /// 0..7 run from the initial to the final boiling point. PINA rows 0..3 are the four group
        /// percentages, then 4 is density, 5 is H/C ratio, 6 is total C4 and 7 is sulphur. Unit
        /// labels are read once here, so they follow the display units in force when the dialog is
        /// built.
        /// </summary>
        public FeedstockDlg()
        {
            InitializeComponent();
            ECHelpSupport.SetConfigHelpTopic(this, "Feedstock_Dialog_Box");

            string displaytemp = Units.Temperature.Display.ExternalUnit;
            dgvBPCurve.Rows.Add(new object[] { "Initial BP, " + displaytemp, "" });
            dgvBPCurve.Rows.Add(new object[] { "10 % BP, " + displaytemp, "" });
            dgvBPCurve.Rows.Add(new object[] { "30% BP, " + displaytemp, "" });
            dgvBPCurve.Rows.Add(new object[] { "50% BP, " + displaytemp, "" });
            dgvBPCurve.Rows.Add(new object[] { "70% BP, " + displaytemp, "" });
            dgvBPCurve.Rows.Add(new object[] { "90% BP, " + displaytemp, "" });
            dgvBPCurve.Rows.Add(new object[] { "95% BP, " + displaytemp, "" });
            dgvBPCurve.Rows.Add(new object[] { "Final BP, " + displaytemp, "" });
            dgvPinaAnalysis.Rows.Add(new object[] { "Normal Paraffins, %", "" });
            dgvPinaAnalysis.Rows.Add(new object[] { "Iso-Paraffins, %", "" });
            dgvPinaAnalysis.Rows.Add(new object[] { "Naphthenics, %", "" });
            dgvPinaAnalysis.Rows.Add(new object[] { "Aromatics, %", "" });
            dgvPinaAnalysis.Rows.Add(new object[] { "Density, " + Units.Density.Display.ExternalUnit, "" });
            dgvPinaAnalysis.Rows.Add(new object[] { "HC Ratio (molar)", "" });
            dgvPinaAnalysis.Rows.Add(new object[] { "Total C4, wt%", "" });
            dgvPinaAnalysis.Rows.Add(new object[] { "Sulphur content, wt%", "" });
        }

        /// <summary>
        /// Converts a stored boiling point for display and shows 0 for any value at or below
        /// C102_ZEROCELSIUSINKELVIN. The edit and check methods treat such cells as unset points on
        /// the curve.
        /// </summary>
        private double GetDisplayTemp(double internalTemp)
        {
            if (internalTemp <= Constants.C102_ZEROCELSIUSINKELVIN)
                return 0;
            else
                return Units.Temperature.Display.External(internalTemp);
        }

        /// <summary>
        /// Write-only. It loads the feedstock into every control and must run before the dialog is
        /// shown, because the handlers all dereference _feedstock. The full composition grid gets
        /// one row per Composition entry in the same order, and later handlers map a grid row to
        /// its entry through row.Index.
        /// </summary>
        internal SRFeedstock Feedstock
        {
            set
            {
                _feedstock = value;
                _fullCharacterisation = _feedstock.FullAnalysis;

                tbFeedstockName.Text = _feedstock.Name;
                tbDescription.Text = _feedstock.Description;

                // The type list is bound only when the feedstock already has a type; otherwise the
                // combo stays unbound and disabled. _feedstock is assigned above first because
                // binding can raise SelectedIndexChanged, whose handler validates the name against
                // _feedstock.
                if (_feedstock.Type != null)
                {
                    this.cbFeedstockType.DataSource = ECSupport.FeedstockTypeList;
                    this.cbFeedstockType.DisplayMember = "Name";
                    this.cbFeedstockType.ValueMember = "Name";

                    cbFeedstockType.SelectedValue = _feedstock.TypeName;
                }
                else
                {
                    cbFeedstockType.Enabled = false;
                }

                dgvBPCurve[1, 0].Value = GetDisplayTemp(_feedstock.PinaAnalysis.AstmInitBP);
                dgvBPCurve[1, 1].Value = GetDisplayTemp(_feedstock.PinaAnalysis.Astm10BP);
                dgvBPCurve[1, 2].Value = GetDisplayTemp(_feedstock.PinaAnalysis.Astm30BP);
                dgvBPCurve[1, 3].Value = GetDisplayTemp(_feedstock.PinaAnalysis.Astm50BP);
                dgvBPCurve[1, 4].Value = GetDisplayTemp(_feedstock.PinaAnalysis.Astm70BP);
                dgvBPCurve[1, 5].Value = GetDisplayTemp(_feedstock.PinaAnalysis.Astm90BP);
                dgvBPCurve[1, 6].Value = GetDisplayTemp(_feedstock.PinaAnalysis.Astm95BP);
                dgvBPCurve[1, 7].Value = GetDisplayTemp(_feedstock.PinaAnalysis.AstmFinalBP);

                dgvPinaAnalysis[1, 0].Value = _feedstock.PinaAnalysis.PinaNormalParaffins;
                dgvPinaAnalysis[1, 1].Value = _feedstock.PinaAnalysis.PinaIsoParaffins;
                dgvPinaAnalysis[1, 2].Value = _feedstock.PinaAnalysis.PinaNaphthenics;
                dgvPinaAnalysis[1, 3].Value = _feedstock.PinaAnalysis.PinaAromatics;
                // Density is stored in internal units and converted to the display unit here;
                // UpdateFeedstock converts it back.
                dgvPinaAnalysis[1, 4].Value = Units.Density.Display.External(_feedstock.PinaAnalysis.Density);
                dgvPinaAnalysis[1, 5].Value = _feedstock.PinaAnalysis.HCRatio;
                dgvPinaAnalysis[1, 6].Value = _feedstock.PinaAnalysis.TotalC4;
                dgvPinaAnalysis[1, 7].Value = _feedstock.PinaAnalysis.SulphurContent;

                // Only the density label gets its bold font here. The fonts of the other labels
                // depend on the PINA type and are set in UpdateButtons.
                Font defaultFont = dgvBPCurve.DefaultCellStyle.Font;
                dgvPinaAnalysis[0, 4].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);

                foreach (ComponentEntry component in _fullCharacterisation.Composition)
                {
                    DataGridViewRow row = dgvFullCharacterisation.Rows[dgvFullCharacterisation.Rows.Add()];
                    row.HeaderCell.Value = component.Component;
                    row.HeaderCell.ToolTipText = component.Description;

                    // Components not valid for ECSupport.SpyroVersion are locked and shaded. Their
                    // fractions are still shown here, and they are listed and totalled again by
                    // UpdateIgnoredComponentGrid.
                    if (!component.IsValid(ECSupport.SpyroVersion))
                    {
                        row.ReadOnly = true;
                        row.DefaultCellStyle.BackColor = Color.DarkSalmon;
                    }
                    row.Cells[0].Value = component.ComponentFraction;
                }

                // The tab control starts on the PINA page, so only the Full type needs a switch.
                if (_feedstock.CharacterisationType == CharacterisationType.Full)
                {
                    tcCharacterisation.SelectedIndex = 1;
                }

                // UpdateViews reaches UpdateButtons, which in PINA mode writes the grid values
                // just loaded back into the feedstock's analysis. This is why ShowFeedstockDlg
                // takes its snapshots before the setter runs.
                IsValidName();
                UpdateViews();

                UpdateIgnoredComponentGrid();
            }
        }

        /// <summary>
        /// Both radio handlers call this. CheckedChanged fires for the button losing its check as
        /// well as for the one gaining it, so this runs twice per switch. Because it reads rbPina
        /// each time, the second call writes the same type as the first.
        /// </summary>
        private void SetCharacterisationType()
        {
            if (rbPina.Checked)
            {
                _feedstock.CharacterisationType = CharacterisationType.Pina;
            }
            else
            {
                _feedstock.CharacterisationType = CharacterisationType.Full;
            }

            UpdateViews();
        }

        /// <summary>
        /// Runs when either basis button changes. UpdateButtons also sets these buttons from the
        /// model, which calls back here and writes the same basis again.
        /// </summary>
        private void SetBasis()
        {
            if (rbMass.Checked)
            {
                _feedstock.PinaAnalysis.Basis = PinaBasis.Mass;
            }
            else
            {
                _feedstock.PinaAnalysis.Basis = PinaBasis.Volume;
            }
        }

        /// <summary>
        /// Makes the radio buttons and the grid enabling follow the model's characterisation type.
        /// Setting Checked here can fire the radio handlers, which call SetCharacterisationType and
        /// then this method again. The loop settles because the type they write matches the buttons
        /// just set.
        /// </summary>
        private void UpdateViews()
        {
            rbPina.Checked = (_feedstock.CharacterisationType == CharacterisationType.Pina);
            rbFull.Checked = !rbPina.Checked;

            dgvBPCurve.Enabled = rbPina.Checked;
            dgvPinaAnalysis.Enabled = rbPina.Checked;

            dgvFullCharacterisation.Enabled = rbFull.Checked;

            UpdateButtons();
        }

        /// <summary>
        /// Recomputes everything that depends on the current entries. In PINA mode it first pushes
        /// the grids into the model, so that the PINA type, validity and error text reflect what is
        /// on screen.
        /// </summary>
        private void UpdateButtons()
        {
            if (rbPina.Checked)
            {
                UpdateFeedstock();
            }

            rbMass.Checked = (_feedstock.PinaAnalysis.Basis == PinaBasis.Mass);
            rbVolume.Checked = !rbMass.Checked;
            // The mass/volume basis can be changed only when the PINA type is Naphtha; for other
            // types the buttons just show the stored basis.
            rbMass.Enabled = rbVolume.Enabled = (_feedstock.PinaAnalysis.Type == PinaType.Naphtha);

            tbPinaType.Text = _feedstock.PinaAnalysis.Type.ToString();
            // A boiling-point error takes precedence over a general PINA error. Only one message
            // shows on the explanation label at a time, and it is cleared when both checks pass.
            if (!_feedstock.PinaAnalysis.HasValidBoilingPoints())
                errorProvider1.SetError(lPinaTypeExplanation, Properties.Resources.BoilingPointInvalid);
            else if (!_feedstock.PinaAnalysis.IsValid)
                errorProvider1.SetError(lPinaTypeExplanation, Properties.Resources.PinaInvalid);
            else
                errorProvider1.SetError(lPinaTypeExplanation, "");

            // In PINA mode OK needs both the grid checks and the model's own validity; in Full
            // mode it needs only _fullCharacterisation.IsValid.
            bOK.Enabled = ((rbPina.Checked && IsPINAValid()) || (rbFull.Checked && _fullCharacterisation.IsValid));
            bPinaToFull.Enabled = (rbPina.Checked && ECSupport.SpyroAvailable && _feedstock.PinaAnalysis.IsValid);

            Font defaultFont = dgvBPCurve.DefaultCellStyle.Font;

            // Label fonts change with the PINA type. Naphtha bolds the initial and 50% points and
            // the four group percentages, with bold italic on the 95% and final points. GasOil
            // bolds every boiling point except 95% and leaves the percentages plain. Any other
            // type bolds the same boiling points as GasOil plus the percentages.
            PinaType type = _feedstock.PinaAnalysis.Type;
            switch (type)
            {
                case PinaType.Naphtha:
                    dgvBPCurve[0, 0].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 1].Style.Font = defaultFont;
                    dgvBPCurve[0, 2].Style.Font = defaultFont;
                    dgvBPCurve[0, 3].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 4].Style.Font = defaultFont;
                    dgvBPCurve[0, 5].Style.Font = defaultFont;
                    dgvBPCurve[0, 6].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold | FontStyle.Italic);
                    dgvBPCurve[0, 7].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold | FontStyle.Italic);

                    dgvPinaAnalysis[0, 0].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvPinaAnalysis[0, 1].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvPinaAnalysis[0, 2].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvPinaAnalysis[0, 3].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    break;

                case PinaType.GasOil:
                    dgvBPCurve[0, 0].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 1].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 2].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 3].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 4].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 5].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 6].Style.Font = defaultFont;
                    dgvBPCurve[0, 7].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);

                    dgvPinaAnalysis[0, 0].Style.Font = defaultFont;
                    dgvPinaAnalysis[0, 1].Style.Font = defaultFont;
                    dgvPinaAnalysis[0, 2].Style.Font = defaultFont;
                    dgvPinaAnalysis[0, 3].Style.Font = defaultFont;
                    break;

                default:
                    dgvBPCurve[0, 0].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 1].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 2].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 3].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 4].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 5].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvBPCurve[0, 6].Style.Font = defaultFont;
                    dgvBPCurve[0, 7].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);

                    dgvPinaAnalysis[0, 0].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvPinaAnalysis[0, 1].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvPinaAnalysis[0, 2].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    dgvPinaAnalysis[0, 3].Style.Font = new Font(defaultFont, defaultFont.Style | FontStyle.Bold);
                    break;
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the grid checks fail. CheckPINAValues recolours
        /// offending cells as a side effect, so calling this also refreshes those highlights.
        /// </summary>
        private bool IsPINAValid()
        {
            try
            {
                CheckPINAValues();

                return _feedstock.PinaAnalysis.IsValid;
            }
            catch (ArithmeticException)
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the read-only list of components that are invalid for ECSupport.SpyroVersion
        /// and sums their fractions. For example, two such components at 0.5 and 1.25 give a total
        /// shown as 1.7500.
        /// </summary>
        private void UpdateIgnoredComponentGrid()
        {
            dgvIgnoredComponents.Rows.Clear();

            double fraction = 0;

            foreach (ComponentEntry component in _fullCharacterisation.Composition)
            {
                if (!component.IsValid(ECSupport.SpyroVersion))
                {
                    DataGridViewRow row = dgvIgnoredComponents.Rows[dgvIgnoredComponents.Rows.Add()];
                    row.HeaderCell.Value = component.Component;
                    row.HeaderCell.ToolTipText = component.Description;

                    row.Cells[0].Value = component.ComponentFraction.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    fraction += component.ComponentFraction;
                }
            }

            tbTotalIgnored.Text = fraction.ToString("N4", System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns true only when OK closes the dialog. The analyses are edited in place while the
        /// dialog is open, so the snapshots taken below are what undo those edits on Cancel.
        /// </summary>
        public static bool ShowFeedstockDlg(IWin32Window aParent, IMessage log, SRFeedstock feedstock)
        {
            using (FeedstockDlg dlg = new FeedstockDlg())
            {
                // The analyses are snapshotted because the dialog edits feedstock.PinaAnalysis and
                // FullAnalysis in place while it is open. On Cancel the snapshots are copied back.
                // The snapshots are taken before the Feedstock setter writes the grids back.
                FullCharacterisation oldFull = new FullCharacterisation();
                oldFull.CopyFrom(feedstock.FullAnalysis);

                PinaCharacterisation oldPina = new PinaCharacterisation();
                oldPina.CopyFrom(feedstock.PinaAnalysis);

                CharacterisationType oldType = feedstock.CharacterisationType;

                dlg.Feedstock = feedstock;
                // _log is used only by the PINA-to-full conversion button, which cannot be pressed
                // before the dialog is shown, so setting it after Feedstock is enough.
                dlg._log = log;

                // UpdateFeedstock in bOK_Click has already written the analyses into the
                // feedstock, so only the header fields are copied here.
                if (dlg.ShowDialog(aParent) == System.Windows.Forms.DialogResult.OK)
                {
                    feedstock.Name = dlg.tbFeedstockName.Text;
                    feedstock.Description = dlg.tbDescription.Text;
                    feedstock.Type = (FeedstockType)dlg.cbFeedstockType.SelectedItem;

                    return true;
                }
                else
                {
                    feedstock.PinaAnalysis.CopyFrom(oldPina);
                    feedstock.FullAnalysis.CopyFrom(oldFull);
                    feedstock.CharacterisationType = oldType;
                }
            }

            return false;
        }

        /// <summary>
        /// A rejected name leaves the dialog open with the error icon shown. An ArithmeticException
        /// raised while writing the analysis is reported in a message box and also keeps the dialog
        /// open.
        /// </summary>
        private void bOK_Click(object sender, EventArgs e)
        {
            try
            {
                if (IsValidName())
                {
                    UpdateFeedstock();

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            catch (ArithmeticException arithEx)
            {
                Support.MessageBoxShow(this, arithEx.Message, Properties.Resources.FeedstockDetails);
            }
        }

        /// <summary>
        /// Writes the active characterisation into the model. The PINA branch converts each grid
        /// value from display units and pushes the values in fixed row order. The Full branch
        /// normalises the working composition and copies it into the feedstock's FullAnalysis.
        /// </summary>
        private void UpdateFeedstock()
        {
            if (rbPina.Checked)
            {
                // CheckPINAValues runs here only to refresh the red highlighting. Its exceptions
                // are swallowed, so even an inconsistent grid is stored, and validity is judged
                // later by IsPINAValid.
                try
                {
                    CheckPINAValues();
                }
                catch
                {
                }

                _feedstock.CharacterisationType = CharacterisationType.Pina;
                _feedstock.PinaAnalysis.SetBoilingPoints(Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, 0].Value, System.Globalization.CultureInfo.CurrentCulture)),
                                                         Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, 1].Value, System.Globalization.CultureInfo.CurrentCulture)),
                                                         Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, 2].Value, System.Globalization.CultureInfo.CurrentCulture)),
                                                         Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, 3].Value, System.Globalization.CultureInfo.CurrentCulture)),
                                                         Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, 4].Value, System.Globalization.CultureInfo.CurrentCulture)),
                                                         Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, 5].Value, System.Globalization.CultureInfo.CurrentCulture)),
                                                         Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, 6].Value, System.Globalization.CultureInfo.CurrentCulture)),
                                                         Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, 7].Value, System.Globalization.CultureInfo.CurrentCulture)));

                _feedstock.PinaAnalysis.SetComposition(Convert.ToDouble(dgvPinaAnalysis[1, 0].Value, System.Globalization.CultureInfo.CurrentCulture),
                                                       Convert.ToDouble(dgvPinaAnalysis[1, 1].Value, System.Globalization.CultureInfo.CurrentCulture),
                                                       Convert.ToDouble(dgvPinaAnalysis[1, 2].Value, System.Globalization.CultureInfo.CurrentCulture),
                                                       Convert.ToDouble(dgvPinaAnalysis[1, 3].Value, System.Globalization.CultureInfo.CurrentCulture));

                _feedstock.PinaAnalysis.Density = Units.Density.Display.Internal(Convert.ToDouble(dgvPinaAnalysis[1, 4].Value, System.Globalization.CultureInfo.CurrentCulture));
                _feedstock.PinaAnalysis.HCRatio = Convert.ToDouble(dgvPinaAnalysis[1, 5].Value, System.Globalization.CultureInfo.CurrentCulture);
                _feedstock.PinaAnalysis.TotalC4 = Convert.ToDouble(dgvPinaAnalysis[1, 6].Value, System.Globalization.CultureInfo.CurrentCulture);
                _feedstock.PinaAnalysis.SulphurContent = Convert.ToDouble(dgvPinaAnalysis[1, 7].Value, System.Globalization.CultureInfo.CurrentCulture);
            }
            else
            {
                // The working composition is normalised before it is copied into the feedstock.
                _fullCharacterisation.Normalise();

                _feedstock.CharacterisationType = CharacterisationType.Full;
                _feedstock.FullAnalysis.CopyFrom(_fullCharacterisation);
            }
        }

        /// <summary>
        /// Throws ArithmeticException if the set boiling points are not strictly rising, or if the
        /// four PINA percentages do not total 100, and colours the offending cell red. A cell whose
        /// internal temperature is at or below C102_ZEROCELSIUSINKELVIN counts as unset and is
        /// skipped.
        /// </summary>
        private void CheckPINAValues()
        {
            int i = 0;
            int j = 0;

            // Skips leading unset points. The index i stops at the first set point, or at 7 if
            // none of rows 0..6 is set; the i < 7 bound keeps it inside the eight rows.
            while (Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, i].Value, System.Globalization.CultureInfo.CurrentCulture)) <= Constants.C102_ZEROCELSIUSINKELVIN && i < 7)
            {
                dgvBPCurve[1, i].Style.ForeColor = dgvBPCurve.DefaultCellStyle.ForeColor;
                dgvBPCurve[1, i].Style.SelectionForeColor = dgvBPCurve.DefaultCellStyle.SelectionForeColor;
                ++i;
            }
            dgvBPCurve[1, i].Style.ForeColor = dgvBPCurve.DefaultCellStyle.ForeColor;
            dgvBPCurve[1, i].Style.SelectionForeColor = dgvBPCurve.DefaultCellStyle.SelectionForeColor;

            // Each later set point is compared with the last set point, not with the adjacent row.
            // For example, the values 40, unset, 60, 55 pass 60 against 40, then fail 55 against
            // 60 and mark the 50% row red.
            j = i + 1;
            while (j <= 7)
            {
                double current = Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, j].Value, System.Globalization.CultureInfo.CurrentCulture));
                double last = Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, i].Value, System.Globalization.CultureInfo.CurrentCulture));

                if (current > Constants.C102_ZEROCELSIUSINKELVIN)
                {
                    if (current <= last)
                    {
                        dgvBPCurve[1, j].Style.ForeColor = Color.Red;
                        dgvBPCurve[1, j].Style.SelectionForeColor = Color.Red;
                        throw new ArithmeticException(Properties.Resources.InvalidBP);
                    }
                    else
                    {
                        dgvBPCurve[1, j].Style.ForeColor = dgvBPCurve.DefaultCellStyle.ForeColor;
                        dgvBPCurve[1, j].Style.SelectionForeColor = dgvBPCurve.DefaultCellStyle.SelectionForeColor;
                    }

                    i = j;
                }
                else
                {
                    dgvBPCurve[1, j].Style.ForeColor = dgvBPCurve.DefaultCellStyle.ForeColor;
                    dgvBPCurve[1, j].Style.SelectionForeColor = dgvBPCurve.DefaultCellStyle.SelectionForeColor;
                }
                ++j;
            }

            // The four group percentages must total 100 to within 1e-5 (written 10e-6); an
            // all-zero set is accepted. For example, 30 + 20 + 25 + 24.9 = 99.9 fails and marks
            // the Aromatics row red.
            double sum = 0;
            for (j = 0; j < 4; ++j)
                sum += Convert.ToDouble(dgvPinaAnalysis[1, j].Value, System.Globalization.CultureInfo.CurrentCulture);

            if ((sum != 0) && (Math.Abs(100 - sum) > 10e-6))
            {
                dgvPinaAnalysis[1, 3].Style.ForeColor = Color.Red;
                dgvPinaAnalysis[1, 3].Style.SelectionForeColor = Color.Red;

                throw new ArithmeticException(Properties.Resources.InvalidPina);
            }
            else
            {
                dgvPinaAnalysis[1, 3].Style.ForeColor = dgvPinaAnalysis.DefaultCellStyle.ForeColor;
                dgvPinaAnalysis[1, 3].Style.SelectionForeColor = dgvPinaAnalysis.DefaultCellStyle.SelectionForeColor;
            }
        }

        /// <summary>
        /// Normalises an edited boiling point. An entry at or below the threshold, or text that
        /// does not convert, becomes 0, the unset marker, before the buttons and highlighting are
        /// recomputed.
        /// </summary>
        private void dgvBPCurve_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (Units.Temperature.Display.Internal(Convert.ToDouble(dgvBPCurve[1, e.RowIndex].Value, System.Globalization.CultureInfo.CurrentCulture)) <= Constants.C102_ZEROCELSIUSINKELVIN)
                {
                    dgvBPCurve[1, e.RowIndex].Value = 0;
                }
            }
            catch
            {
                dgvBPCurve[1, e.RowIndex].Value = 0;
            }

            UpdateButtons();
        }

        /// <summary>
        /// Keeps the four PINA percentages totalling 100 by recomputing one neighbouring row after
        /// each edit, and clamps the values in the other rows.
        /// </summary>
        private void dgvPinaAnalysis_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                double dVal = Convert.ToDouble(dgvPinaAnalysis[1, e.RowIndex].Value, System.Globalization.CultureInfo.CurrentCulture);
                if (e.RowIndex < 4)
                {
                    // The row after the edited one absorbs the difference, wrapping from Aromatics
                    // back to Normal Paraffins. For example, setting Normal Paraffins to 30 with
                    // Naphthenics at 20 and Aromatics at 25 makes Iso-Paraffins 100 - 30 - 20 - 25
                    // = 25.
                    int idxUpDateRow = e.RowIndex + 1;

                    // An out-of-range entry is reset to 0, and the edited row itself is then
                    // recomputed from the other three. Entering 150 in Naphthenics with the other
                    // rows at 30, 25 and 20 therefore gives 25.
                    if ((dVal < 0) || (dVal > 100))
                    {
                        dgvPinaAnalysis[1, e.RowIndex].Value = 0;
                        idxUpDateRow = e.RowIndex;
                    }
                    if (idxUpDateRow == 4)
                        idxUpDateRow = 0;

                    double dPinaTmp = 100;
                    for (int i = 0; i < 4; ++i)
                    {
                        if (i != idxUpDateRow)
                            dPinaTmp -= Convert.ToDouble(dgvPinaAnalysis[1, i].Value, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    // A negative remainder is clamped to 0. For GasOil, a remainder of exactly 100
                    // means the other three rows are zero, so it is also set to 0. That leaves all
                    // four percentages at zero, which CheckPINAValues accepts.
                    if ((dPinaTmp < 0) || ((dPinaTmp == 100) && (_feedstock.PinaAnalysis.Type == PinaType.GasOil)))
                        dPinaTmp = 0;

                    dgvPinaAnalysis[1, idxUpDateRow].Value = dPinaTmp;
                }
                else if ((e.RowIndex == 4) && (dVal <= 0))
                {
                    // A non-positive density is replaced by the display value of internal 1000.
                    dgvPinaAnalysis[1, 4].Value = Units.Density.Display.External(1000);
                }
                else if (e.RowIndex >= 5)
                {
                    // H/C ratio, total C4 and sulphur only need to be non-negative.
                    if (dVal < 0)
                        dgvPinaAnalysis[1, e.RowIndex].Value = 0;
                }
            }
            catch
            {
                // Text that does not convert, in any row, is replaced with 0.
                dgvPinaAnalysis[1, e.RowIndex].Value = 0;
            }

            UpdateButtons();
        }

        /// <summary>
        /// Saves the PINA grid into the feedstock and runs the conversion through
        /// ECSupport.SpyroWrapper. On success it shows the Full page and reloads the full grid, by
        /// row index, from _fullCharacterisation. A failure or a Warning result is reported with
        /// the wrapper's last message and code.
        /// </summary>
        private void bPinaToFull_Click(object sender, System.EventArgs e)
        {
            try
            {
                UpdateFeedstock();

                using (new WaitCursor(this))
                {
                    if (ECSupport.SpyroWrapper.RunPinaToFullConversion(_log, _feedstock))
                    {
                        if (ECSupport.SpyroWrapper.LastResult == SpyroResult.Warning)
                            Support.MessageBoxShow(this, string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ConversionWarning, ECSupport.SpyroWrapper.LastResultMsg, ECSupport.SpyroWrapper.LastResultCode), Properties.Resources.PinaConversion);

                        tcCharacterisation.SelectedIndex = 1;

                        foreach (DataGridViewRow row in dgvFullCharacterisation.Rows)
                            row.Cells[0].Value = _fullCharacterisation.Composition[row.Index].ComponentFraction;
                        UpdateIgnoredComponentGrid();
                    }
                    else
                        Support.MessageBoxShow(this, string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ConversionFailed, ECSupport.SpyroWrapper.LastResultMsg, ECSupport.SpyroWrapper.LastResultCode), Properties.Resources.PinaConversion);
                }

                // Runs on success and on failure alike, to resync the radio buttons, the grid
                // enabling and the OK button with the model.
                UpdateViews();
            }
            catch (ArithmeticException arithEx)
            {
                Support.MessageBoxShow(this, arithEx.Message, Properties.Resources.PinaConversion);
            }
        }

        private void rbPina_CheckedChanged(object sender, System.EventArgs e)
        {
            SetCharacterisationType();
        }

        private void rbFull_CheckedChanged(object sender, System.EventArgs e)
        {
            SetCharacterisationType();
        }

        private void rbMass_CheckedChanged(object sender, System.EventArgs e)
        {
            SetBasis();
        }

        private void rbVolume_CheckedChanged(object sender, System.EventArgs e)
        {
            SetBasis();
        }

        /// <summary>
        /// Only refreshes the error icon. The event is never cancelled, so focus can leave a field
        /// holding an invalid name; bOK_Click checks the name again.
        /// </summary>
        private void tbFeedstockName_Validating(object sender, CancelEventArgs e)
        {
            IsValidName();
        }

        /// <summary>
        /// The feedstock's IsValidName decides validity. On failure the error text shown is the
        /// uniqueness message.
        /// </summary>
        private bool IsValidName()
        {
            if (!_feedstock.IsValidName(tbFeedstockName.Text))
            {
                errorProvider1.SetError(tbFeedstockName, Properties.Resources.FeedstockUnique);
                return false;
            }

            errorProvider1.SetError(tbFeedstockName, "");
            return true;
        }

        private void tbFeedstockName_Validated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The name is rechecked whenever the type selection changes, including when the Feedstock
        /// setter binds the list.
        /// </summary>
        private void cbFeedstockType_SelectedIndexChanged(object sender, EventArgs e)
        {
            IsValidName();
        }

        /// <summary>
        /// Replaces the grid's own Ctrl+V and Ctrl+C behaviour; setting e.Handled stops the grid
        /// from also handling those keys.
        /// </summary>
        private void dgvFullCharacterisation_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.V:
                    if (e.Control)
                    {
                        try
                        {
                            // After pasting, every row is re-read from its formatted text into the
                            // matching Composition entry. A FormatException reports the bad value
                            // and reloads every cell from the model, so rows parsed before the
                            // failing one keep their pasted values.
                            GridSupport.PasteCells(dgvFullCharacterisation);

                            foreach (DataGridViewRow row in dgvFullCharacterisation.Rows)
                            {
                                _fullCharacterisation.Composition[row.Index].ComponentFraction = double.Parse(row.Cells[0].FormattedValue.ToString(), System.Globalization.CultureInfo.CurrentCulture);
                            }

                            UpdateIgnoredComponentGrid();
                        }
                        catch (FormatException fe)
                        {
                            Support.MessageBoxShow(this, string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.CompositionPasteErrorMsg, fe.Message), Properties.Resources.CompositionPasteError, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                            foreach (DataGridViewRow row in dgvFullCharacterisation.Rows)
                                row.Cells[0].Value = _fullCharacterisation.Composition[row.Index].ComponentFraction;
                        }

                        UpdateButtons();

                        e.Handled = true;
                    }
                    break;

                case Keys.C:
                    if (e.Control)
                    {
                        // Copying goes through GridSupport.CopyCells instead of the grid's default
                        // clipboard handling.
                        GridSupport.CopyCells(dgvFullCharacterisation);
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Accepted values are written into the matching Composition entry at once, so the model
        /// follows the grid cell by cell.
        /// </summary>
        private void dgvFullCharacterisation_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            double check;

            // Values outside 0..100, and unparseable text, cancel the edit so focus stays in the
            // cell; neither is stored in the model.
            if (double.TryParse(e.FormattedValue.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out check))
            {
                if ((check < 0) || (check > 100))
                {
                    dgvFullCharacterisation.Rows[e.RowIndex].ErrorText = Properties.Resources.ValueBetweenZero100;
                    e.Cancel = true;
                }
                else
                {
                    dgvFullCharacterisation.Rows[e.RowIndex].ErrorText = "";
                    _fullCharacterisation.Composition[e.RowIndex].ComponentFraction = check;
                }
            }
            else
            {
                dgvFullCharacterisation.Rows[e.RowIndex].ErrorText = Properties.Resources.InvalidNumber;
                e.Cancel = true;
            }
        }

        private void dgvFullCharacterisation_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            // Clears the row's error text once the cell passes validation.
            dgvFullCharacterisation.Rows[e.RowIndex].ErrorText = "";
        }

        private void bHelp_Click(object sender, EventArgs e)
        {
            ECHelpSupport.ShowConfigHelpTopic(this, "Feedstock_Dialog_Box");
        }

        /// <summary>
        /// Recomputes the OK button after each edit, because the full composition's validity may
        /// have changed.
        /// </summary>
        private void dgvFullCharacterisation_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Loads a full composition from XML into the working analysis. Only a document whose root
        /// element is fullAnalysis is read; any other root is ignored without a message. On success
        /// the grid and the ignored list are reloaded by row index, and the feedstock switches to
        /// Full characterisation.
        /// </summary>
        private void bImportComposition_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = "fullcomposition.xml";
            dialog.Filter = "Full compositions|*.fullcomposition.xml";
            dialog.Title = "Export composition";

            if (dialog.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(dialog.FileName))
                {
                    reader.Read();
                    reader.MoveToContent();
                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "fullAnalysis")
                    {
                        _fullCharacterisation.ReadFromXml(reader);
                        tcCharacterisation.SelectedIndex = 1;
                        foreach (DataGridViewRow row in dgvFullCharacterisation.Rows)
                            row.Cells[0].Value = _fullCharacterisation.Composition[row.Index].ComponentFraction;
                        UpdateIgnoredComponentGrid();

                        _feedstock.CharacterisationType = CharacterisationType.Full;
                        this.UpdateViews();
                    }
                }
            }
        }

        #region Private Members
        /// <summary>
        /// Message sink passed to the conversion in bPinaToFull_Click; ShowFeedstockDlg sets it.
        /// </summary>
        private IMessage _log;
        /// <summary>
        /// Working full analysis taken from the feedstock by the Feedstock setter. Grid edits,
        /// pastes, imports and conversion results all land here, and UpdateFeedstock copies it into
        /// the feedstock.
        /// </summary>
        private FullCharacterisation _fullCharacterisation;
        /// <summary>
        /// Feedstock being edited. It is null until the Feedstock setter runs, and every handler
        /// dereferences it.
        /// </summary>
        private SRFeedstock _feedstock;
        #endregion
    }
}
