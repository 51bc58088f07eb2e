namespace BelviLix.Plugins.Application.EssentialObjects.License
{
	/// <summary>
	/// Static helper class for fetching license codes supporting multiply Revit versions.
	/// How to add support for a new Revit version:
	///	1)	Create a new own Essential Objects Browser application for the new Revit version
	///		from a new computer, it will create a new own license code for that new version
	///		which must be added to this class.
	///	2)	Recompile all existing plugin versions and this Belrenex.Application class library
	///		project using the mentioned new license code.
	///		
	/// </summary>
	public static class EoLicense
	{
		/// <summary>
		/// Returns the stored key for the given version, or an empty string for any version without
		/// a case. The caller decodes the result from Base64 before adding it.
		/// </summary>
		public static string GetLicense(int version = 2024)
		{
			switch (version)
			{
				case 2023:
					return "EO_LICENSE_KEY_2023_PLACEHOLDER";
				case 2024:
					return "EO_LICENSE_KEY_2024_PLACEHOLDER";
			}
			return string.Empty;
		}
	}
}
