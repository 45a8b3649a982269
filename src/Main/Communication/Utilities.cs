using System.ComponentModel;
using System.Security.Cryptography;


namespace Quabedor.Communication
{
	/// <summary>
	/// Summary description for Utilities.
	/// </summary>
	public class Utilities
	{
		#region PortInfo
		/// <summary>
		/// Holds port information.
		/// </summary>
		public struct PortInfo
		{
			public readonly string Name;
			public readonly string Description;

			/// <summary>
			/// The constructor is internal, so only this assembly creates PortInfo values; other
			/// code only reads the fields.
			/// </summary>
			internal PortInfo(string name, string description)
			{
				Name = name;
				Description = description;
			}
		}
		#endregion

	}
}
