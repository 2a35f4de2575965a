namespace CA.Core.License
{
	/// <summary>
	/// Enum used to distingush if we are using ISO code or country name for FCC license
	/// </summary>
	public enum CountryComparisonPossibility
	{
		/// <summary>
		/// Code is 0 and Name is 1; reordering the members changes the stored values.
		/// </summary>
		Code,
		Name
	}
}
