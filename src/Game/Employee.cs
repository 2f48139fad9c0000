/*
 * Represents a hired unit in a form that survives XML save/load: only Id, Stats, the status flags
 * and Items are stored, and names, portraits, age, gender and skin color are looked up from
 * databases by Id on every read. A unit is built either by the id constructor, which fills
 * everything from EmployeeDatabase, or by the serializer, after which OnDeserialization must run
 * to restore the non-serialized data reference and rewire Stats. Equality goes by Id alone, while
 * sort order goes by XP and then by Id.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class Employee : Resource, IEquatable<Employee>, IComparable<Employee>
{
	// Public vars
	public string Id { get; set; }

	[XmlIgnore]
	public string FirstName { get { return TextDatabase.Localize(Id + "_NAME"); } }

	[XmlIgnore]
	public string Surname { get { return TextDatabase.Localize(Id + "_SURNAME"); } }

	[XmlIgnore]
	public string FullName
	{
		// East Asian languages join the two parts with "." instead of a space.
		get { return TextDatabase.Instance.IsEastAsianLanguage ? FirstName + "." + Surname : FirstName + " " + Surname; }
	}

	/// <summary>
	/// Portrait lookups pass Stats.IsTired, so Stats must be set before any portrait property is
	/// read.
	/// </summary>
	[XmlIgnore]
	public Sprite Portrait { get { return EmployeeDatabase.Instance.GetEmployeePortrait(Id, Stats.IsTired); } }

	[XmlIgnore]
	public Sprite PortraitBig { get { return EmployeeDatabase.Instance.GetEmployeePortraitBig(Id, Stats.IsTired); } }

	[XmlIgnore]
	public Sprite PortraitShadow { get { return EmployeeDatabase.Instance.GetEmployeePortraitShadow(Id, Stats.IsTired); } }

	[XmlIgnore]
	public Sprite PortraitOutline { get { return EmployeeDatabase.Instance.GetEmployeePortraitOutline(Id, Stats.IsTired); } }
				
	[XmlIgnore]
	public AgeGroups Age { get { return data.Age; } }

	[XmlIgnore]
	public GenderTypes Gender { get { return data.Gender; } }

	[XmlIgnore]
	public SkinColors SkinColor { get { return data.SkinColor; } }


	public UnitStats Stats { get; set; }

	public bool IsDead { get; set; }
	public bool Injured { get; set; }

	[XmlIgnore]
	public bool IsHealthy { get { return IsDead == false && Injured == false; } }

	public bool WantsToLeave { get; set; }
	public bool IsInSafeZone { get; set; }

	public bool IsInvincible
	{
		get { return Id == "COP0062"; }
	}

	public List<TacticsItem> Items { get; set; } = new List<TacticsItem>();


	// Non-serialized vars
	[NonSerialized]
	EmployeeData data;


	// Functions
	public Employee()
	{}

	public Employee(string id)
	{
		// The incoming id may be swapped for a replacement before anything is looked up, so Id can
		// differ from the argument.
		id = InfluencerDatabase.Instance.GetReplacementId(id);
		Id = id;

		data = EmployeeDatabase.Instance[Id];

		// Add employee's preset items
		foreach (TacticsItems item in data.Inventory)
			Items.Add(item);

		// Stats is built from the same data record, after the preset inventory has been copied
		// into Items.
		Stats = new UnitStats(data);
	}

	public void OnDeserialization()
	{
		// data is not serialized, so it is fetched again by Id after loading, before Stats is
		// handed it.
		data = EmployeeDatabase.Instance[Id];
		Stats.OnDeserialization(data);
	}

	public void Kill()
	{
		IsDead = true;
		MyAnalytics.CustomEvent("CopDied", new Dictionary<string, object>() { { "id", Id }, { "count", 1 } });
	}

	public bool Equals(Employee other)
	{
		// Two instances with the same Id count as the same unit, whatever their stats.
		return other.Id == Id;
	}

	public int CompareTo(Employee other)
	{
		// A null other sorts before this unit.
		if (other == null)
			return 1;

		// Lower XP sorts first; on equal XP the Id string comparison breaks the tie, so equal-XP
		// units still get a fixed order.
		if (this.Stats.XP != other.Stats.XP)
			return this.Stats.XP.CompareTo(other.Stats.XP);

		return this.Id.CompareTo(other.Id);
	}
}
