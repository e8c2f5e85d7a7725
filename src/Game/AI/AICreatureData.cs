/*
 * Per-creature AI settings stored in XML under a spawn id: a mode and an optional list of nav node
 * ids that form a move zone. IsPathReversing is runtime state and is not saved.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[System.Serializable]
public class AICreatureData
{
    [XmlAttribute("id")]
    public int SpawnID;
    [XmlAttribute("name")]
    public string Name;
    [XmlAttribute("mode")]
    public AICreatureMode Mode;
    public List<int> NavNodeIds;

    public AICreatureData()
    {}

    [XmlIgnore]
    public bool HasMoveZone { get { return NavNodeIds != null && NavNodeIds.Count > 0; } }
    [XmlIgnore]
    public bool IsPathReversing { get; set; }
}
