/*
 * Collects string constants that name dialogs, tabs, reports and plots, each value spelled exactly
 * like its identifier. Blank lines split them into groups by area of the program. Being const, the
 * values are copied into any assembly that uses them, so a changed value takes effect there only
 * after that assembly is rebuilt.
 */
namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// Static and holding only constants, the class is never instantiated; callers read its fields
	/// directly, e.g. HelpTopics.Log_Tab yields "Log_Tab".
	/// </summary>
	public static class HelpTopics
	{
		public const string Dialog_Boxes = "Dialog_Boxes";
		public const string Feedstock_Types_Tab = "Feedstock_Types_Tab";
		public const string Feedstock_Dialog_Box = "Feedstock_Dialog_Box";
		public const string Furnace_Types_Tab = "Furnace_Types_Tab";
		public const string Default_Operating_Parameters_Dialog_Box = "Default_Operating_Parameters_Dialog_Box";

		/// <summary>
		/// Topics for the simulation tab, its two sub-areas and the dialog shown while simulations
		/// run.
		/// </summary>
		public const string Spyro_Simulations_Tab = "Spyro_Simulations_Tab";
		public const string Spyro_Simulations_Tab_Parameters = "Spyro_Simulations_Tab_Parameters";
		public const string Spyro_Simulations_Tab_Feedstock_Blends = "Spyro_Simulations_Tab_Feedstock_Blends";
		public const string Running_Spyro_Simulations_Dialog_Box = "Running_Spyro_Simulations_Dialog_Box";

		/// <summary>
		/// Regression topics: the inputs tab, the set dialog and two dialogs for generating
		/// regressions, one of them from simulation files.
		/// </summary>
		public const string Regression_Inputs_Tab = "Regression_Inputs_Tab";
		public const string Regression_Set_Dialog_Box = "Regression_Set_Dialog_Box";
		public const string Generating_Regressions_Dialog_Box = "Generating_Regressions_Dialog_Box";
		public const string Generating_Regressions_from_Simulation_Files_Dialog_Box = "Generating_Regressions_from_Simulation_Files_Dialog_Box";

		public const string Regression_Analysis_Tab = "Regression_Analysis_Tab";

		public const string Global_Settings_Tab = "Global_Settings_Tab";
		public const string Log_Tab = "Log_Tab";

		/// <summary>
		/// Result views: summary and details reports, plots, the equation editor and two further
		/// dialogs.
		/// </summary>
		public const string Correlation_Summary_Report = "Correlation_Summary_Report";
		public const string Correlation_Details_Report = "Correlation_Details_Report";
		public const string Actual_vs_Correlated_Plot = "Actual_vs_Correlated_Plot";
		public const string Equation_Editor = "Equation_Editor";
		public const string Component_Distribution_Dialog_Box = "Component_Distribution_Dialog_Box";
		public const string Screen_Spyro_Results_Dialog_Box = "Screen_Spyro_Results_Dialog_Box";

		public const string Correlation_Sensitivity_Plot = "Correlation_Sensitivity_Plot";

		public const string Aspen_Olefins_Scheduling_login = "Aspen_Olefins_Scheduling_login";

		public const string Simulation_Case_Edit_Dialog_Box = "Simulation_Case_Edit_Dialog_Box";
		public const string Blend_Sets_Dialog_Box = "Blend_Sets_Dialog_Box";
		public const string Simulation_Case_Edit_Parameters_Tab = "Simulation_Case_Edit_Parameters_Tab";
		public const string Simulation_Case_Edit_Feedstock_Blends_Tab = "Simulation_Case_Edit_Feedstock_Blends_Tab";
		public const string Simulation_Case_Edit_Advanced_Options_Tab = "Simulation_Case_Edit_Advanced_Options_Tab";
		public const string Feedstock_Grouping_Dialog_Box = "Feedstock_Grouping_Dialog_Box";

		/// <summary>
		/// The first three keep an HIDD_ prefix in both name and value, unlike the others in this
		/// group.
		/// </summary>
		public const string HIDD_FurnaceBankDlg = "HIDD_FurnaceBankDlg";
		public const string HIDD_Furnace_Details = "HIDD_Furnace_Details";
		public const string HIDD_Line_up_Configuration = "HIDD_Line_up_Configuration";
		public const string Plant_Design_Dialog = "Plant_Design_Dialog";
		public const string Plant_Parameters_Dialog_Box = "Plant_Parameters_Dialog_Box";
		public const string Recycle_Builder_Dialog_Box = "Recycle_Builder_Dialog_Box";
	}
}
