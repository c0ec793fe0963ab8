using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// ECSupport holds the application-wide lists (furnace types, feedstock types, furnace banks)
    /// and reads the simulator's specification, SpyroSpecification.xml beside the library: its
    /// settings from the root element, the component, input and output entries, the derived
    /// inputs (calcParams) and the functions.
    /// </summary>
    public static class ECSupport
    {
        private const string SpecificationFile = "SpyroSpecification.xml";
        private const string CallerProgram = "LanmeTiaSpyroCaller.exe";

        private static BindingList<FurnaceType> _furnaceTypeList = new BindingList<FurnaceType>();
        private static BindingList<FeedstockType> _feedstockTypeList = new BindingList<FeedstockType>();
        private static BindingList<FurnaceBank> _furnaceBankList = new BindingList<FurnaceBank>();
        private static List<SpyroIOParam> _spyroInputs;
        private static List<SpyroIOParam> _spyroOutputs;
        private static List<SpyroIOParam> _calcParamsList;
        private static List<FunctionParam> _functionParams;
        private static SPSLGeometryCollection _spslGeometries;
        private static string _spyroDllName;
        private static XPathDocument _specification;
        private static SRSpyroWrapper _spyroWrapper;

        #region Lists

        public static BindingList<FurnaceType> FurnaceTypeList
        {
            get { return _furnaceTypeList; }
        }

        public static BindingList<FeedstockType> FeedstockTypeList
        {
            get { return _feedstockTypeList; }
        }

        public static BindingList<FurnaceBank> FurnaceBankList
        {
            get { return _furnaceBankList; }
        }

        /// <summary>
        /// The furnace type of that name, ignoring case, or null.
        /// </summary>
        public static FurnaceType GetFurnaceTypeByName(string name)
        {
            foreach (FurnaceType furnaceType in _furnaceTypeList)
            {
                if (string.Compare(furnaceType.Name, name, true, CultureInfo.InvariantCulture) == 0)
                    return furnaceType;
            }
            return null;
        }

        /// <summary>
        /// The feedstock type of that name, ignoring case, or null.
        /// </summary>
        public static FeedstockType GetFeedstockTypeByName(string name)
        {
            foreach (FeedstockType feedstockType in _feedstockTypeList)
            {
                if (string.Compare(feedstockType.Name, name, true, CultureInfo.InvariantCulture) == 0)
                    return feedstockType;
            }
            return null;
        }

        /// <summary>
        /// Reads what FurnaceType.WriteFeedstockTypeList writes. Each feedstock type is found or
        /// added in FeedstockTypeList and added to the furnace type; each feedstock is added to its
        /// type when it is new.
        /// </summary>
        public static void ReadFeedstocks(XmlReader feedstocksByType, bool forceNew, FurnaceType furnaceType)
        {
            if (feedstocksByType == null)
                return;

            while (feedstocksByType.ReadToFollowing("feedstockType"))
            {
                string name = feedstocksByType.GetAttribute("name");
                FeedstockType feedstockType = GetFeedstockTypeByName(name);
                if (feedstockType == null)
                {
                    feedstockType = new FeedstockType(name);
                    feedstockType.Description = feedstocksByType.GetAttribute("description") ?? string.Empty;
                    _feedstockTypeList.Add(feedstockType);
                }
                if (furnaceType != null)
                    furnaceType.AddFeedstockType(feedstockType);

                using (XmlReader feedstocks = feedstocksByType.ReadSubtree())
                {
                    SRFeedstock feedstock;
                    while ((feedstock = SRFeedstock.ReadFromXml(feedstocks, forceNew)) != null)
                    {
                        feedstockType.AddFeedstock(feedstock);
                    }
                }
            }
        }

        #endregion

        #region Specification

        private static string SpecificationPath
        {
            get { return Support.RelativeFile(Assembly.GetExecutingAssembly(), SpecificationFile); }
        }

        public static XmlReader CreateSpyroSpecificationXmlReader()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            return XmlReader.Create(SpecificationPath, settings);
        }

        /// <summary>
        /// The specification is loaded once: SpyroVersion is read for every component that is
        /// checked.
        /// </summary>
        public static XPathNavigator CreateSpyroSpecificationXPathNavigator()
        {
            if (_specification == null)
                _specification = new XPathDocument(SpecificationPath);
            return _specification.CreateNavigator();
        }

        /// <summary>
        /// An attribute of the specification's root element, empty when absent.
        /// </summary>
        private static string SpecificationAttribute(string name)
        {
            return CreateSpyroSpecificationXPathNavigator().SelectSingleNode("spyroSpecification").GetAttribute(name, string.Empty);
        }

        /// <summary>
        /// Reads the elements of that name that follow each other, from the first one in the file,
        /// or from the first child of the named parent when one is given.
        /// </summary>
        private static List<SpyroIOParam> ReadIOParams(string parent, string name)
        {
            List<SpyroIOParam> list = new List<SpyroIOParam>();
            using (XmlReader reader = CreateSpyroSpecificationXmlReader())
            {
                if ((parent == null || reader.ReadToFollowing(parent)) && reader.ReadToFollowing(name))
                {
                    do
                    {
                        SpyroIOParam param = new SpyroIOParam();
                        param.ReadFromXML(reader);
                        list.Add(param);
                    }
                    while (reader.ReadToNextSibling(name));
                }
            }
            return list;
        }

        /// <summary>
        /// The simulator's inputs, the top-level input elements.
        /// </summary>
        public static ICollection<SpyroIOParam> SpyroInputs
        {
            get
            {
                if (_spyroInputs == null)
                    _spyroInputs = ReadIOParams(null, "input");
                return _spyroInputs;
            }
        }

        /// <summary>
        /// The simulator's outputs: the output elements, then one OutputComponent entry per
        /// component at its output index.
        /// </summary>
        public static ICollection<SpyroIOParam> SpyroOutputs
        {
            get
            {
                if (_spyroOutputs == null)
                {
                    List<SpyroIOParam> outputs = ReadIOParams(null, "output");
                    foreach (ComponentEntry component in new ComponentList().Components)
                    {
                        outputs.Add(new SpyroIOParam(component.Component, component.OutputIndex, component.Description, ParamType.OutputComponent));
                    }
                    _spyroOutputs = outputs;
                }
                return _spyroOutputs;
            }
        }

        /// <summary>
        /// The derived inputs written with each run, calcParams/input, indexed into the outputs.
        /// </summary>
        public static ICollection<SpyroIOParam> CalcParamsList
        {
            get
            {
                if (_calcParamsList == null)
                    _calcParamsList = ReadIOParams("calcParams", "input");
                return _calcParamsList;
            }
        }

        /// <summary>
        /// The performance functions, functions/function.
        /// </summary>
        public static ICollection<FunctionParam> FunctionParams
        {
            get
            {
                if (_functionParams == null)
                {
                    _functionParams = new List<FunctionParam>();
                    using (XmlReader reader = CreateSpyroSpecificationXmlReader())
                    {
                        if (reader.ReadToFollowing("functions") && reader.ReadToDescendant("function"))
                        {
                            do
                            {
                                FunctionParam function = new FunctionParam();
                                function.ReadFromXML(reader);
                                _functionParams.Add(function);
                            }
                            while (reader.ReadToNextSibling("function"));
                        }
                    }
                }
                return _functionParams;
            }
        }

        public static SpyroIOParam GetSpyroIOEntryByKey(ICollection<SpyroIOParam> list, string key)
        {
            foreach (SpyroIOParam param in list)
            {
                if (param.Key == key)
                    return param;
            }
            return null;
        }

        /// <summary>
        /// The 1-based simulator index of the key, or 0 when the key is unknown.
        /// </summary>
        public static int GetIOValueByKey(ICollection<SpyroIOParam> list, string key)
        {
            SpyroIOParam param = GetSpyroIOEntryByKey(list, key);
            return param == null ? 0 : param.SpyroIndex;
        }

        /// <summary>
        /// The key at the 1-based simulator index, or null.
        /// </summary>
        public static string GetIOKeyByValue(ICollection<SpyroIOParam> list, int index)
        {
            foreach (SpyroIOParam param in list)
            {
                if (param.SpyroIndex == index)
                    return param.Key;
            }
            return null;
        }

        #endregion

        #region Simulator settings

        public static string SpyroVersion
        {
            get { return SpecificationAttribute("version"); }
        }

        /// <summary>
        /// KTI or SPSL.
        /// </summary>
        public static string SpyroType
        {
            get { return SpecificationAttribute("type"); }
        }

        public static string SpyroEntryName
        {
            get { return SpecificationAttribute("entryName"); }
        }

        public static bool SpyroIsDouble
        {
            get { return string.Compare(SpecificationAttribute("isDouble"), "true", true, CultureInfo.InvariantCulture) == 0; }
        }

        /// <summary>
        /// The simulator's DLL beside the library.
        /// </summary>
        public static string SpyroSourceDllName
        {
            get { return Support.RelativeFile(Assembly.GetExecutingAssembly(), SpecificationAttribute("dllName")); }
        }

        /// <summary>
        /// The simulator's DLL that is run; the source DLL until CopySpyroToWorkingFolder sets it
        /// to the working folder's copy.
        /// </summary>
        public static string SpyroDllName
        {
            get { return _spyroDllName ?? SpyroSourceDllName; }
            set { _spyroDllName = value; }
        }

        public static string SpyroLicenceName
        {
            get { return Support.RelativeFile(Assembly.GetExecutingAssembly(), SpecificationAttribute("licenceFile")); }
        }

        public static string SpyroKtiGeomName
        {
            get { return Support.RelativeFile(Assembly.GetExecutingAssembly(), SpecificationAttribute("geometryFile")); }
        }

        /// <summary>
        /// The folder of the SPSL geometries, spslGeometries/@path beside the library.
        /// </summary>
        public static string SpyroSPSLGeomPath
        {
            get
            {
                XPathNavigator geometries = CreateSpyroSpecificationXPathNavigator().SelectSingleNode("spyroSpecification/spslGeometries");
                return Support.RelativeFile(Assembly.GetExecutingAssembly(), geometries == null ? string.Empty : geometries.GetAttribute("path", string.Empty));
            }
        }

        public static IEnumerable<string> SpyroSPSLGeometryFiles
        {
            get
            {
                List<string> files = new List<string>();
                XPathNodeIterator iterator = CreateSpyroSpecificationXPathNavigator().Select("spyroSpecification/spslGeometries/spslGeometry");
                while (iterator.MoveNext())
                    files.Add(iterator.Current.GetAttribute("filename", string.Empty));
                return files;
            }
        }

        public static SPSLGeometryCollection SPSLGeometries
        {
            get
            {
                if (_spslGeometries == null)
                {
                    _spslGeometries = new SPSLGeometryCollection();
                    foreach (string file in SpyroSPSLGeometryFiles)
                    {
                        SPSLGeometry geometry = new SPSLGeometry();
                        geometry.Filename = file;
                        geometry.OnDisk = File.Exists(geometry.FullPath);
                        _spslGeometries.Add(geometry);
                    }
                }
                return _spslGeometries;
            }
        }

        public static string SpyroLogFile
        {
            get { return Path.Combine(SRSpyroWrapper.SpyroWorkingFolder, "spyro.log"); }
        }

        /// <summary>
        /// True when the simulator's caller program stands beside the library.
        /// </summary>
        public static bool SpyroAvailable
        {
            get { return File.Exists(Support.RelativeFile(Assembly.GetExecutingAssembly(), CallerProgram)); }
        }

        /// <summary>
        /// One wrapper, made on first use.
        /// </summary>
        public static SRSpyroWrapper SpyroWrapper
        {
            get
            {
                if (_spyroWrapper == null)
                    _spyroWrapper = new SRSpyroWrapper();
                return _spyroWrapper;
            }
        }

        /// <summary>
        /// Copies a file that exists, overwriting the destination only when asked; a missing
        /// source is left alone.
        /// </summary>
        public static void CopyFile(string source, string destination, bool overwrite)
        {
            if (File.Exists(source) && (overwrite || !File.Exists(destination)))
                File.Copy(source, destination, true);
        }

        #endregion
    }
}
