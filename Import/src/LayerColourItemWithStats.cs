/*
 * Pairs one LayerColorItem with cut, attach and ignore tallies and saves them as a LayerStat XML
 * element whose count attributes use invariant-culture integers. ReadXML reads that same layout
 * back, and CheckStatsForBounds keeps each tally within 0 to 50.
 */
using System;
using System.Xml;

namespace Import
{
  class LayerColourItemWithStats
  {
    internal LayerColorItem _layerColorItem;
    internal Int32 _cutCount = 0;
    internal Int32 _attachCount = 0;
    internal Int32 _ignoreCount = 0;

    internal void WriteXML(XmlWriter writer)
    {
      writer.WriteStartElement("LayerStat");
      writer.WriteAttributeString("Cut", _cutCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteAttributeString("Attach", _attachCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
      writer.WriteAttributeString("Ignore", _ignoreCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
      _layerColorItem.WriteXML(writer, false);
      writer.WriteEndElement();
    }

    internal void ReadXML(XmlReader reader)
    {
      String sCutCount = reader.GetAttribute("Cut");
      String sAttachCount = reader.GetAttribute("Attach");
      String sIgnoreCount = reader.GetAttribute("Ignore");
      // int.Parse throws if an attribute is missing or is not an integer, so each of the three
      // attributes must be present.
      _cutCount = int.Parse(sCutCount, System.Globalization.CultureInfo.InvariantCulture);
      _attachCount = int.Parse(sAttachCount, System.Globalization.CultureInfo.InvariantCulture);
      _ignoreCount = int.Parse(sIgnoreCount, System.Globalization.CultureInfo.InvariantCulture);

      // The attributes are read first because this Read leaves the LayerStat element and moves
      // onto the nested layer item that LayerColorItem.ReadXML starts from.
      reader.Read();

      LayerColorItem lci = new LayerColorItem();
      lci.ReadXML(reader, false);
      _layerColorItem = lci;
      // The loops in UserLayerManagement.LoadFromStore need the reader to end on the next
      // LayerStat or on the enclosing end element.
      reader.Read();
    }

    /// <summary>
    /// Clamps each tally on its own, for example a cut count of 52 becomes 50 and an attach count
    /// of -1 becomes 0.
    /// </summary>
    internal void CheckStatsForBounds()
    {
      if (_cutCount > 50)
      {
        _cutCount = 50;
      }
      else if (_cutCount < 0)
      {
        _cutCount = 0;
      }

      if (_attachCount > 50)
      {
        _attachCount = 50;
      }
      else if (_attachCount < 0)
      {
        _attachCount = 0;
      }

      if (_ignoreCount > 50)
      {
        _ignoreCount = 50;
      }
      else if (_ignoreCount < 0)
      {
        _ignoreCount = 0;
      }
    }
  }
}
