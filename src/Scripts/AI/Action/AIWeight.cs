/*
 * Keeps a table of integer AI weights, one per AIWeightType, with a cached sum, and reads and
 * writes that table as one text node of alternating type and value tokens separated by commas.
 * SetWeight marks the cached sum stale, so the next TotalWeight read adds the table up again.
 * ReadXml fills the table and then pads every AIWeightType with 0, so later lookups find each key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

[System.Serializable]
public class AIWeight : IXmlSerializable
{
	private Dictionary<AIWeightType, int> _weights;
	private int _totalWeight;
	/// <summary>
	/// Starts true, so the first TotalWeight read after construction or ReadXml computes the sum
	/// from the table.
	/// </summary>
	private bool _isDirty = true;
	
	public Dictionary<AIWeightType, int> Weights
	{
		get { return _weights; }
	}
	public int TotalWeight
	{
		get
		{
			if (_isDirty)
				CalculateTotalWeight ();
			return _totalWeight;
		}
	}

	public AIWeight ()
	{
		_weights = new Dictionary<AIWeightType, int> ();
	}

	public void SetWeight (AIWeightType type, int value)
	{
		// Values are clamped to -100..100, so SetWeight(type, 250) stores 100.
		_weights[type] = Mathf.Clamp (value, -100, 100);
		_isDirty       = true;
	}
	public int GetWeight (AIWeightType type)
	{
		// A missing type is inserted as 0, which leaves the total unchanged.
		if (!_weights.ContainsKey (type))
			_weights.Add (type, 0);
		return _weights[type];
	}
	private void AddMissingWeights ()
	{
		Array values = Enum.GetValues(typeof(AIWeightType));
		foreach(AIWeightType type in values)
		{
			if(!_weights.ContainsKey(type))
				_weights.Add(type, 0);
		}
	}
	private void CalculateTotalWeight ()
	{
		_totalWeight = 0;
		foreach (KeyValuePair<AIWeightType, int> pair in Weights)
			_totalWeight += pair.Value;
		_isDirty = false;
	}
	#region XML
	public XmlSchema GetSchema ()
	{
		return null;
	}
	#region Read
	public void ReadXml (XmlReader reader)
	{
	    string input = reader.ReadString ();
		if (string.IsNullOrEmpty (input))
		{
			AddMissingWeights ();
			return;
		}
		input = input.Trim ();
		char[] separators = {
			' ',
			','};
		List<string> list = new List<string> (input.Split (separators, System.StringSplitOptions.RemoveEmptyEntries));
		_totalWeight      = 0;
		// Tokens are read in pairs, and an odd trailing token is ignored. Example: "3,10,5,-20,"
		// gives pairs (3,10) and (5,-20) and a total of -10. Enum.Parse accepts both enum names
		// and the numeric form that WriteXml writes.
		for (int i = 0; i < list.Count - 1; i += 2)
		{
			try
			{
				string        type = list[i];
				AIWeightType  key  = (AIWeightType) Enum.Parse (typeof(AIWeightType), type);
				int value          = Int32.Parse (list[i + 1]);
				_totalWeight += value;
				_weights.Add (key, value);
			}
			catch (Exception e)
			{
				// A bad name, a bad number or a type already in the table throws above; the
				// exception is logged and only that pair is skipped.
				Debug.LogException (e);
			}
		}
		AddMissingWeights ();
	}
	#endregion
	#region Write
	public void WriteXml (XmlWriter writer)
	{
		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		SortedDictionary <AIWeightType, int> _sortedWeights = new SortedDictionary<AIWeightType, int>(_weights);
		foreach(KeyValuePair<AIWeightType, int> pair in _sortedWeights)
		{
			// Zero entries are left out because ReadXml restores missing types as 0. Keys are
			// written as integers in enum order, and the trailing comma is dropped by the reader's
			// RemoveEmptyEntries.
			if (pair.Value == 0) continue;
			builder.Append(string.Format("{0},{1},", (int)pair.Key, pair.Value));
		}
		writer.WriteString(builder.ToString ());
	}
	#endregion
	#endregion
}
