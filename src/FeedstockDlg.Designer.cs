namespace BelneLia.Ethylene.Common
{
    partial class FeedstockDlg
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeedstockDlg));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.pFeedstockName = new System.Windows.Forms.Panel();
            this.tbDescription = new System.Windows.Forms.TextBox();
            this.lDescription = new System.Windows.Forms.Label();
            this.cbFeedstockType = new System.Windows.Forms.ComboBox();
            this.lType = new System.Windows.Forms.Label();
            this.tbFeedstockName = new System.Windows.Forms.TextBox();
            this.lName = new System.Windows.Forms.Label();
            this.gbCharacterisation = new System.Windows.Forms.GroupBox();
            this.tcCharacterisation = new System.Windows.Forms.TabControl();
            this.tpPina = new System.Windows.Forms.TabPage();
            this.lPinaTypeExplanation = new System.Windows.Forms.Label();
            this.BoldItalicReqd2 = new System.Windows.Forms.Label();
            this.BoldItalicReqd = new System.Windows.Forms.Label();
            this.lBoldReqd2 = new System.Windows.Forms.Label();
            this.lBoldRequired = new System.Windows.Forms.Label();
            this.tbPinaType = new System.Windows.Forms.TextBox();
            this.lPinaType = new System.Windows.Forms.Label();
            this.gbPinaAnalysis = new System.Windows.Forms.GroupBox();
            this.pBasis = new System.Windows.Forms.Panel();
            this.rbVolume = new System.Windows.Forms.RadioButton();
            this.rbMass = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.dgvPinaAnalysis = new System.Windows.Forms.DataGridView();
            this.cPinaLabels = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cPinaValues = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gbBPCurve = new System.Windows.Forms.GroupBox();
            this.dgvBPCurve = new System.Windows.Forms.DataGridView();
            this.cBPLabels = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cValues = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tpFull = new System.Windows.Forms.TabPage();
            this.gbIgnored = new System.Windows.Forms.GroupBox();
            this.tbTotalIgnored = new System.Windows.Forms.TextBox();
            this.lIgnoredFraction = new System.Windows.Forms.Label();
            this.dgvIgnoredComponents = new System.Windows.Forms.DataGridView();
            this.cIgnoredFraction = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvFullCharacterisation = new System.Windows.Forms.DataGridView();
            this.cComponentFraction = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bPinaToFull = new System.Windows.Forms.Button();
            this.lCharacterisation = new System.Windows.Forms.Label();
            this.rbFull = new System.Windows.Forms.RadioButton();
            this.rbPina = new System.Windows.Forms.RadioButton();
            this.pButtons = new System.Windows.Forms.Panel();
            this.bHelp = new System.Windows.Forms.Button();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.bImportComposition = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pFeedstockName.SuspendLayout();
            this.gbCharacterisation.SuspendLayout();
            this.tcCharacterisation.SuspendLayout();
            this.tpPina.SuspendLayout();
            this.gbPinaAnalysis.SuspendLayout();
            this.pBasis.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPinaAnalysis)).BeginInit();
            this.gbBPCurve.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvBPCurve)).BeginInit();
            this.tpFull.SuspendLayout();
            this.gbIgnored.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIgnoredComponents)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFullCharacterisation)).BeginInit();
            this.panel1.SuspendLayout();
            this.pButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // pFeedstockName
            // 
            this.pFeedstockName.Controls.Add(this.tbDescription);
            this.pFeedstockName.Controls.Add(this.lDescription);
            this.pFeedstockName.Controls.Add(this.cbFeedstockType);
            this.pFeedstockName.Controls.Add(this.lType);
            this.pFeedstockName.Controls.Add(this.tbFeedstockName);
            this.pFeedstockName.Controls.Add(this.lName);
            resources.ApplyResources(this.pFeedstockName, "pFeedstockName");
            this.pFeedstockName.Name = "pFeedstockName";
            // 
            // tbDescription
            // 
            resources.ApplyResources(this.tbDescription, "tbDescription");
            this.tbDescription.Name = "tbDescription";
            // 
            // lDescription
            // 
            resources.ApplyResources(this.lDescription, "lDescription");
            this.lDescription.Name = "lDescription";
            // 
            // cbFeedstockType
            // 
            this.cbFeedstockType.FormattingEnabled = true;
            resources.ApplyResources(this.cbFeedstockType, "cbFeedstockType");
            this.cbFeedstockType.Name = "cbFeedstockType";
            this.cbFeedstockType.SelectedIndexChanged += new System.EventHandler(this.cbFeedstockType_SelectedIndexChanged);
            // 
            // lType
            // 
            resources.ApplyResources(this.lType, "lType");
            this.lType.Name = "lType";
            // 
            // tbFeedstockName
            // 
            resources.ApplyResources(this.tbFeedstockName, "tbFeedstockName");
            this.tbFeedstockName.Name = "tbFeedstockName";
            this.tbFeedstockName.Validated += new System.EventHandler(this.tbFeedstockName_Validated);
            this.tbFeedstockName.Validating += new System.ComponentModel.CancelEventHandler(this.tbFeedstockName_Validating);
            // 
            // lName
            // 
            resources.ApplyResources(this.lName, "lName");
            this.lName.Name = "lName";
            // 
            // gbCharacterisation
            // 
            this.gbCharacterisation.Controls.Add(this.tcCharacterisation);
            this.gbCharacterisation.Controls.Add(this.panel1);
            resources.ApplyResources(this.gbCharacterisation, "gbCharacterisation");
            this.gbCharacterisation.Name = "gbCharacterisation";
            this.gbCharacterisation.TabStop = false;
            // 
            // tcCharacterisation
            // 
            this.tcCharacterisation.Controls.Add(this.tpPina);
            this.tcCharacterisation.Controls.Add(this.tpFull);
            resources.ApplyResources(this.tcCharacterisation, "tcCharacterisation");
            this.tcCharacterisation.Name = "tcCharacterisation";
            this.tcCharacterisation.SelectedIndex = 0;
            // 
            // tpPina
            // 
            this.tpPina.BackColor = System.Drawing.SystemColors.Control;
            this.tpPina.Controls.Add(this.lPinaTypeExplanation);
            this.tpPina.Controls.Add(this.BoldItalicReqd2);
            this.tpPina.Controls.Add(this.BoldItalicReqd);
            this.tpPina.Controls.Add(this.lBoldReqd2);
            this.tpPina.Controls.Add(this.lBoldRequired);
            this.tpPina.Controls.Add(this.tbPinaType);
            this.tpPina.Controls.Add(this.lPinaType);
            this.tpPina.Controls.Add(this.gbPinaAnalysis);
            this.tpPina.Controls.Add(this.gbBPCurve);
            resources.ApplyResources(this.tpPina, "tpPina");
            this.tpPina.Name = "tpPina";
            // 
            // lPinaTypeExplanation
            // 
            resources.ApplyResources(this.lPinaTypeExplanation, "lPinaTypeExplanation");
            this.lPinaTypeExplanation.Name = "lPinaTypeExplanation";
            // 
            // BoldItalicReqd2
            // 
            resources.ApplyResources(this.BoldItalicReqd2, "BoldItalicReqd2");
            this.BoldItalicReqd2.Name = "BoldItalicReqd2";
            // 
            // BoldItalicReqd
            // 
            resources.ApplyResources(this.BoldItalicReqd, "BoldItalicReqd");
            this.BoldItalicReqd.Name = "BoldItalicReqd";
            // 
            // lBoldReqd2
            // 
            resources.ApplyResources(this.lBoldReqd2, "lBoldReqd2");
            this.lBoldReqd2.Name = "lBoldReqd2";
            // 
            // lBoldRequired
            // 
            resources.ApplyResources(this.lBoldRequired, "lBoldRequired");
            this.lBoldRequired.Name = "lBoldRequired";
            // 
            // tbPinaType
            // 
            resources.ApplyResources(this.tbPinaType, "tbPinaType");
            this.tbPinaType.Name = "tbPinaType";
            this.tbPinaType.ReadOnly = true;
            // 
            // lPinaType
            // 
            resources.ApplyResources(this.lPinaType, "lPinaType");
            this.lPinaType.Name = "lPinaType";
            // 
            // gbPinaAnalysis
            // 
            resources.ApplyResources(this.gbPinaAnalysis, "gbPinaAnalysis");
            this.gbPinaAnalysis.Controls.Add(this.pBasis);
            this.gbPinaAnalysis.Controls.Add(this.dgvPinaAnalysis);
            this.gbPinaAnalysis.Name = "gbPinaAnalysis";
            this.gbPinaAnalysis.TabStop = false;
            // 
            // pBasis
            // 
            this.pBasis.Controls.Add(this.rbVolume);
            this.pBasis.Controls.Add(this.rbMass);
            this.pBasis.Controls.Add(this.label4);
            resources.ApplyResources(this.pBasis, "pBasis");
            this.pBasis.Name = "pBasis";
            // 
            // rbVolume
            // 
            resources.ApplyResources(this.rbVolume, "rbVolume");
            this.rbVolume.Name = "rbVolume";
            this.rbVolume.TabStop = true;
            this.rbVolume.UseVisualStyleBackColor = true;
            this.rbVolume.CheckedChanged += new System.EventHandler(this.rbVolume_CheckedChanged);
            // 
            // rbMass
            // 
            resources.ApplyResources(this.rbMass, "rbMass");
            this.rbMass.Name = "rbMass";
            this.rbMass.TabStop = true;
            this.rbMass.UseVisualStyleBackColor = true;
            this.rbMass.CheckedChanged += new System.EventHandler(this.rbMass_CheckedChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // dgvPinaAnalysis
            // 
            this.dgvPinaAnalysis.AllowUserToAddRows = false;
            this.dgvPinaAnalysis.AllowUserToDeleteRows = false;
            this.dgvPinaAnalysis.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgvPinaAnalysis, "dgvPinaAnalysis");
            this.dgvPinaAnalysis.BackgroundColor = System.Drawing.SystemColors.ButtonFace;
            this.dgvPinaAnalysis.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvPinaAnalysis.ColumnHeadersVisible = false;
            this.dgvPinaAnalysis.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cPinaLabels,
            this.cPinaValues});
            this.dgvPinaAnalysis.Name = "dgvPinaAnalysis";
            this.dgvPinaAnalysis.RowHeadersVisible = false;
            this.dgvPinaAnalysis.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvPinaAnalysis.StandardTab = true;
            this.dgvPinaAnalysis.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvPinaAnalysis_CellEndEdit);
            // 
            // cPinaLabels
            // 
            this.cPinaLabels.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.cPinaLabels.DefaultCellStyle = dataGridViewCellStyle1;
            resources.ApplyResources(this.cPinaLabels, "cPinaLabels");
            this.cPinaLabels.Name = "cPinaLabels";
            this.cPinaLabels.ReadOnly = true;
            this.cPinaLabels.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // cPinaValues
            // 
            dataGridViewCellStyle2.Format = "N2";
            dataGridViewCellStyle2.NullValue = null;
            this.cPinaValues.DefaultCellStyle = dataGridViewCellStyle2;
            resources.ApplyResources(this.cPinaValues, "cPinaValues");
            this.cPinaValues.Name = "cPinaValues";
            this.cPinaValues.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // gbBPCurve
            // 
            resources.ApplyResources(this.gbBPCurve, "gbBPCurve");
            this.gbBPCurve.Controls.Add(this.dgvBPCurve);
            this.gbBPCurve.Name = "gbBPCurve";
            this.gbBPCurve.TabStop = false;
            // 
            // dgvBPCurve
            // 
            this.dgvBPCurve.AllowUserToAddRows = false;
            this.dgvBPCurve.AllowUserToDeleteRows = false;
            this.dgvBPCurve.AllowUserToResizeRows = false;
            this.dgvBPCurve.BackgroundColor = System.Drawing.SystemColors.ButtonFace;
            this.dgvBPCurve.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvBPCurve.ColumnHeadersVisible = false;
            this.dgvBPCurve.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cBPLabels,
            this.cValues});
            resources.ApplyResources(this.dgvBPCurve, "dgvBPCurve");
            this.dgvBPCurve.MultiSelect = false;
            this.dgvBPCurve.Name = "dgvBPCurve";
            this.dgvBPCurve.RowHeadersVisible = false;
            this.dgvBPCurve.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvBPCurve.StandardTab = true;
            this.dgvBPCurve.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvBPCurve_CellEndEdit);
            // 
            // cBPLabels
            // 
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.cBPLabels.DefaultCellStyle = dataGridViewCellStyle3;
            resources.ApplyResources(this.cBPLabels, "cBPLabels");
            this.cBPLabels.Name = "cBPLabels";
            this.cBPLabels.ReadOnly = true;
            this.cBPLabels.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // cValues
            // 
            dataGridViewCellStyle4.Format = "N2";
            dataGridViewCellStyle4.NullValue = null;
            this.cValues.DefaultCellStyle = dataGridViewCellStyle4;
            resources.ApplyResources(this.cValues, "cValues");
            this.cValues.Name = "cValues";
            this.cValues.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // tpFull
            // 
            this.tpFull.BackColor = System.Drawing.SystemColors.Control;
            this.tpFull.Controls.Add(this.bImportComposition);
            this.tpFull.Controls.Add(this.gbIgnored);
            this.tpFull.Controls.Add(this.dgvFullCharacterisation);
            resources.ApplyResources(this.tpFull, "tpFull");
            this.tpFull.Name = "tpFull";
            // 
            // gbIgnored
            // 
            resources.ApplyResources(this.gbIgnored, "gbIgnored");
            this.gbIgnored.Controls.Add(this.tbTotalIgnored);
            this.gbIgnored.Controls.Add(this.lIgnoredFraction);
            this.gbIgnored.Controls.Add(this.dgvIgnoredComponents);
            this.gbIgnored.Name = "gbIgnored";
            this.gbIgnored.TabStop = false;
            // 
            // tbTotalIgnored
            // 
            resources.ApplyResources(this.tbTotalIgnored, "tbTotalIgnored");
            this.tbTotalIgnored.Name = "tbTotalIgnored";
            this.tbTotalIgnored.ReadOnly = true;
            this.tbTotalIgnored.TabStop = false;
            // 
            // lIgnoredFraction
            // 
            resources.ApplyResources(this.lIgnoredFraction, "lIgnoredFraction");
            this.lIgnoredFraction.Name = "lIgnoredFraction";
            // 
            // dgvIgnoredComponents
            // 
            this.dgvIgnoredComponents.AllowUserToAddRows = false;
            this.dgvIgnoredComponents.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.dgvIgnoredComponents, "dgvIgnoredComponents");
            this.dgvIgnoredComponents.BackgroundColor = System.Drawing.SystemColors.ButtonFace;
            this.dgvIgnoredComponents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvIgnoredComponents.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cIgnoredFraction});
            this.dgvIgnoredComponents.Name = "dgvIgnoredComponents";
            this.dgvIgnoredComponents.ReadOnly = true;
            this.dgvIgnoredComponents.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dgvIgnoredComponents.TabStop = false;
            // 
            // cIgnoredFraction
            // 
            dataGridViewCellStyle5.Format = "N4";
            dataGridViewCellStyle5.NullValue = null;
            this.cIgnoredFraction.DefaultCellStyle = dataGridViewCellStyle5;
            resources.ApplyResources(this.cIgnoredFraction, "cIgnoredFraction");
            this.cIgnoredFraction.Name = "cIgnoredFraction";
            this.cIgnoredFraction.ReadOnly = true;
            // 
            // dgvFullCharacterisation
            // 
            this.dgvFullCharacterisation.AllowUserToAddRows = false;
            this.dgvFullCharacterisation.AllowUserToDeleteRows = false;
            this.dgvFullCharacterisation.BackgroundColor = System.Drawing.SystemColors.ButtonFace;
            this.dgvFullCharacterisation.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.dgvFullCharacterisation.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvFullCharacterisation.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cComponentFraction});
            resources.ApplyResources(this.dgvFullCharacterisation, "dgvFullCharacterisation");
            this.dgvFullCharacterisation.Name = "dgvFullCharacterisation";
            this.dgvFullCharacterisation.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            this.dgvFullCharacterisation.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvFullCharacterisation.StandardTab = true;
            this.dgvFullCharacterisation.CellValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFullCharacterisation_CellValidated);
            this.dgvFullCharacterisation.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvFullCharacterisation_CellValidating);
            this.dgvFullCharacterisation.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvFullCharacterisation_CellEndEdit);
            this.dgvFullCharacterisation.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvFullCharacterisation_KeyDown);
            // 
            // cComponentFraction
            // 
            this.cComponentFraction.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            dataGridViewCellStyle6.Format = "N4";
            dataGridViewCellStyle6.NullValue = null;
            this.cComponentFraction.DefaultCellStyle = dataGridViewCellStyle6;
            resources.ApplyResources(this.cComponentFraction, "cComponentFraction");
            this.cComponentFraction.Name = "cComponentFraction";
            this.cComponentFraction.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.bPinaToFull);
            this.panel1.Controls.Add(this.lCharacterisation);
            this.panel1.Controls.Add(this.rbFull);
            this.panel1.Controls.Add(this.rbPina);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // bPinaToFull
            // 
            resources.ApplyResources(this.bPinaToFull, "bPinaToFull");
            this.bPinaToFull.Name = "bPinaToFull";
            this.toolTip1.SetToolTip(this.bPinaToFull, resources.GetString("bPinaToFull.ToolTip"));
            this.bPinaToFull.UseVisualStyleBackColor = true;
            this.bPinaToFull.Click += new System.EventHandler(this.bPinaToFull_Click);
            // 
            // lCharacterisation
            // 
            resources.ApplyResources(this.lCharacterisation, "lCharacterisation");
            this.lCharacterisation.Name = "lCharacterisation";
            // 
            // rbFull
            // 
            resources.ApplyResources(this.rbFull, "rbFull");
            this.rbFull.Name = "rbFull";
            this.rbFull.UseVisualStyleBackColor = true;
            this.rbFull.CheckedChanged += new System.EventHandler(this.rbFull_CheckedChanged);
            // 
            // rbPina
            // 
            resources.ApplyResources(this.rbPina, "rbPina");
            this.rbPina.Checked = true;
            this.rbPina.Name = "rbPina";
            this.rbPina.TabStop = true;
            this.rbPina.UseVisualStyleBackColor = true;
            this.rbPina.CheckedChanged += new System.EventHandler(this.rbPina_CheckedChanged);
            // 
            // pButtons
            // 
            this.pButtons.BackColor = System.Drawing.SystemColors.Control;
            this.pButtons.Controls.Add(this.bHelp);
            this.pButtons.Controls.Add(this.bOK);
            this.pButtons.Controls.Add(this.bCancel);
            resources.ApplyResources(this.pButtons, "pButtons");
            this.pButtons.Name = "pButtons";
            // 
            // bHelp
            // 
            this.bHelp.BackColor = System.Drawing.SystemColors.ButtonFace;
            resources.ApplyResources(this.bHelp, "bHelp");
            this.bHelp.Name = "bHelp";
            this.bHelp.UseVisualStyleBackColor = false;
            this.bHelp.Click += new System.EventHandler(this.bHelp_Click);
            // 
            // bOK
            // 
            resources.ApplyResources(this.bOK, "bOK");
            this.bOK.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.bOK.Name = "bOK";
            this.bOK.UseVisualStyleBackColor = false;
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            // 
            // bCancel
            // 
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Name = "bCancel";
            this.bCancel.UseVisualStyleBackColor = false;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // bImportComposition
            // 
            resources.ApplyResources(this.bImportComposition, "bImportComposition");
            this.bImportComposition.Name = "bImportComposition";
            this.toolTip1.SetToolTip(this.bImportComposition, resources.GetString("bImportComposition.ToolTip"));
            this.bImportComposition.UseVisualStyleBackColor = true;
            this.bImportComposition.Click += new System.EventHandler(this.bImportComposition_Click);
            // 
            // FeedstockDlg
            // 
            this.AcceptButton = this.bOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.bCancel;
            this.Controls.Add(this.gbCharacterisation);
            this.Controls.Add(this.pButtons);
            this.Controls.Add(this.pFeedstockName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FeedstockDlg";
            this.ShowInTaskbar = false;
            this.pFeedstockName.ResumeLayout(false);
            this.pFeedstockName.PerformLayout();
            this.gbCharacterisation.ResumeLayout(false);
            this.tcCharacterisation.ResumeLayout(false);
            this.tpPina.ResumeLayout(false);
            this.tpPina.PerformLayout();
            this.gbPinaAnalysis.ResumeLayout(false);
            this.pBasis.ResumeLayout(false);
            this.pBasis.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPinaAnalysis)).EndInit();
            this.gbBPCurve.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvBPCurve)).EndInit();
            this.tpFull.ResumeLayout(false);
            this.gbIgnored.ResumeLayout(false);
            this.gbIgnored.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvIgnoredComponents)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFullCharacterisation)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.pButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel pFeedstockName;
        private System.Windows.Forms.TextBox tbFeedstockName;
        private System.Windows.Forms.Label lName;
        private System.Windows.Forms.ComboBox cbFeedstockType;
        private System.Windows.Forms.Label lType;
        private System.Windows.Forms.GroupBox gbCharacterisation;
        private System.Windows.Forms.TabControl tcCharacterisation;
        private System.Windows.Forms.TabPage tpPina;
        private System.Windows.Forms.TabPage tpFull;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lCharacterisation;
        private System.Windows.Forms.RadioButton rbFull;
        private System.Windows.Forms.RadioButton rbPina;
        private System.Windows.Forms.GroupBox gbBPCurve;
        private System.Windows.Forms.DataGridView dgvBPCurve;
        private System.Windows.Forms.Panel pButtons;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.GroupBox gbPinaAnalysis;
        private System.Windows.Forms.DataGridView dgvPinaAnalysis;
        private System.Windows.Forms.Button bPinaToFull;
        private System.Windows.Forms.DataGridViewTextBoxColumn cBPLabels;
        private System.Windows.Forms.DataGridViewTextBoxColumn cValues;
        private System.Windows.Forms.DataGridView dgvFullCharacterisation;
        private System.Windows.Forms.Panel pBasis;
        private System.Windows.Forms.RadioButton rbVolume;
        private System.Windows.Forms.RadioButton rbMass;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbDescription;
        private System.Windows.Forms.Label lDescription;
        private System.Windows.Forms.GroupBox gbIgnored;
        private System.Windows.Forms.DataGridView dgvIgnoredComponents;
        private System.Windows.Forms.TextBox tbTotalIgnored;
        private System.Windows.Forms.Label lIgnoredFraction;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.DataGridViewTextBoxColumn cComponentFraction;
        private System.Windows.Forms.DataGridViewTextBoxColumn cIgnoredFraction;
        private System.Windows.Forms.Button bHelp;
        private System.Windows.Forms.TextBox tbPinaType;
        private System.Windows.Forms.Label lPinaType;
        private System.Windows.Forms.Label lBoldRequired;
        private System.Windows.Forms.Label BoldItalicReqd2;
        private System.Windows.Forms.Label BoldItalicReqd;
        private System.Windows.Forms.Label lBoldReqd2;
        private System.Windows.Forms.Label lPinaTypeExplanation;
        private System.Windows.Forms.DataGridViewTextBoxColumn cPinaLabels;
        private System.Windows.Forms.DataGridViewTextBoxColumn cPinaValues;
        private System.Windows.Forms.Button bImportComposition;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
