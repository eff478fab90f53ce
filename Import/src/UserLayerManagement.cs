/*
 * Learns which layer type (Cut, Attach or Ignore) to suggest for a layer item by keeping weighted
 * tallies, one set per customer and one set overall, and stores them as an XML fragment.
 * UpdateWithLayerAssignment feeds a chosen assignment into the current customer's list when
 * CustomerID is set, and always into the overall list. GetLayerAssignment checks the customer list
 * first, then the overall list, and returns the type whose tally is strictly the largest.
 * SaveToStore and LoadFromStore write and read the same fixed element layout, and loading replaces
 * all in-memory state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Import
{
  public class UserLayerManagement
  {
    /// <summary>
    /// Keyed by CustomerID. UpdateWithLayerAssignment only adds an entry when no existing one
    /// Equals the item.
    /// </summary>
    Dictionary<String, List<LayerColourItemWithStats>> _customerLayerAssignments = new Dictionary<string, List<LayerColourItemWithStats>>();
    List<LayerColourItemWithStats> _overallLayerAssignments = new List<LayerColourItemWithStats>();

    /// <summary>
    /// A null or empty value makes both lookup and update use only the overall list.
    /// </summary>
    public String CustomerID { get; set; }

    public LayerColorSettings GetLayerAssignments()
    {
      LayerColorSettings lcs = new LayerColorSettings();
      // Only the overall entries are returned; per-customer tallies are not included.
      lcs.LayerColorItems.AddRange(_overallLayerAssignments.Select(x => x._layerColorItem).ToList());
      return lcs;
    }

    public LayerColorItem.LayerType? GetLayerAssignment(LayerColorItem lciToMatch)
    {
      LayerColourItemWithStats lciMatched = null;
      if (!String.IsNullOrEmpty(CustomerID))
      {
        if (_customerLayerAssignments.ContainsKey(CustomerID))  //Not important if it isn't
        {
          // The first entry whose item Equals the query wins.
          foreach (LayerColourItemWithStats lws in _customerLayerAssignments[CustomerID]) //Will return the first matching
          {
            if (lws._layerColorItem.Equals(lciToMatch))
            {
              lciMatched = lws;
              break;
            }
          }
        }
      }

      // The overall list is used only when the customer list has no match. A customer match with
      // tied tallies does not fall back to it and yields null.
      if (lciMatched == null)
      {
        foreach (LayerColourItemWithStats lws in _overallLayerAssignments) //Will return the first matching
        {
          if (lws._layerColorItem.Equals(lciToMatch))
          {
            lciMatched = lws;
            break;
          }
        }
      }

      LayerColorItem.LayerType? assignment = null;
      if (lciMatched != null)
      {
        // The winning type must beat both other tallies strictly. Example: cut 4, attach 4, ignore
        // 0 matches no branch and returns null.
        if (lciMatched._cutCount > lciMatched._attachCount && lciMatched._cutCount > lciMatched._ignoreCount)
        {
          assignment = LayerColorItem.LayerType.Cut;
        }
        else if (lciMatched._attachCount > lciMatched._cutCount && lciMatched._attachCount > lciMatched._ignoreCount)
        {
          assignment = LayerColorItem.LayerType.Attach;
        }
        else if (lciMatched._ignoreCount > lciMatched._cutCount && lciMatched._ignoreCount > lciMatched._attachCount)
        {
          assignment = LayerColorItem.LayerType.Ignore;
        }
      }

      return assignment;
    }

    public void UpdateWithLayerAssignment(LayerColorItem lci)
    {
      if (!String.IsNullOrEmpty(CustomerID))
      {
        if (!_customerLayerAssignments.ContainsKey(CustomerID))
        {
          _customerLayerAssignments.Add(CustomerID, new List<LayerColourItemWithStats>());
        }
        List<LayerColourItemWithStats> layerAssignStats = _customerLayerAssignments[CustomerID];

        LayerColourItemWithStats lciMatched = null;
        foreach (LayerColourItemWithStats lws in layerAssignStats)
        {
          if (lws._layerColorItem.Equals(lci))
          {
            lciMatched = lws;
            break;
          }
        }

        // An entry is added even when the assignment matches none of the three types, in which
        // case its counts stay at zero.
        if (lciMatched == null)
        {
          lciMatched = new LayerColourItemWithStats();
          lciMatched._layerColorItem = lci.Clone();
          layerAssignStats.Add(lciMatched);
        }

        //Double weight current assignment, shift others down by one - at Max 50
        if (lci.LayerAssignment == LayerColorItem.LayerType.Ignore)
        {
          // Example on a new entry: choosing Cut gives cut 2, with ignore and attach at -1 clamped
          // to 0. After 25 Cut choices cut reaches 50; one Attach then gives attach 2 and cut 49,
          // so Cut still wins.
          lciMatched._ignoreCount += 2;
          lciMatched._cutCount--;
          lciMatched._attachCount--;
        }
        else if (lci.LayerAssignment == LayerColorItem.LayerType.Cut)
        {
          lciMatched._cutCount += 2;
          lciMatched._ignoreCount--;
          lciMatched._attachCount--;
        }
        else if (lci.LayerAssignment == LayerColorItem.LayerType.Attach)
        {
          lciMatched._attachCount += 2;
          lciMatched._cutCount--;
          lciMatched._ignoreCount--;
        }

        // Clamping after every update keeps each tally within 0 to 50.
        lciMatched.CheckStatsForBounds();
      }


      // The overall list is updated whether or not a customer is set.
      LayerColourItemWithStats lciOverallMatched = null;
      foreach (LayerColourItemWithStats lws in _overallLayerAssignments)
      {
        if (lws._layerColorItem.Equals(lci))
        {
          lciOverallMatched = lws;
          break;
        }
      }

      if (lciOverallMatched == null)
      {
        lciOverallMatched = new LayerColourItemWithStats();
        lciOverallMatched._layerColorItem = lci.Clone();
        _overallLayerAssignments.Add(lciOverallMatched);
      }

      //Double weight current assignment, shift others down by one - at Max 50
      if (lci.LayerAssignment == LayerColorItem.LayerType.Ignore)
      {
        lciOverallMatched._ignoreCount += 2;
        lciOverallMatched._cutCount--;
        lciOverallMatched._attachCount--;
      }
      else if (lci.LayerAssignment == LayerColorItem.LayerType.Cut)
      {
        lciOverallMatched._cutCount += 2;
        lciOverallMatched._ignoreCount--;
        lciOverallMatched._attachCount--;
      }
      else if (lci.LayerAssignment == LayerColorItem.LayerType.Attach)
      {
        lciOverallMatched._attachCount += 2;
        lciOverallMatched._cutCount--;
        lciOverallMatched._ignoreCount--;
      }

      lciOverallMatched.CheckStatsForBounds();
    }

    public void SaveToStore(Stream stream)
    {
      XmlWriterSettings xmlWriteSettings = new XmlWriterSettings();
      // Fragment conformance lets the writer emit LayerSettings as a bare fragment.
      xmlWriteSettings.ConformanceLevel = ConformanceLevel.Fragment;
      using (XmlWriter xmlWriter = XmlWriter.Create(stream, xmlWriteSettings))
      {
        // Layout: LayerSettings holds General/Assignments with LayerStat entries, then Users with
        // one User per id, each holding Assignments with LayerStat entries.
        xmlWriter.WriteStartElement("LayerSettings");

        xmlWriter.WriteStartElement("General");
        xmlWriter.WriteStartElement("Assignments");

        foreach (LayerColourItemWithStats lws in _overallLayerAssignments)
        {
          lws.WriteXML(xmlWriter);
        }

        xmlWriter.WriteEndElement();
        xmlWriter.WriteEndElement();

        xmlWriter.WriteStartElement("Users");
        foreach (String customerId in _customerLayerAssignments.Keys)
        {
          xmlWriter.WriteStartElement("User");
          xmlWriter.WriteAttributeString("id", customerId);

          List<LayerColourItemWithStats> llci = _customerLayerAssignments[customerId];
          xmlWriter.WriteStartElement("Assignments");
          foreach (LayerColourItemWithStats lws in llci)
          {
            lws.WriteXML(xmlWriter);
          }
          xmlWriter.WriteEndElement();

          xmlWriter.WriteEndElement();
        }
        xmlWriter.WriteEndElement();

        xmlWriter.WriteEndElement();
      }
    }

    public void LoadFromStore(Stream stream)
    {
      // Existing data is discarded even if reading later fails partway through.
      _customerLayerAssignments.Clear();
      _overallLayerAssignments.Clear();

      XmlReaderSettings xmlReadSettings = new XmlReaderSettings();
      xmlReadSettings.ConformanceLevel = ConformanceLevel.Fragment;
      using (XmlReader xmlReader = XmlReader.Create(stream, xmlReadSettings))
      {
        // The fixed sequence of Read calls expects the unindented layout that SaveToStore writes;
        // whitespace nodes between elements would shift every step.
        xmlReader.Read();
        xmlReader.Read(); //<LayerSettings>
        xmlReader.Read();
        // After three Reads the reader is on the General Assignments element. An empty list is
        // written as a self-closing element, so the loop is skipped.
        if (!xmlReader.IsEmptyElement)
        {
          xmlReader.Read();
          // Each LayerColourItemWithStats.ReadXML call consumes one LayerStat, and the loop stops
          // at the closing Assignments tag.
          while (xmlReader.NodeType != XmlNodeType.EndElement)
          {
            LayerColourItemWithStats lws = new LayerColourItemWithStats();
            lws.ReadXML(xmlReader);
            _overallLayerAssignments.Add(lws);
          }
        }

        // Moves past the end of General and onto Users.
        xmlReader.Read();
        xmlReader.Read();
        if (!xmlReader.IsEmptyElement)
        {
          xmlReader.Read();
          // Each pass starts on a User element and stops at the closing Users tag.
          while (xmlReader.NodeType != XmlNodeType.EndElement)
          {
            String id = xmlReader.GetAttribute("id");
            // A repeated id adds to the same list instead of replacing it.
            if (!_customerLayerAssignments.ContainsKey(id))
            {
              _customerLayerAssignments.Add(id, new List<LayerColourItemWithStats>());
            }

            // Moves from User onto its Assignments element.
            xmlReader.Read();
            if (!xmlReader.IsEmptyElement)
            {
              xmlReader.Read();
              while (xmlReader.NodeType != XmlNodeType.EndElement)
              {
                LayerColourItemWithStats lws = new LayerColourItemWithStats();
                lws.ReadXML(xmlReader);
                _customerLayerAssignments[id].Add(lws);
              }
              // Steps past the closing Assignments tag; the Read that follows moves past User to
              // the next User or the end of Users.
              xmlReader.Read();
            }
            xmlReader.Read();
          }
        }
      }
    }
  }
}
