/*
 * Tests that split definitions load from a file beside the running program or from a given path,
 * and that component lumping written to XML reads back the same. Split definitions are checked
 * through the file the default constructor picks up and through Refresh with a path, with null and
 * with a missing file. Lumping goes through the static ComponentList.LumpingList, which each read
 * replaces, so the test restores it in a finally block. The xUnit collection keeps these tests
 * from running in parallel with others in "Library".
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace BelneLia.Ethylene.Common.Tests
{
  /// <summary>
  /// Split definitions read beside the running program, and the component lumping written and
  /// read back.
  /// </summary>
  [Collection("Library")]
  public class SplitAndLumpingTests
  {
    [Fact]
    public void SplitDefinitionsReadBesideTheProgramAndRefresh()
    {
      // The parameterless constructor reads this file, so the test writes it before constructing
      // anything.
      string beside = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "SplitDefinitions.xml");
      string other = Path.Combine(Path.GetTempPath(), "SplitAndLumpingTests-" + Guid.NewGuid() + ".xml");
      File.WriteAllText(beside, "<splitDefinitions>" +
        "<splitDefinition name='C4 cut'><split component='B1' value='0.25' convertFromComponent='BD13' conversionValue='0.5'/><split component='C4H10'/></splitDefinition>" +
        "<splitDefinition name='Nothing'/>" +
        "<splitDefinition name='Ethane'><split component='C2H6' value='1'/></splitDefinition></splitDefinitions>");
      File.WriteAllText(other, "<splitDefinitions><splitDefinition name='Other'><split component='H2' value='2.5'/></splitDefinition></splitDefinitions>");
      try
      {
        SplitDefinitions splits = new SplitDefinitions();
        Assert.True(splits.IsValid);
        // The definition "Nothing" has no splits and is left out, so only two names remain.
        Assert.Equal(new[] { "C4 cut", "Ethane" }, splits.Select(d => d.Name));
        Split first = splits[0][0];
        Assert.Equal(new object[] { "B1", 0.25, "BD13", 0.5 }, new object[] { first.Component, first.Value, first.ConvertFromComponent, first.ConversionValue });
        // A split with no attributes other than component reads as zero values and an empty
        // conversion component.
        Assert.Equal(new object[] { "C4H10", 0.0, "", 0.0 }, new object[] { splits[0][1].Component, splits[0][1].Value, splits[0][1].ConvertFromComponent, splits[0][1].ConversionValue });

        splits.Refresh(other);
        // The nested Single checks show that Refresh replaces the earlier definitions rather than
        // adding to them: exactly one definition with one split of 2.5.
        Assert.Equal(2.5, Assert.Single(Assert.Single(splits)).Value);
        // A null path goes back to the file beside the program, which gives the two definitions
        // again.
        splits.Refresh(null);
        Assert.Equal(2, splits.Count);
        splits.Refresh(other + ".missing");
        // A path that does not exist leaves the instance invalid instead of throwing.
        Assert.False(splits.IsValid);
      }
      finally
      {
        File.Delete(beside);
        File.Delete(other);
      }
      // Once the file beside the program is deleted, a new instance has no definitions.
      Assert.Empty(new SplitDefinitions());
    }

    [Fact]
    public void SplitValuesWithADecimalCommaAreRefused()
    {
      string file = Path.Combine(Path.GetTempPath(), "SplitAndLumpingTests-" + Guid.NewGuid() + ".xml");
      try
      {
        foreach (string split in new[] { "value='0,5'", "value='0.5' conversionValue='0,5'" })
        {
          File.WriteAllText(file, "<splitDefinitions><splitDefinition name='Comma'><split component='H2' " + split + "/></splitDefinition></splitDefinitions>");
          // Numbers must use a decimal point; a comma in either value or conversionValue throws.
          Assert.Throws<FormatException>(() => new SplitDefinitions().Refresh(file));
        }
      }
      finally
      {
        File.Delete(file);
      }
    }

    private static string WriteLumping()
    {
      StringBuilder text = new StringBuilder();
      // Disposing the writer flushes it, so the text is complete before ToString.
      using (XmlWriter writer = XmlWriter.Create(text))
        ComponentList.WriteLumpingToXml(writer);
      return text.ToString();
    }

    private static void ReadLumping(string xml)
    {
      ComponentList.ReadLumpingFromXml(XmlReader.Create(new StringReader(xml)));
    }

    [Fact]
    public void LumpingReadsBackWhatItWrote()
    {
      try
      {
        ComponentList list = ComponentList.LumpingList;
        ComponentEntry lump = new ComponentEntry();
        lump.IsALump = true;
        lump.Component = "C4LUMP";
        lump.Description = "Butenes";
        foreach (string name in new[] { "BD13", "B1" })
        {
          ComponentEntry child = list.GetComponentByName(name);
          // Each child leaves the top-level list before it joins the lump, with fractions 0.25 for
          // BD13 and 0.75 for B1.
          list.RemoveComponent(child);
          child.IsLumped = true;
          child.ComponentFraction = name == "B1" ? 0.75 : 0.25;
          lump.AddChild(child);
        }
        list.AddComponent(lump);
        // A name already in use is refused unless it belongs to the lump being checked.
        Assert.False(ComponentList.IsValidLumpName("C4LUMP", null));
        Assert.True(ComponentList.IsValidLumpName("C4LUMP", lump));
        Assert.False(ComponentList.IsValidLumpName("INVC", null));

        string xml = WriteLumping();
        ReadLumping(xml);
        ComponentList read = ComponentList.LumpingList;
        // Reading builds a new list rather than changing the old one.
        Assert.NotSame(list, read);
        Assert.Equal(127, read.Components.Count);
        Assert.Equal(1, read.NumberOfLumps);
        ComponentEntry readLump = read.Components.Last();
        Assert.Equal("Butenes", readLump.Description);
        Assert.Equal(new[] { "BD13:0.25", "B1:0.75" }, readLump.ChildComponents.Select(c => c.Component + ":" + c.ComponentFraction));
        // Lookup by child name ignores case: "b1" finds the lump.
        Assert.Same(readLump, read.GetParentLumpByComponentName("b1"));
        Assert.True(read.GetComponentByName("B1").IsLumped);
        // Writing again gives the same text, so the round trip is stable.
        Assert.Equal(xml, WriteLumping());
        // Component elements after the lumping section are not part of it.
        ReadLumping("<study>" + xml.Substring(xml.IndexOf("<componentLumping")) + "<component name=\"XX\" isALump=\"False\"/></study>");
        Assert.Equal(xml, WriteLumping());

        string unknownChild = xml.Replace("childComponent name=\"B1\"", "childComponent name=\"B9\"");
        // An unknown child throws, naming both the child and its lump.
        Assert.Contains("'B9' for 'C4LUMP'", Assert.Throws<InvalidDataException>(() => ReadLumping(unknownChild)).Message);
        string lumpChild = xml.Replace("childComponent name=\"B1\" isALump=\"false\"", "childComponent name=\"B1\" isALump=\"true\"");
        Assert.Throws<InvalidDataException>(() => ReadLumping(lumpChild));
        // An unknown top-level name throws ArgumentNullException that names it.
        Assert.Contains("'XX'", Assert.Throws<ArgumentNullException>(() => ReadLumping(xml.Replace("name=\"H2\"", "name=\"XX\""))).Message);
        ComponentList kept = ComponentList.LumpingList;
        // An empty lumping section leaves the current list in place.
        ReadLumping("<componentLumping/>");
        Assert.Same(kept, ComponentList.LumpingList);
      }
      finally
      {
        // Runs whether or not the asserts pass, replacing the shared list with one read from a
        // section that declares no lump.
        ReadLumping("<componentLumping><component name='H2' isALump='False'/></componentLumping>");
      }
    }
  }
}
