using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Globalization;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// FurnaceType tht is created by reading EC result files
	/// </summary>
	public static class SimulatedFurnaceType
	{

		public static SimulationCase ReadSimulationSetFromFile ( string fileName )
		{
			// XPathDocument loads the whole file; a missing or malformed file throws here.
			return AddSimulationSetFromXmlDoc ( new XPathDocument ( fileName ) );
		}


		/// <summary>
		/// Adds a new SimulationCase by reading from the given XPath document.
		/// An unknown furnace type in the given document is added to the current
		/// list of known furnace types.
		/// </summary>
		/// <param name="xmlDoc"></param>
		/// <returns></returns>
		public static SimulationCase AddSimulationSetFromXmlDoc ( XPathDocument xmlDoc )
		{
			if ( xmlDoc == null ) return null;
			XPathNavigator nav = xmlDoc.CreateNavigator ();
			XPathNavigator simResultNav = nav.SelectSingleNode ( "//simulationResults" );
			XPathNavigator furnaceTypeNav = nav.SelectSingleNode ( "//furnaceType" );
			// Both the results element and a furnace type definition must be present, or null is
			// returned.
			if ( simResultNav == null || furnaceTypeNav == null ) return null;

			string caseName;
			bool unknownFType = false;
			string furnaceTypeName = simResultNav.GetAttribute ( "furnaceType", "" );
			caseName = simResultNav.GetAttribute( "simulationCase", "" );
			FurnaceType ft = ECSupport.GetFurnaceTypeByName ( furnaceTypeName );
			if ( ft == null )
			{
				if ( furnaceTypeNav != null )
				{
					using ( TextReader ft_rdr = new StringReader( furnaceTypeNav.OuterXml ) )
					{
						using ( XmlReader xml_rdr = XmlReader.Create( ft_rdr ) )
						{
							// An unknown type is built from the document and added to the global
							// list by ReadFromXml.
							ft = FurnaceType.ReadFromXml( xml_rdr );
						}
					}
				}
				if ( ft == null ) throw new ArgumentNullException( Properties.Resources.UnknownFurnaceType );
				unknownFType = true;
			}


			// Prelim repeat of furnace type case, but doing it here cleans up a lot of
			// downstream crud caused by a null simulation case below.
			SimulationCase simCase = null;
			if ( string.IsNullOrEmpty( caseName ) )
			{
				// No case name means the first case; an empty case list makes this indexer throw.
				simCase = ft.SimulationCases[0];
			}
			else
			{
				foreach ( SimulationCase curCase in ft.SimulationCases )
				{
					if ( 0 == string.Compare(caseName, curCase.Name, true, CultureInfo.InvariantCulture) )
					{
						simCase = curCase;
						break;
					}
				}
			}

			// A type just read from the file already has its cases, so they are only reloaded for
			// a known type.
			if ( !unknownFType )
			{
				// The name is quoted with the quote character it does not hold, so that it does not
				// close the XPath string literal.
				string quote = caseName.Contains( "\"" ) ? "'" : "\"";
				XPathNavigator caseNav = furnaceTypeNav.SelectSingleNode( "simulationCase[@name=" + quote + caseName + quote + "]" );
				if ( caseNav != null )
				{
					if ( simCase == null ) simCase = ft.NewSimulationCase();
					using ( TextReader case_rdr = new StringReader( caseNav.OuterXml ) )
					{
						using ( XmlReader xml_rdr = XmlReader.Create( case_rdr ) )
						{
							simCase.ReadFromXml( xml_rdr );
							// Loading from a result file is not a user edit, so the case is marked
							// clean.
							simCase.IsDirty = false;
						}
					}
				}
			}

			if ( simCase == null ) throw new ArgumentNullException( Properties.Resources.UnknowSimulationCase );
			simCase.ReadSimulationSetFromNavigator( simResultNav );
            string validSimulation = simResultNav.GetAttribute("validSimulation", "");
            // A missing attribute counts as valid; any value other than true or false makes
            // bool.Parse throw.
            simCase.IsValidSimulation = string.IsNullOrEmpty(validSimulation)|| bool.Parse(validSimulation);
            return simCase;
		}
	}
}
