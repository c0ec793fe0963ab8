using System;
using System.Windows.Forms;
using System.Globalization;
using ATPlus = BelneLia.Common.Library;
using BelneLia.Ethylene.Common.Properties;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// Summary description for ECHelpSupport.
	/// </summary>
	public static class ECHelpSupport
	{
		/// <summary>
		/// Created on first use by ConfigHelpProvider.
		/// </summary>
		private static HelpProvider _configHelpProvider;

		/// <summary>
		/// Contains the HelpProvider instance used by the configurator, all configurator windows.
		/// </summary>
		public static HelpProvider ConfigHelpProvider
		{
			get
			{
				if ( null == _configHelpProvider )
				{
					_configHelpProvider = new HelpProvider ();
					// The provider points at the configurator help file named in the resources.
					_configHelpProvider.HelpNamespace = Resources.OlefinConfigHelpFile;
				}

				return _configHelpProvider;
			}
		}


		/// <summary>
		/// Set the ConfigHelp help topic value for the given control.
		/// </summary>
		/// <remarks>Used internally to associate a control with a help topic identifier.</remarks>
		public static void SetConfigHelpTopic ( Control control, string helpTopic )
		{
			// TopicId navigation makes the keyword below act as a topic id rather than an index
			// entry.
			ConfigHelpProvider.SetHelpNavigator ( control, HelpNavigator.TopicId );
			ConfigHelpProvider.SetHelpKeyword ( control, helpTopic );
		}

		/// <summary>
		/// Displays the content section of the configurator's HTML Help file.
		/// </summary>
		public static void ShowConfigHelpContents ( Control parent )
		{
			// The parent argument is unused; only the product name decides which help is shown.
			ShowHelpTopic ( "Contents", "Welcome", Application.ProductName );
		}

		/// <summary>
		/// Display a specific topic for the configurator's HTML Help file.
		/// </summary>
		/// <param name="helpTopicId">Topic to display</param>
		public static void ShowConfigHelpTopic ( Control parent, string helpTopicId )
		{
			// The same id serves as the CHM topic and the HTML topic.
			ShowHelpTopic ( helpTopicId, helpTopicId, Application.ProductName );
		}

		/// <summary>
		/// Displays the content section of the configurator's HTML Help file.
		/// </summary>
		public static void ShowConfigHelpIndex ( Control parent )
		{
			// The index and the contents open the same page.
			ECHelpSupport.ShowConfigHelpContents ( parent );
		}

		private static void ShowHelpTopic ( string chmTopic, string htmlTopic, string appName ) 
		{
			string chm = "ATEthyleneFurnaceConfigure";
			// The case-insensitive product name check chooses the scheduler help; any other
			// product uses the configurator help and a lower-case HTML topic.
			if (string.Compare( appName, "Aspen Olefins Scheduler", true, CultureInfo.InvariantCulture) == 0)
			{
				chm = "AspenOlefinsScheduler";
			}
			else
			{
				htmlTopic = htmlTopic.ToLowerInvariant();
			}

			ATPlus.Html5Help.Instance.ShowHelp( chm, chmTopic, htmlTopic, appName);
		}

		private static HelpProvider _schedulerHelpProvider;

		/// <summary>
		/// Contains the HelpProvider instance used by the Scheduler and all Scheduler windows.
		/// </summary>
		public static HelpProvider SchedulerHelpProvider
		{
			get
			{
				if ( _schedulerHelpProvider == null )
				{
					_schedulerHelpProvider = new HelpProvider ();
					_schedulerHelpProvider.HelpNamespace = Resources.OlefinSchedHelpFile;
				}

				return _schedulerHelpProvider;
			}
		}

		/// <summary>
		/// Set the SchedulerHelpProvider help keyword value for the given control.
		/// </summary>
		/// <remarks>Used internally to associate a control with the given help topic identifier.</remarks>
		public static void SetSchedulerHelpTopic ( Control control, string helpTopic )
		{
			SchedulerHelpProvider.SetHelpNavigator ( control, HelpNavigator.TopicId );
			SchedulerHelpProvider.SetHelpKeyword ( control, helpTopic );
		}

		/// <summary>
		/// Display a specific topic for the Scheduler's HTML Help file.
		/// </summary>
		/// <param name="helpTopicId">Topic to display</param>
		public static void ShowSchedulerHelpTopic ( Control parent, string helpTopicId )
		{
			// Passes through the configurator path; ShowHelpTopic picks the scheduler help from
			// the product name, not from this call.
			ShowConfigHelpTopic( parent, helpTopicId);
		}

		/// <summary>
		/// Retrieve a populated instance of HelpFileSupport filled out with the configurator help file
		/// information.
		/// </summary>
		public static ATPlus.HelpFileSupport GetConfigHelpfileSupport ()
		{
			// The provider is shared, so controls registered through it keep their topics.
			ATPlus.HelpFileSupport helpFileSupport =
				new ATPlus.HelpFileSupport ();
			helpFileSupport.HelpProvider = ECHelpSupport.ConfigHelpProvider;
			helpFileSupport.HelpFile = Resources.OlefinConfigHelpFile;

			return helpFileSupport;
		}
	}
}
