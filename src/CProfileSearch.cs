/*
 * Holds the search settings that decide which item properties are compared when looking for
 * duplicates: an item filter, a selection mode, an optional named property set and a custom
 * property list. GetSelectedProps turns the mode into a concrete property list for an item type,
 * and IsValid reports whether the current mode has what it needs.
 */
using System;
using System.CodeDom;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Redemption;

namespace DuplicateRemover
{
	/////////////////////////////////////////////////////////////////////////
	class CProfileSearch
	{
		public EItemsFilter ItemsFilter { get; set; }
		public EPropsSelected Selected { get; set; }
		public EPropsetDR? Propset { get; set; }
		public CCompareProperties CustomProps { get; private set; }

		public CProfileSearch()
		{
			ItemsFilter = EItemsFilter.All;
			Selected = EPropsSelected.Propset;
			Propset = EPropsetDR.Default;
			CustomProps = new CCompareProperties();
		}

		public void CopyFrom(CProfileSearch other)
		{
			ItemsFilter = other.ItemsFilter;
			Selected = other.Selected;
			// CustomProps is copied into this instance's own list rather than shared, so later
			// edits to either object don't affect the other.
			Propset = (other.Propset == null) ? (EPropsetDR?)null : other.Propset.Value;
			CustomProps.CopyFrom(other.CustomProps);
		}

		/// <summary>
		/// Callers should check IsValid first: in Propset mode a null Propset makes .Value throw,
		/// and an unknown mode throws explicitly.
		/// </summary>
		public CCompareProperties GetSelectedProps(rdoItemType eItemType)
		{
			switch (Selected)
			{
				case EPropsSelected.AllDK:
					return Props.GetProperties(eItemType, false);
				case EPropsSelected.DefaultDK:
					return Props.GetProperties(eItemType, true);
				case EPropsSelected.Propset:
					return PropsDR.GetPropsetProperties(eItemType, Propset.Value);
				case EPropsSelected.Custom:
					return CustomProps;
				default:
					throw new Exception("Invalid Selected");
			}
		}

		public bool IsValid
		{
			get
			{
				switch (Selected)
				{
					case EPropsSelected.AllDK:
						return true;
					case EPropsSelected.DefaultDK:
						return true;
					case EPropsSelected.Propset:
						return Propset != null;
					case EPropsSelected.Custom:
						// Custom mode is only valid once at least one property has been chosen.
						return CustomProps.Count > 0;
					default:
						return false;
				}
			}
		}
	}
}
