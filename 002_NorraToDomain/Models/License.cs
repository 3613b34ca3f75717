namespace NorraTo.Domain.Models
{
	using System.Collections.Generic;

	public class LicenseInfoItem
	{
		public string Type { get; set; }

		public string Description { get; set; }

		public string Value { get; set; }

		public LicenseInfoItem(string type, string description, string value)
		{
			this.Type = type;
			this.Description = description;
			this.Value = value;
		}
	}

	public class License
	{
		public string KeyId { get; set; }

		public string Copyright { get; set; }

		public List<LicenseInfoItem> LicenseInfoItems { get; set; }

		public License(string keyId, string copyright, List<LicenseInfoItem> items)
		{
			this.KeyId = keyId;
			this.Copyright = copyright;
			// Stores the given list itself, with no copy and no null check.
			this.LicenseInfoItems = items;
		}
	}
}
